/*
 * Contract for adding to a given ToolBarPanel and removing from it.
 */
using System.Windows.Forms;


namespace GaltaVan.UI
{
	public interface IToolBarProvider
	{
		void addToToolBar(ToolBarPanel toolBar);
		void removeFromToolBar(ToolBarPanel toolBar);
	}
}
