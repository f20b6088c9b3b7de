/*
 * Read-only holders for header layout data. The measure options carry the available size,
 * per-header info and spacing into a calculator. The result carries back one rect per header plus
 * the total size. The item options describe one header's desired size and whether it is selected.
 */
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.WindowsUI.Base {
    public class BaseMeasureOptions : ILayoutCalculatorOptions {
        Size availableSizeCore;
        IItemHeaderInfo[] headersCore;
        double spacingCore;
        public BaseMeasureOptions(Size availableSize, IItemHeaderInfo[] headers,double spacing) {
            this.availableSizeCore = availableSize;
            this.headersCore = headers;
            this.spacingCore = spacing;
        }
        public Size AvailableSize { get { return availableSizeCore; } }
        public IItemHeaderInfo[] Headers { get { return headersCore; } }
        public double Spacing { get { return spacingCore; } }
    }
    public class BaseMeasureResult : ILayoutCalculatorResult {
        Size totalSizeCore;
        Rect[] itemRectsCore;
        /// <summary>
        /// The rects array is stored by reference, so ItemRects returns the same array that was
        /// passed in.
        /// </summary>
        public BaseMeasureResult(Rect[] rects, Size totalSize) {
            itemRectsCore = rects;
            totalSizeCore = totalSize;
        }
        public Size TotalSize { get { return totalSizeCore; } }
        public Rect[] ItemRects { get { return itemRectsCore; } }
    }

    public class BaseItemOptions : IItemHeaderInfo {
        Size headerCore;
        bool isSelectedCore;
        public BaseItemOptions(Size header, bool isSelected) {
            this.headerCore = header;
            this.isSelectedCore = isSelected;
        }
        public Size Header { get { return headerCore; } }
        public bool IsSelected { get { return isSelectedCore; } }
    }
}
