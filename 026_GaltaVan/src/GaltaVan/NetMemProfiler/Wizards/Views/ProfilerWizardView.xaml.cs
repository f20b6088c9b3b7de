using GaltaVan.NetMemProfiler.WpfControls;

namespace GaltaVan.NetMemProfiler.Wizards.Views
{
    /// <summary>
    /// Interaction logic for ProfilerWizardView.xaml
    /// </summary>
    public partial class ProfilerWizardView : DialogWindow
    {
        public ProfilerWizardView()
        {
            // Loads the window content and bindings declared in the XAML markup.
            InitializeComponent();
        }
    }
}
