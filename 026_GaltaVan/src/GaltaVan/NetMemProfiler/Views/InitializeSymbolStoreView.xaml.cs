using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for InitializeSymbolStoreView.xaml
    /// </summary>
    public partial class InitializeSymbolStoreView : UserControl
    {
        public InitializeSymbolStoreView()
        {
            // Loads the XAML layout; this view adds no logic of its own.
            InitializeComponent();
        }
    }
}
