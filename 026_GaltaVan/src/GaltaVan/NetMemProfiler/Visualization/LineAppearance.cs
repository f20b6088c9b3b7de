/*
 * Groups the settings for drawing a line: a stroke pen, a separate colour, a width, and optional
 * appearances for arrows at the source and target ends. The copy constructor deep-copies the
 * nested appearances. Freezing the line also freezes the stroke and both arrows.
 */
using System.Drawing;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public class LineAppearance : CanvasAppearanceBase
    {
        private Color? m_color;

        private PenAppearance m_stroke;

        private ArrowAppearance m_sourceArrow;

        private ArrowAppearance m_targetArrow;

        private double? m_width;

        /// <summary>
        /// Copy constructor behind Clone. The stroke and arrows are copied into new objects, so the
        /// clone is editable even when the source is frozen. A null other leaves everything unset.
        /// </summary>
        public LineAppearance(LineAppearance other)
        {
            if (other != null)
            {
                m_stroke = other.m_stroke != null ? new PenAppearance(other.m_stroke) : null;
                m_color = other.m_color;
                m_width = other.m_width;
                m_sourceArrow = other.m_sourceArrow != null ? new ArrowAppearance(other.m_sourceArrow) : null;
                m_targetArrow = other.m_targetArrow != null ? new ArrowAppearance(other.m_targetArrow) : null;
            }
        }

        public LineAppearance(PenAppearance stroke) : this(stroke, null, null)
        {
        }

        /// <summary>
        /// stroke must not be null, because its Color seeds the line's own Color. Width is not
        /// taken from the stroke and stays null.
        /// </summary>
        public LineAppearance(PenAppearance stroke, ArrowAppearance sourceArrow, ArrowAppearance targetArrow)
        {
            // The property setters are safe to use here: CheckFrozen cannot throw on a new
            // instance, which is never frozen.
            this.Stroke = stroke;
            this.SourceArrow = sourceArrow;
            this.TargetArrow = targetArrow;

            this.m_color = stroke.Color;
        }

        public override CanvasAppearanceBase Clone()
        {
            return new LineAppearance(this);
        }

        /// <summary>
        /// Nested appearances are frozen along with the line, so edits through Stroke, SourceArrow
        /// or TargetArrow throw after freezing.
        /// </summary>
        protected override void OnFrozen()
        {
            if (m_stroke != null)
                m_stroke.Freeze();
            if (m_sourceArrow != null)
                m_sourceArrow.Freeze();
            if (m_targetArrow != null)
                m_targetArrow.Freeze();
        }

        public PenAppearance Stroke
        {
            get { return this.m_stroke; }
            set
            {
                this.CheckFrozen();
                this.m_stroke = value;
            }
        }

        /// <summary>
        /// Separate from Stroke.Color after construction; changing one leaves the other as it was.
        /// </summary>
        public Color? Color
        {
            get { return this.m_color; }
            set
            {
                this.CheckFrozen();
                this.m_color = value;
            }
        }

        public ArrowAppearance SourceArrow
        {
            get { return this.m_sourceArrow; }
            set
            {
                this.CheckFrozen();
                this.m_sourceArrow = value;
            }
        }

        public ArrowAppearance TargetArrow
        {
            get { return this.m_targetArrow; }
            set
            {
                this.CheckFrozen();
                this.m_targetArrow = value;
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
    }
}
