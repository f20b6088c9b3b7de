namespace GaltaVan.UI.Plots
{
	/// <summary>
	/// The room an axis needs outside the plot part area on each side, how far it reaches into the
	/// area at its low and high lines, and the widths of those two lines.
	/// </summary>
	public sealed class ExtraAxisSize
	{
		public float left;
		public float right;
		public float top;
		public float bottom;
		public float inLow;
		public float inHigh;
		public float lowAxisLineWidth;
		public float highAxisLineWidth;

		public override string ToString()
		{
			return "left=" + left + ", right=" + right + ", top=" + top + ", bottom=" + bottom + ", inLow=" + inLow + ", inHigh=" + inHigh
				+ ", lowAxisLineWidth=" + lowAxisLineWidth + ", highAxisLineWidth=" + highAxisLineWidth;
		}
	}
}
