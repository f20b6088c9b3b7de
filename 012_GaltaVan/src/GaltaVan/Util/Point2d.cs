namespace GaltaVan.Util
{
	/// <summary>
	/// A maths based 2d cartesian point with double coordinates, which can be negative.
	/// </summary>
	public class Point2d {
		/// <summary>
		/// Fields are public and mutable, so callers share state unless they copy with the copying
		/// constructor.
		/// </summary>
		public double x, y;

		/// <summary>
		/// Sets the location of this point.
		/// </summary>
		/// <param name="x">The new x-coordinate of the point.</param>
		/// <param name="y">The new y-coordinate of the point.</param>
		public void setLocation(double x, double y) {
			this.x = x;
			this.y = y;
		}

		/// <summary>
		/// Copies the coordinates, so later changes to other do not affect this point.
		/// </summary>
		public void setLocation(Point2d other) {
			this.x = other.x;
			this.y = other.y;
		}

		public Point2d() {
		}

		public Point2d(double x, double y) {
			this.x = x;
			this.y = y;
		}

		public Point2d(Point2d other) {
			x = other.x;
			y = other.y;
		}
	}
}
