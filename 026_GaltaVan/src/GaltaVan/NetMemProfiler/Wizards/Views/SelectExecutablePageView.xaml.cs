using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Wizards.Views
{
    /// <summary>
    /// Interaction logic for SelectExecutablePageView.xaml
    /// </summary>
    public partial class SelectExecutablePageView : UserControl
    {
        public SelectExecutablePageView()
        {
            // Loads the controls and bindings declared in the XAML markup.
            InitializeComponent();
        }
    }
}
