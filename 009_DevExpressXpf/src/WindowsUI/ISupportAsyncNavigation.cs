/*
 * Reports the current navigation status as a NavigationStatus value.
 */
namespace DevExpress.Xpf.WindowsUI {
	public interface ISupportAsyncNavigation {
		NavigationStatus Status { get; }
	}
}
