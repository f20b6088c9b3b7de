using System.Windows.Controls;

namespace GaltaVan.Profiler.RealTime.Views
{
    public partial class SaveLayoutView : UserControl
    {
        public SaveLayoutView()
        {
            InitializeComponent();
        }
    }
}
