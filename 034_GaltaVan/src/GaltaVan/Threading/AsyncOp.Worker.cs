using System;

namespace GaltaVan.Threading
{
    /// <summary>
    /// The part of an operation that is run by an <see cref="AsyncWorkerBase"/>.
    /// </summary>
    public partial class AsyncOp
    {
        private readonly AsyncWorkerBase worker;

        /// <summary>
        /// Creates the operation of <paramref name="worker"/>, which completes it through Finish
        /// and reports progress through Async_ProgressChanged.
        /// </summary>
        protected internal AsyncOp(AsyncWorkerBase worker, EventInvoker syncInvoker, object userState)
            : this((OpInfo)null, syncInvoker, userState)
        {
            this.worker = worker;
        }

        /// <summary>
        /// The worker running this operation, or null for an operation made from a task.
        /// </summary>
        internal AsyncWorkerBase ProgressWorker => worker;

        partial void OnCancel()
        {
            worker?.Cancel();
        }

        /// <summary>
        /// Asks the worker to stop collecting, leaving the operation unfinished.
        /// </summary>
        internal void Interrupt(EventArgs e)
        {
            worker?.Interrupt();
        }

        /// <summary>
        /// Runs <paramref name="method"/> on a worker once this operation has a result; the
        /// continuation fails with this operation's error otherwise.
        /// </summary>
        public AsyncOp<T> ContinueWith<T>(OperationInfo opInfo, AsyncWorkerMethodInvoker<T> method)
        {
            if (worker != null)
                return worker.CreateContinuationAsyncOp<T>(opInfo, null, method, null);

            return new ContinuationAsyncWorker<T>(opInfo, this, null, method, null).Operation;
        }

        /// <summary>
        /// Reports the progress of the worker, as the progress of this operation.
        /// </summary>
        internal void Async_ProgressChanged(ProfilerProgressChangedEventArgs e)
        {
            ProfilerProgress p = e.Progress;
            OpProgress step = p.StepDescription.Length > 0
                ? new OpProgress(p.StepDescription, p.ProgressType, p.ProgressType == ProgressType.Known ? p.StepPercentage : (int?)null, p.AllowCancel, null)
                : null;
            OnProgressChanged(new OpProgress(p.WorkDescription, p.ProgressType,
                p.ProgressType == ProgressType.Known ? p.ProgressPercentage : (int?)null, p.AllowCancel, step));
        }

        /// <summary>
        /// Called when the worker, or a continuation polling it, stops executing: the operation is
        /// no longer waiting.
        /// </summary>
        internal void Async_WorkerFinished(EventArgs e)
        {
            SetPending(false);
        }
    }
}
