using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Wizards.Views
{
    /// <summary>
    /// Interaction logic for DefineUnitTestProfilingView.xaml
    /// </summary>
    public partial class DefineUnitTestProfilingView : UserControl
    {
        public DefineUnitTestProfilingView()
        {
            // Loads the controls and bindings declared in the XAML markup.
            InitializeComponent();
        }
    }
}
