/*
 * Dispatches DocumentFileEventHandler calls through the DelegateDispatcher and DelegateCollection
 * base classes. Invoke calls local handlers on the calling thread. It then passes the arguments as
 * a two-element array to the remote path, whose begin and end overrides cast them back to the
 * typed delegate. Each subscribed handler is wrapped so that, when its synchronizing object
 * reports that another thread is required, the call is marshalled there, either waiting or not.
 */
using GaltaVan.Util;
using System;
using System.Collections.Generic;

namespace GaltaVan.Documents
{
    #region Event Handler Dispatch Classes

    public sealed class DocumentFileEventDispatcher : DelegateDispatcher
    {
        private DocumentFileEventHandlerCollection collection;

        public DocumentFileEventDispatcher()
            : base(false)
        { }

        public DocumentFileEventDispatcher(bool allowSynchronous)
            : base(allowSynchronous)
        { }

        public DocumentFileEventHandlerCollection Collection
        {
            get
            {
                // Created lazily under a lock on the dispatcher, so concurrent first reads share
                // one collection.
                lock (this)
                {
                    if (collection == null)
                        collection = new DocumentFileEventHandlerCollection(this);

                    return collection;
                }
            }
        }

        public void Invoke(
            object sender,
            DocumentFileEventArgs e)
        {
            DocumentFileEventHandler localHandlers = (DocumentFileEventHandler)LocalHandlers;

            if (localHandlers != null)
                localHandlers(sender, e);

            if (HasRemoteHandlers)
            {
                // Array order must stay sender then e, as DoBeginInvoke reads args[0] and args[1]
                // in that order.
                InvokeRemoteHandlers(
                    new object[2] { sender, e });
            }
        }

        protected override IAsyncResult DoBeginInvoke(
            Delegate d,
            object[] args,
            AsyncCallback ac,
            object state)
        {
            // The cast throws if a delegate of another type reached this dispatcher.
            return ((DocumentFileEventHandler)d).BeginInvoke(
                args[0],
                (DocumentFileEventArgs)args[1],
                ac,
                state);
        }

        protected override void DoEndInvoke(
            Delegate d,
            IAsyncResult ar)
        {
            ((DocumentFileEventHandler)d).EndInvoke(ar);
        }
    }

    [Serializable]
    public sealed class DocumentFileEventHandlerCollection : DelegateCollection
    {
        internal DocumentFileEventHandlerCollection(DocumentFileEventDispatcher dispatcher)
            : base(dispatcher)
        { }

        protected override DelegateCollection.Wrapper CreateWrapper()
        {
            return new Wrapper();
        }

        public void Add(DocumentFileEventHandler eventHandler)
        {
            Add(eventHandler, true);
        }

        public void AddMainThread(DocumentFileEventHandler eventHandler)
        {
            AddMainThread(eventHandler, true);
        }

        public void Remove(DocumentFileEventHandler eventHandler)
        {
            base.Remove(eventHandler);
        }

        private sealed class Wrapper : DelegateCollection.Wrapper
        {
            internal Wrapper()
            {
                // Points InternalHandler at the method below, so marshalled calls re-enter that
                // method on the target thread.
                InternalHandler =
                    new DocumentFileEventHandler(InternalEventInvoked);
            }

            public void InternalEventInvoked(
                object source,
                DocumentFileEventArgs e)
            {
                // On the target thread InvokeRequired is false, so the re-entered call takes the
                // else branch and reaches the destination handler.
                if ((SyncInvoke != null) && SyncInvoke.InvokeRequired)
                {
                    // Asynchronous chooses between posting without waiting (BeginInvoke) and
                    // blocking until the handler finishes (Invoke).
                    if (Asynchronous)
                    {
                        SyncInvoke.BeginInvoke(
                            InternalHandler,
                            new object[2] { source, e });
                    }
                    else
                    {
                        SyncInvoke.Invoke(
                            InternalHandler,
                            new object[2] { source, e });
                    }
                }
                else
                {
                    DocumentFileEventHandler destHandler =
                        (DocumentFileEventHandler)DestHandler;

                    // Skips the call when no destination handler is set.
                    if (destHandler != null)
                        destHandler(source, e);
                }
            }
        }
    }

    #endregion
}
