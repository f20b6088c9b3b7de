using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Wizards.Views
{
    /// <summary>
    /// Interaction logic for DefineSilverlightView.xaml
    /// </summary>
    public partial class DefineSilverlightView : UserControl
    {
        public DefineSilverlightView()
        {
            // Loads the controls and bindings declared in the XAML markup.
            InitializeComponent();
        }
    }
}
