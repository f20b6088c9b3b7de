namespace GaltaVan.Threading
{
    /// <summary>
    /// Runs a method returning a value once its parent operation has a result; when the parent
    /// fails or is cancelled, the continuation ends the same way without running the method.
    /// </summary>
    internal sealed class ContinuationAsyncWorker<TResult> : AsyncWorkerBase
    {
        private readonly AsyncOp parentOp;
        private readonly AsyncMethodInvoker<TResult> method;
        private readonly AsyncWorkerMethodInvoker<TResult> workerMethod;

        /// <summary>
        /// Exactly one of method or workerMethod is used. Method takes priority, and workerMethod
        /// also receives this worker.
        /// </summary>
        internal ContinuationAsyncWorker(OperationInfo opInfo, AsyncOp parentOp, AsyncMethodInvoker<TResult> method,
            AsyncWorkerMethodInvoker<TResult> workerMethod, AsyncCallback<TResult> callback)
            : base(opInfo, null, null)
        {
            this.parentOp = parentOp;
            this.method = method;
            this.workerMethod = workerMethod;
            // The callback is subscribed before the parent is hooked, so it is in place before
            // this continuation can be dispatched.
            if (callback != null)
                Operation.GetResult(res => callback(Operation));
            parentOp.GetResult(res => AsyncWorkerDispatcher.BeginExecute(this));
        }

        internal AsyncOp<TResult> Operation => (AsyncOp<TResult>)ActiveOperation;

        protected override AsyncOp CreateActiveAsyncOperation(EventInvoker syncInvoker, object userState)
        {
            return new AsyncOp<TResult>(this, syncInvoker, userState);
        }

        protected override OperationCompletedEventArgs CreateCompletedEventArgs()
        {
            return new OperationCompletedEventArgs<TResult>(Operation);
        }

        protected override AsyncResult ExecuteCore()
        {
            // With no parent result, the parent either failed or was cancelled. A cancellation
            // becomes an OperationCanceledException and a failure passes on the parent's error, so
            // neither runs the method.
            if (!parentOp.HasResult)
                return new AsyncResult<TResult>(parentOp.IsCancelled ? new System.OperationCanceledException() : parentOp.Error);

            return new AsyncResult<TResult>(method != null ? method() : workerMethod(this));
        }
    }
}
