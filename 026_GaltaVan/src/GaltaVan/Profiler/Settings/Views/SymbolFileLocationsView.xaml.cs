using System.Windows.Controls;

namespace GaltaVan.Profiler.Settings.Views
{
    /// <summary>
    /// Interaction logic for SymbolFileLocationsView.xaml
    /// </summary>
    public partial class SymbolFileLocationsView : UserControl
    {
        public SymbolFileLocationsView()
        {
            InitializeComponent();
        }
    }
}
