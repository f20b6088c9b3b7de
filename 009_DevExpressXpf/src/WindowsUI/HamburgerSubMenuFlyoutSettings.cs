/*
 * Flyout settings for submenus: right-side placement with no indicator, one position calculator
 * reused by each settings instance, and a fresh animator on every request.
 */
using System.Windows;
using System.Windows.Media.Animation;
using DevExpress.Xpf.Editors.Flyout.Native;
using DevExpress.Xpf.Editors.Flyout;
using DevExpress.Xpf.Core;

namespace DevExpress.Xpf.WindowsUI {
    public class HamburgerSubMenuFlyoutSettings : FlyoutSettings {
        private HamburgerSubMenuFlyoutPositionCalculator calculator;       
        public HamburgerSubMenuFlyoutSettings() {
            ShowIndicator = false;
            Placement = FlyoutPlacement.Right;
        }
        public override FlyoutPositionCalculator CreatePositionCalculator() {
            // Created lazily once and cached, so repeated calls return the same calculator.
            return calculator ?? (calculator = new HamburgerSubMenuFlyoutPositionCalculator());
        }
        public override FlyoutAnimatorBase CreateAnimator() {
            return new HamburgerSubMenuFlyoutAnimator();
        }
    }
}
