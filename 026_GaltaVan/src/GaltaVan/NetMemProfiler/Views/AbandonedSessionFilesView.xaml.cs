using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for AbandonedSessionFilesView.xaml
    /// </summary>
    public partial class AbandonedSessionFilesView : UserControl
    {
        public AbandonedSessionFilesView()
        {
            // Loads the XAML layout; this view adds no logic of its own.
            InitializeComponent();
        }
    }
}
