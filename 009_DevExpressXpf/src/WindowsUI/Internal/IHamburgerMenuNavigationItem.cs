/*
 * Selectable navigation target item that navigates on request, with flags for page sync, sync by
 * parameter and hiding the menu once selected.
 */
using DevExpress.Xpf.WindowsUI.Internal;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.WindowsUI.Internal {
	public interface IHamburgerMenuNavigationItem : ISelectableHamburgerMenuItem, ISupportNavigationTarget {
		void Navigate();
		bool UseNavigationTargetParameterForSync { get; }
		bool SyncWithActivePage { get; }
		bool HideMenuWhenSelected { get; }
	}
}
