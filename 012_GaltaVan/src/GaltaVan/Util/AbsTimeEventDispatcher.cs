/*
 * Specializes EventDispatcher for AbsTimeEventArgs and exposes its handler collection typed as
 * AbsTimeEventHandlerCollection.
 */
namespace GaltaVan.Util
{
	public sealed class AbsTimeEventDispatcher : EventDispatcher<AbsTimeEventArgs> {
		protected override EventHandlerCollection<AbsTimeEventArgs> CreateCollection() {
			return new AbsTimeEventHandlerCollection(this);
		}

		public new AbsTimeEventHandlerCollection Collection {
			get {
				return (AbsTimeEventHandlerCollection)base.Collection;
			}
		}
	}
}
