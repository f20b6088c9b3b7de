/*
 * Mutable axis-aligned rectangle in double precision, stored as four public edge coordinates that
 * callers may change directly. Width and height are computed as right minus left and bottom minus
 * top.
 */
namespace GaltaVan.Util
{
	/// <summary>
	/// Implements a double version of System.Drawning.Rectangle
	/// </summary>
	public sealed class RectD
	{
		public double left, top, right, bottom;

		public void normalize() {
			// After normalize, left <= right and top <= bottom, so width and height are not
			// negative.
			if (left > right) {
				double tmp = left; left = right; right = tmp;
			}
			if (top > bottom) {
				double tmp = top; top = bottom; bottom = tmp;
			}
		}

		public void move(double x, double y) {
			left += x; top += y; right += x; bottom += y;
		}

		public void move(Point2d pt) {
			move(pt.x, pt.y);
		}

		public double getWidth() {
			return right - left;
		}

		public double getHeight() {
			return bottom - top;
		}

		public bool intersects(RectD r) {
			// Edges that only touch do not count as overlapping: x spans 0..1 and 1..2 give false.
			return 	(r.right  <= left) ||
				(r.bottom <= top)  ||
				(r.left   >= right)  ||
				(r.top    >= bottom) ? false : true;
		}

		public void setBounds(double left, double top, double right, double bottom) {
			this.left = left;
			this.top = top;
			this.right = right;
			this.bottom = bottom;
		}

		public void setBounds(RectD other) {
			left = other.left;
			top = other.top;
			right = other.right;
			bottom = other.bottom;
		}

		public RectD() {}

		public RectD(double left, double top, double right, double bottom) {
			this.left = left;
			this.top = top;
			this.right = right;
			this.bottom = bottom;
		}
	}
}
