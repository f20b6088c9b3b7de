namespace Plots
{
    /// <summary>
    /// Outer edges of an axis plus its inner low and high extents and the widths of the lines at
    /// each end.
    /// </summary>
    public sealed class AxisBounds
    {
        public override string ToString()
        {
            return "left=" + Left + ", right=" + Right + ", top=" + Top + ", bottom=" + Bottom + ", inLow=" + InLow + ", inHigh=" + InHigh
			+ ", lowAxisLineWidth=" + LowAxisLineWidth + ", highAxisLineWidth=" + HighAxisLineWidth;
		}
        internal AxisBounds( float left, float top, float right, float bottom, float inLow, float inHigh, int lowAxisLineWidth, int highAxisLineWidth )
        {
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
			InLow = inLow;
			InHigh = inHigh;
			LowAxisLineWidth = lowAxisLineWidth;
			HighAxisLineWidth = highAxisLineWidth;
		}

        internal AxisBounds()
        {
        }
        internal float Left;
        internal float Right;
        internal float Top;
        internal float Bottom;
        internal float InLow;
        internal float InHigh;
        internal float LowAxisLineWidth;
        internal float HighAxisLineWidth;
    }
}
