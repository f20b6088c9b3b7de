using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for TypeAndResourceInstanceDetailsView.xaml
    /// </summary>
    public partial class TypeAndResourceInstanceDetailsView : UserControl
    {
        public TypeAndResourceInstanceDetailsView()
        {
            // InitializeComponent loads the XAML markup, so it must run before any named element
            // of the view is used.
            this.InitializeComponent();
        }
    }
}
