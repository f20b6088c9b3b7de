using System.Windows.Controls;

namespace GaltaVan.Profiler.RealTime.Views
{
    public partial class AddRealTimeSeriesView : UserControl
    {
        public AddRealTimeSeriesView()
        {
            // Loads the XAML content; named elements are null before this runs.
            InitializeComponent();
        }
    }
}
