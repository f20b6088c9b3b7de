/*
 * Defines the event argument types a hamburger menu raises, an adaptive layout controller that
 * picks the menu's view state from its width, and a bindable settings object for templates. The
 * controller keeps its own ViewState and pushes each change into the attached IHamburgerMenu.
 * Changes to width, thresholds, allowed states or visibility all recompute the state through
 * UpdateViewState. Opening and closing the pane step between paired states (Closed/Opened,
 * CompactInline/Inline, CompactOverlay/Overlay). The last inline variant left is remembered, so
 * widening the window again restores it.
 */
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI;
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using DevExpress.Mvvm;
using DevExpress.Xpf.WindowsUI.Internal;
using System.ComponentModel;

namespace DevExpress.Xpf.WindowsUI {
	public class HamburgerMenuPreviewItemClickEventArgs : CancelEventArgs {
		object sourceItem;
		object hamburgerItem;

		public object SourceItem { get { return sourceItem; } }
		public object HamburgerItem { get { return hamburgerItem; } }

		/// <summary>
		/// Only SourceItem is checked for null, so HamburgerItem may be null; Cancel is inherited
		/// from CancelEventArgs.
		/// </summary>
		public HamburgerMenuPreviewItemClickEventArgs(object sourceItem, object hamburgerItem) {
			if(sourceItem == null) throw new ArgumentNullException("SourceItem");
			this.sourceItem = sourceItem;

			this.hamburgerItem = hamburgerItem;
		}
	}

	public class HamburgerMenuNavigatingEventArgs : CancelEventArgs {
		#region dogma
		readonly ISupportNavigationTarget navigationTarget;
		readonly object parentViewModel;
		public ISupportNavigationTarget NavigationTarget { get { return navigationTarget; } }
		public object ParentViewModel { get { return parentViewModel; } }

		/// <summary>
		/// Only the target is checked for null; the parent view model may be null.
		/// </summary>
		internal HamburgerMenuNavigatingEventArgs(ISupportNavigationTarget target, object parentVm) {
			if(target == null) throw new ArgumentNullException("NavigationTarget");
			navigationTarget = target;
			parentViewModel = parentVm;
		}
		#endregion
	}

	public class HamburgerMenuSelectedItemChangedEventArgs : RoutedEventArgs {
		#region dogma
		readonly object newItem;
		readonly object oldItem;
		public object NewItem { get { return newItem; } }
		public object OldItem { get { return oldItem; } }

		/// <summary>
		/// The same old/new payload is raised as a different routed event depending on the source:
		/// this overload uses the menu's event and the one below uses the submenu's.
		/// </summary>
		internal HamburgerMenuSelectedItemChangedEventArgs(HamburgerMenu hamburger, object oldItem, object newItem)
			: base(HamburgerMenu.SelectedItemChangedEvent, hamburger) {
			this.oldItem = oldItem;
			this.newItem = newItem;
		}

		internal HamburgerMenuSelectedItemChangedEventArgs(HamburgerSubMenu subMenu, object oldItem, object newItem)
			: base(HamburgerSubMenu.SelectedItemChangedEvent, subMenu) {
			this.oldItem = oldItem;
			this.newItem = newItem;
		}
		#endregion
	}

	public class HamburgerMenuViewStateChangedEventArgs : RoutedEventArgs {
		#region dogma
		readonly HamburgerMenuViewState newState;
		readonly HamburgerMenuViewState oldState;
		readonly Boolean isMenuVisible;
		public HamburgerMenuViewState NewState { get { return newState; } }
		public HamburgerMenuViewState OldState { get { return oldState; } }
		public Boolean IsMenuVisible { get { return isMenuVisible; } }

		/// <summary>
		/// Carries menu visibility alongside the state pair, so a handler can tell a hidden menu
		/// from one that is only closed.
		/// </summary>
		internal HamburgerMenuViewStateChangedEventArgs(HamburgerMenu hamburger, HamburgerMenuViewState oldState, HamburgerMenuViewState newState, bool isMenuVisible)
			: base(HamburgerMenu.ViewStateChangedEvent, hamburger) {
			this.oldState = oldState;
			this.newState = newState;
			this.isMenuVisible = isMenuVisible;
		}
		#endregion
	}

