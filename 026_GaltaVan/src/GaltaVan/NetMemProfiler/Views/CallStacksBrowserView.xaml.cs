using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for CallStacksBrowserView.xaml
    /// </summary>
    public partial class CallStacksBrowserView : UserControl
    {
        public CallStacksBrowserView()
        {
            // Loads the XAML layout; this view adds no logic of its own.
            this.InitializeComponent();
        }
    }
}
