/*
 * A container control that hands the arrangement of its child controls to a FlowLayout set up with
 * zero gaps and centred vertical alignment. When Divider is on, it also paints a one-pixel dark
 * line along its top edge. Divider keeps the line and the layout's top margin in step, then
 * invalidates the control so it repaints.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using GaltaVan.UI.Layouts;

namespace GaltaVan.UI
{
	/// <summary>
	/// Container control to be used in bar containers 
	/// </summary>
	public class ToolBarContainer : System.Windows.Forms.Control
	{
        private FlowLayout flowLayout = new FlowLayout();
        private bool m_Divider = true;

		public ToolBarContainer()
		{
			SetStyle(System.Windows.Forms.ControlStyles.ContainerControl, true);

			flowLayout.Target = this;
            flowLayout.BottomMargin = 0;
            // The top margin of 1 matches the default Divider value of true, so children start
            // below the line.
            flowLayout.TopMargin = 1;
            flowLayout.HorizontalMargin = 0;
            flowLayout.VerticalGap= 0;
            flowLayout.HorizontalGap = 0;
            flowLayout.VerticalAlignment = VerticalAlignment.Center;
            flowLayout.AutoResizeTarget = AutoResize.VERTICAL;
		}

        [Category("Appearance")]
        [Description("Specifies whether the ToolbarContainer control displays a visual divider to distinguish it from adjacent controls.")]
        [DefaultValue(true)]
        public bool Divider
        {
            get
            {
                return m_Divider;
            }
            set
            {
                m_Divider = value;
                // Dropping the margin to 0 lets children use the row the line would occupy.
                flowLayout.TopMargin = m_Divider ? 1 : 0;
                Invalidate();
            }
        }

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
        {
            if (m_Divider)
            {
                Graphics graphics = pe.Graphics;
                // The line runs along y 0 across the full width, inside the one-pixel top margin.
                graphics.DrawLine(SystemPens.ControlDark, 0, 0, this.Width, 0);
            }
		}
	}
}
