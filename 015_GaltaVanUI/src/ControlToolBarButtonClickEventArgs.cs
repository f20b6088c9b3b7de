/*
 * Passes the clicked button to ControlToolBar ButtonClick handlers through a public field.
 */
using System;
using System.Windows.Forms;

namespace GaltaVan.UI
{
	/// <summary>
	/// Summary description for ControlToolBarButtonClickEventArgs.
	/// </summary>
	public class ControlToolBarButtonClickEventArgs : EventArgs
	{
		public ControlToolBarButton button;
		public ControlToolBarButtonClickEventArgs(ControlToolBarButton button)
		{
			this.button = button;
		}
	}
}