	public class HamburgerMenuAdaptiveLayoutController : IHamburgerMenuLayoutController {
		HamburgerMenuViewState viewState = HamburgerMenuViewState.Closed;
		/// <summary>
		/// Both thresholds are compared with ActualWidth: a width at or below the first gives
		/// Closed, and one at or below the second gives CompactOverlay.
		/// </summary>
		double minimizedFlyoutStateThreshold = 720, vompactOverlayStateThreshold = 1024;
		bool isMenuVisible = true;
		HamburgerMenuAvailableViewStates availableViewStates = HamburgerMenuAvailableViewStates.All;
		IHamburgerMenu menu;
		double actualWidth = 0;

		public HamburgerMenuViewState ViewState {
			get { return viewState; }
			set {
				PropertySetterHelper.SetProperty(ref viewState, value, OnViewStateChanged);
			}
		}
		public double MinimizedFlyoutStateThreshold {
			get { return minimizedFlyoutStateThreshold; }
			set {
				PropertySetterHelper.SetProperty(ref minimizedFlyoutStateThreshold, value, UpdateViewState);
			}
		}
		public double CompactOverlayStateThreshold {
			get { return vompactOverlayStateThreshold; }
			set {
				PropertySetterHelper.SetProperty(ref vompactOverlayStateThreshold, value, UpdateViewState);
			}
		}
		public double ActualWidth {
			get { return actualWidth; }
			set { PropertySetterHelper.SetProperty(ref actualWidth, value, UpdateViewState); }
		}
		public HamburgerMenuAvailableViewStates AvailableViewStates {
			get { return availableViewStates; }
			set {
				PropertySetterHelper.SetProperty(ref availableViewStates, value, UpdateViewState);
			}
		}
		public bool IsMenuVisible {
			get { return isMenuVisible; }
			set {
				PropertySetterHelper.SetProperty(ref isMenuVisible, value, OnIsMenuVisibleChanged);
			}
		}
		/// <summary>
		/// Read only in AttachMenu, so it has to be set before attaching to choose which inline
		/// variant appears first.
		/// </summary>
		public bool IsCompactOnShow { get; set; }
		/// <summary>
		/// The inline variant (Inline or CompactInline) restored when the width again allows inline
		/// display; OnViewStateChanged updates it whenever one of those states is left.
		/// </summary>
		protected HamburgerMenuViewState SavedInlineState { get; set; }
		/// <summary>
		/// Seeds the saved inline variant and computes the state for the current width. It then
		/// pushes the state to the menu even if the recomputation left it at the default Closed.
		/// </summary>
		public void AttachMenu(IHamburgerMenu menu) {
			this.menu = menu;
			this.SavedInlineState = IsCompactOnShow ? HamburgerMenuViewState.CompactInline : HamburgerMenuViewState.Inline;
			UpdateViewState();
			// Passing Closed as the old value pushes the current state without overwriting the
			// SavedInlineState chosen above.
			OnViewStateChanged(HamburgerMenuViewState.Closed);
		}

		public void ClosePane() {
			OnPaneClosed();
		}
		public void OnPaneClosed() {
			GotoClosedPaneState();
		}
		/// <summary>
		/// Opening is tried first, and the pane closes only if nothing opened: CompactInline
		/// becomes Inline, and pressing again turns Inline back into CompactInline.
		/// </summary>
		public void ToggleViewState() {
			if(!GotoOpenedPaneState()) GotoClosedPaneState();
		}
		/// <summary>
		/// The checks run in sequence, but no target state is tested by a later check, so at most
		/// one step happens; it returns whether the state changed. Closed, CompactInline and
		/// CompactOverlay stay as they are.
		/// </summary>
		bool GotoClosedPaneState() {
			var origState = ViewState;
			if(this.ViewState == HamburgerMenuViewState.Opened)
				this.ViewState = HamburgerMenuViewState.Closed;
			if(this.ViewState == HamburgerMenuViewState.Inline)
				this.ViewState = HamburgerMenuViewState.CompactInline;
			if(this.ViewState == HamburgerMenuViewState.Overlay)
				this.ViewState = HamburgerMenuViewState.CompactOverlay;
			return origState != ViewState;
		}
		bool GotoOpenedPaneState() {
			var origState = ViewState;
			if(this.ViewState == HamburgerMenuViewState.Closed)
				this.ViewState = HamburgerMenuViewState.Opened;
			if(this.ViewState == HamburgerMenuViewState.CompactInline)
				this.ViewState = HamburgerMenuViewState.Inline;
			if(this.ViewState == HamburgerMenuViewState.CompactOverlay)
				this.ViewState = HamburgerMenuViewState.Overlay;
			return origState != ViewState;
		}

