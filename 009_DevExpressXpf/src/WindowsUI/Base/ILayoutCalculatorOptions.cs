/*
 * Layout input: available size, item headers and spacing.
 */
using System.Windows;

namespace DevExpress.Xpf.WindowsUI.Base {
	public interface ILayoutCalculatorOptions {
		Size AvailableSize { get; }
		IItemHeaderInfo[] Headers { get; }
		double Spacing { get; }
	}
}
