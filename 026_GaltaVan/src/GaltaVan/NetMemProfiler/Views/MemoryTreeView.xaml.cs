/*
 * Keeps the tree's expansion state and the view model's ExpandedNodes array in step in both
 * directions. Expand and collapse events pass the node and its new state to
 * TreeViewExpansion.TryToggle, and the resulting array is written back only when that call returns
 * true. When the view model reports a change of ExpandedNodes, the whole tree is re-applied. Each
 * node also applies the stored state as it loads, so items created after that change still pick it
 * up.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for MemoryTreeView.xaml
    /// </summary>
    public partial class MemoryTreeView : UserControl
    {
        /// <summary>
        /// Hands the tree's expanded nodes to the view model, and expands the ones the presenter
        /// sets (the top node of a new tree).
        /// </summary>
        public MemoryTreeView()
        {
            InitializeComponent();
            this.DataContextChanged += (s, e) =>
            {
                // The subscription follows the DataContext; removing it from the old object stops
                // a replaced view model from driving this tree.
                if (e.OldValue is INotifyPropertyChanged oldViewModel)
                    oldViewModel.PropertyChanged -= this.ViewModel_PropertyChanged;
                if (e.NewValue is INotifyPropertyChanged newViewModel)
                    newViewModel.PropertyChanged += this.ViewModel_PropertyChanged;
            };
        }

        /// <summary>
        /// Null when the DataContext is some other type, so every caller uses a null check or the
        /// null-conditional.
        /// </summary>
        private NativeMemoryTreeViewModel ViewModel => this.DataContext as NativeMemoryTreeViewModel;

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(NativeMemoryTreeViewModel.ExpandedNodes))
                TreeViewExpansion.Apply(this.memoryTree, this.ViewModel?.ExpandedNodes, null);
        }

        private void Node_Loaded(object sender, RoutedEventArgs e)
        {
            // Per-node application covers item containers that did not exist yet when
            // ExpandedNodes last changed.
            TreeViewExpansion.Apply((TreeViewItem)sender, this.ViewModel?.ExpandedNodes, null);
        }

        private void Node_Expanded(object sender, RoutedEventArgs e)
        {
            this.UpdateExpandedNodes(e, true);
        }

        private void Node_Collapsed(object sender, RoutedEventArgs e)
        {
            this.UpdateExpandedNodes(e, false);
        }

        private void UpdateExpandedNodes(RoutedEventArgs e, bool isExpanded)
        {
            var viewModel = this.ViewModel;
            // The array is replaced only when TryToggle returns true; otherwise ExpandedNodes is
            // left as it was.
            if (viewModel != null && TreeViewExpansion.TryToggle(viewModel.ExpandedNodes, TreeViewExpansion.NodeOf(e), isExpanded, out object[] expandedNodes))
                viewModel.ExpandedNodes = expandedNodes;
        }
    }
}
