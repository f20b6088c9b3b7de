using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.UI;

namespace ProfilerUi
{
    /// <summary>
    /// Displays a color legend symbol next to a check box.
    /// </summary>
    public class ColorLegendControl : Control
    {
        /// <summary>
        /// The colour array is never null from the setters here; LegendColors replaces null with an
        /// empty array, and an empty array draws no symbol.
        /// </summary>
        private Color[] m_colors = new Color[] { Color.Red };
        /// <summary>
        /// Pixels kept free at the left edge for the symbol; the check box starts after this width.
        /// </summary>
        private int m_symbolWidth = 16;

        /// <summary>
        /// The check-box edit.
        /// </summary>
        protected CheckEdit CheckBox = new CheckEdit();

        /// <summary>
        /// Creates a new ColorLegendControl.
        /// </summary>
        public ColorLegendControl()
        {
            // ResizeRedraw repaints the whole control on resize, so the symbol stays centred
            // vertically when the height changes.
            SetStyle(
                ControlStyles.ResizeRedraw |
                ControlStyles.SupportsTransparentBackColor, true);
            // Default size before any scaling or AutoFitSize; OnResize lays out the check box from
            // it.
            this.Size = new Size( 100, 20 );

            // Click, CheckedChanged and CheckStateChanged of the inner check box are forwarded, so
            // listeners subscribe on this control rather than on the child.
            this.CheckBox.Click += new EventHandler(this.CheckBoxWindow_Click);
            this.CheckBox.CheckedChanged += new EventHandler(this.CheckEdit_CheckedChanged);
            this.CheckBox.CheckStateChanged += new EventHandler(this.CheckEdit_CheckStateChanged);

            // The check box is a child control, so it paints itself; OnPaint draws only the colour
            // symbol.
            Controls.Add(this.CheckBox);
        }

        /// <summary>
        /// Lays out the check box to the right of the legend symbol.
        /// </summary>
        protected void UpdateCheckBoxBounds()
        {
            Size borderSize = SystemInformation.BorderSize;
            // The check box fills the height and spans the width minus the symbol and a border on
            // each side; for example, width 100, border 1 and symbol 16 give x = 17 and width 82.
            this.CheckBox.Bounds = new Rectangle(borderSize.Width + this.m_symbolWidth, 
                0, this.Width - 2 * borderSize.Width - this.m_symbolWidth, this.Height);
        }


        /// <summary>
        /// Gets or sets a value indicating whether the check edit is checked.
        /// </summary>
        [Category("Data")]
        [Description("Indicates whether checkbox is checked")]
        public bool Checked
        {
            // Reads and writes go straight to the check box, so the value and its change events
            // belong to the child.
            get => this.CheckBox.Checked;
            set => this.CheckBox.Checked = value;
        }

        /// <summary>
        /// Scales the control and lays out the check box again.
        /// </summary>
        /// <param name="factor">The horizontal scaling factor.</param>
        /// <param name="specified">The vertical scaling factor.</param>
        protected override void ScaleCore(float factor, float specified)
        {
            base.ScaleCore(factor, specified);
            // After scaling, the width changes but the symbol width does not, so the check box
            // bounds are worked out again.
            this.UpdateCheckBoxBounds();
        }

        #region colorsChanged event

        /// <summary>
        /// Raised when the legend colors are changed.
        /// </summary>
        [Category("Appearance")]
        public event EventHandler ColorsChanged;

        /// <summary>
        /// Raises the <see cref="ColorsChanged"/> event.
        /// </summary>
        /// <param name="e">Data associated with the event.</param>
        protected void OnColorsChanged(EventArgs e)
        {
            if(this.ColorsChanged != null)
                this.ColorsChanged(this, e);
        }

        #endregion

        #region checkedChanged event

        /// <summary>
        /// Raised when the checked value of the check box is changed.
        /// </summary>
        [Category("Action")]
        public event EventHandler CheckedChanged;

        /// <summary>
        /// Raises the <see cref="CheckedChanged"/> event.
        /// </summary>
        /// <param name="e">Data associated with the event.</param>
        protected virtual void OnCheckedChanged(EventArgs e)
        {
            if(this.CheckedChanged != null)
                this.CheckedChanged(this, e);
        }

        #endregion

        #region checkStateChanged event

        /// <summary>
        /// Raised when the check state of the check box is changed.
        /// </summary>
        [Category("Action")]
        public event EventHandler CheckStateChanged;

        /// <summary>
        /// Raises the <see cref="CheckStateChanged"/> event.
        /// </summary>
        /// <param name="e">Data associated with the event.</param>
        protected virtual void OnCheckStateChanged(EventArgs e)
        {
            if(this.CheckStateChanged != null)
                this.CheckStateChanged(this, e);
        }

        #endregion

        #region symbol settings

