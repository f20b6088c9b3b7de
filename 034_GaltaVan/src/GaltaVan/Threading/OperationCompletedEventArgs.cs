using System;

namespace GaltaVan.Threading
{
    /// <summary>
    /// Raised when an operation has completed; the outcome is read from the operation.
    /// </summary>
    public class OperationCompletedEventArgs : EventArgs
    {
        public OperationCompletedEventArgs(AsyncOp operation)
        {
            Operation = operation;
        }

        public AsyncOp Operation { get; }

        public AsyncResult AsyncResult => Operation.AsyncResult;

        public bool HasResult => Operation.HasResult;

        public Exception Error => Operation.Error;

        public object UserState => Operation.UserState;
    }
}
