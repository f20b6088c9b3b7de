using System;
using System.Threading;

namespace GaltaVan.Util
{
	/// <summary>
	/// A timer that raises Tick on a thread-pool thread every Interval milliseconds while Enabled.
	/// Ticks do not overlap; when SyncRootObject is set, each tick runs under its lock.
	/// </summary>
	public sealed class VanillaTimer : IDisposable
	{
		private readonly object syncRoot = new object();
		private readonly EventHandler tick;
		private readonly int interval;
		private Timer timer;
		private bool enabled;
		private bool inTick;

		public VanillaTimer()
		{
		}

		public VanillaTimer(EventHandler tick, int interval)
		{
			this.tick = tick;
			this.interval = interval;
		}

		public VanillaTimer(EventHandler tick, TimeSpan interval)
			: this(tick, (int)interval.TotalMilliseconds)
		{
		}

		public object SyncRootObject { get; set; }

		public bool Enabled
		{
			get { return enabled; }
			set
			{
				lock (syncRoot)
				{
					if (value == enabled)
						return;
					enabled = value;
					if (value)
						timer = new Timer(OnTimer, null, interval, interval);
					else
					{
						timer.Dispose();
						timer = null;
					}
				}
			}
		}

		private void OnTimer(object state)
		{
			lock (syncRoot)
			{
				if (!enabled || inTick)
					return;
				inTick = true;
			}
			try
			{
				object root = SyncRootObject;
				if (root != null)
				{
					lock (root)
						tick?.Invoke(this, EventArgs.Empty);
				}
				else
					tick?.Invoke(this, EventArgs.Empty);
			}
			finally
			{
				lock (syncRoot)
					inTick = false;
			}
		}

		public void Dispose()
		{
			Enabled = false;
		}
	}
}
