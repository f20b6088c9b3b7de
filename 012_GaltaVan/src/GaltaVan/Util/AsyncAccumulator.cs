using System.Collections.Generic;
using System.Threading;

namespace GaltaVan.Util
{
	/// <summary>
	/// Runs queued callbacks one after another on a thread-pool thread, in the order they were
	/// queued, so that a caller holding a lock never waits for them.
	/// </summary>
	public static class AsyncAccumulator
	{
		private static readonly Queue<WaitCallback> s_queue = new Queue<WaitCallback>();
		private static bool s_running;

		public static void WaitCallback(WaitCallback callback)
		{
			lock (s_queue)
			{
				s_queue.Enqueue(callback);
				if (s_running)
					return;
				s_running = true;
			}
			ThreadPool.UnsafeQueueUserWorkItem(Run, null);
		}

		private static void Run(object state)
		{
			while (true)
			{
				WaitCallback callback;
				lock (s_queue)
				{
					if (s_queue.Count == 0)
					{
						s_running = false;
						return;
					}
					callback = s_queue.Dequeue();
				}
				try
				{
					callback(null);
				}
				catch (System.Exception e)
				{
					Unexpected.exception(e);
				}
			}
		}
	}
}
