using System;
using System.Collections.Generic;
using System.Threading;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// Serializes the profiler's session work on the UI thread. A task begun with BeginTask waits
    /// for its operations through AsyncWaiter; session actions queued meanwhile run once the last
    /// task has ended, in the order they were queued.
    /// </summary>
    public class ProfilerTaskScheduler
    {
        private readonly EventInvoker eventInvoker;
        private readonly bool isConsole;
        private readonly Queue<System.Action> queuedActions = new Queue<System.Action>();
        private IAsyncOpWaiter asyncWaiter;
        private ManualResetEvent continueEvent;
        private int activeTaskCount;

        public event EventHandler TaskFinished;

        public ProfilerTaskScheduler(EventInvoker eventInvoker, IAsyncOpWaiter asyncWaiter = null, bool isConsole = false)
        {
            if (eventInvoker == null)
                throw new ArgumentNullException("eventInvoker");

            this.eventInvoker = eventInvoker;
            this.asyncWaiter = asyncWaiter;
            this.isConsole = isConsole;
        }

        public EventInvoker EventInvoker
        {
            get { return this.eventInvoker; }
        }

        public IAsyncOpWaiter AsyncWaiter
        {
            get { return this.asyncWaiter; }
            set { this.asyncWaiter = value; }
        }

        public bool HasActiveTask
        {
            get { return this.activeTaskCount > 0; }
        }

        /// <summary>
        /// Begins a task; dispose it to end it. Tasks nest: queued actions wait for the outermost
        /// one.
        /// </summary>
        public ProfilerAsyncTask BeginTask()
        {
            return this.BeginTask(ProfilerTaskBehaviour.Normal);
        }

        public ProfilerAsyncTask BeginTask(ProfilerTaskBehaviour behaviour)
        {
            if (this.activeTaskCount++ == 0)
                this.continueEvent = new ManualResetEvent(false);

            return new ProfilerAsyncTask(this, this.continueEvent, behaviour, this.asyncWaiter);
        }

        /// <summary>
        /// Runs the action after the active tasks have ended, or at the next turn of the UI
        /// thread when none is active.
        /// </summary>
        public void QueueSessionAction(System.Action action)
        {
            if (this.HasActiveTask)
                this.queuedActions.Enqueue(action);
            else
                this.eventInvoker.BeginInvokeAlways(action);
        }

        /// <summary>
        /// Runs the action at once when no task is active, else queues it.
        /// </summary>
        public void QueueSessionActionIfNecessary(System.Action action)
        {
            if (this.HasActiveTask || this.eventInvoker.InvokeRequired)
                this.QueueSessionAction(action);
            else
                action();
        }

        /// <summary>
        /// QueueSessionActionIfNecessary for asynchronous work: the returned task ends when the
        /// action's task has ended, with its exception if it failed.
        /// </summary>
        public System.Threading.Tasks.Task QueueSessionActionIfNecessaryAsync(Func<System.Threading.Tasks.Task> action)
        {
            var completion = new System.Threading.Tasks.TaskCompletionSource<bool>();
            this.QueueSessionActionIfNecessary(async () =>
            {
                try
                {
                    await action();
                    completion.SetResult(true);
                }
                catch (Exception e)
                {
                    completion.SetException(e);
                }
            });
            return completion.Task;
        }

        /// <summary>
        /// Called by a session when work that a task waits for goes on in the background: the
        /// waiting task may then continue, and the background work is told to go on when the
        /// wait has finished.
        /// </summary>
        public void BackgroundWorkBegin(AsyncOp asyncOperation, ManualResetEvent backgroundContinueEvent)
        {
            if (this.continueEvent != null)
                this.continueEvent.Set();
            if (backgroundContinueEvent != null)
                backgroundContinueEvent.Set();
        }

        internal void NotifyWaitFinished()
        {
            if (this.continueEvent != null)
                this.continueEvent.Reset();
        }

        internal void EndTask()
        {
            if (this.activeTaskCount == 0)
                throw new InvalidOperationException("No active task.");

            if (--this.activeTaskCount > 0)
                return;

            this.continueEvent.Close();
            this.continueEvent = null;
            EventHandler handler = this.TaskFinished;
            if (handler != null)
                handler(this, EventArgs.Empty);

            while (this.queuedActions.Count > 0 && !this.HasActiveTask)
                this.queuedActions.Dequeue()();
        }
    }
}
