/*
 * Orders visible columns by GridControlEx column-order values, falling back to the default
 * comparison.
 */
using DevExpress.Xpf.Grid;
using System;

namespace GaltaVan.NetMemProfiler.WpfControls {
    public class TreeListViewBehaviorEx : TreeListViewBehavior {
        public TreeListViewBehaviorEx(TreeListView view) : base(view) {
        }

        protected override Nullable<int> VisibleComparisonCore(BaseColumn x, BaseColumn y) {
            GridControlEx g = this.View.DataControl as GridControlEx;

            int x_idx = GridControlEx.GetColumnOrder(x);
            int y_idx = GridControlEx.GetColumnOrder(y);
            // Falls back when either column is being moved, either order is negative, or the grid
            // isn't a GridControlEx; orders 2 and 5 give -1.
            if (x != null && g != null && !GridControlEx.GetInMoving(x) && !GridControlEx.GetInMoving(y) && x_idx >= 0 && y_idx >= 0) {
                return x_idx.CompareTo(y_idx);
            }

            return base.VisibleComparisonCore(x, y);
        }
    }
}
