/*
 * Abstract event-listener base; subclasses fill in its four hooks, which deliver an event, attach
 * a multicaster, match a wrapped listener and handle removal.
 */
namespace GaltaVan.Util.Event {
	/// <summary>
	/// Summary description for ImmediateListener.
	/// </summary>
	public abstract class ImmediateListener : IEventListener {
		protected internal abstract void handleEvent(object _event);

		protected internal abstract void setMulticaster(EventMulticaster multicaster);

		protected internal abstract bool wrapsListener(IEventListener listener);

		protected internal abstract void Removed();
	}
}
