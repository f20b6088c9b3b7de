namespace GaltaVan.Threading
{
    /// <summary>
    /// Runs a method once its parent operation has a result; when the parent fails or is
    /// cancelled, the continuation ends the same way without running the method.
    /// </summary>
    internal sealed class ContinuationAsyncWorker : AsyncWorkerBase
    {
        private readonly AsyncOp parentOp;
        private readonly AsyncMethodInvoker method;
        private readonly AsyncWorkerMethodInvoker workerMethod;

        internal ContinuationAsyncWorker(OperationInfo opInfo, AsyncOp parentOp, AsyncMethodInvoker method,
            AsyncWorkerMethodInvoker workerMethod, AsyncCallback callback)
            : base(opInfo, null, null)
        {
            this.parentOp = parentOp;
            this.method = method;
            this.workerMethod = workerMethod;
            if (callback != null)
                ActiveOperation.GetResult(res => callback(ActiveOperation));
            parentOp.GetResult(res => AsyncWorkerDispatcher.BeginExecute(this));
        }

        protected override AsyncResult ExecuteCore()
        {
            if (!parentOp.HasResult)
                return new AsyncResult(parentOp.IsCancelled ? new System.OperationCanceledException() : parentOp.Error);

            if (method != null)
                method();
            else
                workerMethod(this);
            return new AsyncResult();
        }
    }
}
