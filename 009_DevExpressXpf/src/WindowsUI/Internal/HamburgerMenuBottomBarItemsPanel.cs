/*
 * Bottom-bar version of the items panel: it lays out with the bottom-bar calculator and adds a
 * separator as its only special element.
 */
using DevExpress.Mvvm.UI.Native;

namespace DevExpress.Xpf.WindowsUI.Internal {
	public class HamburgerMenuBottomBarItemsPanel : HamburgerMenuItemsPanelBase {
		protected override IHamburgerMenuLayoutCalculator CreateDefaultLayoutCalculator() {
			return new HamburgerMenuBottomBarItemsLayoutCalculator();
		}

		protected override void InitializeSpecialElementsCore() {
			SpecialElements.Add(new HamburgerMenuBottomBarSeparator());
		}
	}
}
