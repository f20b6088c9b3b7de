/*
 * Toolbar strip that lines its children up left to right inside a 2-pixel margin and centres each
 * one vertically in a common row height. It draws a raised 3D border and, depending on AutoResize,
 * resizes itself to fit the children. Toolbar button clicks are forwarded to ToolBarButtonClick
 * subscribers with the original source.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace GaltaVan.UI
{
	public class ToolBarPanel : Control
	{
		AutoResize m_AutoResize = AutoResize.BOTH;
		public ToolBarPanel()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint, false);
			SetStyle(ControlStyles.ContainerControl, true);
			SetStyle(ControlStyles.Selectable, false);
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);

			buttonClickHandler = new ToolBarButtonClickEventHandler(toolBar_buttonClick);
		}

		protected override void OnLayout(LayoutEventArgs le)
		{
			base.OnLayout(le);
			int height = 0;
			// Without vertical auto-size, the row height is the panel height minus both margins;
			// otherwise it is the height of the tallest child.
			if ( ( m_AutoResize & AutoResize.VERTICAL ) == 0 ) 
			{
				height = Height - 2 - 2;
			} 
			else
			{
				for (int i = 0; i < Controls.Count; i++)
				{
					int h = Controls[i].Height;
					if (h > height)
						height = h;
				}
			}
			int left = 2;
			for (int i = 0; i < Controls.Count; i++)
			{
				Control c = Controls[i];
				int h = c.Height;
				// Example: heights 20 and 16 with widths 30 and 24 give row height 20, put the
				// second child at y 4, and leave left at 56; with BOTH, the panel becomes 58 by
				// 24.
				c.Location = new Point(left, 2 + (height - h) / 2);
				left += c.Width;
			}

			if (m_AutoResize == AutoResize.BOTH)
				Size = new Size(left + 2, height + 2 + 2);
			else if (m_AutoResize == AutoResize.VERTICAL)
				Height = height + 2 + 2;
			else if (m_AutoResize == AutoResize.HORIZONTAL)
				Width = left + 2;
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			Graphics g = pe.Graphics;
			// There is no base.OnPaint call, so Paint event handlers are not raised.
			ControlPaint.DrawBorder3D(g, 0, 0, Width, Height, Border3DStyle.RaisedInner);
		}

		public ImageList ImageList
		{
			set
			{
				imageList = value;
			}
		}

		private ToolBarButtonClickEventHandler buttonClick;
		private ToolBarButtonClickEventHandler buttonClickHandler;

		[Description("Occurs when a toolbar button has been clicked.")]
		[Category("Action")]
		public event ToolBarButtonClickEventHandler ToolBarButtonClick
		{
			add
			{
				buttonClick += value;
			}
			remove
			{
				buttonClick -= value;
			}
		}

		private void toolBar_buttonClick(object source, ToolBarButtonClickEventArgs e)
		{
			if (buttonClick != null)
			{
				buttonClick(source, e);
			}
		}

		private ImageList imageList;

		[Category("Behavior")]
		[DefaultValue(AutoResize.BOTH)]
		[Description("Defines how the panel should be resized")]
		public AutoResize AutoResize
		{
			get
			{
				return m_AutoResize;
			}
			set
			{
				// Does not request a layout; the new mode takes effect at the next one.
				m_AutoResize = value;
			}
		}
	}
}
