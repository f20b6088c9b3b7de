using System.Windows.Controls;

namespace GaltaVan.Profiler.Settings.Views
{
    /// <summary>
    /// Interaction logic for MemoryLeakView.xaml
    /// </summary>
    public partial class MemoryLeakView : UserControl
    {
        public MemoryLeakView()
        {
            InitializeComponent();
        }
    }
}
