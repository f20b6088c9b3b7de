namespace GaltaVan.Util
{
	/// <summary>
	/// Implements an integer rectangle given by its edges, like <see cref="RectD"/>.
	/// </summary>
	public sealed class Rect
	{
		/// <summary>
		/// Top is the smaller y when the rectangle is built from ordered points.
		/// </summary>
		public int left, top, right, bottom;

		public void setBounds(int left, int top, int right, int bottom) {
			this.left = left;
			this.top = top;
			this.right = right;
			this.bottom = bottom;
		}

		public void setBounds(Rect other) {
			left = other.left;
			top = other.top;
			right = other.right;
			bottom = other.bottom;
		}

		public Rect() {}

		public Rect(int left, int top, int right, int bottom) {
			this.left = left;
			this.top = top;
			this.right = right;
			this.bottom = bottom;
		}
	}
}
