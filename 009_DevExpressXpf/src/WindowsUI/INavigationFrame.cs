/*
 * Navigation frame contract: a container with a journal and asynchronous status, callbacks for
 * navigating, completed, failed and stopped navigation, and its cache mode.
 */
using DevExpress.Xpf.WindowsUI.Navigation;

namespace DevExpress.Xpf.WindowsUI {
	public interface INavigationFrame : INavigationContainer, ISupportAsyncNavigation {
		IJournal Journal { get; }
		bool Navigating(object source, NavigationMode mode, object navigationState);
		void NavigationComplete(object source, object content, object navigationState);
		void NavigationFailed(object source, NavigationException e);
		void NavigationStopped(object source, NavigationMode mode, object navigationState);
		NavigationCacheMode NavigationCacheMode { get; }
	}
}
