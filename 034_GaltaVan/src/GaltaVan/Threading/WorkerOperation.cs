/*
 * Wraps an action with no result as an asynchronous worker: the constructor hooks an optional
 * callback onto the active operation's result, and ExecuteCore later runs the action and reports
 * an empty result.
 */
namespace GaltaVan.Threading
{
    /// <summary>
    /// Runs a method on a worker thread; the callback gets the operation once it has completed.
    /// </summary>
    internal sealed class WorkerOperation : AsyncWorker
    {
        private readonly AsyncMethodInvoker method;
        private readonly AsyncWorkerMethodInvoker workerMethod;

        internal WorkerOperation(OperationInfo opInfo, EventInvoker syncInvoker, AsyncMethodInvoker method,
            AsyncWorkerMethodInvoker workerMethod, AsyncCallback callback)
            : base(opInfo, syncInvoker, null)
        {
            this.method = method;
            this.workerMethod = workerMethod;
            if (callback != null)
                ActiveOperation.GetResult(res => callback(ActiveOperation));
        }

        protected override AsyncResult ExecuteCore()
        {
            // The plain method takes precedence when both are set; otherwise workerMethod is
            // called and gets this operation.
            if (method != null)
                method();
            else
                workerMethod(this);
            return new AsyncResult();
        }
    }
}
