/*
 * Picks the header layout calculator: any layout type other than Scroll gets a clipping calculator
 * on the requested axis, while Scroll throws NotSupportedException.
 */
namespace DevExpress.Xpf.WindowsUI.Base {
    internal static class LayoutCalculatorFactory {
        public static ILayoutCalculator Resolve(bool isHorz, PageHeadersLayoutType layoutType) {
            if (layoutType != PageHeadersLayoutType.Scroll) {
                return new ClipLayoutCalculator() { IsHorizontal = isHorz };
            } else {
                throw new System.NotSupportedException("layoutType");
            }
        }
    }
}
