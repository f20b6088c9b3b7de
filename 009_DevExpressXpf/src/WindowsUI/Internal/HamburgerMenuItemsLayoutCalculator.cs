/*
 * Lays out menu items as one vertical stack. OnMeasureCore sums the coerced heights of the visible
 * regular items and takes their widest width, and OnArrange stacks them top-down in that order
 * with the same coerced heights. A special item gets whatever height remains below the measured
 * stack and is shown only in compact mode.
 */
namespace DevExpress.Xpf.WindowsUI.Internal {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    public class HamburgerMenuItemsLayoutCalculator : HamburgerMenuLayoutCalculatorBase {
        protected override Size OnMeasureCore(IEnumerable<HamburgerItemMeasureInfo> items) {
            foreach(var info in items) {
                if(!info.IsSpecialItem && IsItemVisible(info)) {
                    DesiredHeight += CoerceItemHeight(info, info.DesiredSize.Height);
                    MaxItemWidth = Math.Max(info.DesiredSize.Width, MaxItemWidth);
                }
            }
            // In compact mode the width never drops below CompactItemWidth; otherwise it is just
            // the widest item.
            DesiredWidth = IsCompact ? Math.Max(MaxItemWidth, CompactItemWidth) : MaxItemWidth;
            return new Size(DesiredWidth, DesiredHeight);
        }
        public override Size OnArrange(Size finalSize, IEnumerable<HamburgerItemMeasureInfo> items, Action<HamburgerItemMeasureInfo> arrangeDelegate) {
            double width = finalSize.Width;
            double height = finalSize.Height;
            double top = 0;
            foreach(var info in items) {
                if(info.IsSpecialItem) {
                    bool specialIconVisibility = IsCompact;
                    var offset = IsCompact ? 0 : -finalSize.Width;
                    // The height is the space left below the stacked items, clamped at zero: a
                    // final height of 400 with DesiredHeight 320 gives 80.
                    info.Location = new Rect(offset, DesiredHeight, finalSize.Width, Math.Max(0, finalSize.Height - DesiredHeight));
                    UpdateItemState(info.Item, specialIconVisibility ? null : (HamburgerMenuItemState?)HamburgerMenuItemState.Hidden);
                } else {
                    bool visible = IsItemVisible(info);
                    double rowHeight = CoerceItemHeight(info, info.DesiredSize.Height);

                    // Hidden items are moved one full width to the left and do not advance top, so
                    // the visible items close up.
                    double left = visible ? 0 : -finalSize.Width;
                    info.Location = new Rect(left, top, width, rowHeight);
                    top += visible ? rowHeight : 0;
                    UpdateItemState(info.Item, visible ? null : (HamburgerMenuItemState?)HamburgerMenuItemState.Hidden);
                }
                // Every item, hidden or not, is handed to arrangeDelegate.
                arrangeDelegate(info);
            }
            return finalSize;
        }
    }
}
