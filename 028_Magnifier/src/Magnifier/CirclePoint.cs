using System;
using System.Windows;

namespace Magnifier
{
	/// <summary>
	/// Maps an angle to a point on a circle with a fixed radius around the origin.
	/// </summary>
	internal sealed class CirclePoint : IPointMapper
	{
		private readonly double radius;

		internal CirclePoint(double radius)
		{
			this.radius = radius;
		}

		internal CirclePoint() : this(1.0)
		{
		}

		public Point MapPoint(double angle)
		{
			// The angle is in radians: 0 maps to (radius, 0), and π/2 maps to (0, radius).
			double x = radius * Math.Cos(angle);
			double y = radius * Math.Sin(angle);
			return new Point(x, y);
		}
	}
}
