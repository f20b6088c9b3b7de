using System.Windows.Forms;

namespace GaltaVan.UI
{
	/// <summary>
	/// Gives the command UI builder of the window holding a control.
	/// </summary>
	public interface ICommandUIProvider
	{
		ICommandUIBuilder CreateCommandUIBuilder(Control control);
	}
}
