using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for TypesAndResourcesView.xaml
    /// </summary>
    public partial class TypesAndResourcesView : UserControl
    {
        public TypesAndResourcesView()
        {
            // InitializeComponent loads the XAML markup, so it must run before any named element
            // of the view is used.
            this.InitializeComponent();
        }
    }
}
