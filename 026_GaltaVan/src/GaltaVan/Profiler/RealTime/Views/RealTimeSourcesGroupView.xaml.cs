using System.Windows.Controls;

namespace GaltaVan.Profiler.RealTime.Views
{
    public partial class RealTimeSourcesGroupView : UserControl
    {
        public RealTimeSourcesGroupView()
        {
            // Loads the XAML content; named elements are null before this runs.
            InitializeComponent();
        }
    }
}