        /// <summary>
        /// Gets or sets the symbol color for the legend.
        /// </summary>
        [Category("Appearance")]
        [Description("The legend color.")]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public Color LegendColor
        {
            // Reads the first colour only; if LegendColors was set to an empty array, this throws
            // an index exception.
            get => this.m_colors[0];
            set
            {
                // Replaces the whole array with one colour, so an earlier multi-colour legend is
                // dropped.
                this.m_colors = new Color[] { value };
                this.OnColorsChanged(EventArgs.Empty);
                this.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the colors for the legend.
        /// </summary>
        [Category("Appearance")]
        [Description("The legend colors.")]
        public Color[] LegendColors
        {
            get => this.m_colors;
            set
            {
                // Null is stored as an empty array, so OnPaint and the divisions there never see
                // null from this setter.
                if(value == null)
                    this.m_colors = new Color[0];
                else
                    this.m_colors = value;
                this.OnColorsChanged(EventArgs.Empty);
                this.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the symbol's width in pixels.
        /// </summary>
        [Description("Width of the legend symbol in pixels")]
        [Category("Appearance")]
        [DefaultValue(16)]
        public int SymbolWidth
        {
            get => this.m_symbolWidth;
            set
            {
                this.m_symbolWidth = value;
                // The check box starts after the symbol, so its bounds must follow a change in
                // width.
                this.UpdateCheckBoxBounds();
                this.Invalidate();
            }
        }

#endregion

        /// <summary>
        /// Gets or sets the text of the check box.
        /// </summary>
        public override string Text
        {
            // The text lives only on the check box; base Control.Text is not used.
            get => CheckBox.Text;
            set => CheckBox.Text = value;
        }

        /// <summary>
        /// Examines the text and font of the check box and calculates
        /// the preferred size.
        /// </summary>
        public void AutoFitSize()
        {
            Size preferredSize;

            // Measuring needs a Graphics for this control's window, which also creates the handle;
            // it is disposed at the end of the block.
            using (var g = CreateGraphics())
            {
                var textSize = g.MeasureString(this.CheckBox.Text, this.CheckBox.Font);
                // The text size is rounded up so that text is not clipped; for example, 40.2 x
                // 13.1 becomes 41 x 14.
                preferredSize = new Size((int)Math.Ceiling(textSize.Width), (int)Math.Ceiling(textSize.Height));
                Size menuCheckSize = SystemInformation.MenuCheckSize;
                preferredSize.Width += menuCheckSize.Width;
                // The height is at least the system check glyph height, so a small font does not
                // shrink the box below its glyph.
                preferredSize.Height = Math.Max(menuCheckSize.Height, preferredSize.Height);
                this.CheckBox.Size = preferredSize;

            }

            // The control width adds the symbol and two 3D borders to the check box width; for
            // example, 57 + 16 + 2*2 = 77. The height stays equal to the check box height.
            preferredSize.Width = preferredSize.Width + this.m_symbolWidth + 2 * SystemInformation.Border3DSize.Width;
            Size = preferredSize;
        }

        #region General event handling code

        /// <summary>
        /// Invoked when the Control receives input focus.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            // Focus is passed to the check box so that keyboard toggling works when the control is
            // tabbed to.
            this.CheckBox.Focus();
        }

        /// <summary>
        /// The OnPaint method of the Control class.
        /// </summary>
        /// <param name="e">Contains the graphics and clipping region for the paint operation.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            var g = e.Graphics;
            int height = this.Height;

            if(this.m_colors != null)
            {
                // Draw lines
                var xPos = 0f;
                // The symbol width is shared evenly among the colours; for example, 16 px with 3
                // colours gives about 5.33 px each, and rounding the ends lets the segments meet
                // without gaps.
                float currWidth = (float)this.m_symbolWidth/this.m_colors.Length;
                // With an empty array the loop body never runs, so the division by zero above only
                // yields infinity and nothing is drawn.
                for(int iSymbol = 0; iSymbol < this.m_colors.Length; iSymbol++)
                {
                    using(var pen = new Pen(this.m_colors[iSymbol], 3))
                    {
                        // A 3 px line is drawn just above the vertical middle; each segment is one
                        // colour.
                        g.DrawLine(pen, (float)Math.Round(xPos), height/2 - 1,
                            (float)Math.Round(xPos + currWidth), height / 2 - 1);
                    }
                    xPos += currWidth;
                }
            }
        }

        /// <summary>
        /// The OnResize method of the Control class.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // Keeps the check box filling the area to the right of the symbol after any size
            // change.
            this.UpdateCheckBoxBounds();
        }

        private void CheckBoxWindow_Click(object sender, EventArgs e)
        {
            // Raises this control's own Click, so handlers attached to the legend see clicks on
            // the check box.
            this.OnClick(e);
        }

        private void CheckEdit_CheckedChanged(object sender, EventArgs e)
        {
            this.OnCheckedChanged(e);
        }

        private void CheckEdit_CheckStateChanged(object sender, EventArgs e)
        {
            this.OnCheckStateChanged(e);
        }
#endregion
    }
}
