/*
 * Divides a content rectangle into rectangles for layout cells along one axis, with optional
 * clipping.
 */
using System.Windows;

namespace DevExpress.Xpf.WindowsUI.Internal {
	public interface ISplitStrategy {
		Rect[] Split(Rect content, ILayoutCell[] layoutCells, double spacing, bool horizontal);
		Rect[] Split(Rect content, ILayoutCell[] layoutCells, double spacing, bool horizontal, bool allowClipping);
	}
}
