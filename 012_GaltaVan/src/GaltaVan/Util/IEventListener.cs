namespace GaltaVan.Util
{
	/// <summary>
	/// Marks a listener that an <see cref="GaltaVan.Util.Event.EventMulticaster"/> calls.
	/// </summary>
	public interface IEventListener
	{
	}
}
