using System.Collections.Generic;
using System.Threading;

namespace GaltaVan.Util.Event {
	/// <summary>
	/// A listener whose listener object is called on one thread only. Events raised on that thread
	/// are delivered at once; events raised on other threads are queued until the listener thread
	/// calls <see cref="pollThreadEvents"/>.
	/// </summary>
	public class SingleThreadListener : ImmediateListener {
		private static readonly List<SingleThreadListener> s_polled = new List<SingleThreadListener>();

		protected readonly EventStream eventStream = new EventStream();
		private readonly IEventListener listener;
		private readonly Thread listenerThread;
		private EventMulticaster multicaster;

		/// <param name="listener">The called listener.</param>
		/// <param name="polled">Whether pollThreadEvents delivers the queued events of this listener.</param>
		/// <param name="listenerThread">The thread the listener is called on.</param>
		public SingleThreadListener(IEventListener listener, bool polled, Thread listenerThread) {
			this.listener = listener;
			this.listenerThread = listenerThread;
			if (polled) {
				lock (s_polled) {
					s_polled.Add(this);
				}
			}
		}

		protected bool IsListenerThread {
			get { return Thread.CurrentThread == listenerThread; }
		}

		protected internal override void handleEvent(object _event) {
			if (IsListenerThread) {
				deliver(_event);
			} else {
				eventStream.handleEvent(_event);
			}
		}

		protected internal override void setMulticaster(EventMulticaster multicaster) {
			this.multicaster = multicaster;
			eventStream.setMulticaster(multicaster);
		}

		protected internal override bool wrapsListener(IEventListener listener) {
			return this.listener == listener;
		}

		protected internal override void Removed() {
			lock (s_polled) {
				s_polled.Remove(this);
			}
			eventStream.Removed();
		}

		/// <summary>
		/// Delivers the queued events of every polled listener that belongs to the calling thread.
		/// </summary>
		public static void pollThreadEvents() {
			SingleThreadListener[] polled;
			lock (s_polled) {
				polled = s_polled.ToArray();
			}
			foreach (SingleThreadListener l in polled) {
				if (!l.IsListenerThread)
					continue;
				while (!l.eventStream.wouldBlock()) {
					l.deliver(l.eventStream.awaitEvent());
				}
			}
		}

		private void deliver(object _event) {
			if (multicaster != null)
				multicaster.InternalCallListener(listener, _event);
		}
	}
}
