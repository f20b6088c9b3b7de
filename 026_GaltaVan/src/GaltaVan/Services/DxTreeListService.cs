/*
 * Tree-list commands for a DevExpress data control. The TreeListView is taken from a GridControl's
 * view, otherwise from a TreeListControl's view, otherwise from the attached object itself. When
 * none of these resolves, CollapseAll, ExpandAll and ExpandToLevel do nothing.
 */
using DevExpress.Xpf.Grid;
using GaltaVan.Mvvm;
using DevExpress.Mvvm.UI;

namespace GaltaVan.Services
{
	public class DxTreeListService : DxDataControlService, ITreeListService
	{
		public DxTreeListService()
            : base()
		{
		}

		protected TreeListView ActualTreeListView
		{
			get
			{
				TreeListView actualTreeListView = (this.ActualDataControl as GridControl)?.View as TreeListView;
                actualTreeListView = actualTreeListView ?? (this.ActualDataControl as TreeListControl)?.View;
                actualTreeListView = actualTreeListView ?? this.AssociatedObject as TreeListView;
                return actualTreeListView;
            }
		}

		public void CollapseAll()
		{
            this.ActualTreeListView?.CollapseAllNodes();
		}

        public void ExpandAll()
        {
            this.ActualTreeListView?.ExpandAllNodes();
        }


        public void ExpandToLevel(int level)
		{
            this.ActualTreeListView?.ExpandToLevel(level);
		}
	}
}
