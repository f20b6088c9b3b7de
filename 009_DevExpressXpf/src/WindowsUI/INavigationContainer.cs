/*
 * Navigation container contract: navigate to a source, go back or forward, with availability
 * flags.
 */
namespace DevExpress.Xpf.WindowsUI {
	public interface INavigationContainer {
		void Navigate(object source, object param);
		void GoBack();
		void GoBack(object param);
		bool CanGoBack { get; }
		void GoForward();
		bool CanGoForward { get; }
	}
}
