/*
 * Builds the UI Automation tree for a hamburger menu control: its root, its pane, its sub-menus,
 * the sub-menu flyout panes, and its buttons. Each peer gathers its children in GetChildrenCore.
 * That method opens a temporary list, runs FillChildrenOverride, and FillChildrenOverride adds
 * entries through AddAutomationChild. Peers for elements inside the menu adjust their bounding
 * rectangles to the menu's pane width or button height when the menu is compact. The root and
 * sub-menu peers map view or flyout state to ExpandCollapse. Button peers implement Invoke by
 * calling a non-public OnClick method through reflection.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Media;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.WindowsUI.Internal;
using DevExpress.Xpf.WindowsUI.UIAutomation;

namespace DevExpress.Xpf.WindowsUI.Automation {
	/// <summary>
	/// Root peer, reported as a Group. It serves both the ExpandCollapse and Selection patterns
	/// itself, because GetPattern returns this for either.
	/// </summary>
	public class HambugerMenuAutomationPeer : HamburgerMenuAutomationPeerBase<HamburgerMenu>, ISelectionProvider, IExpandCollapseProvider {
		/// <summary>
		/// Closed maps to Collapsed, the two compact states map to PartiallyExpanded, and every
		/// other state maps to Expanded.
		/// </summary>
		public ExpandCollapseState ExpandCollapseState { get { return HamburgerMenuAutomationHelper.GetMenuState(Owner.ViewState); } }
		public bool CanSelectMultiple { get { return false; } }
		public bool IsSelectionRequired { get { return false; } }
		public HambugerMenuAutomationPeer(HamburgerMenu element) : base(element) { }
		protected override AutomationControlType GetAutomationControlTypeCore() {
			return AutomationControlType.Group;
		}
		/// <summary>
		/// Children come in this order: the toggle button, a separate pane peer built over the same
		/// menu, then the content. If Content is a visible UIElement without its own peer, its
		/// visual tree is searched for descendants that have peers.
		/// </summary>
		protected override void FillChildrenOverride() {
			AddAutomationChild(Owner.ToggleStateButton);
			AddAutomationChild(new HamburgerMenuPaneAutomationPeer(Owner));
			if (!AddAutomationChild(Owner.Content)) AddAutomationChildRecursive(Owner.Content);
		}
		/// <summary>
		/// Each check reads the state left by the previous line. The targets Opened, Inline and
		/// Overlay are never tested by a later line, so at most one transition happens. For
		/// example, CompactInline becomes Inline, while Overlay stays unchanged.
		/// </summary>
		public void Expand() {
			if (Owner.ViewState == HamburgerMenuViewState.Closed) Owner.ViewState = HamburgerMenuViewState.Opened;
			if (Owner.ViewState == HamburgerMenuViewState.CompactInline) Owner.ViewState = HamburgerMenuViewState.Inline;
			if (Owner.ViewState == HamburgerMenuViewState.CompactOverlay) Owner.ViewState = HamburgerMenuViewState.Overlay;
		}
		/// <summary>
		/// This mirrors Expand: Opened goes to Closed, Inline to CompactInline, and Overlay to
		/// CompactOverlay. A state that is already collapsed or compact is left alone.
		/// </summary>
		public void Collapse() {
			if (Owner.ViewState == HamburgerMenuViewState.Opened) Owner.ViewState = HamburgerMenuViewState.Closed;
			if (Owner.ViewState == HamburgerMenuViewState.Inline) Owner.ViewState = HamburgerMenuViewState.CompactInline;
			if (Owner.ViewState == HamburgerMenuViewState.Overlay) Owner.ViewState = HamburgerMenuViewState.CompactOverlay;
		}
		/// <summary>
		/// Maps SelectedItem to its container, makes a peer for it and turns that peer into a
		/// provider. The result is a one-element array, or null through Return's fallback when no
		/// provider comes out.
		/// </summary>
		public IRawElementProviderSimple[] GetSelection() {
			return (Owner.ContainerFromItem(Owner.SelectedItem) as UIElement).With(x => UIElementAutomationPeer.CreatePeerForElement(x))
				.With(x => ProviderFromPeer(x)).Return(x => new[] { x }, () => null);
		}
		public override object GetPattern(PatternInterface patternInterface) {
			if (patternInterface == PatternInterface.ExpandCollapse || patternInterface == PatternInterface.Selection) return this;
			return base.GetPattern(patternInterface);
		}
	}
	/// <summary>
	/// Wraps the same HamburgerMenu as the root peer but reports as a Pane.
	/// UseOwnWidthInNonCompactMode is false, so the base class replaces the width with the pane
	/// width in both compact and open modes.
	/// </summary>
	public class HamburgerMenuPaneAutomationPeer : HamburgerMenuElementAutomationPeerBase<HamburgerMenu> {
		protected override HamburgerMenu Menu { get { return Owner; } }
		protected override bool UseOwnWidthInNonCompactMode { get { return false; } }
		public HamburgerMenuPaneAutomationPeer(HamburgerMenu owner) : base(owner) { }
		protected override AutomationControlType GetAutomationControlTypeCore() {
			return AutomationControlType.Pane;
		}
		protected override void FillChildrenOverride() {
			var pane = Owner.SplitView.With(x => x.Pane) as FrameworkElement;
			// No children are reported while the split view has no pane or the menu is not
			// actually visible.
			if (pane == null || !Owner.ActualIsMenuVisible) return;
			// Visible items are gathered from three named template parts in fixed order: top,
			// bottom, then bottom bar.
			FillChidrenFromPanel(LayoutHelper.FindElementByName(pane, "PART_TopItemsPanel"));
			FillChidrenFromPanel(LayoutHelper.FindElementByName(pane, "PART_BottomItemsPanel"));
			FillChidrenFromPanel(LayoutHelper.FindElementByName(pane, "PART_BottomBarItemsPanel"));
		}
		private void FillChidrenFromPanel(DependencyObject panel) {
			var p = panel as HamburgerMenuPanelBase;
			// A part that is missing, or is not a HamburgerMenuPanelBase, adds nothing.
			if (p == null) return;
			foreach (var x in p.GetVisibleItems()) AddAutomationChild(x);
		}
	}
	public abstract class HamburgerMenuElementAutomationPeerBase<T> : HamburgerMenuAutomationPeerBase<T> where T : FrameworkElement {
		protected abstract HamburgerMenu Menu { get; }
		protected virtual bool UseOwnWidthInNonCompactMode { get { return true; } }
		public HamburgerMenuElementAutomationPeerBase(T owner) : base(owner) { }
		/// <summary>
		/// Example: with a compact menu whose CompactWidth is 48, a rectangle 200 wide becomes 48
		/// wide. In open mode the peer's own width is kept unless UseOwnWidthInNonCompactMode is
		/// false. A NaN pane width leaves the rectangle untouched.
		/// </summary>
		protected override Rect GetBoundingRectangleCore() {
			var rect = base.GetBoundingRectangleCore();
			if (Menu == null || (!Menu.IsCompact && UseOwnWidthInNonCompactMode)) return rect;
			var width = GetMenuPaneWidth(Menu);
			if (!double.IsNaN(width)) rect.Width = width;
			return rect;
		}
	}
	public abstract class HamburgerMenuAutomationPeerBase<T> : WinUIAutomationPeerBase<T> where T : FrameworkElement {
		/// <summary>
		/// The list exists only while GetChildrenCore runs and is null at every other time.
		/// AddAutomationChild and AddAutomationChildRecursive therefore belong inside
		/// FillChildrenOverride.
		/// </summary>
		List<AutomationPeer> Children { get; set; }
		protected HamburgerMenuAutomationPeerBase(T owner) : base(owner) { }
		protected override string GetNameImpl() {
			var name = base.GetNameImpl();
			// If the base yields no name and the owner is a ContentControl whose Content is a
			// string, that string becomes the name.
			if (string.IsNullOrEmpty(name)) name = Owner.With(x => x as ContentControl).With(x => x.Content) as string;
			return name;
		}
		/// <summary>
		/// Sealed so that subclasses only fill the list. The field is cleared afterwards, so a
		/// later call starts from an empty list.
		/// </summary>
		protected sealed override List<AutomationPeer> GetChildrenCore() {
			Children = new List<AutomationPeer>();
			if (Owner != null) FillChildrenOverride();
			var result = Children;
			Children = null;
			return result;
		}
		protected virtual void FillChildrenOverride() { }
		/// <summary>
		/// Returns true when a peer was added, or when a UIElement was skipped as hidden. Returns
		/// false for null, for non-elements, and for elements without a peer. The root peer uses
		/// false to decide whether to recurse.
		/// </summary>
		protected bool AddAutomationChild(object child) {
			if (child is AutomationPeer) {
				Children.Add((AutomationPeer)child);
				return true;
			}
			return AddAutomationChildCore(Children, child as System.Windows.UIElement);
		}
		protected void AddAutomationChildRecursive(object child) {
			AddChildrenRecursiveCore(Children, child as System.Windows.UIElement);
		}
		/// <summary>
		/// Descent stops at any element that is hidden or has a peer, so nothing beneath a
		/// peer-owning or hidden element is reported separately.
		/// </summary>
		static void AddChildrenRecursiveCore(List<AutomationPeer> children, System.Windows.UIElement parent) {
			if (children == null || parent == null || AddAutomationChildCore(children, parent)) return;
			int count = VisualTreeHelper.GetChildrenCount(parent);
			if (count <= 0) return;
			for (int i = 0; i < count; i++) {
				var child = VisualTreeHelper.GetChild(parent, i);
				AddChildrenRecursiveCore(children, child as System.Windows.UIElement);
			}
		}
		static bool AddAutomationChildCore(List<AutomationPeer> children, System.Windows.UIElement child) {
			bool result = false;
			if (children != null && child != null) {
				// A hidden, collapsed or fully transparent element counts as handled but adds no
				// peer. This keeps the recursive search out of its subtree.
				if (child.Visibility != Visibility.Visible || child.Opacity == 0) result = true;
				else {
					var peer = UIElementAutomationPeer.CreatePeerForElement(child);
					if (peer != null) {
						result = true;
						children.Add(peer);
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Width is chosen in priority order: CompactWidth when compact, then an explicit
		/// OpenPaneWidth, then the pane's ActualWidth. NaN means no width is known, and callers
		/// then keep their own.
		/// </summary>
		protected static double GetMenuPaneWidth(HamburgerMenu menu) {
			if (menu == null) return double.NaN;
			if (menu.IsCompact) return menu.CompactWidth;
			if (!double.IsNaN(menu.OpenPaneWidth)) return menu.OpenPaneWidth;
			if (menu != null && menu.SplitView != null) {
				var pane = menu.SplitView.Pane as FrameworkElement;
				if (pane != null) return pane.ActualWidth;
			}
			return double.NaN;
		}
	}
	internal static class HamburgerMenuAutomationHelper {
		internal static ExpandCollapseState GetMenuState(HamburgerMenuViewState state) {
			switch (state) {
				case HamburgerMenuViewState.Closed: return ExpandCollapseState.Collapsed;
				case HamburgerMenuViewState.CompactInline:
				case HamburgerMenuViewState.CompactOverlay: return ExpandCollapseState.PartiallyExpanded;
				// Opened and every unlisted state, such as Inline or Overlay, report Expanded.
				case HamburgerMenuViewState.Opened:
				default: return ExpandCollapseState.Expanded;
			}
		}
	}
	public class HamburgerSubMenuAutomationPeer : HamburgerMenuElementAutomationPeerBase<HamburgerSubMenu>, IExpandCollapseProvider, ISelectionProvider {
		public bool CanSelectMultiple { get { return false; } }
		public bool IsSelectionRequired { get { return false; } }
		/// <summary>
		/// A closed flyout reads as PartiallyExpanded, so this peer never reports Collapsed.
		/// </summary>
		public ExpandCollapseState ExpandCollapseState { get { return (Owner as IHamburgerMenuFlyoutItem).IsOpen ? ExpandCollapseState.Expanded : ExpandCollapseState.PartiallyExpanded; } }
		protected override HamburgerMenu Menu { get { return (Owner as ISupportOwner<HamburgerMenu>).With(x=>x.Owner); } }
		public HamburgerSubMenuAutomationPeer(HamburgerSubMenu owner) : base(owner) { }
		protected override System.Windows.Automation.Peers.AutomationControlType GetAutomationControlTypeCore() {
			return AutomationControlType.Group;
		}
		/// <summary>
		/// The header button is always included. Preview items are included unless the menu is
		/// known to be compact, and the flyout pane only while the flyout is open.
		/// </summary>
		protected override void FillChildrenOverride() {
			AddAutomationChild(Owner.Button);
			if (Menu == null || !Menu.IsCompact) 
				foreach (var item in Owner.PreviewItems) AddAutomationChild(item);
			if (ExpandCollapseState == ExpandCollapseState.Expanded) AddAutomationChild(Owner.FlyoutPane);
		}
		protected override Rect GetBoundingRectangleCore() {
			var rect = base.GetBoundingRectangleCore();
			var menu = Menu;
			// In compact mode the rectangle is trimmed to the button's ActualHeight, so it covers
			// only the button row.
			if (menu != null && menu.IsCompact && Owner.Button != null) rect.Height = Owner.Button.ActualHeight;
			return rect;
		}
		public void Expand() {
			(Owner as IHamburgerMenuFlyoutItem).ShowFlyout();
		}
		public void Collapse() {
			(Owner as IHamburgerMenuFlyoutItem).HideFlyout();
		}
		public IRawElementProviderSimple[] GetSelection() {
			// Selection is reported only in standalone selection mode; otherwise the provider
			// answers null.
			if(!Owner.IsStandaloneSelectionItemMode) 
				return null;
			return ((Owner as ISupportStandaloneSelection).ContainerFromItem(Owner.SelectedItem) as UIElement).With(x => UIElementAutomationPeer.CreatePeerForElement(x))
				.With(x => ProviderFromPeer(x)).Return(x => new[] { x }, () => null);
		}
		public override object GetPattern(PatternInterface patternInterface) {
			if (patternInterface == PatternInterface.ExpandCollapse || patternInterface == PatternInterface.Selection) return this;
			return base.GetPattern(patternInterface);
		}
	}
	public class HamburgerSubMenuPaneAutomationPeer : HamburgerMenuAutomationPeerBase<HamburgerSubMenuPane> {
		public HamburgerSubMenuPaneAutomationPeer(HamburgerSubMenuPane owner) : base(owner) { }
		protected override AutomationControlType GetAutomationControlTypeCore() {
			return AutomationControlType.Pane;
		}
		protected override void FillChildrenOverride() {
			// The back button is listed only while it is visible.
			if (Owner.IsBackButtonVisible) AddAutomationChild(Owner.BackButton);
			var items = Owner.ItemsSource as System.Collections.IEnumerable;
			foreach(var item in items) {
				// An item contributes its IVisualItem.Visual if it has one, otherwise the item
				// itself when it is a UIElement. Anything else reaches AddAutomationChild as null
				// and is ignored.
				var e = (item as IVisualItem).With(x => x.Visual) ?? item as System.Windows.UIElement;
				AddAutomationChild(e);
			}
		}
	}
	public class HamburgerMenuButtonAutomationPeer : HamburgerMenuButtonAutomationPeerBase<System.Windows.Controls.Button> {
		internal bool AllowVisualTreeSearch { get; set; }
		protected override HamburgerMenu Menu {
			get {
				// The owner link from the base comes first. Only when that is null, and searching
				// is allowed, are visual parents walked to find an enclosing HamburgerMenu.
				var menu = base.Menu ?? (AllowVisualTreeSearch ? LayoutHelper.FindParentObject<HamburgerMenu>(Owner) : null);
				return menu;
			}
		}
		public HamburgerMenuButtonAutomationPeer(System.Windows.Controls.Button owner) : base(owner) { 
			// Visual tree search is on by default; internal code can switch it off.
			AllowVisualTreeSearch = true;
		}
	}
	public class HamburgerMenuHyperlinkButtonAutomationPeer : HamburgerMenuButtonAutomationPeerBase<HamburgerMenuHyperlinkButton> {
		internal bool AllowVisualTreeSearch { get; set; }
		protected override HamburgerMenu Menu {
			get {
				var menu = base.Menu ?? (AllowVisualTreeSearch ? LayoutHelper.FindParentObject<HamburgerMenu>(Owner) : null);
				return menu;
			}
		}
		public HamburgerMenuHyperlinkButtonAutomationPeer(HamburgerMenuHyperlinkButton owner) : base(owner) { 
			AllowVisualTreeSearch = true;
		}
	}
	public class HamburgerMenuEmptySpaceButtonAutomationPeer : HamburgerMenuButtonAutomationPeerBase<System.Windows.Controls.Button> {
		protected override HamburgerMenu Menu {
			get {
				// This peer always finds its menu by walking visual parents and ignores any owner
				// link.
				return LayoutHelper.FindParentObject<HamburgerMenu>(Owner);
			}
		}
		public HamburgerMenuEmptySpaceButtonAutomationPeer(System.Windows.Controls.Button owner) : base(owner) { }
	}
	public class HamburgerMenuSelectableButtonAutomationPeer<T> : HamburgerMenuButtonAutomationPeerBase<T>, ISelectionItemProvider 
		where T : System.Windows.Controls.Button, ISelectable {
		public bool IsSelected { get { return Owner.IsSelected; } }
		/// <summary>
		/// No selection container is reported, and AddToSelection simply selects, because the menu
		/// never allows multiple selection.
		/// </summary>
		public IRawElementProviderSimple SelectionContainer { get { return null; } }
		public HamburgerMenuSelectableButtonAutomationPeer(T owner) : base(owner) { }
		public void AddToSelection() {
			Select();
		}
		public void RemoveFromSelection() {
			Owner.IsSelected = false;
		}
		public void Select() {
			Owner.IsSelected = true;
		}
		public override object GetPattern(PatternInterface patternInterface) {
			if (patternInterface == PatternInterface.SelectionItem) return this;
			return base.GetPattern(patternInterface);
		}
	}
	public abstract class HamburgerMenuButtonAutomationPeerBase<T> : HamburgerMenuItemAutomationPeerBase<T>, IInvokeProvider
		where T : System.Windows.Controls.Primitives.ButtonBase {
		public HamburgerMenuButtonAutomationPeerBase(T owner) : base(owner) {
		}
		public override object GetPattern(PatternInterface patternInterface) {
			if (patternInterface == PatternInterface.Invoke) return this;
			return base.GetPattern(patternInterface);
		}
		protected override AutomationControlType GetAutomationControlTypeCore() {
			return AutomationControlType.Button;
		}
		void IInvokeProvider.Invoke() {
			// A disabled owner raises ElementNotEnabledException, as UI Automation expects of
			// Invoke.
			if (!Owner.IsEnabled) throw new ElementNotEnabledException();
			// OnClick is looked up by name among the non-public instance methods of the owner's
			// runtime type and then called with no arguments.
			var method = Owner.GetType().GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			method.Invoke(Owner, null);
		}
	}
	public abstract class HamburgerMenuItemAutomationPeerBase<T> : HamburgerMenuElementAutomationPeerBase<T> where T : FrameworkElement {
		/// <summary>
		/// The menu comes from the owner's ISupportOwner link and is null when the owner does not
		/// implement it.
		/// </summary>
		protected override HamburgerMenu Menu { get { return (Owner as ISupportOwner<HamburgerMenu>).With(x => x.Owner); } }
		public HamburgerMenuItemAutomationPeerBase(T owner) : base(owner) {
		}
	}
}
