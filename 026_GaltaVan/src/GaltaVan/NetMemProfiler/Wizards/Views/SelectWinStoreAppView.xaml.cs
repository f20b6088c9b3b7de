using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Wizards.Views
{
    /// <summary>
    /// Interaction logic for SelectWinStoreAppView.xaml
    /// </summary>
    public partial class SelectWinStoreAppView : UserControl
    {
        public SelectWinStoreAppView()
        {
            // Loads the controls and bindings declared in the XAML markup.
            InitializeComponent();
        }
    }
}
