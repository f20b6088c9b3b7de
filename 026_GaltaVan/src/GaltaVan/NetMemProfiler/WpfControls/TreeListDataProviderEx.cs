/*
 * Keeps the tree list's maximum visible level pinned to the view's FixedVisibleLevel by reapplying
 * it after the base provider rebuilds its rows; the controller subclass only forwards its
 * constructor.
 */
using DevExpress.Xpf.Data;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using System.Runtime.CompilerServices;
using System.Windows;

namespace GaltaVan.NetMemProfiler.WpfControls {
    internal class TreeListDataControllerEx : TreeListDataController {
        public TreeListDataControllerEx(TreeListDataProvider dataProvider) : base(dataProvider) {
        }
    }

    public class TreeListDataProviderEx : TreeListDataProvider {
        internal TreeListDataProviderEx(TreeListViewEx view) : base(view) {
        }

        internal TreeListDataController Controller => base.Controller; 

        protected override void UpdateRows() {
            base.UpdateRows();

            if (!IsUpdateLocked) {
                TreeListViewEx view = (TreeListViewEx)this.View;
                // A negative FixedVisibleLevel leaves the base-computed level as is, and the
                // inequality check avoids assigning an unchanged value.
                if (view.FixedVisibleLevel >= 0 &&
                    this.MaxVisibleLevel != view.FixedVisibleLevel) {
                    this.MaxVisibleLevel = view.FixedVisibleLevel;
                }
            }
        }
    }
}
