using System.Windows.Controls;

namespace GaltaVan.Profiler.Settings.Views
{
    /// <summary>
    /// Interaction logic for InstanceDataCollectionView.xaml
    /// </summary>
    public partial class InstanceDataCollectionView : UserControl
    {
        public InstanceDataCollectionView()
        {
            InitializeComponent();
        }
    }
}
