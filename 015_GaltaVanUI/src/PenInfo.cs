/*
 * Caches one Pen built from a colour and a width multiplied by a scale factor. The pen is reused
 * while the scale stays the same. When the scale changes, the old pen is disposed and a new one is
 * built. Setting Color or Width drops the cached pen.
 */
using System.Drawing;

namespace GaltaVan.UI
{
    public class PenInfo
    {
        private double scaleCurrentPen = 0;
        private Pen currentPen = null;

        private float width;
        private System.Drawing.Color color;

        public PenInfo()
        {
        }

        public PenInfo(Color color, float width)
        {
            this.color = color;
            this.width = width;
        }

        public System.Drawing.Color Color
        {
            get { return color; }
            set 
            {
                if (color != value)
                {
					currentPen = null;
                    color = value;
                }
            }
        }

        public float Width
        {
            get { return width; }
            set 
            {
                if (this.Width != value)
                {
					currentPen = null;
                    width = value;
                }
            }
        }

        public Pen getPen(double scale)
        {
            // Returns the cached pen when the scale matches. Otherwise it builds a new one, so a
            // width of 2 at scale 1.5 gives a 3 px pen. The pen remains owned by this object.
            if (currentPen != null && scale == scaleCurrentPen)
                return currentPen;

            if (currentPen != null)
                currentPen.Dispose();

            float w = (float)(width * scale);

			currentPen = new Pen(color,w);
            scaleCurrentPen = scale;
            return currentPen;

        }

        /// <summary>
        /// Only the Y component of the scale is used.
        /// </summary>
        public Pen getPen(ScaleXyD scale)
        {
            return getPen(scale.scaleY);
        }

        public Pen getPen()
        {
            return getPen(1);
        }
    }
}
