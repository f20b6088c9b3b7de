/*
 * Code-behind for the projects view. It loads the XAML-defined control and handles the tree list's
 * grid menu event.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for ProjectsView.xaml
    /// </summary>
    public partial class ProjectsView : System.Windows.Controls.UserControl
    {
        public ProjectsView()
        {
            InitializeComponent();
        }

        private void TreeListViewEx_ShowGridMenu(object sender, GridMenuEventArgs e)
        {
            // For row-cell menus the menu info is a GridCellMenuInfo, and the clicked row's data
            // object is read from it.
            if (e.MenuType == GridMenuType.RowCell)
            {
                GridCellMenuInfo info = (GridCellMenuInfo)e.MenuInfo;
                object row = info.Row.Row;
            }
        }
    }
}
