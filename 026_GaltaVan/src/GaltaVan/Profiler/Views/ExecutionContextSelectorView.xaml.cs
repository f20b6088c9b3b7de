using System.Windows.Controls;

namespace GaltaVan.Profiler.Views
{
    /// <summary>
    /// Interaction logic for ExecutionContextSelectorView.xaml
    /// </summary>
    public partial class ExecutionContextSelectorView : UserControl
    {
        public ExecutionContextSelectorView()
        {
            InitializeComponent();
        }
    }
}
