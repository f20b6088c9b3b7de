using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GaltaVan.Threading
{
    /// <summary>
    /// Raises events and runs actions on the thread of a synchronization context (the UI thread).
    /// Without a context everything runs on the calling thread. Between Suspend and Resume, raised
    /// events are queued and raised in order by the last Resume.
    /// </summary>
    public class EventInvoker
    {
        private static EventInvoker global = new EventInvoker(null);

        private readonly SynchronizationContext context;
        private readonly Thread contextThread;
        private readonly object syncRoot = new object();
        private readonly List<PendingAction> pendingActions = new List<PendingAction>();
        private readonly List<Action> suspendedEvents = new List<Action>();
        private TaskCompletionSource<bool> pendingActionsDone;
        private int suspendCount;

        private sealed class PendingAction
        {
            internal Action Action;
            internal bool Done;
        }

        private sealed class SyncContextAdapter : ISyncContextEx
        {
            private readonly EventInvoker owner;

            internal SyncContextAdapter(EventInvoker owner)
            {
                this.owner = owner;
            }

            public void BeginInvokeAlways(Action action) => owner.BeginInvokeAlways(action);

            public void BeginInvokeIfRequired(Action action) => owner.BeginInvokeIfRequired(action);

            public void Invoke(Action action) => owner.Invoke(action);

            public bool InvokeRequired => owner.InvokeRequired;
        }

        /// <summary>
        /// Creates an invoker for the synchronization context of the calling thread.
        /// </summary>
        public EventInvoker()
            : this(SynchronizationContext.Current)
        {
        }

        public EventInvoker(SynchronizationContext context)
        {
            this.context = context;
            this.contextThread = context != null ? Thread.CurrentThread : null;
            this.SyncContext = new SyncContextAdapter(this);
        }

        /// <summary>
        /// The invoker used when none is given; set by <see cref="Init"/>.
        /// </summary>
        public static EventInvoker Global => global;

        /// <summary>
        /// Makes the global invoker use <paramref name="context"/>; called on the thread of that
        /// context.
        /// </summary>
        public static void Init(SynchronizationContext context)
        {
            global = new EventInvoker(context);
        }

        public ISyncContextEx SyncContext { get; }

        public bool InvokeRequired => context != null && Thread.CurrentThread != contextThread;

        public void BeginInvokeIfRequired(Action action)
        {
            if (InvokeRequired)
                BeginInvokeAlways(action);
            else
                action();
        }

        /// <summary>
        /// Queues the action even when called on the context thread; without a context it runs
        /// on the thread pool.
        /// </summary>
        public void BeginInvokeAlways(Action action)
        {
            PendingAction pending = new PendingAction { Action = action };
            lock (syncRoot)
                pendingActions.Add(pending);

            if (context != null)
                context.Post(s => Run((PendingAction)s), pending);
            else
                ThreadPool.QueueUserWorkItem(s => Run((PendingAction)s), pending);
        }

        public void Invoke(Action action)
        {
            if (InvokeRequired)
                context.Send(s => ((Action)s)(), action);
            else
                action();
        }

        /// <summary>
        /// Runs the queued actions that have not run yet. Returns false when called off the
        /// context thread, where they cannot be run.
        /// </summary>
        public bool InvokePendingActions()
        {
            if (InvokeRequired)
                return false;

            PendingAction[] actions;
            lock (syncRoot)
                actions = pendingActions.ToArray();

            foreach (PendingAction pending in actions)
                Run(pending);

            return true;
        }

        /// <summary>
        /// Completes when every action queued so far has run.
        /// </summary>
        public Task AwaitPendingActionsAsync()
        {
            lock (syncRoot)
            {
                if (pendingActions.Count == 0)
                    return Task.FromResult(true);

                if (pendingActionsDone == null)
                    pendingActionsDone = new TaskCompletionSource<bool>();
                return pendingActionsDone.Task;
            }
        }

        private void Run(PendingAction pending)
        {
            TaskCompletionSource<bool> done = null;
            lock (syncRoot)
            {
                if (pending.Done)
                    return;
                pending.Done = true;
            }

            try
            {
                pending.Action();
            }
            finally
            {
                lock (syncRoot)
                {
                    pendingActions.Remove(pending);
                    if (pendingActions.Count == 0)
                    {
                        done = pendingActionsDone;
                        pendingActionsDone = null;
                    }
                }
                done?.TrySetResult(true);
            }
        }

        /// <summary>
        /// Calls nest; each needs a matching Resume.
        /// </summary>
        public void Suspend()
        {
            lock (syncRoot)
                suspendCount++;
        }

        public void Resume()
        {
            Action[] events = null;
            lock (syncRoot)
            {
                if (suspendCount == 0)
                    throw new InvalidOperationException("Mismatched suspend/resume calls.");

                if (--suspendCount == 0)
                {
                    events = suspendedEvents.ToArray();
                    suspendedEvents.Clear();
                }
            }

            if (events != null)
            {
                foreach (Action raise in events)
                    BeginInvokeIfRequired(raise);
            }
        }

        /// <summary>
        /// Raises the event on the context thread; a null handler is ignored, and while
        /// suspended the event is queued.
        /// </summary>
        public void RaiseEvent(Delegate handler, object sender, EventArgs e)
        {
            if (handler == null)
                return;

            Action raise = () =>
            {
                if (handler is EventHandler eventHandler)
                    eventHandler(sender, e);
                else
                    handler.DynamicInvoke(sender, e);
            };

            lock (syncRoot)
            {
                if (suspendCount > 0)
                {
                    suspendedEvents.Add(raise);
                    return;
                }
            }

            BeginInvokeIfRequired(raise);
        }
    }
}
