using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Wizards.Views
{
    /// <summary>
    /// Interaction logic for SelectProfilingTypeView.xaml
    /// </summary>
    public partial class SelectProfilingTypeView : UserControl
    {
        public SelectProfilingTypeView()
        {
            // Loads the controls and bindings declared in the XAML markup.
            InitializeComponent();
        }
    }
}
