/*
 * A docking panel that, when docked in a DockLayoutManagerEx, makes its maximize and restore
 * buttons follow whether that manager has a MaximizedPanel, and hides its pin button. Floating
 * panels, or panels under another manager type, keep the base visibility rules.
 */
using DevExpress.Xpf.Docking;

namespace GaltaVan.NetMemProfiler.WpfControls
{
    public class LayoutPanelEx : DevExpress.Xpf.Docking.LayoutPanel
    {
        public LayoutPanelEx()
        {
            this.ShowMaximizeButton = true;
            this.ShowRestoreButton = true;
            this.ShowPinButton = false;
        }

        /// <summary>
        /// With no panel maximized the button shows; once the manager records a MaximizedPanel, it
        /// hides on every docked panel of that manager.
        /// </summary>
        protected override bool CoerceIsMaximizeButtonVisible(bool visible)
        {
            var dockManager = LayoutItemsHelper.GetDockLayoutManager(this) as DockLayoutManagerEx;
            if (!this.IsFloating && dockManager != null)
                return dockManager.MaximizedPanel == null;

            return base.CoerceIsMaximizeButtonVisible(visible);
        }

        /// <summary>
        /// The inverse of the maximize rule, so in this branch only one of the two buttons shows at
        /// a time.
        /// </summary>
        protected override bool CoerceIsRestoreButtonVisible(bool visible)
        {
            var dockManager = LayoutItemsHelper.GetDockLayoutManager(this) as DockLayoutManagerEx;
            if (!this.IsFloating && dockManager != null)
            { 
                return dockManager.MaximizedPanel != null;
            }

            return base.CoerceIsRestoreButtonVisible(visible);
        }

        protected override bool CoerceIsPinButtonVisible(bool visible)
        {
            if (!IsFloating && LayoutItemsHelper.GetDockLayoutManager(this) is DockLayoutManagerEx)
            {
                return false;
            }

            return base.CoerceIsPinButtonVisible(visible);
        }
    }
}
