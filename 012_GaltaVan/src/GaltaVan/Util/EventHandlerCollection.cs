/*
 * Collects EventHandler delegates for an EventDispatcher and wraps each one in a HandlerWrapper.
 * When J reports InvokeRequired, the wrapper's Dispatch re-enters itself through J: it uses
 * BeginInvoke when Y is set and Invoke otherwise. If J is absent or no marshalling is needed,
 * Dispatch calls the stored handler directly.
 */
using System;

namespace GaltaVan.Util {
    [Serializable]
    public sealed class EventHandlerCollection : DelegateCollection {
        internal EventHandlerCollection(App.Core.EventDispatcher summary)
            : base(summary) {
        }

        protected override DelegateCollection.Wrapper CreateWrapper() {
            return new HandlerWrapper();
        }

        public void AddHandler(EventHandler d) {
            e(d, true);
        }

        public void RemoveHandler(EventHandler d) {
            X(d, true);
        }

        /// <summary>
        /// Differs from RemoveHandler only in calling X without the true argument.
        /// </summary>
        public void RemoveHandlerSilently(EventHandler d) {
            X(d);
        }

        private sealed class HandlerWrapper : Wrapper {
            internal HandlerWrapper() {
                // P points back at Dispatch, so the J.BeginInvoke and J.Invoke calls below re-run
                // this same method with the same sender and arguments.
                P = new EventHandler(this.Dispatch);
            }

            public void Dispatch(object sender, EventArgs e) {
                if (J != null && J.InvokeRequired) {
                    if (Y)
                        J.BeginInvoke(P, new object[] { sender, e });
                    else
                        J.Invoke(P, new object[] { sender, e });
                } else {
                    EventHandler d = (EventHandler)a_;

                    // If no handler is stored, the dispatch does nothing.
                    if (d != null) {
                        d(sender, e);
                    }
                }
            }
        }
    }
}
