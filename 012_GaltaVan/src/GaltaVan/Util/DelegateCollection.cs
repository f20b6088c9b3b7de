using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace GaltaVan.Util
{
    /// <summary>
    /// The public face of a <see cref="DelegateDispatcher"/>: adds and removes handlers. A handler
    /// added with a synchronizing target is wrapped, so that it is called on the target's thread.
    /// </summary>
    [Serializable()]
    public abstract class DelegateCollection
    {
        private readonly DelegateDispatcher dispatcher;
        private static Control mainThreadTarget;

        protected DelegateCollection(DelegateDispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// Creates the typed wrapper, whose InternalHandler has the handlers' signature.
        /// </summary>
        protected abstract Wrapper CreateWrapper();

        protected void Add(Delegate d, bool asynchronous)
        {
            Add(d, null, asynchronous);
        }

        /// <param name="asynchronous">When true, the call is posted to the target (BeginInvoke)
        /// instead of waiting for it (Invoke).</param>
        protected void Add(Delegate d, ISynchronizeInvoke syncInvoke, bool asynchronous)
        {
            if (syncInvoke == null)
            {
                dispatcher.AddLocal(d);
                return;
            }

            Wrapper wrapper = CreateWrapper();
            wrapper.DestHandler = d;
            wrapper.SyncInvoke = syncInvoke;
            wrapper.Asynchronous = asynchronous || !dispatcher.AllowSynchronous;
            dispatcher.AddRemote(wrapper);
        }

        /// <summary>
        /// Adds a handler that is called on the main thread: the thread that made the first such call.
        /// </summary>
        protected void AddMainThread(Delegate d, bool asynchronous)
        {
            lock (typeof(DelegateCollection))
            {
                if (mainThreadTarget == null)
                {
                    mainThreadTarget = new Control();
                    mainThreadTarget.CreateControl();
                }
            }
            Add(d, mainThreadTarget, asynchronous);
        }

        protected void Remove(Delegate d)
        {
            dispatcher.Remove(d);
        }

        /// <summary>
        /// Carries one handler to its synchronizing target.
        /// </summary>
        [Serializable()]
        protected internal abstract class Wrapper
        {
            /// <summary>
            /// The delegate that the dispatcher calls; set by the typed wrapper to its own method.
            /// </summary>
            protected internal Delegate InternalHandler;

            /// <summary>
            /// The handler(s) the wrapper calls on the target's thread.
            /// </summary>
            protected internal Delegate DestHandler;

            protected internal ISynchronizeInvoke SyncInvoke;

            protected internal bool Asynchronous;
        }
    }
}
