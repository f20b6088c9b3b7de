using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for AnalysisIssueAndInfoView.xaml
    /// </summary>
    public partial class AnalysisIssueAndInfoView : UserControl
    {
        public AnalysisIssueAndInfoView()
        {
            // Loads the XAML layout; this view adds no logic of its own.
            this.InitializeComponent();
        }
    }
}
