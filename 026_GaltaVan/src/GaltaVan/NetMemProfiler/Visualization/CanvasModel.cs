/*
 * Style holders for groups, nodes and edges on the canvas. Each class copies itself through a copy
 * constructor, which Clone calls. Every setter calls CheckFrozen from CanvasAppearanceBase before
 * storing. When one of them is frozen, OnFrozen passes the freeze on to each non-null
 * sub-appearance (fill, pens, text, line), so a frozen appearance also freezes the pieces it
 * references. Copies share those pieces by reference rather than duplicating them.
 */
using System;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public class GroupAppearance : CanvasAppearanceBase
    {
        public GroupAppearance()
        {
        }

        /// <summary>
        /// A null source yields an empty appearance with every member unset. Only references are
        /// copied, so the copy and the source point at the same fill and outline objects, and
        /// freezing either one freezes those shared objects for both.
        /// </summary>
        public GroupAppearance(GroupAppearance other)
        {
            if (other != null)
            {
                m_fill = other.m_fill;
                m_outline = other.m_outline;
            }
        }

        /// <summary>
        /// Returns the base type, so callers can clone without knowing the concrete appearance.
        /// </summary>
        public override CanvasAppearanceBase Clone()
        {
            return new GroupAppearance(this);
        }

        private FillAppearance m_fill;
        private PenAppearance m_outline;

        public FillAppearance Fill
        {
            get { return m_fill; }
            set
            {
                // CheckFrozen runs before the field changes, so whatever the base enforces for
                // frozen objects applies while the old value is still in place.
                CheckFrozen();
                m_fill = value;
            }
        }

        public PenAppearance Outline
        {
            get { return m_outline; }
            set
            {
                CheckFrozen();
                m_outline = value;
            }
        }

        /// <summary>
        /// Null members are skipped, so an appearance without fill or outline can still be frozen.
        /// </summary>
        protected override void OnFrozen()
        {
            if (m_fill != null)
            {
                m_fill.Freeze();
            }
            if (m_outline != null)
            {
                m_outline.Freeze();
            }
        }
    }

    public class NodeAppearance : CanvasAppearanceBase
    {
        public NodeAppearance()
        {
        }

        /// <summary>
        /// Copies all seven fields, including both pens and the margins. A null source leaves the
        /// defaults: no shape type, null appearances and zero margins.
        /// </summary>
        public NodeAppearance(NodeAppearance other)
        {
            if (other != null)
            {
                m_type = other.m_type;
                m_fill = other.m_fill;
                m_outline = other.m_outline;
                m_textAppearance = other.m_textAppearance;
                m_horizontalCollapseMargin = other.m_horizontalCollapseMargin;
                m_verticalCollapseMargin = other.m_verticalCollapseMargin;
                m_fullOutline=other.m_fullOutline;
            }
        }

        public override CanvasAppearanceBase Clone()
        {
            return new NodeAppearance(this);
        }

        /// <summary>
        /// Nullable, so "no shape type" can be told apart from every chosen type.
        /// </summary>
        private CanvasShapeType? m_type;
        private FillAppearance m_fill;
        private PenAppearance m_outline;
        private TextAppearance m_textAppearance;
        private double m_verticalCollapseMargin;
        private double m_horizontalCollapseMargin;
        /// <summary>
        /// A second pen, kept apart from Outline; it is copied and frozen along with the others.
        /// </summary>
        private PenAppearance m_fullOutline;

        public CanvasShapeType? Type
        {
            get { return m_type; }
            set
            {
                CheckFrozen();
                m_type = value;
            }
        }

        public FillAppearance Fill
        {
            get { return m_fill; }
            set
            {
                CheckFrozen();
                m_fill = value;
            }
        }

        public PenAppearance FullOutline
        {
            get { return m_fullOutline; }
            set
            {
                CheckFrozen();
                m_fullOutline = value;
            }
        }

        public PenAppearance Outline
        {
            get { return m_outline; }
            set
            {
                CheckFrozen();
                m_outline = value;
            }
        }


        public TextAppearance TextAppearance
        {
            get { return m_textAppearance; }
            set
            {
                CheckFrozen();
                m_textAppearance = value;
            }
        }

        public double VerticalCollapseMargin
        {
            get { return m_verticalCollapseMargin; }
            set
            {
                CheckFrozen();
                m_verticalCollapseMargin = value;
            }
        }

        public double HorizontalCollapseMargin
        {
            get { return m_horizontalCollapseMargin; }
            set
            {
                CheckFrozen();
                m_horizontalCollapseMargin = value;
            }
        }

        /// <summary>
        /// Covers all four reference members. The shape type and the two margins are values and
        /// need no freezing.
        /// </summary>
        protected override void OnFrozen()
        {
            if (m_fill != null)
            {
                m_fill.Freeze();
            }
            if (m_outline != null)
            {
                m_outline.Freeze();
            }
            if (m_textAppearance != null)
            {
                m_textAppearance.Freeze();
            }
            if (m_fullOutline!=null)
            {
                m_fullOutline.Freeze();
            }
        }
    }
    
    public class EdgeAppearance : CanvasAppearanceBase
    {
        /// <summary>
        /// Sets only the line; TextAppearance stays null until assigned.
        /// </summary>
        public EdgeAppearance(LineAppearance line)
        {
            m_line = line;
        }

        /// <summary>
        /// A null source gives the same result as the parameterless constructor.
        /// </summary>
        public EdgeAppearance(EdgeAppearance other)
        {
            if (other != null)
            {
                m_line = other.m_line;
                m_textAppearance = other.m_textAppearance;
            }
        }

        public EdgeAppearance()
        {
        }

        public override CanvasAppearanceBase Clone()
        {
            return new EdgeAppearance(this);
        }

        private LineAppearance m_line;
        private TextAppearance m_textAppearance;

        public LineAppearance Line
        {
            get { return m_line; }
            set
            {
                CheckFrozen();
                m_line = value;
            }
        }

        public TextAppearance TextAppearance
        {
            get { return m_textAppearance; }
            set
            {
                CheckFrozen();
                m_textAppearance = value;
            }
        }

        protected override void OnFrozen()
        {
            if (m_line != null)
            {
                m_line.Freeze();
            }
            if (m_textAppearance != null)
            {
                m_textAppearance.Freeze();
            }
        }
    }
}
