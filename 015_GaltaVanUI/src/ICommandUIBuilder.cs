using System.Collections.Generic;
using System.Windows.Forms;

namespace GaltaVan.UI
{
	/// <summary>
	/// Builds the command UI (bars and context menus) of one window.
	/// </summary>
	public interface ICommandUIBuilder
	{
		void UpdateCommands();
		void ShowContextMenu(System.Drawing.Point position, ICollection<UICommand> commands, IUICommandListener listener);
		void ShowContextMenu(System.Drawing.Point position, ICollection<CommandData> commands, IUICommandListener listener);
		void SetControlContextMenu(Control control, ICollection<UICommand> commands, IUICommandListener listener);
		ICommandControlBar AddControlBar(Control dest, CommandSet cs, IUICommandListener listener);
	}
}
