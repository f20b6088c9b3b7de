/*
 * A WPF user control whose content is defined entirely by its XAML.
 */
using System.Windows.Controls;

namespace GaltaVan.Profiler.Settings.Views
{
    /// <summary>
    /// Interaction logic for SelectSilverlightView.xaml
    /// </summary>
    public partial class SelectSilverlightView : UserControl
    {
        public SelectSilverlightView()
        {
            // Loads that markup; without this call the control would show nothing.
            InitializeComponent();
        }
    }
}
