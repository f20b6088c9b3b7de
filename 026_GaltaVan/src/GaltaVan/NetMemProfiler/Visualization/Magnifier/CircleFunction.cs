/*
 * Maps an angle in radians to the point at that angle on a circle of the given radius centred on
 * the origin; the parameterless constructor uses radius 1.
 */
namespace GaltaVan.NetMemProfiler.Visualization.Magnifier
{
	using System;
	using System.Windows;

	internal class CircleFunction : IPolarFunction
	{
		private readonly double m_radius;

		internal CircleFunction( double radius )
		{
			m_radius = radius;
		}

		internal CircleFunction() :
				this(1)
		{
		}

			#region IPolarFunction Members

		public Point Evaluate( double angle )
		{
			double x = m_radius * Math.Cos(angle);
			double y = m_radius * Math.Sin(angle);

			return new Point(x, y);
		}

			#endregion IPolarFunction Members
	}
}
