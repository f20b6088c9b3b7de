using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Wizards.Views
{
    /// <summary>
    /// Interaction logic for DefineHeapUtilizationView.xaml
    /// </summary>
    public partial class DefineHeapUtilizationView : UserControl
    {
        public DefineHeapUtilizationView()
        {
            // Loads the controls and bindings declared in the XAML markup.
            InitializeComponent();
        }
    }
}
