/*
 * Defines a templated separator item for the hamburger menu that takes part in the menu's item
 * interface and reports itself as its own visual. Placement defaults to Top and compact-mode
 * visibility defaults to Visible. Each placement change triggers the collection-index update.
 */
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.WindowsUI.Internal;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace DevExpress.Xpf.WindowsUI {
	public class HamburgerMenuItemSeparator : Control, IHamburgerMenuItem {
		public static readonly DependencyProperty PlacementProperty;
		public static readonly DependencyProperty CompactModeVisibilityProperty;

		static HamburgerMenuItemSeparator() {
			DependencyPropertyRegistrator<HamburgerMenuItemSeparator>.New()
				.OverrideDefaultStyleKey()
				.Register(x => x.Placement, out PlacementProperty, HamburgerMenuItemPlacement.Top, (d, e) => d.OnPlacementChanged())
				.Register(x => x.CompactModeVisibility, out CompactModeVisibilityProperty, HamburgerItemCompactModeVisibility.Visible);
		}

		public HamburgerMenuItemPlacement Placement {
			get { return (HamburgerMenuItemPlacement)GetValue(PlacementProperty); }
			set { SetValue(PlacementProperty, value); }
		}
		public HamburgerItemCompactModeVisibility CompactModeVisibility {
			get { return (HamburgerItemCompactModeVisibility)GetValue(CompactModeVisibilityProperty); }
			set { SetValue(CompactModeVisibilityProperty, value); }
		}
		UIElement IVisualItem.Visual {
			get { return this; }
		}
		/// <summary>
		/// Subclasses that override this should call base, or placement changes will stop
		/// triggering the collection-index update for this separator.
		/// </summary>
		protected virtual void OnPlacementChanged() {
			SplitCollectionItemExtensions.UpdateCollectionIndex(this);
		}
	}
}
