using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for CallStacksAndMethodsView.xaml
    /// </summary>
    public partial class CallStacksAndMethodsView : UserControl
    {
        public CallStacksAndMethodsView()
        {
            this.InitializeComponent();
        }
    }
}
