/*
 * Split view display modes, pane side, and states pairing open or compact status with a side.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DevExpress.Xpf.WindowsUI.Internal {
	public enum SplitViewDisplayMode { Overlay, Inline, CompactOverlay, CompactInline }
	public enum SplitViewPanePlacement { Left, Right }
	/// <summary>
	/// Only Closed has no side; every other state names Left or Right.
	/// </summary>
	public enum SplitViewState { Closed, ClosedCompactLeft, OpenOverlayLeft, OpenInlineLeft, OpenCompactOverlayLeft, ClosedCompactRight, OpenOverlayRight, OpenInlineRight, OpenCompactOverlayRight }
}
