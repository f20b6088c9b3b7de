/*
 * Describes a pen by an optional colour and two optional width parts: one used as is, and one
 * multiplied by a caller-supplied pixel factor. GetWidth combines the two parts into the effective
 * width. The shared Empty instance has nothing set and is frozen. Equality and hashing consider
 * only the colour and Width.
 */
using System;
using System.Drawing;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public class PenAppearance : CanvasAppearanceBase, IEquatable<PenAppearance>
    {
        public static readonly PenAppearance Empty;
        private Color? m_color;

        private double? m_pixelWidth;

        private double? m_width;

        /// <summary>
        /// Empty is frozen during type initialisation, so the shared instance cannot be altered
        /// through its setters.
        /// </summary>
        static PenAppearance()
        {
            Empty = new PenAppearance();
            Empty.Freeze();
        }

        public PenAppearance(PenAppearance other)
        {
            if (other != null)
            {
                m_color = other.m_color;
                m_width = other.m_width;
                m_pixelWidth = other.m_pixelWidth;
            }
        }

        public PenAppearance(Color? color, double? width, double? pixelWidth)
        {
            this.m_color = color;
            this.m_width = width;
            this.m_pixelWidth = pixelWidth;
        }

        public PenAppearance(Color? color, double? width)
        {
            this.m_color = color;
            this.m_width = width;
        }

        public PenAppearance(Color? color)
        {
            this.m_color = color;
        }

        public PenAppearance()
        {
        }

        public Color? Color
        {
            get { return this.m_color; }
            set
            {
                this.CheckFrozen();
                this.m_color = value;
            }
        }

        public double? Width
        {
            get { return this.m_width; }
            set
            {
                this.CheckFrozen(); this.m_width = value;
            }
        }

        public double? PixelWidth
        {
            get { return this.m_pixelWidth; }
            set
            {
                this.CheckFrozen();
                this.m_pixelWidth = value;
            }
        }

        /// <summary>
        /// Adds whichever parts are set: Width alone, PixelWidth × pixelFactor alone, or their sum.
        /// The result is null only when neither part is set. Example: Width 1, PixelWidth 2 and
        /// factor 0.5 give 1 + 2 × 0.5 = 2.
        /// </summary>
        public double? GetWidth(double pixelFactor)
        {
            if (this.m_width.HasValue)
            {
                if ( this.m_pixelWidth.HasValue )
                    return this.m_width + this.m_pixelWidth * pixelFactor;
                else
                    return this.m_width;
            }
            else if ( this.m_pixelWidth.HasValue )
                return this.m_pixelWidth * pixelFactor;
            else
                return null;
        }

        public override CanvasAppearanceBase Clone()
        {
            // Builds the copy from the three values directly, with the same result as the copy
            // constructor. The clone starts unfrozen.
            return new PenAppearance(m_color, m_width, m_pixelWidth);
        }

        public bool Equals(PenAppearance other)
        {
            if (other != null)
            {
                // PixelWidth is not compared, so pens that differ only in pixel width are equal.
                if (other.m_color == this.m_color && other.m_width == this.m_width)
                    return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Uses the same two fields as Equals, keeping equal pens on equal hashes. An unset
            // colour and an unset width each add 0.
            return m_color.GetHashCode() + m_width.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PenAppearance);
        }
    }
}
