using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Wizards.Views
{
    /// <summary>
    /// Interaction logic for DefineInstanceTrackingView.xaml
    /// </summary>
    public partial class DefineInstanceTrackingView : UserControl
    {
        public DefineInstanceTrackingView()
        {
            // Loads the controls and bindings declared in the XAML markup.
            InitializeComponent();
        }
    }
}
