/*
 * Provides a hamburger-menu entry that opens a URI rather than selecting a page. On click it asks
 * the owning menu whether the click may be handled, raises a cancelable RequestNavigate, starts
 * the URI through SafeProcess, and then may close the menu. The owner is stored and read through
 * the GetOwner and SetOwner extension calls. The static constructor registers the dependency
 * properties with their defaults and the placement callback, and the inherited command and click
 * members are hidden from designers while still forwarding to the base button.
 */
namespace DevExpress.Xpf.WindowsUI {
	using System;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls.Primitives;
	using DevExpress.Data.Utils;
	using DevExpress.Mvvm.Native;
	using DevExpress.Mvvm.UI.Native;
	using DevExpress.Xpf.WindowsUI.Automation;
	using DevExpress.Xpf.WindowsUI.Internal;
	using System.Windows.Automation.Peers;
	using System.Windows.Input;
	public class HamburgerMenuHyperlinkButton : ButtonBase, IHamburgerMenuItem, IVisualItem, ISupportOwner<HamburgerMenu> {
		public static readonly DependencyProperty NavigateUriProperty;
		public static readonly DependencyProperty PlacementProperty;
		public static readonly DependencyProperty CompactModeVisibilityProperty;
		public static readonly DependencyProperty CollapseMenuOnClickProperty;
		/// <summary>
		/// Registers each dependency property once per type: Placement defaults to Bottom and its
		/// change runs OnPlacementChanged, CompactModeVisibility defaults to Hidden, and
		/// CollapseMenuOnClick defaults to true.
		/// </summary>
		static HamburgerMenuHyperlinkButton() {
			var dProp = DependencyPropertyRegistrator<HamburgerMenuHyperlinkButton>.New();
			dProp.OverrideDefaultStyleKey();
			dProp.Register(x => x.NavigateUri, out NavigateUriProperty, (Uri)null);
			dProp.Register(x => x.Placement, out PlacementProperty, HamburgerMenuItemPlacement.Bottom,
				(d, e) => d.OnPlacementChanged());
			dProp.Register(x => x.CompactModeVisibility, out CompactModeVisibilityProperty, HamburgerItemCompactModeVisibility.Hidden);
			dProp.Register(x => x.CollapseMenuOnClick, out CollapseMenuOnClickProperty, true);
		}
		public HamburgerMenuItemPlacement Placement {
			get { return (HamburgerMenuItemPlacement)GetValue(PlacementProperty); }
			set { SetValue(PlacementProperty, value); }
		}
		public Uri NavigateUri {
			get { return (Uri)GetValue(NavigateUriProperty); }
			set { SetValue(NavigateUriProperty, value); }
		}
		public event EventHandler<CancelEventArgs> RequestNavigate;
		public HamburgerItemCompactModeVisibility CompactModeVisibility {
			get { return (HamburgerItemCompactModeVisibility)GetValue(CompactModeVisibilityProperty); }
			set { SetValue(CompactModeVisibilityProperty, value); }
		}
		public bool CollapseMenuOnClick {
			get { return (bool)GetValue(CollapseMenuOnClickProperty); }
			set { SetValue(CollapseMenuOnClickProperty, value); }
		}
		public HamburgerMenu Owner { get { return this.GetOwner(); } }
		HamburgerMenu ISupportOwner<HamburgerMenu>.Owner {
			get { return Owner; }
			set {
				HamburgerMenu oldValue = Owner;
				// Casting to object forces a reference comparison, so OnOwnerChanged runs only
				// when a different menu instance or null is assigned, and it receives the previous
				// owner.
				if((object)oldValue != (object)value) {
					this.SetOwner(value);
					OnOwnerChanged(oldValue);
				}
			}
		}
		/// <summary>
		/// These new members only forward to ButtonBase; the attributes hide them from property
		/// grids and IntelliSense without changing how they behave.
		/// </summary>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public new ICommand Command { get { return base.Command; } set { base.Command = value; } }
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public new event System.Windows.RoutedEventHandler Click {
			add { base.Click += value; }
			remove { base.Click -= value; }
		}
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public new object CommandParameter { get { return base.CommandParameter; } set { base.CommandParameter = value; } }
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public new System.Windows.IInputElement CommandTarget { get { return base.CommandTarget; } set { base.CommandTarget = value; } }
		System.Windows.UIElement IVisualItem.Visual { get { return this; } }
		public HamburgerMenuHyperlinkButton() {
			this.DefaultStyleKey = typeof(HamburgerMenuHyperlinkButton);
		}
		protected override AutomationPeer OnCreateAutomationPeer() {
			return new HamburgerMenuHyperlinkButtonAutomationPeer(this);
		}
		protected override void OnClick() {
			// Return yields true when Owner is null, so a button with no owner still handles
			// clicks; a menu that answers false stops both navigation and collapsing.
			if(!((IHamburgerMenu)Owner).Return(x => x.CanProcessItemClick(this), () => true)) return;
			if(NavigateUri != null) {
				var args = new CancelEventArgs();
				// Do invokes the event only when handlers are attached, and any handler may set
				// Cancel on the shared args.
				RequestNavigate.Do(x => x(this, args));
				// A cancelled navigation leaves the whole method, so the menu is not collapsed
				// either.
				if(args.Cancel) return;
				SafeProcess.Start(NavigateUri.AbsoluteUri, null, null);
			}
			// Also reached when NavigateUri is null, so a link without a target still closes the
			// menu; Do skips the call when there is no owner.
			if(CollapseMenuOnClick) Owner.Do(x => x.CloseMenu());
		}
		protected virtual void OnOwnerChanged(HamburgerMenu oldValue) {
		}
		/// <summary>
		/// Called from the Placement change callback registered in the static constructor.
		/// </summary>
		protected virtual void OnPlacementChanged() {
			this.UpdateCollectionIndex();
		}
	}
}
