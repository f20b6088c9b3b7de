/*
 * Code-behind for the snapshot selector view; it only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for SnapshotSelectorView.xaml
    /// </summary>
    public partial class SnapshotSelectorView : UserControl
    {
        public SnapshotSelectorView()
        {
            InitializeComponent();
        }
    }
}
