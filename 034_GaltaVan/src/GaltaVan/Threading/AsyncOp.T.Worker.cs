namespace GaltaVan.Threading
{
    /// <summary>
    /// The part of a typed operation that is run by an <see cref="AsyncWorkerBase"/>.
    /// </summary>
    public partial class AsyncOp<T>
    {
        protected internal AsyncOp(AsyncWorkerBase worker, EventInvoker syncInvoker, object userState)
            : base(worker, syncInvoker, userState)
        {
        }
    }
}
