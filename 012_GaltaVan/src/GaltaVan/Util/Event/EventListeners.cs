/*
 * Declares listener contracts for indexed events and plain object events, and an internal
 * synchronicity check.
 */
namespace GaltaVan.Util.Event
{
	internal interface EventStreamDatabase
	{
		bool isSynchron(IndexedEvent _event);
	}

	public interface IndexedEventListener : IEventListener
	{
		EventResponse handleEvent(IndexedEvent _event);
	}

	public interface SimpleEventListener : IEventListener
	{
		object handleEvent(object _event);
	}
}
