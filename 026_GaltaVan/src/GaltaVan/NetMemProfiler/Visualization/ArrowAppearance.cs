/*
 * Holds optional arrow settings: type, outline pen, fill, length and width. A null value means the
 * caller's default applies. Every setter passes through CheckFrozen from CanvasAppearanceBase, so
 * a frozen instance rejects changes. GetArrowData merges the optional values with supplied
 * defaults into an immutable Data object and caches it. The same Data instance comes back as long
 * as the resolved values stay equal.
 */
using System;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public class ArrowAppearance : CanvasAppearanceBase
    {
        private FillAppearance m_arrowFill;
        private PenAppearance m_arrowOutline;
        private CanvasArrowType? m_arrowType;

        private double? m_length;

        private double? m_width;
        private Data m_data;

        /// <summary>
        /// Copy constructor behind Clone. The pen and fill are copied into new objects rather than
        /// shared, so the copy starts unfrozen even when the source is frozen. The cached Data is
        /// not copied; the copy rebuilds it on its first GetArrowData call. A null other yields an
        /// instance with every setting unset.
        /// </summary>
        public ArrowAppearance(ArrowAppearance other)
        {
            if (other != null)
            {
                m_arrowType = other.m_arrowType;
                m_arrowOutline = other.m_arrowOutline != null ? new PenAppearance(other.m_arrowOutline) : null;
                m_arrowFill = other.m_arrowFill != null ? new FillAppearance(other.m_arrowFill) : null;
                m_length = other.m_length;
                m_width = other.m_width;
            }
        }

        public ArrowAppearance(CanvasArrowType? arrowType)
        {
            this.m_arrowType = arrowType;
        }

        public ArrowAppearance(
            CanvasArrowType? arrowType,
            PenAppearance arrowOutline,
            FillAppearance arrowFill,
            double? length,
            double? width)
        {
            this.m_arrowType = arrowType;
            this.m_arrowOutline = arrowOutline;
            this.m_arrowFill = arrowFill;
            this.m_length = length;
            this.m_width = width;
        }

        public ArrowAppearance()
        {
        }

        public override CanvasAppearanceBase Clone()
        {
            return new ArrowAppearance(this);
        }

        /// <summary>
        /// Freezing carries over to the outline pen, so edits to it through this arrow throw after
        /// freezing as well.
        /// </summary>
        protected override void OnFrozen()
        {
            if (m_arrowOutline != null)
                m_arrowOutline.Freeze();
        }

        public CanvasArrowType? ArrowType
        {
            get { return this.m_arrowType; }
            set
            {
                this.CheckFrozen();
                this.m_arrowType = value;
            }
        }

        public PenAppearance ArrowOutline
        {
            get { return this.m_arrowOutline; }
            set
            {
                this.CheckFrozen();
                this.m_arrowOutline = value;
            }
        }

        public FillAppearance ArrowFill
        {
            get { return this.m_arrowFill; }
            set
            {
                this.CheckFrozen();
                this.m_arrowFill = value;
            }
        }

        public double? Length
        {
            get { return this.m_length; }
            set
            {
                this.CheckFrozen();
                this.m_length = value;
            }
        }

        public double? Width
        {
            get { return this.m_width; }
            set
            {
                this.CheckFrozen();
                this.m_width = value;
            }
        }

        /// <summary>
        /// Resolves each unset setting from the matching default. For example, with ArrowType null,
        /// Width 6 and Length null, a call with (Short, 4, 4) yields type Short, width 6 and length
        /// 4.
        /// </summary>
        public Data GetArrowData(CanvasArrowType defaultType, double defaultWidth, double defaultLength)
        {
            CanvasArrowType type = this.m_arrowType ?? defaultType;
            double width = this.m_width ?? defaultWidth;
            double length = this.m_length ?? defaultLength;

            // The cache is reused when all three resolved values match, so repeated calls with the
            // same defaults return the same object. A first call, or any difference in type, width
            // or length, replaces the cache.
            if (m_data == null || m_data.Type != type || m_data.Width != width || m_data.Length != length)
                m_data = new Data(type, width, length);

            return m_data;
        }

        /// <summary>
        /// Immutable snapshot of the resolved arrow values. Its constructor is internal, so code
        /// outside this assembly obtains instances only through GetArrowData.
        /// </summary>
        public class Data
        {
            public readonly double Length;
            public readonly CanvasArrowType Type;
            public readonly double Width;

            internal Data(CanvasArrowType type, double width, double length)
            {
                this.Type = type;
                this.Width = width;
                this.Length = length;
            }
        }
    }
}
