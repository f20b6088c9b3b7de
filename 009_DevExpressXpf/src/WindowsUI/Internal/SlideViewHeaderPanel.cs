/*
 * A panel that slides its content horizontally as the caller reports scroll progress.
 * SetRelativeLocation computes an X offset and the first child's opacity, stores the offset in
 * ArrangeX, and requests a new arrange. ArrangeOverride then places every child at that offset.
 * Only the first child is measured and sets the panel's desired size.
 */
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.WindowsUI.Internal {
    public class SlideViewHeaderPanel : Panel {
        double ArrangeX;

        internal void SetRelativeLocation(double scrollOffset, double headerOffset) {
            if(Children.Count == 0)
                return;
            UIElement headerElement = Children[0];
            // Once the scroll reaches the header offset, the header is pinned at the left edge and
            // fully opaque.
            if(scrollOffset >= headerOffset) {
                ArrangeX = 0;
                InvalidateArrange();
                headerElement.Opacity = 1;
                return;
            }
            double x = headerOffset - scrollOffset + Margin.Left;
            double padding = ActualWidth - headerElement.DesiredSize.Width;
            // Beyond the free space the header fades out. For example, with ActualWidth 300 and a
            // desired width of 100, padding is 200. An x of 250 gives opacity 1 - 50/100 = 0.5,
            // and any x of 300 or more gives 0.
            if(x > padding)
                headerElement.Opacity = System.Math.Max(0, 1 - (x - padding) / headerElement.DesiredSize.Width);
            else
                headerElement.Opacity = 1;
            ArrangeX = x;
            InvalidateArrange();
        }
        
        protected override Size MeasureOverride(Size availableSize) {
            if(Children.Count == 0)
                return new Size();
            UIElement headerElement = Children[0];
            headerElement.Measure(availableSize);
            return headerElement.DesiredSize;
        }
        protected override Size ArrangeOverride(Size finalSize) {
            foreach(FrameworkElement element in Children) {
                // The width shrinks by ArrangeX and is clamped at 0, so content shifted past the
                // right edge gets zero width instead of a negative width.
                element.Arrange(new Rect(ArrangeX, 0, System.Math.Max(0, finalSize.Width - ArrangeX), finalSize.Height));
            }
            return finalSize;
        }
    }
}
