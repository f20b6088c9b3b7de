/*
 * Exposes FlipView and PageView to UI Automation as tab controls with single selection, and
 * SlideViewItem as an invokable list item. Children are built from the realized item containers.
 * FlipView also maps the automation scroll pattern onto its selected index: scrolling moves by one
 * item, and a scroll percent picks an index in proportion to the item count. Scrolling is allowed
 * only along the control's Orientation. PageView adds the back button of its navigation header as
 * one extra child when a back command is set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using DevExpress.Xpf.Controls;

namespace DevExpress.Xpf.WindowsUI.UIAutomation {
	public class FlipViewAutomationPeer
		: WinUIAutomationPeerBase<FlipView>,
		ISelectionProvider,
		IScrollProvider {
		public FlipViewAutomationPeer(FlipView owner) : base(owner) {
			// Tells automation clients to re-read the peer tree whenever the selected item
			// changes, since the scroll values are derived from SelectedIndex.
			Owner.SelectionChanged += (o, e) => RaiseAutomationEvent(AutomationEvents.StructureChanged);
		}
		protected override AutomationControlType GetAutomationControlTypeCore() {
			return AutomationControlType.Tab;
		}
		internal const string cannotScrollToDirection = "Can not scroll to unsupported direcetion";
		internal const string scrollPercentIsOutOfRange = "Scroll percent is out of range";
		/// <summary>
		/// This peer serves both the Selection and Scroll patterns itself; any other pattern goes
		/// to the base class.
		/// </summary>
		public override object GetPattern(PatternInterface patternInterface) {
			if((patternInterface == PatternInterface.Selection) || (patternInterface == PatternInterface.Scroll))
				return this;
			return base.GetPattern(patternInterface);
		}
		protected override List<AutomationPeer> GetChildrenCore() {
			var list = new List<AutomationPeer>();
			// ContainerFromIndex yields null for items that have no generated container, so those
			// items are left out of the child list.
			for(int i = 0; i < Owner.Items.Count; i++) {
                object item = Owner.ItemContainerGenerator.ContainerFromIndex(i);
                FrameworkElement element = item as FrameworkElement;
				if(element != null) {
					var peer = UIElementAutomationPeer.CreatePeerForElement(element as UIElement);
					if(peer != null) {
						list.Add(peer);
					}
				}
			}
			return list;
		}
		#region ISelectionProvider Members
		public bool CanSelectMultiple {
			get { return false; }
		}
		/// <summary>
		/// Returns null, not an empty array, when nothing is selected or when no container, peer or
		/// provider can be found for the selection.
		/// </summary>
		public IRawElementProviderSimple[] GetSelection() {
			if(Owner.SelectedItem == null)
				return null;
			var control = Owner.ItemContainerGenerator.ContainerFromItem(Owner.SelectedItem) as UIElement;
			if(control == null)
				return null;
			var peer = UIElementAutomationPeer.CreatePeerForElement(control);
			if(peer == null)
				return null;
			var provider = ProviderFromPeer(peer);
			if(provider == null)
				return null;
			return new IRawElementProviderSimple[] { provider };
		}
		public bool IsSelectionRequired {
			// Any non-empty flip view reports that a selection is required.
			get { return Owner.Items.Count != 0; }
		}
		#endregion
		#region IScrollProvider Members
		public double HorizontalScrollPercent {
			get { return ScrollPercent; }
		}
		public double HorizontalViewSize {
			get { return ViewSize; }
		}
		public bool HorizontallyScrollable {
			// Only one axis can be scrollable at a time, chosen by Orientation, and neither axis
			// is when there are no items.
			get { return Owner.HasItems && IsHorizontal; }
		}
		public double VerticalScrollPercent {
			get { return ScrollPercent; }
		}
		public double VerticalViewSize {
			get { return ViewSize; }
		}
		public bool VerticallyScrollable {
			get { return Owner.HasItems && !IsHorizontal; }
		}
		/// <summary>
		/// Position of the selected item as a percentage of the last index; for example, index 2 of
		/// 5 items gives 2 * 100 / 4 = 50.
		/// </summary>
		double ScrollPercent { get { return Owner.SelectedIndex * 100d / (Owner.Items.Count - 1); } }
		/// <summary>
		/// Each item counts as an equal share of the view; for example, 4 items give 25.
		/// </summary>
		double ViewSize { get { return 100d / Owner.Items.Count; } }
		bool IsHorizontal { get { return Owner.Orientation == Orientation.Horizontal; } }
		/// <summary>
		/// Throws when a non-NoAmount value is asked of an axis that cannot scroll. A request with
		/// no items at all returns after that check.
		/// </summary>
		public void Scroll(ScrollAmount horizontalAmount, ScrollAmount verticalAmount) {
			if(!VerticallyScrollable && verticalAmount != ScrollAmount.NoAmount || !HorizontallyScrollable && horizontalAmount != ScrollAmount.NoAmount)
				throw new InvalidOperationException(cannotScrollToDirection);
			if(!VerticallyScrollable && !HorizontallyScrollable)
				return;
			ScrollAmount amount = HorizontallyScrollable ? horizontalAmount : verticalAmount;
			// Large and small increments both advance by exactly one item, stopping at the last
			// index. Other amounts step back by one, stopping at zero.
			if(amount == ScrollAmount.LargeIncrement || amount == ScrollAmount.SmallIncrement) {
				if(Owner.SelectedIndex != Owner.Items.Count - 1)
					Owner.SelectedIndex++;
			}
			else {
				if(Owner.SelectedIndex > 0)
					Owner.SelectedIndex--;
			}
		}
		/// <summary>
		/// A value of 0 or -1 is accepted on the non-scrollable axis. On the active axis the value
		/// must lie in 0 to 100 or be -1, otherwise IndexOutOfRangeException is thrown.
		/// </summary>
		public void SetScrollPercent(double horizontalPercent, double verticalPercent) {
			if((!VerticallyScrollable && verticalPercent != 0d && verticalPercent != -1d) || (!HorizontallyScrollable && horizontalPercent != 0d && horizontalPercent != -1d))
				throw new InvalidOperationException(cannotScrollToDirection);
			if((VerticallyScrollable && ((verticalPercent < 0d && verticalPercent != -1d) || (verticalPercent > 100d))) || (HorizontallyScrollable && ((horizontalPercent < 0d && horizontalPercent != -1d) || (horizontalPercent > 100d))))
				throw new IndexOutOfRangeException(scrollPercentIsOutOfRange);
			if(!VerticallyScrollable && !HorizontallyScrollable)
				return;
			double v = HorizontallyScrollable ? horizontalPercent : verticalPercent;
			// The percent becomes an index by its share of the item count, clamped to the last
			// index; for example, with 5 items 50 gives floor(2.5) = 2, and 100 gives 5, clamped
			// to 4.
			Owner.SelectedIndex = Math.Min(Owner.Items.Count - 1, (int)Math.Floor(v * Owner.Items.Count / 100));
		}
		#endregion
	}
	/// <summary>
	/// Same selection and child logic as the flip view peer, but without the scroll pattern.
	/// </summary>
	public class PageViewAutomationPeer
		: WinUIAutomationPeerBase<PageView>,
		ISelectionProvider {
		public PageViewAutomationPeer(PageView owner) : base(owner) { }
		protected override AutomationControlType GetAutomationControlTypeCore() {
			return AutomationControlType.Tab;
		}
		public override object GetPattern(PatternInterface patternInterface) {
			if(patternInterface == PatternInterface.Selection)
				return this;
			return base.GetPattern(patternInterface);
		}
		protected override List<AutomationPeer> GetChildrenCore() {
			var list = new List<AutomationPeer>();
			for(int i = 0; i < Owner.Items.Count; i++) {
                object item = Owner.ItemContainerGenerator.ContainerFromIndex(i);
                FrameworkElement element = item as FrameworkElement;
				if(element != null) {
					var peer = UIElementAutomationPeer.CreatePeerForElement(element as UIElement);
					if(peer != null) {
						list.Add(peer);
					}
				}
			}
			// The back button is appended after the item peers, and only when both the back
			// command and the navigation header exist.
			if(Owner.BackCommand != null && Owner.PartNavigationHeader != null)
				list.Add(UIElementAutomationPeer.CreatePeerForElement(Owner.PartNavigationHeader.PartBackButton));
			return list;
		}
		#region ISelectionPattern Members
		public bool CanSelectMultiple {
			get { return false; }
		}
		public IRawElementProviderSimple[] GetSelection() {
			if(Owner.SelectedItem == null)
				return null;
			var control = Owner.ItemContainerGenerator.ContainerFromItem(Owner.SelectedItem) as UIElement;
			if(control == null)
				return null;
			var peer = UIElementAutomationPeer.CreatePeerForElement(control);
			if(peer == null)
				return null;
			var provider = ProviderFromPeer(peer);
			if(provider == null)
				return null;
			return new IRawElementProviderSimple[] { provider };
		}
		public bool IsSelectionRequired {
			get { return Owner.Items.Count != 0; }
		}
		#endregion
	}
	/// <summary>
	/// Name and automation id fall back to the item's Header through the headered base class.
	/// </summary>
	public class SlideViewItemAutomationPeer
		: HeaderedControlAutomationPeerBase<SlideViewItem>,
		IInvokeProvider {
		public SlideViewItemAutomationPeer(SlideViewItem owner) : base(owner) { }
		protected override object Header {
			get { return Owner.Header; }
		}
		protected override AutomationControlType GetAutomationControlTypeCore() {
			return AutomationControlType.ListItem;
		}
		public override object GetPattern(PatternInterface patternInterface) {
			if(patternInterface == PatternInterface.Invoke)
				return this;
			return base.GetPattern(patternInterface);
		}
		#region IInvokeProvider Members
		/// <summary>
		/// Invoke goes through IClickableControl.OnClick, so automation triggers the same handler
		/// as a click.
		/// </summary>
		public void Invoke() {
			(Owner as DevExpress.Xpf.Controls.Primitives.IClickableControl).OnClick();
		}
		#endregion
	}
}
