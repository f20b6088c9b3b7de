/*
 * Specializes DelegateCollection for EventHandler delegates. The factory override gives the base
 * class an EventHandlerWrapper, and the three public methods pass the handler straight to the base
 * members WX, WW and Ja. When an event fires, the wrapper's OnEvent either marshals the call
 * through n, asynchronously when O is set, or calls the delegate held in H directly.
 */
using System;

namespace GaltaVan.Util
{
	/// <summary>
	/// Collection class which keeps track of event handlers.
	/// </summary>
	[Serializable]
	public sealed class EventHandlerCollection : DelegateCollection
	{
		internal EventHandlerCollection(k.Qm handler) : base(handler)
		{}

        protected override Wrapper oR()
        {
            return new EventHandlerWrapper();
        }

        #region class EventHandlerWrapper : DelegateCollection.Wrapper

        private sealed class EventHandlerWrapper : DelegateCollection.Wrapper
        {
            internal EventHandlerWrapper()
            {
                // U is bound to OnEvent itself, so a marshalled call re-enters OnEvent on n's
                // thread and takes the direct branch once n no longer reports InvokeRequired.
                U = new EventHandler(OnEvent);
            }

            public void OnEvent(object sender, EventArgs e)
            {
                if (null != n && n.InvokeRequired)
                {
                    if (O)
                        n.BeginInvoke(U, new object[] { sender, e });
                    else
                        n.Invoke(U, new object[] { sender, e });
                }
                else
                {
                    EventHandler d = (EventHandler)H;
                    if (null != d) 
                        d(sender, e);
                }
            }
        }

        #endregion

        #region Public methods

        public void SyncHard(EventHandler d)
        {
            WX(d, true);
        }

        public void SyncWeak(EventHandler d)
        {
            WW(d, true);
        }

        public void Sync(EventHandler d)
        {
            Ja(d);
        }
        #endregion
    }
}
