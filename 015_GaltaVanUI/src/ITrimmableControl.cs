/*
 * Single-method contract for controls that support trim().
 */
using System.Windows.Forms;

namespace GaltaVan.UI
{
	public interface ITrimmableControl
	{
		void trim();
	}
}
