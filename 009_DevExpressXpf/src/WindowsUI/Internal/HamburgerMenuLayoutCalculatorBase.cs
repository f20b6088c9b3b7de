/*
 * Serves as the shared base for the hamburger menu layout calculators. OnMeasure clears the
 * per-pass outputs and defers to a subclass's OnMeasureCore, and the subclass's OnArrange then
 * places items from those outputs. IsCompact, CompactItemWidth and MinItemHeight are inputs set by
 * the caller, and Reset restores them together with the outputs.
 */
namespace DevExpress.Xpf.WindowsUI.Internal {
    using System;
    using System.Collections.Generic;
    using System.Windows;

    public abstract class HamburgerMenuLayoutCalculatorBase : IHamburgerMenuLayoutCalculator {
        public bool IsCompact { get; set; }
        public double CompactItemWidth { get; set; }
        /// <summary>
        /// OnMeasure does not clear this, so a width measured in one pass acts as a floor for the
        /// next until Reset runs.
        /// </summary>
        public double MaxItemWidth { get; set; }
        public double MinItemHeight { get; set; }
        public int ItemsCount { get; protected set; }
        public double DesiredWidth { get; protected set; }
        public double DesiredHeight { get; protected set; }

        public Size OnMeasure(IEnumerable<HamburgerItemMeasureInfo> items) {
            ResetCalculatedFields();
            return OnMeasureCore(items);
        }
        protected virtual void ResetCalculatedFields() {
            DesiredWidth = 0;
            DesiredHeight = 0;
            ItemsCount = 0;
        }
        public virtual void Reset() {
            ResetCalculatedFields();
            MaxItemWidth = 0;
            // NaN means no minimum row height is enforced.
            MinItemHeight = Double.NaN;
            CompactItemWidth = 0;
            IsCompact = false;
        }
        public virtual bool IsItemVisible(HamburgerItemMeasureInfo info) {
            // Outside compact mode every item passes; in compact mode only items flagged
            // ShowInCompact do.
            return !IsCompact || info.ShowInCompact;
        }

        protected double CoerceItemHeight(HamburgerItemMeasureInfo info, double desiredHeight) {
            // Items that disallow height changes keep their desired height; otherwise a desired 30
            // with MinItemHeight 40 yields 40.
            if(!Double.IsNaN(MinItemHeight) && info.CanChangeItemHeight)
                return Math.Max(desiredHeight, MinItemHeight);
            return desiredHeight;
        }
        /// <summary>
        /// This overload applies the minimum whatever the item's CanChangeItemHeight flag says.
        /// </summary>
        protected double CoerceItemHeight(double desiredHeight) {
            if(!Double.IsNaN(MinItemHeight))
                return Math.Max(desiredHeight, MinItemHeight);
            return desiredHeight;
        }
        protected virtual void UpdateItemState(UIElement item, HamburgerMenuItemState? state) {
            // Null means no explicit state and maps to Enabled.
            HamburgerMenuItemState realState = (state == null) ? HamburgerMenuItemState.Enabled : (HamburgerMenuItemState)state;
            SetItemState(item, realState);
        }
        protected void SetItemState(UIElement item, HamburgerMenuItemState state) {
            // Entries without a UI element are skipped.
            if(item == null) return;
            HamburgerMenuExtensions.SetMenuItemState(item, state);
        }

        public abstract Size OnArrange(Size finalSize, IEnumerable<HamburgerItemMeasureInfo> items, Action<HamburgerItemMeasureInfo> arrangeDelegate);
        protected abstract Size OnMeasureCore(IEnumerable<HamburgerItemMeasureInfo> items);
    }
}
