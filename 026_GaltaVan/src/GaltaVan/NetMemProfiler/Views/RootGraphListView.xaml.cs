using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for RootGraphListView.xaml
    /// </summary>
    public partial class RootGraphListView : UserControl
    {
        public RootGraphListView()
        {
            this.InitializeComponent();
        }
    }
}
