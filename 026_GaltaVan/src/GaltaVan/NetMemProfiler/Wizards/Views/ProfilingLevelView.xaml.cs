/*
 * Code-behind for the profiling-level wizard page; only the XAML defines its content.
 */
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Wizards.Views
{
    /// <summary>
    /// Interaction logic for ProfilingLevelView.xaml
    /// </summary>
    public partial class ProfilingLevelView : UserControl
    {
        public ProfilingLevelView()
        {
            // Loads the XAML markup; without it the control would show nothing.
            InitializeComponent();
        }
    }
}
