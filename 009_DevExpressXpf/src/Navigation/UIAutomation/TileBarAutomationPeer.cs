/*
 * Presents a TileBar as a group supporting the Selection and Scroll patterns. Selection follows
 * the same container, peer and provider chain as the office bar peer. Scrolling works along the
 * one axis chosen by the owner's Orientation. The other axis always reports a percent of -1, a
 * view size of 100 and not scrollable. Percentages come from the owner's Offset, Viewport and
 * Extent. Both scroll methods move content through SetScrollOffset and then raise a property
 * change for the active axis.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using DevExpress.Xpf.WindowsUI.UIAutomation;

namespace DevExpress.Xpf.Navigation.UIAutomation
{
    public class TileBarAutomationPeer : WinUIAutomationPeerBase<TileBar>, ISelectionProvider, IScrollProvider
    {
        /// <summary>
        /// Messages for the exceptions thrown by Scroll and SetScrollPercent.
        /// </summary>
        internal const string cannotScrollToDirection = "Can not scroll to unsupported direcetion";
        internal const string scrollPercentIsOutOfRange = "Scroll percent is out of range";
        public TileBarAutomationPeer(TileBar owner) : base(owner) { }
        protected override AutomationControlType GetAutomationControlTypeCore() { return AutomationControlType.Group; }
        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.Selection || patternInterface == PatternInterface.Scroll) return this;
            return base.GetPattern(patternInterface);
        }
        public IRawElementProviderSimple[] GetSelection()
        {
            if (Owner.SelectedItem == null)
                return null;
            var container = Owner.ItemContainerGenerator.ContainerFromItem(Owner.SelectedItem) as UIElement;
            if (container == null)
                return null;
            var peer = UIElementAutomationPeer.CreatePeerForElement(container);
            if (peer == null)
                return null;
            var provider = ProviderFromPeer(peer);
            if (provider == null)
                return null;
            return new[] { provider };
        }
        public bool CanSelectMultiple { get { return false; } }
        /// <summary>
        /// Taken from the owner, unlike CanSelectMultiple, which is always false.
        /// </summary>
        public bool IsSelectionRequired { get { return Owner.IsSelectionRequired; } }
        double ScrollPercent
        {
            // Gives the offset as a share of the scrollable range. For example, Offset 150, Extent
            // 800 and Viewport 500 give 150*100/300 = 50. When the content fits, it returns -1,
            // the UI Automation no-scroll value.
            get { return IsScrollable ? Owner.Offset * 100 / (Owner.Extent - Owner.Viewport) : -1; }
        }
        double ViewSize
        {
            // Gives the visible share of the content, so Viewport 500 of Extent 800 gives 62.5.
            // With Extent 0 the double division yields NaN or infinity rather than throwing.
            get { return Owner.Viewport * 100 / Owner.Extent; }
        }
        bool IsScrollable
        {
            // The test is strictly greater, so content that exactly fills the viewport counts as
            // not scrollable.
            get { return Owner.Extent > Owner.Viewport; }
        }
        bool IsHorizontal
        {
            get { return Owner.Orientation == Orientation.Horizontal; }
        }
        public double HorizontalScrollPercent
        {
            get { return IsHorizontal ? ScrollPercent : -1; }
        }
        public double VerticalScrollPercent
        {
            get { return IsHorizontal ? -1 : ScrollPercent; }
        }
        public double HorizontalViewSize
        {
            get { return IsHorizontal ? ViewSize : 100; }
        }
        public double VerticalViewSize
        {
            get { return IsHorizontal ? 100 : ViewSize; }
        }
        public bool HorizontallyScrollable
        {
            get { return IsHorizontal && IsScrollable; }
        }
        public bool VerticallyScrollable
        {
            get { return !IsHorizontal && IsScrollable; }
        }
        /// <summary>
        /// Maps a ScrollAmount to a fixed step of 48 for large moves and 16 for small ones, signed
        /// by direction. NoAmount leaves the step at 0.
        /// </summary>
        double GetOffset(ScrollAmount amount)
        {
            double offset = 0;
            switch (amount)
            {
                case ScrollAmount.LargeDecrement:
                    offset = -48;
                    break;
                case ScrollAmount.LargeIncrement:
                    offset = 48;
                    break;
                case ScrollAmount.SmallDecrement:
                    offset = -16;
                    break;
                case ScrollAmount.SmallIncrement:
                    offset = 16;
                    break;
            }
            return offset;
        }
        public void Scroll(ScrollAmount horizontalAmount, ScrollAmount verticalAmount)
        {
            // A movement request on an axis that cannot scroll throws, while NoAmount on that axis
            // is accepted.
            if ((!VerticallyScrollable && verticalAmount != ScrollAmount.NoAmount) || (!HorizontallyScrollable && horizontalAmount != ScrollAmount.NoAmount))
                throw new InvalidOperationException(cannotScrollToDirection);
            // If neither axis scrolls, both amounts must be NoAmount by this point, so the call
            // does nothing.
            if (!VerticallyScrollable && !HorizontallyScrollable) return;
            // Captured before moving, so a change event fires only when the percentage actually
            // changed.
            var oldScrollPercent = ScrollPercent;
            var horzOffset = GetOffset(horizontalAmount);
            var vertOffset = GetOffset(verticalAmount);
            Owner.SetScrollOffset(new Point(horzOffset, vertOffset));
            // The event names the horizontal property when the bar scrolls horizontally and the
            // vertical one otherwise.
            if (oldScrollPercent != ScrollPercent)
                RaisePropertyChangedEvent(HorizontallyScrollable ? ScrollPatternIdentifiers.HorizontalScrollPercentProperty : ScrollPatternIdentifiers.VerticalScrollPercentProperty, oldScrollPercent, ScrollPercent);
        }
        public void SetScrollPercent(double horizontalPercent, double verticalPercent)
        {
            // An axis that cannot scroll accepts only 0 or -1, and any other value throws.
            if ((!VerticallyScrollable && verticalPercent != 0 && verticalPercent != -1) || (!HorizontallyScrollable && horizontalPercent != 0 && horizontalPercent != -1))
                throw new InvalidOperationException(cannotScrollToDirection);
            // On the scrollable axis the value must lie between 0 and 100, or be -1. Anything else
            // throws IndexOutOfRangeException.
            if ((VerticallyScrollable && (verticalPercent < 0 && verticalPercent != -1 || verticalPercent > 100)) ||
                (HorizontallyScrollable && (horizontalPercent < 0 && horizontalPercent != -1 || horizontalPercent > 100)))
                throw new IndexOutOfRangeException(scrollPercentIsOutOfRange);
            // Reached with nothing scrollable only when both arguments were 0 or -1.
            if (!VerticallyScrollable && !HorizontallyScrollable) return;
            // The old value is read for the active axis. The new value is the requested percent
            // itself, not re-read from the owner after moving.
            var oldOffset = HorizontallyScrollable ? HorizontalScrollPercent : VerticalScrollPercent;
            var newOffset = HorizontallyScrollable ? horizontalPercent : verticalPercent;
            // Each percent is turned back into an offset over the same scrollable range. For
            // example, 50 percent with Extent 800 and Viewport 500 gives 150.
            Owner.SetScrollOffset(new Point(horizontalPercent / 100 * (Owner.Extent - Owner.Viewport), verticalPercent / 100 * (Owner.Extent - Owner.Viewport)));
            // Raised every time, even when the requested percent equals the current one.
            RaisePropertyChangedEvent(HorizontallyScrollable ? ScrollPatternIdentifiers.HorizontalScrollPercentProperty : ScrollPatternIdentifiers.VerticalScrollPercentProperty, oldOffset, newOffset);
        }
    }
}
