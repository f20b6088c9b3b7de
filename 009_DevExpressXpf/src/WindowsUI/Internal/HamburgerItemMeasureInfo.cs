/*
 * Holds the layout data that hamburger menu panels keep for each item: the measured size, the item
 * behind its container, its bottom-bar placement and whether it stays visible in compact mode. The
 * size-only constructor sets just the size and allows height changes. The visual constructor reads
 * everything from an already-measured element and unwraps a TemplatedCollectionItemPresenter to
 * its RootElement. Location is not set by either constructor and is left for a layout step to fill
 * in. ToString builds a debug label from the item's content, tooltip or type name.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI.Native;

namespace DevExpress.Xpf.WindowsUI.Internal {
	public class HamburgerItemMeasureInfo {
		UIElement container;
		public Size DesiredSize { get; set;}
		public HamburgerMenuBottomBarItemPlacement? Placement { get; set;}
		public UIElement Item { get; set;}
		public UIElement Container {
			// container is set only by the visual constructor, so an instance built from a size
			// alone reports Item here.
			get { return container ?? Item; }
		}
		public bool IsSpecialItem { get; set;}
		public bool IsIconVisible { get; set; }
		public bool CanChangeItemHeight { get; set;}
		public Rect Location { get; set; }
		public bool ShowInCompact {
			get {
				// A CompactModeVisibility other than Default decides on its own, so Collapsed
				// hides the item even when it has an icon. Default, or an item that is not an
				// IHamburgerMenuItemBase, falls back to IsIconVisible.
				var item = Item as IHamburgerMenuItemBase;
				return item != null && item.CompactModeVisibility != HamburgerItemCompactModeVisibility.Default ?
					item.CompactModeVisibility == HamburgerItemCompactModeVisibility.Visible : IsIconVisible;
			}
		}
		public HamburgerItemMeasureInfo(Size desiredSize) {
			DesiredSize = desiredSize;
			CanChangeItemHeight = true;
		}
		public HamburgerItemMeasureInfo(UIElement visual) {
			DesiredSize = visual.DesiredSize;
			container = visual;
			var item = visual as TemplatedCollectionItemPresenter;
			if(item != null) Item = item.RootElement;
			else Item = visual;
			// Only an item whose Height is left unset (NaN) may be resized by layout. An explicit
			// Height, or an item that is not a FrameworkElement, gives false.
			CanChangeItemHeight = (Item as FrameworkElement).Return(x => double.IsNaN(x.Height), () => false);
			IsIconVisible = (Item as IGlyphElement).IsIconVisible();
			IsSpecialItem = Item is HamburgerMenuBottomBarSeparator || Item is HamburgerMenuEmptySpaceBar;
			// Stays null for items that are not bottom-bar items.
			Placement = (Item as IHamburgerMenuBottomBarItem).Return(x => (HamburgerMenuBottomBarItemPlacement?)x.Placement, () => null);
		}
		public override string ToString() {
			return string.Format("Item: {0}. DesiredSize: {1}, Location: {2}, ShowInCompact: {3}, IsSpecialItem {4}",
				GetName(Item), DesiredSize, Location, ShowInCompact, IsSpecialItem);
		}
		/// <summary>
		/// Tries string Content first, then a string ToolTip, then the type name. A null visual
		/// yields null.
		/// </summary>
		static string GetName(UIElement visual) {
			string title = string.Empty;
			title = (visual as ContentControl).With(x => x.Content as string);
			if(title == null) title = (visual as FrameworkElement).With(x => x.ToolTip as string);
			if (title == null && visual != null) 
				title = visual.GetType().Name;
			return title;
		}
	}
}
