using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for CallStacksView.xaml
    /// </summary>
    public partial class CallStacksView : UserControl
    {
        public CallStacksView()
        {
            this.InitializeComponent();
        }
    }
}
