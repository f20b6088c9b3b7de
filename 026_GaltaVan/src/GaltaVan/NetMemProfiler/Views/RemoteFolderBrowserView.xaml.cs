/*
 * Remote folder browser control. Double-clicking a data row in its tree list expands that node. It
 * also exposes ItemActivatedCommand as a dependency property, null by default, for binding from
 * XAML.
 */
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for RemoteFolderBrowserView.xaml
    /// </summary>
    public partial class RemoteFolderBrowserView : System.Windows.Controls.UserControl
    {
        public static readonly DependencyProperty ItemActivatedCommandProperty =
                DependencyProperty.Register("ItemActivatedCommand", typeof(System.Windows.Input.ICommand), typeof(RemoteFolderBrowserView));

        public ICommand ItemActivatedCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(ItemActivatedCommandProperty); }
            set { SetValue(ItemActivatedCommandProperty, value); }
        }

        public RemoteFolderBrowserView()
        {
            InitializeComponent();
        }


        private void treeListView_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            // Non-negative handles are data rows; other hits are ignored.
            if (e.HitInfo.RowHandle >= 0)
            {
                treeListView.ExpandNode(e.HitInfo.RowHandle);
            }
        }
    }
}
