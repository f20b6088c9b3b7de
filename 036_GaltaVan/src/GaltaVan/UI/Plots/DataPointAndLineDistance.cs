namespace GaltaVan.UI.Plots
{
	/// <summary>
	/// The point of a curve closest to a screen position: the data index it lies at (or the
	/// start index of the line it lies on, with endIndex the line's end; endIndex is -1 for a
	/// data point), its screen distance and its plot coordinates.
	/// </summary>
	public sealed class DataPointAndLineDistance
	{
		public int index;
		public int endIndex;
		public float distance;
		private double x;
		private double y;

		public DataPointAndLineDistance(int index, int endIndex, float distance, double x, double y)
		{
			this.index = index;
			this.endIndex = endIndex;
			this.distance = distance;
			this.x = x;
			this.y = y;
		}

		public DataPointAndLineDistance(int index, float distance, double x, double y)
			: this(index, -1, distance, x, y)
		{
		}

		public double X
		{
			get { return x; }
		}

		public double Y
		{
			get { return y; }
		}
	}
}
