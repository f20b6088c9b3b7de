/*
 * An EventObject subtype that passes a CInteger of 0 to its base constructor.
 */
namespace GaltaVan.Util.Event {
	public class TerminationEvent : EventObject {
		public TerminationEvent() : base(new CInteger(0)) {
		}
	}
}
