/*
 * Auto-reset event that lets a single waiter block on a Monitor wait, and falls back to an
 * AutoResetEvent only when a second waiter arrives. All state changes happen under syncRoot. A
 * signal is stored in isSet only when nobody waits; otherwise it is handed to a waiter. A static
 * timer prints and resets the global wait count every second.
 */
using System;
using System.Threading;

namespace GaltaVan.Util
{
	/// <summary>
	/// An AutoResetEvent that implements the IWaitableEvent interface.
	/// </summary>
	public class FastAutoResetEvent : IWaitableEvent
	{
		private object syncRoot = new object();

		private AutoResetEvent eventSet = new AutoResetEvent(false);

		private bool isSet;

		private bool isSyncWaiting;

		private int nWaiters = 0;

		/// <summary>
		/// Set when a second waiter pulls the first waiter out of its Monitor wait, so that both
		/// continue on eventSet.
		/// </summary>
		private bool wasSyncAborted;

		static private int nWaitsOverall = 0;

		public FastAutoResetEvent(bool initialState)
		{
			this.isSet = initialState;
		}

		public void Set()
		{
			lock( syncRoot )
			{
				if( isSet )
					return;

				if( nWaiters > 0 )
				{
					if( isSyncWaiting )
					{
						isSyncWaiting = false;
						Monitor.Pulse(syncRoot);
					}
					else
					{
						eventSet.Set();
					}
				}
				else
					isSet = true;
			} //lock(syncRoot)
		}

		/// <summary>
		/// The second parameter is ignored. A timeout of 0 only consumes a stored signal, and a
		/// negative timeout waits without limit.
		/// </summary>
		public bool WaitOne(int timeout, bool someCrapWeDontImplement)
		{
			bool res;
			
			lock( syncRoot )
			{
				if( isSet )
				{
					isSet = false;
					return true;
				}
				if( timeout == 0 )
					return false;
						
				nWaiters++;
				if ( nWaiters == 1)
				{
					isSyncWaiting = true;
					wasSyncAborted = false;
					if( timeout >= 0 )
						res = Monitor.Wait(syncRoot, timeout );
					else
						res = Monitor.Wait(syncRoot);

					if( ! wasSyncAborted )
					{
						// Set clears isSyncWaiting when it hands its signal to this waiter,
						// even if the timed wait has already expired.
						res = ! isSyncWaiting;
						isSyncWaiting = false;
						nWaiters--;
						if( nWaiters == 0 )
							isSet = eventSet.WaitOne(0,false);
						return res;
					}
				}
				else
				{
					if ( isSyncWaiting )
					{
						isSyncWaiting = false;
						wasSyncAborted = true;
						Monitor.Pulse(syncRoot);
					}
				}
			} // lock(syncRoot)

			if( timeout >= 0 )
				res = eventSet.WaitOne(timeout, false);
			else
				res = eventSet.WaitOne();

			lock( syncRoot )
			{
				nWaitsOverall++;
				nWaiters--;
				if( nWaiters == 0 )
				{
					isSet = eventSet.WaitOne(0,false);
				}
			}
			return res;
		}

		public bool WaitOne()
		{
			return WaitOne(-1, false);
		}

		private static void timer_Tick(object sender, EventArgs e)
		{
			Console.WriteLine("nWaits: " + nWaitsOverall );
			nWaitsOverall = 0;
		}

		static FastAutoResetEvent()
		{
			VanillaTimer timer = new VanillaTimer(new EventHandler(timer_Tick), 1000);
			timer.Enabled = true;
		}
	}
}
