using System;
using System.Collections.Generic;
using System.Reflection;

namespace GaltaVan.Util
{
    /// <summary>
    /// Base of the typed event dispatchers. Handlers without a synchronizing target are combined
    /// into LocalHandlers and called directly by the typed Invoke; the others are kept as wrappers
    /// (remote handlers) that marshal the call to their target.
    /// </summary>
    [Serializable()]
    public abstract class DelegateDispatcher
    {
        private readonly bool allowSynchronous;
        private Delegate localHandlers;
        private readonly List<DelegateCollection.Wrapper> remoteHandlers = new List<DelegateCollection.Wrapper>();

        /// <param name="allowSynchronous">When false, remote handlers are always called
        /// asynchronously, so raising an event never waits for another thread.</param>
        protected DelegateDispatcher(bool allowSynchronous)
        {
            this.allowSynchronous = allowSynchronous;
        }

        internal bool AllowSynchronous
        {
            get { return allowSynchronous; }
        }

        protected Delegate LocalHandlers
        {
            get { lock (remoteHandlers) return localHandlers; }
        }

        protected bool HasRemoteHandlers
        {
            get { lock (remoteHandlers) return remoteHandlers.Count > 0; }
        }

        internal void AddLocal(Delegate d)
        {
            lock (remoteHandlers)
                localHandlers = Delegate.Combine(localHandlers, d);
        }

        internal void AddRemote(DelegateCollection.Wrapper wrapper)
        {
            lock (remoteHandlers)
                remoteHandlers.Add(wrapper);
        }

        /// <summary>
        /// Removes the last added occurrence of d, locally and from the wrappers.
        /// </summary>
        internal void Remove(Delegate d)
        {
            lock (remoteHandlers)
            {
                localHandlers = Delegate.Remove(localHandlers, d);
                for (int i = remoteHandlers.Count - 1; i >= 0; i--)
                {
                    DelegateCollection.Wrapper w = remoteHandlers[i];
                    w.DestHandler = Delegate.Remove(w.DestHandler, d);
                    if (w.DestHandler == null)
                        remoteHandlers.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Calls every wrapper with args (sender and event args).
        /// </summary>
        protected void InvokeRemoteHandlers(object[] args)
        {
            DelegateCollection.Wrapper[] wrappers;
            lock (remoteHandlers)
                wrappers = remoteHandlers.ToArray();

            foreach (DelegateCollection.Wrapper w in wrappers)
            {
                Delegate d = w.InternalHandler;
                if (allowSynchronous)
                {
                    try
                    {
                        d.DynamicInvoke(args);
                    }
                    catch (TargetInvocationException e)
                    {
                        throw e.InnerException;
                    }
                }
                else
                {
                    DoBeginInvoke(d, args, delegate(IAsyncResult ar) {
                        try
                        {
                            DoEndInvoke(d, ar);
                        }
                        catch (Exception e)
                        {
                            Unexpected.exception(e);
                        }
                    }, null);
                }
            }
        }

        protected abstract IAsyncResult DoBeginInvoke(Delegate d, object[] args, AsyncCallback ac, object state);

        protected abstract void DoEndInvoke(Delegate d, IAsyncResult ar);
    }
}
