using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Wizards.Views
{
    /// <summary>
    /// Interaction logic for DefineAttachInstanceTrackingView.xaml
    /// </summary>
    public partial class DefineAttachInstanceTrackingView : UserControl
    {
        public DefineAttachInstanceTrackingView()
        {
            // Loads the controls and bindings declared in the XAML markup.
            InitializeComponent();
        }
    }
}
