/*
 * Owner that navigates to item targets, checks whether navigation is allowed, and toggles
 * selection-change checks.
 */
using DevExpress.Xpf.WindowsUI.Internal;

namespace DevExpress.Xpf.WindowsUI.Internal {
	public interface INavigationOwner {
		bool CheckNavigationTargetOnSelectionChanged { get; set; }
		void NavigateToItem(ISupportNavigationTarget item);
		bool CanNavigate(ISupportNavigationTarget target, object parentVm);
	}
}
