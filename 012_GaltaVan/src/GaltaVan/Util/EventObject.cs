/*
 * Holds two small types: EventObject, which only keeps the source object it was built with, and
 * EventBasedCriticalSection, a re-entrant lock built on a FastAutoResetEvent created with true.
 * Each thread keeps its own nesting depth for each instance, and only the outermost Enter waits on
 * the event while only the matching outermost Leave sets it again.
 */
namespace GaltaVan.Util
{
	using System;

	public class EventObject
	{
		protected object source;
		public EventObject(object source)
		{
			this.source = source;
		}

		public object getSource()
		{
			return source;
		}
	}


	public class EventBasedCriticalSection : ICriticalSection, IDisposable
	{
		private IWaitableEvent eventNoneInside = new FastAutoResetEvent(true);

		/// <summary>
		/// Per-thread depth kept separately for each instance.
		/// </summary>
		private readonly System.Threading.ThreadLocal<ThreadData> instanceThreadData = new System.Threading.ThreadLocal<ThreadData>();

        public void Dispose()
        {
            
        }

		public void Enter()
		{
			ThreadData threadData = instanceThreadData.Value;
			if(threadData == null)
				threadData = instanceThreadData.Value = new ThreadData();

			// Nested Enter calls on the owning thread skip the wait, so that thread cannot block
			// on itself.
			if(threadData.recursionDepth == 0)
				eventNoneInside.WaitOne();
			threadData.recursionDepth++;
		}

		public void Leave()
		{
			ThreadData threadData = instanceThreadData.Value;

			if(threadData == null || threadData.recursionDepth == 0)
				throw new InvalidOperationException("Cannot leave a critical section that has not been entered");
			threadData.recursionDepth--;
			if(threadData.recursionDepth == 0)
				eventNoneInside.Set();
		}

		class ThreadData
		{
			internal int recursionDepth = 0;
		}
	}
}
