/*
 * Internal contract exposing a settable flag for whether dragging has started.
 */
namespace DevExpress.Xpf.Navigation {
	interface IDragItem {
		bool IsDragStarted { get; set; }
	}
}
