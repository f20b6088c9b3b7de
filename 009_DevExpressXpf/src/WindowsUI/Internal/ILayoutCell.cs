/*
 * Layout cell input for splitting: stretch ratio, desired size and alignment, auto-size flag and
 * length on a chosen axis.
 */
using System.Windows;

namespace DevExpress.Xpf.WindowsUI.Internal {
	public enum LayoutAlignment { Default, Near, Far }

	public interface ILayoutCell {
		double StretchRatio { get; }
		Size DesiredSize { get; }
		LayoutAlignment DesiredAlignment { get; }
		bool IsAutoSize { get; }
		double GetLength(bool horizontal);
	}
}
