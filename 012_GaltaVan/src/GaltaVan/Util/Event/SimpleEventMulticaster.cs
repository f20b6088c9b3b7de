/*
 * callListener casts the listener to SimpleEventListener and returns its handleEvent result; the
 * new methods narrow the accepted types and forward to the base.
 */
namespace GaltaVan.Util.Event {
	public class SimpleEventMulticaster : EventMulticaster {
		 protected override object callListener(IEventListener listener, object _event) {
			return ((SimpleEventListener) listener).handleEvent(_event);
		}
		public new void addListener(SimpleEventListener eventListener) {
			base.addListener(eventListener);
		}
		public new void callListeners(object _event) {
			base.callListeners(_event);
		}
	}
}
