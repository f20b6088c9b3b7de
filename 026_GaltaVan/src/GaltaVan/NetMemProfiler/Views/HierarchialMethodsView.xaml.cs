using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for HierarchialMethodsView.xaml
    /// </summary>
    public partial class HierarchialMethodsView : UserControl
    {
        public HierarchialMethodsView()
        {
            this.InitializeComponent();
        }
    }
}
