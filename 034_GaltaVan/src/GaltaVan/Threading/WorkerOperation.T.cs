namespace GaltaVan.Threading
{
    /// <summary>
    /// Runs a method returning a value on a worker thread; the callback gets the operation once it
    /// has completed.
    /// </summary>
    internal sealed class WorkerOperation<T> : AsyncWorker<T>
    {
        private readonly AsyncMethodInvoker<T> method;
        private readonly AsyncWorkerMethodInvoker<T> workerMethod;

        internal WorkerOperation(OperationInfo opInfo, EventInvoker syncInvoker, AsyncMethodInvoker<T> method,
            AsyncWorkerMethodInvoker<T> workerMethod, AsyncCallback<T> callback)
            : base(opInfo, syncInvoker, null)
        {
            this.method = method;
            this.workerMethod = workerMethod;
            if (callback != null)
                ActiveOperation.GetResult(res => callback(ActiveOperation));
        }

        protected override AsyncResult ExecuteCore()
        {
            return new AsyncResult<T>(method != null ? method() : workerMethod(this));
        }
    }
}
