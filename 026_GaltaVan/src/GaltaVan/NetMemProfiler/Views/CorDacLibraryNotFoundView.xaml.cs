using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for CorDacLibraryNotFoundView.xaml
    /// </summary>
    public partial class CorDacLibraryNotFoundView : UserControl
    {
        public CorDacLibraryNotFoundView()
        {
            // Loads the XAML layout; this view adds no logic of its own.
            InitializeComponent();
        }
    }
}
