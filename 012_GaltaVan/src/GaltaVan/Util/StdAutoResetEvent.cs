/*
 * Exposes a plain AutoResetEvent through IWaitableEvent and forwards every call unchanged.
 */
using System.Threading;

namespace GaltaVan.Util
{
	/// <summary>
	/// An AutoResetEvent that implements the IWaitableEvent interface.
	/// </summary>
	public class StdAutoResetEvent : IWaitableEvent
	{
		private AutoResetEvent autoResetEvent;

		public StdAutoResetEvent( bool initialState )
		{
			autoResetEvent = new AutoResetEvent(initialState);
		}

		public void Set()
		{
			autoResetEvent.Set();
		}

		/// <summary>
		/// Unlike FastAutoResetEvent, this passes exitContext on to the framework wait.
		/// </summary>
		public bool WaitOne(int timeoutMillisecs, bool exitContext)
		{
			return autoResetEvent.WaitOne(timeoutMillisecs,exitContext);
		}

		public bool WaitOne()
		{
			return autoResetEvent.WaitOne();
		}
	}
}
