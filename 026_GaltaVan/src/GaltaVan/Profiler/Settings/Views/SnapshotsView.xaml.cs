using System.Windows.Controls;

namespace GaltaVan.Profiler.Settings.Views
{
    /// <summary>
    /// Interaction logic for SnapshotsView.xaml
    /// </summary>
    public partial class SnapshotsView : UserControl
    {
        public SnapshotsView()
        {
            InitializeComponent();
        }
    }
}
