using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for IgnoredIssuesView.xaml
    /// </summary>
    public partial class IgnoredIssuesView : UserControl
    {
        public IgnoredIssuesView()
        {
            this.InitializeComponent();
        }
    }
}
