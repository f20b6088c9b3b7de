/*
 * Holds eight size values for an axis (left, right, top, bottom, inLow, inHigh and the low and
 * high axis line widths), and ToString lists them. Only code in this assembly can construct it or
 * change its fields.
 */
namespace GaltaVan.UI.Plots
{
    public sealed class ExtraAxisSize
    {
        public override string ToString()
        {
            return "left=" + left + ", right=" + right + ", top=" + top + ", bottom=" + bottom + ", inLow=" + inLow + ", inHigh=" + inHigh
			+ ", lowAxisLineWidth=" + lowAxisLineWidth + ", highAxisLineWidth=" + highAxisLineWidth;
		}
        /// <summary>
        /// Arguments come in left, top, right, bottom order, which differs from the field and
        /// ToString order. The int line widths are stored as floats.
        /// </summary>
        internal ExtraAxisSize( float left, float top, float right, float bottom, float inLow, float inHigh, int lowAxisLineWidth, int highAxisLineWidth )
        {
			this.left = left;
			this.top = top;
			this.right = right;
			this.bottom = bottom;
			this.inLow = inLow;
			this.inHigh = inHigh;
			this.lowAxisLineWidth = lowAxisLineWidth;
			this.highAxisLineWidth = highAxisLineWidth;
		}

        internal ExtraAxisSize()
        {
        }
        internal float left;
        internal float right;
        internal float top;
        internal float bottom;
        internal float inLow;
        internal float inHigh;
        internal float lowAxisLineWidth;
        internal float highAxisLineWidth;
    }
}
