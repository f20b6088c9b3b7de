using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace GaltaVan.UI
{
	/// <summary>
	/// A control that draws one of the window borders of <see cref="ControlBorderStyle"/>; the
	/// border is given to the window through its creation styles, so the client area lies inside it.
	/// </summary>
	public class BorderedControl : Control
	{
		private const int WS_BORDER = 0x00800000;
		private const int WS_DLGFRAME = 0x00400000;
		private const int WS_EX_CLIENTEDGE = 0x00000200;
		private const int WS_EX_STATICEDGE = 0x00020000;
		private const int WS_EX_WINDOWEDGE = 0x00000100;

		private ControlBorderStyle borderStyle = ControlBorderStyle.None;

		[DefaultValue(ControlBorderStyle.None)]
		public ControlBorderStyle BorderStyle
		{
			get { return borderStyle; }
			set
			{
				if (borderStyle == value)
					return;
				borderStyle = value;
				if (IsHandleCreated)
					RecreateHandle();
			}
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				cp.Style &= ~(WS_BORDER | WS_DLGFRAME);
				cp.ExStyle &= ~(WS_EX_CLIENTEDGE | WS_EX_STATICEDGE | WS_EX_WINDOWEDGE);
				switch (borderStyle)
				{
					case ControlBorderStyle.Single:
						cp.Style |= WS_BORDER;
						break;
					case ControlBorderStyle.SunkenSingle:
						cp.ExStyle |= WS_EX_STATICEDGE;
						break;
					case ControlBorderStyle.Raised:
						cp.Style |= WS_DLGFRAME;
						cp.ExStyle |= WS_EX_WINDOWEDGE;
						break;
					case ControlBorderStyle.Sunken:
						cp.ExStyle |= WS_EX_CLIENTEDGE;
						break;
				}
				return cp;
			}
		}
	}
}
