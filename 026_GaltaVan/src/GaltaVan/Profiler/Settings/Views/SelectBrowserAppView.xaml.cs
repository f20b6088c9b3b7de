/*
 * A WPF user control whose content is defined entirely by its XAML.
 */
using System.Windows.Controls;

namespace GaltaVan.Profiler.Settings.Views
{
    /// <summary>
    /// Interaction logic for SelectBrowserAppView.xaml
    /// </summary>
    public partial class SelectBrowserAppView : UserControl
    {
        public SelectBrowserAppView()
        {
            // Loads that markup; without this call the control would show nothing.
            InitializeComponent();
        }
    }
}
