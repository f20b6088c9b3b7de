/*
 * Code-behind for the snapshot name control; it only loads its XAML-defined content.
 */
using DevExpress.AccessibleNames;
using System.Windows;
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for SnapshotNameView.xaml
    /// </summary>
    public partial class SnapshotNameView : System.Windows.Controls.UserControl
    {
        public SnapshotNameView()
        {
            InitializeComponent();
        }
    }
}
