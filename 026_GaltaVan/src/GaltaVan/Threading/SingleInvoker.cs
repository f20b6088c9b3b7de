using System;
using System.Threading.Tasks;


namespace GaltaVan.Threading
{
    /// <summary>
    /// Ensures that an action is only executed once at a time using the specified <see cref="T:System.Threading.Tasks.TaskScheduler">TaskScheduler</see>.
    /// </summary>
    public sealed class SingleInvoker
    {
        readonly Action invokeAction;
        readonly Action action;
        readonly TaskScheduler scheduler;
        readonly ISyncContextEx syncContext;

        /// <summary>
        /// True from the time a run is scheduled until it starts or is cancelled; while true,
        /// further Invoke calls are merged into that run.
        /// </summary>
        bool hasPendingInvoke;
        bool isStopped;
        readonly object syncRoot = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="T:GaltaVan.Threading.SingleInvoker">SingleInvoker</see> class using a <see cref="T:System.Threading.Tasks.TaskScheduler">TaskScheduler</see>.
        /// </summary>
        public SingleInvoker(Action action, TaskScheduler scheduler)
            : this(action, scheduler, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:GaltaVan.Threading.SingleInvoker">SingleInvoker</see> class using a <see cref="T:GaltaVan.Threading.ISyncContextEx">SyncContextEx</see>.
        /// </summary>
        private SingleInvoker(Action action, TaskScheduler scheduler, ISyncContextEx syncContext)
        {
            this.scheduler = scheduler;
            this.syncContext = syncContext;
            this.action = action;
            Action localAction = action;
            this.invokeAction = () =>
                {
                    bool shouldInvoke;
                    lock (this.syncRoot)
                    {
                        // The flag is cleared before the action runs, so an Invoke arriving during
                        // the action schedules one more run rather than being lost.
                        shouldInvoke = this.hasPendingInvoke && !this.isStopped;
                        this.hasPendingInvoke = false;
                    }
                    if (shouldInvoke)
                    {
                        localAction();
                    }
                };
        }

        /// <summary>
        /// Invokes the action. If another invocation is not pending the action
        /// is executed on the specified <see cref="T:System.Threading.Tasks.TaskScheduler">TaskScheduler</see>.
        /// </summary>
        public void Invoke()
        {
            bool startInvoke;
            lock (this.syncRoot)
            {
                // Only the first caller since the last run starts schedules work; later callers
                // return without queuing anything.
                startInvoke = !this.hasPendingInvoke && !this.isStopped;
                if (startInvoke)
                {
                    this.hasPendingInvoke = true;
                }
            }
            if (startInvoke)
            {
                if (this.scheduler != null)
                {
                    TaskEx.Run(this.invokeAction, this.scheduler).Forget();
                } else
                {
                    // The scheduler is null only when the private constructor received a sync
                    // context, so one of the two is used to dispatch.
                    syncContext.BeginInvokeAlways(this.invokeAction);
                }
            }
        }

        /// <summary>
        /// Immediately invokes the action if not stopped.
        /// </summary>
        public void InvokeImmediate()
        {
            bool shouldInvoke;
            lock (this.syncRoot)
            {
                shouldInvoke = !this.isStopped;
                // Clearing the flag cancels any scheduled run, since that run will see no pending
                // invoke and skip the action.
                this.hasPendingInvoke = false;
            }
            if (shouldInvoke)
            {
                this.action();
            }
        }

        /// <summary>
        /// Stops pending invocation.
        /// </summary>
        /// <param name="immediateInvokePending">True if a pending invocation should be immediately invoked, false otherwise.</param>
        public void Stop(bool immediateInvokePending = false)
        {
            bool shouldInvoke;
            lock (this.syncRoot)
            {
                // The pending action runs synchronously on the caller only when requested;
                // afterwards every Invoke, InvokeImmediate and scheduled run is skipped.
                shouldInvoke = this.hasPendingInvoke && !this.isStopped && immediateInvokePending;
                this.hasPendingInvoke = false;
                this.isStopped = true;
            }
            if (shouldInvoke)
            {
                this.action();
            }
        }
    }
}
