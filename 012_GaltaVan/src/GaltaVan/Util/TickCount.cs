using System;

namespace GaltaVan.Util
{
	/// <summary>
	/// A reading of the system tick counter (milliseconds since start, wrapping after about 49 days).
	/// The difference of two readings is right as long as they lie less than 24 days apart.
	/// </summary>
	[Serializable()]
	public struct TickCount
	{
		private readonly int ticks;

		private TickCount(int ticks)
		{
			this.ticks = ticks;
		}

		public static TickCount Now
		{
			get { return new TickCount(Environment.TickCount); }
		}

		public static TimeSpan operator -(TickCount a, TickCount b)
		{
			return TimeSpan.FromMilliseconds(unchecked(a.ticks - b.ticks));
		}
	}
}
