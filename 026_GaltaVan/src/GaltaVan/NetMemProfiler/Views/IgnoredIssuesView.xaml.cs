using System.Windows.Controls;

using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Memory.Analysis;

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

        /// <summary>
        /// The selected rows are the items that the view model's remove command removes.
        /// </summary>
        private void IssuesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.DataContext is IgnoredIssuesViewModel viewModel)
            {
                viewModel.SelectedItems.Clear();
                foreach (StorableItem<IgnoredIssue> item in this.issuesList.SelectedItems)
                    viewModel.SelectedItems.Add(item);
            }
        }
    }
}