		protected virtual void OnIsMenuVisibleChanged() {
			UpdateViewState();
		}
		/// <summary>
		/// Leaving an inline state records it. For example, narrowing from Inline to CompactOverlay
		/// saves Inline, so widening later returns to Inline rather than CompactInline.
		/// </summary>
		protected virtual void OnViewStateChanged(HamburgerMenuViewState oldValue) {
			if(oldValue == HamburgerMenuViewState.CompactInline || oldValue == HamburgerMenuViewState.Inline) SavedInlineState = oldValue;
			menu.Do(x => x.ViewState = this.ViewState);
		}
		void UpdateViewState() {
			// A hidden menu or a missing menu always forces Closed, and this check comes before
			// the design-mode exit, so it also applies in the designer.
			if(!IsMenuVisible || menu == null) {
				ViewState = HamburgerMenuViewState.Closed;
				return;
			}
			if(ViewModelBase.IsInDesignMode) return;
			// A state that is not allowed gets the threshold -1, which no non-negative width can
			// reach. With the defaults 720 and 1024 and every flag set, width 600 gives Closed,
			// 900 gives CompactOverlay and 1200 gives the inline branch.
			var overlayThreshold = AvailableViewStates.HasFlag(HamburgerMenuAvailableViewStates.Overlay) ? CompactOverlayStateThreshold : -1;
			var flyoutThreshold = AvailableViewStates.HasFlag(HamburgerMenuAvailableViewStates.Flyout) ? MinimizedFlyoutStateThreshold : -1;
			if(ActualWidth <= flyoutThreshold) ViewState = HamburgerMenuViewState.Closed;
			else if(ActualWidth <= overlayThreshold) ViewState = HamburgerMenuViewState.CompactOverlay;
			else {
				// Inline wins over Overlay when both are allowed. If neither is allowed, the pane
				// falls back to Closed.
				if(AvailableViewStates.HasFlag(HamburgerMenuAvailableViewStates.Inline)) {
					// An existing inline variant is kept, so the user's compact/expanded choice
					// survives width changes above the thresholds.
					if(ViewState != HamburgerMenuViewState.Inline && ViewState != HamburgerMenuViewState.CompactInline) ViewState = SavedInlineState;
				} else if(AvailableViewStates.HasFlag(HamburgerMenuAvailableViewStates.Overlay)) ViewState = HamburgerMenuViewState.CompactOverlay;
				else ViewState = HamburgerMenuViewState.Closed;
			}
		}
	}
}
namespace DevExpress.Xpf.WindowsUI {
	using DevExpress.Xpf.WindowsUI.Themes;
	using global::System.Windows.Media.Animation;
	using DevExpress.Xpf.Core;
	using DevExpress.Xpf.WindowsUI.Base;
	/// <summary>
	/// A bag of values that templates bind to; setters are internal, so only this assembly updates
	/// them, and each change goes through BindableBase.SetProperty.
	/// </summary>
	public class HamburgerMenuTemplateSettings : BindableBase {
		internal HamburgerMenuTemplateSettings() {
		}
		public HamburgerMenuViewState ViewState { get { return GetProperty(() => ViewState); } internal set { SetProperty(() => ViewState, value); } }
		public bool IsMenuVisible { get { return GetProperty(() => IsMenuVisible); } internal set { SetProperty(() => IsMenuVisible, value); } }
		public bool IsCompact { get { return GetProperty(() => IsCompact); } internal set { SetProperty(() => IsCompact, value); } }
		public double CompactWidth { get { return GetProperty(() => CompactWidth); } internal set { SetProperty(() => CompactWidth, value); } }
		public double OpenPaneWidth { get { return GetProperty(() => OpenPaneWidth); } internal set { SetProperty(() => OpenPaneWidth, value); } }
		public double HeaderHeight { get { return GetProperty(() => HeaderHeight); } internal set { SetProperty(() => HeaderHeight, value); } }
		public bool IsHorizontalHeaderVisible { get { return GetProperty(() => IsHorizontalHeaderVisible); } internal set { SetProperty(() => IsHorizontalHeaderVisible, value); } }
		public Size MenuSize { get { return GetProperty(() => MenuSize); } internal set { SetProperty(() => MenuSize, value); } }
		public bool ShowRevealHighlightEffect { get { return GetProperty(() => ShowRevealHighlightEffect); } internal set { SetProperty(() => ShowRevealHighlightEffect, value); } }
	}
}
