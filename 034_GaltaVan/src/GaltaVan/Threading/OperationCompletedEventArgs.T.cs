namespace GaltaVan.Threading
{
    /// <summary>
    /// Raised when an operation returning a value has completed.
    /// </summary>
    public class OperationCompletedEventArgs<T> : OperationCompletedEventArgs
    {
        public OperationCompletedEventArgs(AsyncOp<T> operation)
            : base(operation)
        {
        }

        public new AsyncOp<T> Operation => (AsyncOp<T>)base.Operation;

        public T Result => Operation.Result;
    }
}
