/*
 * A remote file browser control with two grids. Double-clicking a data row in the tree list
 * expands that node. Double-clicking a data row in the table view passes that row's object to
 * ItemActivatedCommand, which the hosting XAML can bind.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Core;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for RemoteFileBrowserView.xaml
    /// </summary>
    public partial class RemoteFileBrowserView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Registered without metadata, so the value is null until a binding or setter supplies a
        /// command.
        /// </summary>
        public static readonly DependencyProperty ItemActivatedCommandProperty =
                DependencyProperty.Register("ItemActivatedCommand", typeof(System.Windows.Input.ICommand), typeof(RemoteFileBrowserView));

        public ICommand ItemActivatedCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(ItemActivatedCommandProperty); }
            set { SetValue(ItemActivatedCommandProperty, value); }
        }

        public RemoteFileBrowserView()
        {
            InitializeComponent();
        }


        private void treeListView_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Only non-negative row handles, which denote data rows, are acted on.
            if (e.HitInfo.RowHandle >= 0)
            {
                treeListView.ExpandNode(e.HitInfo.RowHandle);
            }
        }

        private void TableView_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            if (e.HitInfo.RowHandle >= 0)
            {
                object row = gridControl.GetRow(e.HitInfo.RowHandle);
                // CanExecute is asked with the same row object, so the command can refuse
                // individual rows.
                if (ItemActivatedCommand != null && ItemActivatedCommand.CanExecute(row))
                    ItemActivatedCommand.Execute(row);
            }
        }
    }
}
