/*
 * Declares listeners for vector element changes and locale changes, and a way to obtain a
 * persistent counterpart of a volatile object.
 */
namespace GaltaVan.Util
{
	public interface IVectorListener : IEventListener
	{
		void elementAdded(object element, int index);
		void elementRemoved(object element, int index);
		void elementChanged(object element, int index);
	}

	public interface LocaleChangeListener : IEventListener
	{
		void localeChanged(LocaleChangeEvent e);
	}

	public interface IVolatileObject
	{
		object GetPersistentObject();
	}
}
