namespace GaltaVan.Util
{
	/// <summary>
	/// An event that can be set and waited for.
	/// </summary>
	public interface IWaitableEvent
	{
		void Set();
		bool WaitOne(int timeoutMillisecs, bool exitContext);
		bool WaitOne();
	}
}
