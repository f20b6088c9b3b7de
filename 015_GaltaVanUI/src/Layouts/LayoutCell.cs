#region Using directives

using System;
using System.Windows.Forms;

#endregion

namespace GaltaVan.UI.Layouts
{
    /// <summary>
    /// A cell in a TabPageLayout.
    /// Cells can be specified as instances of this class to specify
    /// advanced layout parameters.
    /// </summary>
    /// <remarks>
    /// At the moment, only an advance version of TableLayout makes use of the LayoutCell,
    /// to specify column span. In the future, other layouts may add more layout properties
    /// specified through LayoutCell.
    /// </remarks>
    public sealed class LayoutCell : IDisposable
    {
        /// <summary>
        /// Gap put on the right margin of a zero-span cell; the shown constructors only apply it
        /// when columnSpan is 0.
        /// </summary>
        static readonly int DefaultGap = AutoLayoutGuidelines.DefaultHorizontalControlGap;

        /// <summary>
        /// 0 marks the end of a row rather than a width; values above 1 span several columns.
        /// </summary>
        private int columnSpan;
        private float fillFactor;
        private Control control;

        /// <summary>
        /// Margins is a struct, so every cell holds its own copy and starts with all four sides at
        /// 0.
        /// </summary>
        private Margins margins;
        
        private bool hasVertAlignment; 
        private VerticalAlignment vertAlignment;
        
        private bool hasHorzAlignment;
        private HorizontalAlignment horzAlignment;

        /// <summary>
        /// Initializes a new instance of LayoutCell
        /// </summary>
        public LayoutCell(Control control)
        {
            this.control = control;
            this.columnSpan = 1;
        }

        /// <summary>
        /// Initializes a new instance of LayoutCell where a fill factor is specified.
        /// </summary>
        public LayoutCell(Control control, float fillFactor)
        {
            this.control = control;
            this.fillFactor = fillFactor;
            this.columnSpan = 1;
        }


        /// <summary>
        /// Initializes a new instance of LayoutCell where column span and fill factor is specified.
        /// </summary>
        public LayoutCell(Control control, int columnSpan, float fillFactor)
        {
            this.control = control;
            this.columnSpan = columnSpan;
            this.fillFactor = fillFactor;

            // A zero span ends the row, so the cell gets a default right gap; the constructor that
            // takes explicit margins skips this and keeps what it was given.
            if(columnSpan == 0)
                margins.Right = DefaultGap;
        }

        /// <summary>
        /// Uses the given margins as they are, even when columnSpan is 0.
        /// </summary>
        public LayoutCell(Control control, int columnSpan, float fillFactor, Margins margins)
        {
            this.control = control;
            this.columnSpan = columnSpan;
            this.fillFactor = fillFactor;
            this.margins = margins;
        }

        /// <summary>
        /// Leaves the fill factor at 0 and the margins at 0.
        /// </summary>
        public LayoutCell(Control control, int columnSpan)
        {
            this.control = control;
            this.columnSpan = columnSpan;
        }

        /// <summary>
        /// The Has flags decide whether the alignment values are used; an alignment passed with its
        /// flag false is still stored.
        /// </summary>
        public LayoutCell(Control control, int columnSpan, float fillFactor, bool hasHorizAlignment, HorizontalAlignment horzAlignment, 
            bool hasVertAlignment, VerticalAlignment vertAlignment)
        {
            this.control = control;
            this.columnSpan = columnSpan;
            this.fillFactor = fillFactor;

            this.hasHorzAlignment = hasHorizAlignment;
            this.horzAlignment = horzAlignment;
            this.hasVertAlignment = hasVertAlignment;
            this.vertAlignment = vertAlignment;

            if(columnSpan == 0)
                margins.Right = DefaultGap;
        }

        /// <summary>
        /// Gets the control in this cell
        /// </summary>
        public Control Control
        {
            get { return control; }
        }

        /// <summary>
        /// Gets the fill factor of this cell.
        /// </summary>
        public float FillFactor
        {
            get { return fillFactor; }
        }

        /// <summary>
        /// Gets the number of columns this cell spans.
        /// If this is 0, it indicates that the previous cell is located in the last cell of the row.
        /// </summary>
        public int ColumnSpan
        {
            get { return columnSpan; }
        }

        public bool HasHorizontalAligment
        {
            get { return hasHorzAlignment; }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return horzAlignment; }
        }

        public bool HasVerticalAligment
        {
            get { return hasVertAlignment; }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return vertAlignment; }
        }

        public Margins Margins
        {
            get { return margins; }
        }

        /// <summary>
        /// The cell owns its control: disposing the cell disposes the control, so the control must
        /// not be disposed or reused elsewhere afterwards.
        /// </summary>
        public void Dispose()
        {
            if(control != null)
            {
                control.Dispose();
            }
        }
    }
}
