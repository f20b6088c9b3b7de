/*
 * Lays out a strip of headers along one axis by clipping rather than scrolling: headers are placed
 * end to end from position 0, and any header that would cross the available length gets zero size.
 * Measure asks GetRects for positions, then GetTotalSize for the strip size, then stretches each
 * shown rect across the cross axis. When a header is selected, leading headers are dropped until
 * it fits. IsHorizontal picks the axis for every step and defaults to true.
 */
using System;
using System.Windows;

namespace DevExpress.Xpf.WindowsUI.Base {
    public class ClipLayoutCalculator : ILayoutCalculator {
        public ClipLayoutCalculator() {
            IsHorizontal = true;
        }
        public bool IsHorizontal { get; set; }
        /// <summary>
        /// Null options give a result with null rects and an empty size. A shown header is
        /// recognized by a non-zero main-axis length, so its cross size becomes the strip's full
        /// cross size; hidden rects stay all zero.
        /// </summary>
        public ILayoutCalculatorResult Measure(ILayoutCalculatorOptions options) {
            Rect[] rects = null;
            Size totalSize = new Size();
            if(options != null) {
                rects = GetRects(options);
                totalSize = GetTotalSize(options, rects);
                for(int i = 0; i < options.Headers.Length; i++) {
                    if(IsHorizontal) {
                        if(rects[i].Width != 0d)
                            rects[i].Height = totalSize.Height;
                    }
                    else {
                        if(rects[i].Height != 0d)
                            rects[i].Width = totalSize.Width;
                    }
                }
            }
            return new BaseMeasureResult(rects, totalSize);
        }
        /// <summary>
        /// The main size is the sum of shown lengths plus spacing between them: two shown headers
        /// of 30 with spacing 10 give 70. The cross size starts at the finite available cross size
        /// (0 if infinite) and grows to the largest shown header. With no shown headers the result
        /// is 0 by 0.
        /// </summary>
        Size GetTotalSize(ILayoutCalculatorOptions options, Rect[] rects) {
            double totalWidth = 0;
            double totalHeight = 0;
            int count = 0;
            Size result = new Size();
            for(int i = 0; i < rects.Length; i++) {
                if(IsHorizontal) {
                    if(rects[i].Width != 0) {
                        totalWidth += rects[i].Width;
                        count++;
                    }
                }
                else {
                    if(rects[i].Height != 0) {
                        totalHeight += rects[i].Height;
                        count++;
                    }
                }
            }
            if(count > 0) {
                if(IsHorizontal) {
                    double maxHeaderHeight = options.AvailableSize.Height;
                    if(double.IsInfinity(maxHeaderHeight))
                        maxHeaderHeight = 0;
                    for(int i = 0; i < options.Headers.Length; i++) {
                        if(rects[i].Width != 0)
                            maxHeaderHeight = Math.Max(maxHeaderHeight, options.Headers[i].Header.Height);
                    }
                    result.Height = maxHeaderHeight;
                    result.Width = totalWidth + (count - 1) * options.Spacing;
                }
                else {
                    double maxHeaderWidth = options.AvailableSize.Width;
                    if(double.IsInfinity(maxHeaderWidth))
                        maxHeaderWidth = 0;
                    for(int i = 0; i < options.Headers.Length; i++) {
                        if(rects[i].Height != 0)
                            maxHeaderWidth = Math.Max(maxHeaderWidth, options.Headers[i].Header.Width);
                    }
                    result.Height = totalHeight + (count - 1) * options.Spacing;
                    result.Width = maxHeaderWidth;
                }
            }
            return result;
        }
        double GetLength(Size s) {
            if(IsHorizontal)
                return s.Width;
            return s.Height;
        }
        /// <summary>
        /// Positions are computed along the main axis only. Before the selected header,
        /// currPosFromStart adds each earlier header's length plus spacing, which gives where the
        /// selected header would start.
        /// </summary>
        Rect[] GetRects(ILayoutCalculatorOptions options) {
            bool isSelectedFound = false;
            int selectedInd = -1;
            int currInd = 0;
            double currPosFromStart = 0;
            bool isSelectionFit = false;
            Rect[] rects = null;
            bool isSelectedVisible = true;
            double availableLength = GetLength(options.AvailableSize);
            foreach(IItemHeaderInfo hdr in options.Headers) {
                if(hdr.IsSelected) {
                    isSelectedFound = true;
                    selectedInd = currInd;
                    double selectedWidth = GetLength(hdr.Header);
                    isSelectedVisible = selectedWidth <= availableLength;
                    break;
                }
                currPosFromStart += GetLength(hdr.Header) + options.Spacing;
                currInd++;
            }
            if(isSelectedFound) {
                if(isSelectedVisible) {
                    isSelectionFit = GetLength(options.Headers[selectedInd].Header) + currPosFromStart <= availableLength;
                }
                else {
                    // A selected header longer than the available length cannot be shown, so every
                    // rect is left empty.
                    return new Rect[options.Headers.Length];
                }
            }
            int clProcessed = 0;
            double clProcessedSize = 0;
            // Leading headers are dropped one at a time until the selected header's end fits.
            // Example: available 100, spacing 10, lengths 30, 30, 30, third selected: it would end
            // at 110; dropping the first subtracts 40, leaving 70, so clProcessed becomes 1.
            if(!isSelectionFit && isSelectedFound) {
                foreach(IItemHeaderInfo hdr in options.Headers) {
                    if(clProcessed == selectedInd)
                        break;
                    double currHdrSize = GetLength(hdr.Header);
                    clProcessedSize += currHdrSize + options.Spacing;
                    clProcessed++;
                    if(GetLength(options.Headers[selectedInd].Header) + currPosFromStart - clProcessedSize <= availableLength) {
                        isSelectionFit = true;
                        break;
                    }
                }
            }
            if(isSelectionFit || !isSelectedFound) {
                rects = new Rect[options.Headers.Length];
                double currPos = 0;
                double currPosV = 0;
                // Layout restarts at 0 from the first kept header, and dropped headers keep empty
                // rects. A header that overflows still gets its position but a zero length. In the
                // example, header 1 spans 0 to 30 and header 2 spans 40 to 70.
                for(int i = clProcessed; i < options.Headers.Length; i++) {
                    double lengh = GetLength(options.Headers[i].Header);
                    if(IsHorizontal) {
                        if(currPos + lengh <= availableLength) {
                            rects[i].Width = lengh;
                        }
                        rects[i].X = currPos;
                        currPos += lengh + options.Spacing;
                    }
                    else {
                        if(currPosV + lengh <= availableLength) {
                            rects[i].Height = lengh;
                        }
                        rects[i].Y = currPosV;
                        currPosV += lengh + options.Spacing;
                    }
                }
            }
            return rects;
        }
    }
}
