using System;
using System.Threading;

namespace GaltaVan.Util
{
	/// <summary>
	/// Signals waiting threads; with autoReset (the default) each wait that returns consumes the
	/// signal unless SetLasting was used.
	/// </summary>
	public class EventSemaphore
	{
		private bool isSet = false;
		private bool lastingSet = false;
		private bool autoReset = true;    

		public EventSemaphore()
		{}

		public EventSemaphore(bool autoReset)
		{
			this.autoReset = autoReset;
		}

		/// <summary>
		/// Sets the event signal to true. This allows one waiting thread to continue.
		/// </summary>
		public void Set() {
			lock(this) {
				isSet = true;
				Monitor.Pulse(this);
			}
		}

		/// <summary>
		/// Sets the event signal to true and wakes all waiting threads.
		/// The signal stays set, regardless of the auto reset policy,
		/// until the clear method is called.
		/// </summary>
		public void SetLasting()
		{
			lock (this)
			{
				isSet = true;
				lastingSet = true;
				Monitor.PulseAll(this);
			}
		}

		/// <summary>
		/// Clears the semaphore to false. All subsequent calls to the await methods will
		/// wait until Set has been called again.
		/// </summary>
		public void clear()
		{
			lock (this)
			{
				lastingSet = false;
				isSet = false;
			}
		}

		/// <summary>
		/// Wait until the Set method is called.
		/// </summary>
		public void await()
		{
			lock (this)
			{
				while(!isSet)
				{
					// Rechecks isSet after every wakeup, so only an actual signal ends the wait.
					Monitor.Wait(this);
				}

				if (autoReset && !lastingSet)
				{
					isSet = false;
				}
			}
		}

		/// <summary>
		/// Wait until the Set method is called, or the timeout has expired.
		/// </summary>
		/// <param name="timeout">Length of time to wait, in millisecond intervals</param>
		/// <returns>True if the semaphore was set. False if the timeout has expired.</returns>
		public bool await(long timeout)
		{
			lock (this)
			{
				bool result = true;
				int start = Environment.TickCount;
				while(!isSet)
				{
					// Another await may take the signal before this one wakes; then the rest of the
					// timeout is waited again. Only an expired timeout returns false.
					long left = timeout - (Environment.TickCount - start);
					if(timeout >= 0 && left <= 0)
					{
						result = false;
						break;
					}
					// A timeout above int.MaxValue milliseconds does not fit the int cast.
					Monitor.Wait(this, (int) (timeout < 0 ? timeout : left));
				}
				if (autoReset && !lastingSet)
				{
					isSet = false;
				}
				return result;
			}
		}

		/// <summary>
		/// Returns the IsSet property. 
		/// </summary>
		public bool IsSet
		{
			get
			{
				lock (this)
				{
					return this.isSet;
				}
			}
		}
	}
}
