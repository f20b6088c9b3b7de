/*
 * Runs a delegate once, a fixed delay after a trigger, and folds triggers that arrive while a call
 * is pending into that one call. Trig, the timer callback and Dispose all lock either a
 * caller-supplied sync root or the DelayCaller itself, and they share the timer and disposed
 * fields under that lock. Once disposed, no further call is started.
 */
using System;
using System.Threading;

namespace GaltaVan.Util
{
	/// <summary>
	/// A class to help call methods at a delay after they have been triggered.
	/// </summary>
	public class DelayCaller : IDisposable 
	{
		/// <summary>
		/// Non-null while a delayed call is pending; the callback clears it, so the next Trig
		/// starts a fresh delay.
		/// </summary>
		TimerEx timer;
		volatile bool disposed;

		Delegate method;
		TimeSpan delayDuration;
		object externalSyncRoot;
		object[] args;

		public DelayCaller(TimeSpan delayDuration, object externalSyncRoot, Delegate method, object[] args) {
			this.method = method;
			this.externalSyncRoot = externalSyncRoot;
			this.delayDuration = delayDuration;
			this.args = args;
		}

		public DelayCaller(TimeSpan delayDuration, object externalSyncRoot, Delegate method) : 
			this(delayDuration, externalSyncRoot, method, null) {}

		public DelayCaller(TimeSpan delayDuration, Delegate method, object[] args) : 
			this(delayDuration, null, method, args)	{}

		public DelayCaller(TimeSpan delayDuration, Delegate method) : 
			this(delayDuration, null, method, null)	{}

		public void Trig() {
			object SyncRoot = externalSyncRoot == null ? this : externalSyncRoot;
			Monitor.Enter(SyncRoot);
			try {
				if (disposed) {
					return;
				}
				// A Trig during a pending call does not restart the delay: with a 500 ms delay,
				// triggers at 0 and 300 ms give one call near 500 ms.
				if (timer == null) {
					// A period of -1 ms makes the timer fire only once.
					timer = new TimerEx(new TimerCallback(timer_Callback), 
						null, 
						delayDuration,
						TimeSpan.FromMilliseconds(-1));
				}
			}
			finally {
				Monitor.Exit(SyncRoot);
			}
		}

		private void timer_Callback(object state) {
			object SyncRoot = externalSyncRoot == null ? this : externalSyncRoot;
			Monitor.Enter(SyncRoot);
			try {
				timer = null;
			}
			finally {
				Monitor.Exit(SyncRoot);
			}

			// With an external sync root, the delegate runs while that lock is held, so it cannot
			// overlap Trig or Dispose on the same root; without one, it runs outside any lock.
			if (externalSyncRoot != null) {
				Monitor.Enter(externalSyncRoot);
				timer = null;
			}
			else {
				lock (this) {
					timer = null;
				}
			}
			try {
				if (!disposed) {
					this.method.DynamicInvoke(this.args);
				}
			}
			finally {
				if (externalSyncRoot != null) {
					Monitor.Exit(externalSyncRoot);
				}
			}
		}

		public void Dispose() {
			object SyncRoot = externalSyncRoot == null ? this : externalSyncRoot;
			Monitor.Enter(SyncRoot);
			try {
				if (!disposed) {
					if (timer != null) {
						timer.Dispose();
						timer = null;
					}
					this.disposed = true;
				}
			}
			finally {
				Monitor.Exit(SyncRoot);
			}
		}

	}
}
