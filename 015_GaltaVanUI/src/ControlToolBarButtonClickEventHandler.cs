/*
 * Handler signature for toolbar button clicks, carrying ControlToolBarButtonClickEventArgs.
 */
using System.Windows.Forms;

namespace GaltaVan.UI
{
	public delegate void ControlToolBarButtonClickEventHandler(object sender, ControlToolBarButtonClickEventArgs e);
}
