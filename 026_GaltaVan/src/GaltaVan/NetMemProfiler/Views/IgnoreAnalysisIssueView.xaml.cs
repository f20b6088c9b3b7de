using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for IgnoreAnalysisIssueView.xaml
    /// </summary>
    public partial class IgnoreAnalysisIssueView : UserControl
    {
        public IgnoreAnalysisIssueView()
        {
            this.InitializeComponent();
        }
    }
}
