/*
 * Internal contract for assigning an items source object.
 */
namespace DevExpress.Xpf.WindowsUI.Internal {
	interface ISupportItemsSource {
		void SetItemsSource(object source);
	}
}
