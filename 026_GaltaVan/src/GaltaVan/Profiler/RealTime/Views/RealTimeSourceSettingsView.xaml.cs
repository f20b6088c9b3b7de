using System.Windows.Controls;

namespace GaltaVan.Profiler.RealTime.Views
{
    public partial class RealTimeSourceSettingsView : UserControl
    {
        public RealTimeSourceSettingsView()
        {
            // Loads the XAML content; named elements are null before this runs.
            InitializeComponent();
        }
    }
}
