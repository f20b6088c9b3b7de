/*
 * A worker that finishes only after a fixed set of child workers complete. InitChildOperations,
 * allowed once, takes each child operation's ProgressWorker, links its progress tracker under this
 * one, and registers this worker as the child's continuation. Interrupted, Cancelled and
 * IsStateValid combine this worker's own state with each child's, and a cancel request is
 * forwarded to every child. Each child completion calls NotifyParentCompleted, which dispatches
 * this worker's finish once every child operation reports IsCompleted. The child array is null
 * until InitChildOperations runs, so that call must come before the members that loop over it.
 */
using System;
using GaltaVan.Diagnostics;
namespace GaltaVan.Threading
{
    public abstract class ContinuationAsyncWorkerBase : AsyncWorkerBase, AsyncWorkerBase.IAsyncWorker
    {
        /// <summary>
        /// Null until InitChildOperations; set once and never replaced.
        /// </summary>
        private AsyncWorkerBase[] childWorkers = null;

        protected ContinuationAsyncWorkerBase(OperationInfo opInfo, EventInvoker syncInvoker) 
            : base(opInfo, syncInvoker, null)
        {
        }

        public void InitChildOperations(AsyncOp[] childOps)
        {
            Check.ArgumentNotNullOrEmpty(childOps, "childOps");

            // A second call throws, so the child set cannot be changed after the first call.
            if (this.childWorkers != null)
                throw new InvalidOperationException("Child operations can only be initialized once.");

            this.childWorkers = new AsyncWorkerBase[childOps.Length];
            for (int i = 0; i < childOps.Length; i++)
            {
                AsyncWorkerBase childWorker = childOps[i].ProgressWorker;
                this.ProgressTracker.AddChild(childWorker.ProgressTracker);
                this.childWorkers[i] = childWorker;
                // The slot is filled before registering, so a completing child is found by
                // NotifyParentCompleted.
                childWorker.AddContinuation(this);
            }
        }

        private AsyncWorkerBase[] WorkerList
        {
            get { return this.childWorkers; }
        }

        internal override bool Interrupted
        {
            get
            {
                // True if this worker or any single child is interrupted.
                if (base.Interrupted)
                {
                    return true;
                }
                else
                {
                    foreach (AsyncWorkerBase childWorker in WorkerList)
                    {
                        if (childWorker != null && childWorker.Interrupted)
                            return true;
                    }

                    return false;
                }
            }
        }

        protected override void OnCancelRequested()
        {
            // This worker's own cancel handling runs first, then Cancel on each child.
            base.OnCancelRequested();

            foreach (AsyncWorkerBase childWorker in WorkerList)
            {
                if (childWorker != null)
                    childWorker.Cancel();
            }
        }

        internal override bool Cancelled
        {
            get
            {
                // True if this worker or any single child is cancelled.
                if (base.Cancelled)
                {
                    return true;
                }
                else
                {
                    foreach (AsyncWorkerBase childWorker in WorkerList)
                    {
                        if (childWorker != null && childWorker.Cancelled)
                            return true;
                    }

                    return false;
                }
            }
        }

        protected internal override bool IsStateValid
        {
            get
            {
                // Valid only while this worker and every child are valid; the first invalid one
                // returns false.
                if (!base.IsStateValid)
                    return false;

                foreach (AsyncWorkerBase childWorker in WorkerList)
                {
                    if (childWorker != null && !childWorker.IsStateValid)
                        return false;
                }

                return true;
            }
        }

        void IAsyncWorker.NotifyParentCompleted(AsyncWorkerBase childWorker)
        {
            // One scan checks that the caller is a registered child and whether every slot is
            // non-null and completed; with 3 children and the second still running, allFinished is
            // false and nothing is dispatched.
            bool allFinished = true;
            bool foundChild = false;
            for (int i = 0; i < this.childWorkers.Length; i++)
            {
                if (this.childWorkers[i] == childWorker)
                {
                    foundChild = true;
                }
                if (this.childWorkers[i] == null || !this.childWorkers[i].ActiveOperation.IsCompleted)
                {
                    allFinished = false;
                }
            }

            // An unregistered worker throws before any progress is handled.
            if (!foundChild)
                throw new ArgumentException("Unexpected childWorker", "childWorker");

            // Ensure that progress is reported if some children doesn't report progress
            this.ProgressTracker.HandleChildCompleted(childWorker.ProgressTracker);

            if (allFinished)
            {
                // Only the completion that finds every child done dispatches this worker's finish.
                AsyncWorkerDispatcher.DispatchFinished(this);
            }
        }

        void IAsyncWorker.PolledByChildContinuation(AsyncWorkerBase childWorker)
        {
            // A poll from any child interrupts this worker's own active operation, with empty
            // event args.
            this.ActiveOperation.Interrupt(EventArgs.Empty);
        }
    }
}
