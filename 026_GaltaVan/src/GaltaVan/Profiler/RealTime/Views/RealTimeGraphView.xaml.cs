using System.Windows.Controls;

namespace GaltaVan.Profiler.RealTime.Views
{
    public partial class RealTimeGraphView : UserControl
    {
        public RealTimeGraphView()
        {
            // Loads the XAML content; named elements are null before this runs.
            InitializeComponent();
        }
    }
}
