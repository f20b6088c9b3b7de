/*
 * Supplies the behavior object that TableViewEx installs for itself. The constructor hands the
 * view to the DevExpress base, and the column comparison override returns the base result
 * unchanged.
 */
using System.Windows;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Native;
using DevExpress.Xpf.Utils;
using DevExpress.Utils;
using DevExpress.Xpf.Core.Native;

namespace GaltaVan.NetMemProfiler.WpfControls
{
    public class GridTableViewBehaviorEx : GridTableViewBehavior
    {

        public GridTableViewBehaviorEx(TableView view)
            : base(view)
        {
        }

        protected override int? VisibleComparisonCore(BaseColumn x, BaseColumn y)
        {
            return base.VisibleComparisonCore(x, y);
        }
    }
}
