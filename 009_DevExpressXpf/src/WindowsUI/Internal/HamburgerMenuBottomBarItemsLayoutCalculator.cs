/*
 * Lays out the items of a bottom bar. In normal mode the visible items form one horizontal row:
 * left-placed items pack from the left edge and right-placed items pack against the right edge. In
 * compact mode they stack into one column with every left item above every right item. OnMeasure
 * in the base clears the counters, then OnMeasureCore fills ItemsCount, LeftItemsCount,
 * MaxItemWidth, MaxItemHeight and SeparatorHeight; OnArrange reads those fields, so it must follow
 * a measure over the same items. A visible special item serves as a separator across the top and
 * is shown only when the measured content has height.
 */
namespace DevExpress.Xpf.WindowsUI.Internal {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    class HamburgerMenuBottomBarItemsLayoutCalculator : HamburgerMenuLayoutCalculatorBase {
        public int LeftItemsCount { get; protected set; }
        /// <summary>
        /// Comes from the last measure as the visible regular items not placed Left, so it is zero
        /// before any measure.
        /// </summary>
        public int RightItemsCount { get { return ItemsCount - LeftItemsCount; } }
        protected internal double SeparatorHeight { get; protected set; }

        protected bool NeedSeparator { get; set; }
        protected double MaxItemHeight { get; set; }

        protected override void ResetCalculatedFields() {
            base.ResetCalculatedFields();
            NeedSeparator = false;
            SeparatorHeight = 0;
            LeftItemsCount = 0;
            MaxItemHeight = 0;
        }
        protected override Size OnMeasureCore(IEnumerable<HamburgerItemMeasureInfo> items) {
            double rowsHeight = 0;
            foreach(var info in items) {
                if(IsItemVisible(info)) {
                    if(!info.IsSpecialItem) {
                        NeedSeparator = true;
                        double newItemHeight = CoerceItemHeight(info, info.DesiredSize.Height);
                        rowsHeight += newItemHeight;
                        // Any placement other than Left counts toward the right-hand group.
                        LeftItemsCount += (info.Placement == HamburgerMenuBottomBarItemPlacement.Left) ? 1 : 0;
                        ItemsCount++;
                        MaxItemWidth = Math.Max(info.DesiredSize.Width, MaxItemWidth);
                        MaxItemHeight = Math.Max(MaxItemHeight, CoerceItemHeight(info, newItemHeight));
                    } else {
                        // When several visible special items exist, the last one's height is kept.
                        SeparatorHeight = info.DesiredSize.Height;
                    }
                }
            }
            if(IsCompact) {
                // A NaN or non-positive CompactItemWidth leaves the widest measured item as the
                // column width.
                if(!Double.IsNaN(CompactItemWidth) && CompactItemWidth > 0) MaxItemWidth = CompactItemWidth;
                DesiredWidth = MaxItemWidth;
                DesiredHeight = rowsHeight;
            } else {
                // Each slot is as wide as the widest item but never narrower than
                // CompactItemWidth, and the row is ItemsCount slots wide: 3 items of max width 40
                // with CompactItemWidth 48 give 144.
                MaxItemWidth = Math.Max(CompactItemWidth, MaxItemWidth);
                DesiredWidth = ItemsCount * MaxItemWidth;
                DesiredHeight = ItemsCount > 0 ? MaxItemHeight : 0;
            }
            // The separator height is added only when some item contributes height, so a bar with
            // no visible regular items measures to zero.
            NeedSeparator = DesiredHeight > 0;
            DesiredHeight += (NeedSeparator ? SeparatorHeight : 0);
            return new Size(DesiredWidth, DesiredHeight);
        }
        public override Size OnArrange(Size finalSize, IEnumerable<HamburgerItemMeasureInfo> items, Action<HamburgerItemMeasureInfo> arrangeDelegate) {
            int leftIndex = 0;
            int rightIndex = 0;
            foreach(var info in items) {
                if(!IsItemVisible(info)) {
                    UpdateItemState(info.Item, HamburgerMenuItemState.Hidden);
                    // Hidden items get a slot-sized rect just off the left edge, and they are not
                    // passed to arrangeDelegate.
                    info.Location = new Rect(-MaxItemWidth, SeparatorHeight, MaxItemWidth, MaxItemHeight);
                    continue;
                }
                if(info.IsSpecialItem) {
                    // A separator that is not needed is hidden and skipped, so arrangeDelegate is
                    // not called for it.
                    if(!ArrangeSeparator(finalSize, info))
                        continue;
                } else {
                    double top, left;
                    if(info.Placement == HamburgerMenuBottomBarItemPlacement.Left) {
                        top = MaxItemHeight * leftIndex + SeparatorHeight;
                        left = MaxItemWidth * leftIndex;
                        leftIndex++;
                    } else {
                        // In compact mode right items are stacked below all left items, each row
                        // offset by the separator height.
                        top = (LeftItemsCount + rightIndex) * MaxItemHeight + SeparatorHeight;
                        // Right items fill slots ending at the right edge, in order: width 300,
                        // MaxItemWidth 40 and two right items put the first at 220 and the second
                        // at 260.
                        left = finalSize.Width - MaxItemWidth * (RightItemsCount - rightIndex);
                        rightIndex++;
                    }
                    // Compact mode uses only top and stacks items in one column; row mode uses
                    // only left and places every item just below the separator.
                    if(IsCompact)
                        info.Location = new Rect(0, top, MaxItemWidth, MaxItemHeight);
                    else
                        info.Location = new Rect(left, SeparatorHeight, MaxItemWidth, MaxItemHeight);
                }
                // A null state resolves to Enabled in the base, which re-enables items that an
                // earlier arrange hid.
                UpdateItemState(info.Item, null);
                arrangeDelegate(info);
            }
            return finalSize;
        }
        public override bool IsItemVisible(HamburgerItemMeasureInfo info) {
            // An item needs a visible icon unless it is the separator, and it must also pass the
            // base compact-mode filter.
            return (info.IsIconVisible || info.IsSpecialItem) && base.IsItemVisible(info);
        }

        bool ArrangeSeparator(Size finalSize, HamburgerItemMeasureInfo item) {
            if(NeedSeparator) {
                item.Location = new Rect(0, 0, finalSize.Width, SeparatorHeight);
                return true;
            }
            item.Location = new Rect(-finalSize.Width, 0, finalSize.Width, SeparatorHeight);
            UpdateItemState(item.Item, HamburgerMenuItemState.Hidden);
            return false;
        }
    }
}
