using System.Collections;

namespace GaltaVan.Util.Event {
	/// <summary>
	/// Keeps a list of listeners and hands each event to all of them. Immediate listeners get the
	/// event through handleEvent and decide themselves when it reaches the listener they wrap; all
	/// others are called at once through callListener.
	/// </summary>
	public abstract class EventMulticaster {
		private readonly ArrayList listeners = new ArrayList();

		/// <summary>
		/// Delivers one event to one listener.
		/// </summary>
		protected abstract object callListener(IEventListener listener, object _event);

		internal object InternalCallListener(IEventListener listener, object _event) {
			return callListener(listener, _event);
		}

		public void addListener(IEventListener listener) {
			lock (listeners) {
				listeners.Add(listener);
			}
			ImmediateListener immediate = listener as ImmediateListener;
			if (immediate != null)
				immediate.setMulticaster(this);
		}

		/// <summary>
		/// Removes the listener, or the immediate listener that wraps it.
		/// </summary>
		public void removeListener(IEventListener listener) {
			IEventListener removed = null;
			lock (listeners) {
				for (int i = 0; i < listeners.Count; i++) {
					IEventListener l = (IEventListener)listeners[i];
					ImmediateListener immediate = l as ImmediateListener;
					if (l == listener || (immediate != null && immediate.wrapsListener(listener))) {
						listeners.RemoveAt(i);
						removed = l;
						break;
					}
				}
			}
			if (removed is ImmediateListener)
				((ImmediateListener)removed).Removed();
		}

		protected int numListeners() {
			lock (listeners) {
				return listeners.Count;
			}
		}

		/// <summary>
		/// Calls the listeners registered when the call starts, in the order they were added.
		/// </summary>
		protected void callListeners(object _event) {
			object[] current;
			lock (listeners) {
				current = listeners.ToArray();
			}
			foreach (IEventListener listener in current) {
				ImmediateListener immediate = listener as ImmediateListener;
				if (immediate != null)
					immediate.handleEvent(_event);
				else
					callListener(listener, _event);
			}
		}
	}
}
