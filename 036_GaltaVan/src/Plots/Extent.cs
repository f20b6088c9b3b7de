/*
 * Stores a rectangle as minimum and maximum X and Y plus an explicit empty flag; the constructor
 * does not check that minimum is below maximum.
 */
namespace Plots
{

	public sealed class Extent
	{
		public double MinX;
		public double MinY;
		public double MaxX;
		public double MaxY;
		public bool IsEmpty;
		public Extent(double minX, double minY, double maxX, double maxY, bool isEmpty)
		{
			this.MinX = minX;
			this.MinY = minY;
			this.MaxX = maxX;
			this.MaxY = maxY;
			this.IsEmpty = isEmpty;
		}

		public Extent()
		{
		}
	}
}
