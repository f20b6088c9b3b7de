/*
 * Callbacks for navigated-to, navigating-from and navigated-from events.
 */
namespace DevExpress.Xpf.WindowsUI.Navigation {
	public interface INavigationAware {
		void NavigatedTo(NavigationEventArgs e);
		void NavigatingFrom(NavigatingEventArgs e);
		void NavigatedFrom(NavigationEventArgs e);
	}
}
