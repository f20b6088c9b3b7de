using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Wizards.Views
{
    /// <summary>
    /// Interaction logic for DefineDisposeTrackerView.xaml
    /// </summary>
    public partial class DefineDisposeTrackerView : UserControl
    {
        public DefineDisposeTrackerView()
        {
            // Loads the controls and bindings declared in the XAML markup.
            InitializeComponent();
        }
    }
}
