using System.Windows.Controls;

namespace GaltaVan.Profiler.Settings.Views
{
    /// <summary>
    /// Interaction logic for LaunchSettingsView.xaml
    /// </summary>
    public partial class LaunchSettingsView : UserControl
    {
        public LaunchSettingsView()
        {
            InitializeComponent();
        }
    }
}
