using System;

namespace GaltaVan.Util
{
	/// <summary>
	/// Range of double values.
	/// </summary>
	[Serializable()]
	public struct DoubleRange
	{
		private DoubleEx low;
		private DoubleEx high;

		/// <summary>
		/// Creates a new DoubleRange.
		/// </summary>
		/// <param name="low">Lower end of range.</param>
		/// <param name="high">Upper end of range.</param>
		public DoubleRange(double low, double high)
		{
			// The casts give both endpoints a value, so this constructor always builds a range
			// bounded at both ends.
			this.low = (DoubleEx)low;
			this.high = (DoubleEx)high;
		}

		/// <summary>
		/// Creates a new DoubleRange.
		/// </summary>
		/// <param name="low">Lower end of range; invalid value indicates no lower limit.</param>
		/// <param name="high">Upper end of range; invalid value indicates no upper limit.</param>
		public DoubleRange(DoubleEx low, DoubleEx high)
		{
			this.low = low;
			this.high = high;
		}

		/// <summary>
		/// Gets the lower end of the range. If invalid, there is no lower bound.
		/// </summary>
		public DoubleEx Low
		{
			get { return low; }
		}

		/// <summary>
		/// Gets the upper end of the range. If invalid, there is no upper bound.
		/// </summary>
		public DoubleEx High
		{
			get { return high; }
		}

		/// <summary>
		/// Tests if the specified value lies within the range.
		/// </summary>
		/// <param name="value">Value to test.</param>
		/// <returns>True if the value lies within the range.</returns>
		public bool Contains(double value)
		{
			// An endpoint without a value imposes no limit, so a range with neither bound contains
			// every value. The bounds are inclusive: with low 1 and high 5, both 1 and 5 are
			// contained.
			if (low.HasValue && value < low.Value)
				return false;
			if (high.HasValue && value > high.Value)
				return false;

			return true;
		}
	}
}
