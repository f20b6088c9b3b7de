using System.Windows.Controls;

namespace GaltaVan.Profiler.RealTime.Views
{
    public partial class RealTimeSummaryView : UserControl
    {
        public RealTimeSummaryView()
        {
            InitializeComponent();
        }
    }
}
