using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Wizards.Views
{
    /// <summary>
    /// Interaction logic for DecideOnAppDomainView.xaml
    /// </summary>
    public partial class DecideOnAppDomainView : UserControl
    {
        public DecideOnAppDomainView()
        {
            // Loads the controls and bindings declared in the XAML markup.
            InitializeComponent();
        }
    }
}
