/*
 * Drop-down that exposes a control through GetCaptureControl.
 */
using System.Windows.Forms;

namespace GaltaVan.UI
{
	public interface ISingleClickDropDown
	{
		Control GetCaptureControl();
	}
}
