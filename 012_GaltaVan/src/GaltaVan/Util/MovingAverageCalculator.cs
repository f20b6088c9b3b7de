using System;
using System.Collections.Generic;

namespace GaltaVan.Util
{
	/// <summary>
	/// Average rate of y over the last part of x, e.g. bytes per second over the last 10 seconds:
	/// AddDelta(x, dy) adds dy at position x (x must not decrease), and AverageY is the sum of the
	/// deltas after the first point in the window divided by the x span of the window.
	/// </summary>
	internal class MovingAverageCalculator
	{
		private readonly double windowSize;

		private readonly LinkedList<KeyValuePair<double, double>> points = new LinkedList<KeyValuePair<double, double>>();

		private double windowSum;

		internal MovingAverageCalculator(double windowSize)
		{
			this.windowSize = windowSize;
		}

		internal void AddDelta(double x, double deltaY)
		{
			lock (this.points)
			{
				this.points.AddLast(new KeyValuePair<double, double>(x, deltaY));
				this.windowSum += deltaY;
				// The oldest point stays as the window start as long as the next one is still
				// inside the window.
				while (this.points.Count > 2 && x - this.points.First.Next.Value.Key >= this.windowSize)
				{
					this.windowSum -= this.points.First.Value.Value;
					this.points.RemoveFirst();
				}
			}
		}

		/// <summary>
		/// NaN until the points span some x.
		/// </summary>
		internal double AverageY
		{
			get
			{
				lock (this.points)
				{
					if (this.points.Count < 2)
						return double.NaN;
					double span = this.points.Last.Value.Key - this.points.First.Value.Key;
					if (span <= 0)
						return double.NaN;
					return (this.windowSum - this.points.First.Value.Value) / span;
				}
			}
		}

		internal void Reset()
		{
			lock (this.points)
			{
				this.points.Clear();
				this.windowSum = 0;
			}
		}
	}
}
