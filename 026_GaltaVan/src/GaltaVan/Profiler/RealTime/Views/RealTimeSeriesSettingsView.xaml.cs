using System.Windows.Controls;

namespace GaltaVan.Profiler.RealTime.Views
{
    public partial class RealTimeSeriesSettingsView : UserControl
    {
        public RealTimeSeriesSettingsView()
        {
            // Loads the XAML content; named elements are null before this runs.
            InitializeComponent();
        }
    }
}
