/*
 * Positions a submenu flyout next to its target. The popup starts at the target's top-left corner.
 * For Left placement it is shifted so its right edge meets the target's right edge: a target right
 * of 300 and a popup width of 120 give x 180.
 */
namespace DevExpress.Xpf.WindowsUI.Internal {
    using System.Windows;
    using DevExpress.Xpf.Editors.Flyout;
    using DevExpress.Xpf.Editors.Flyout.Native;

    public class HamburgerSubMenuFlyoutPositionCalculator : FlyoutPositionCalculator {
        public HamburgerSubMenuFlyoutPositionCalculator() {
            // Turns off out-of-screen placement in the base calculator.
            AllowOutOfScreen = false;
        }

        public override void CalcLocation() {
            ContentSize = CalcSize();
            var popupSize = GetPopupSize(Placement);
            var popupBounds = new Rect(TargetBounds.TopLeft, popupSize);
            if(Placement == FlyoutPlacement.Left) popupBounds = new Rect(new Point(TargetBounds.Right - popupSize.Width, TargetBounds.Top), popupSize);

            Result.Location = popupBounds.Location;
            Result.Size = popupBounds.Size;
            Result.Placement = Placement;
            Result.State = CalculationState.Initialized;
        }
    }
}
