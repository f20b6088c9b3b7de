/*
 * Measures options into item rectangles and a total size.
 */
namespace DevExpress.Xpf.WindowsUI.Base {
	public interface ILayoutCalculator {
		ILayoutCalculatorResult Measure(ILayoutCalculatorOptions options);
	}
}
