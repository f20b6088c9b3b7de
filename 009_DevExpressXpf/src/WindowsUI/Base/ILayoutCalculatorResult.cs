/*
 * Layout output: item rectangles and the overall size.
 */
using System.Windows;

namespace DevExpress.Xpf.WindowsUI.Base {
	public interface ILayoutCalculatorResult {
		Rect[] ItemRects { get; }
		Size TotalSize { get; }
	}
}
