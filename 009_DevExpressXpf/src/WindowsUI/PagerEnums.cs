/*
 * Pager header layout, header side and selector animation direction.
 */
using System.Windows;

namespace DevExpress.Xpf.WindowsUI {
	public enum PageHeadersLayoutType { Default, Clip, Scroll }
	public enum PageHeadersAlignment { Left, Top, Right, Bottom }
	public enum SelectorAnimationDirection { Forward, Back }
}
