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


	/// <summary>
	/// Recursive lock: each thread keeps its own depth, and only the outermost Enter and Leave
	/// touch the shared auto-reset event.
	/// </summary>
	public class EventBasedCriticalSection : ICriticalSection, IDisposable
	{
		private IWaitableEvent eventNoneInside = new FastAutoResetEvent(true);

		/// <summary>
		/// ThreadStatic gives every thread its own depth; a ThreadData created on one thread is
		/// never seen by another.
		/// </summary>
		[ThreadStatic]
		static ThreadData threadData;

        public void Dispose()
        {
            
        }

		public void Enter()
		{
			ThreadData threadData = EventBasedCriticalSection.threadData;
			if(threadData == null)
				threadData = EventBasedCriticalSection.threadData = new ThreadData();

			if(threadData.recursionDepth == 0)
				eventNoneInside.WaitOne();
			threadData.recursionDepth++;
		}

		public void Leave()
		{
			ThreadData threadData = EventBasedCriticalSection.threadData;

			// Leave without a matching Enter on the same thread throws, so the event cannot be set
			// twice.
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
