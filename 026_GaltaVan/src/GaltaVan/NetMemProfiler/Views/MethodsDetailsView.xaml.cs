using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for MethodsDetailsView.xaml
    /// </summary>
    public partial class MethodsDetailsView : UserControl
    {
        public MethodsDetailsView()
        {
            this.InitializeComponent();
        }
    }
}
