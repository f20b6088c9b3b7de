using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Wizards.Views
{
    /// <summary>
    /// Interaction logic for DefineAspProfilingView.xaml
    /// </summary>
    public partial class DefineAspProfilingView : UserControl
    {
        public DefineAspProfilingView()
        {
            // Loads the controls and bindings declared in the XAML markup.
            InitializeComponent();
        }
    }
}
