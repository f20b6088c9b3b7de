using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Wizards.Views
{
    /// <summary>
    /// Interaction logic for DecideOnCallStacksView.xaml
    /// </summary>
    public partial class DecideOnCallStacksView : UserControl
    {
        public DecideOnCallStacksView()
        {
            // Loads the controls and bindings declared in the XAML markup.
            InitializeComponent();
        }
    }
}
