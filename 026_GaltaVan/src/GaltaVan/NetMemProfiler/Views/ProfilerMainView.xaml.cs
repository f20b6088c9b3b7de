using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for ProfilerMainView.xaml
    /// </summary>
    public partial class ProfilerMainView : UserControl
    {
        public ProfilerMainView()
        {
            InitializeComponent();
        }
    }
}
