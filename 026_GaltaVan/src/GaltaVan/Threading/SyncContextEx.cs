using System;
using System.Threading;

namespace GaltaVan.Threading
{
    /// <summary>
    /// Provides an extended interface to the SynchronizationContext class.
    /// </summary>
    public class SyncContextEx : ISyncContextEx
    {
        /// <summary>
        /// One instance per thread, so each thread keeps the SynchronizationContext it had when it
        /// first asked for Current.
        /// </summary>
        [ThreadStatic]
        static SyncContextEx current;

        SynchronizationContext syncContext;

        SyncContextEx()
        {
            // Captured once at construction; a context installed on this thread later is not seen,
            // and null means no UI thread was present.
            this.syncContext = SynchronizationContext.Current;
        }

        /// <summary>
        /// The SynchronizationContext captured for this thread; null when there was none.
        /// </summary>
        internal SynchronizationContext InternalSyncContext
        {
            get { return this.syncContext; }
        }

        /// <summary>
        /// Gets the default <see cref="SyncContextEx"/> instance for the current thread.
        /// </summary>
        public static SyncContextEx Current
        {
            get
            {
                SyncContextEx cur = current;
                if (cur == null)
                {
                    // No lock is needed because the field is thread-static and only this thread
                    // can see it.
                    cur = new SyncContextEx();
                    current = cur;
                }

                return  cur;
            }
        }

        /// <summary>
        /// Performs an asynchronous operation realtive to the default 
        /// <see cref="SynchronizationContext"/>. If no synchronization context is
        /// available, the operation is executed asynchronously on
        /// a system thread-pool thread.
        /// </summary>
        /// <param name="action">
        /// A Action containing the code to execute on the
        /// default synchronization context.
        /// </param>
        public void BeginInvokeAlways(Action action)
        {
            if (syncContext != null)
            {
                syncContext.Post(postCallback, action);
            }
            else
            {
                // Without a context the action still runs asynchronously, so callers never run it
                // re-entrantly on their own stack.
                ThreadPool.QueueUserWorkItem(waitCallback, action);
            }
        }

        /// <summary>
        /// Performs an asynchronous operation realtive to the default 
        /// <see cref="SynchronizationContext"/>. If no synchronization context is
        /// available, the operation is executed synchronously.
        /// </summary>
        /// <param name="action">
        /// A Action containing the code to execute on the
        /// default synchronization context.
        /// </param>
        public void BeginInvokeIfRequired(Action action)
        {
            if (syncContext != null)
            {
                syncContext.Post(postCallback, action);
            }
            else
            {
                // Without a context the action runs synchronously on the calling thread before
                // this method returns.
                action();
            }
        }

        /// <summary>
        /// True when the caller runs outside the captured context; always false without one.
        /// </summary>
        public bool InvokeRequired
        {
            get { return syncContext != null && SynchronizationContext.Current != syncContext; }
        }

        /// <summary>
        /// Runs the action synchronously on the captured context, or directly when no switch is
        /// needed.
        /// </summary>
        public void Invoke(Action action)
        {
            if (InvokeRequired)
                syncContext.Send(postCallback, action);
            else
                action();
        }

        /// <summary>
        /// Wraps an event handler so that the events it gets, from any thread, are handled on the
        /// captured context (see BeginInvokeIfRequired).
        /// </summary>
        public EventHandler CreateEventHandler(EventHandler handler)
        {
            return (sender, e) => this.BeginInvokeIfRequired(() => handler(sender, e));
        }

        /// <summary>
        /// Shared static delegates avoid allocating a new callback on each post; the Action travels
        /// as the state object.
        /// </summary>
        private static SendOrPostCallback postCallback =
            delegate(object s)
            {
                ((Action)s)();
            };

        private static WaitCallback waitCallback =
            delegate(object s)
            {
                ((Action)s)();
            };
    }
}
