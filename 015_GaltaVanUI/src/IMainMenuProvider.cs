/*
 * Adds its items to a MainMenu and removes them from it.
 */
using System.Windows.Forms;

namespace GaltaVan.UI
{
	public interface IMainMenuProvider
	{
		void addToMainMenu(MainMenu menu);
		void removeFromMainMenu(MainMenu menu);
	}
}
