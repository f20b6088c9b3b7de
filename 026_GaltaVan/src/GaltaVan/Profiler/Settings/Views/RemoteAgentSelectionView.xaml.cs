using System.Windows.Controls;

namespace GaltaVan.Profiler.Settings.Views
{
    /// <summary>
    /// Interaction logic for RemoteAgentSelectionView.xaml
    /// </summary>
    public partial class RemoteAgentSelectionView : UserControl
    {
        public RemoteAgentSelectionView()
        {
            InitializeComponent();
        }
    }
}
