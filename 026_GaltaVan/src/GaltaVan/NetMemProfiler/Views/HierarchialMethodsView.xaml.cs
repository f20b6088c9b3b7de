using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for HierarchialMethodsView.xaml
    /// </summary>
    public partial class HierarchialMethodsView : UserControl
    {
        /// <summary>
        /// Hands the tree's expanded and selected nodes to the view model, and shows the ones the
        /// presenter sets.
        /// </summary>
        public HierarchialMethodsView()
        {
            this.InitializeComponent();
            // The subscription moves from the old data context to the new one. Otherwise the old
            // view model would keep updating this view and, through its event, keep the view
            // reachable.
            this.DataContextChanged += (s, e) =>
            {
                if (e.OldValue is INotifyPropertyChanged oldViewModel)
                    oldViewModel.PropertyChanged -= this.ViewModel_PropertyChanged;
                if (e.NewValue is INotifyPropertyChanged newViewModel)
                    newViewModel.PropertyChanged += this.ViewModel_PropertyChanged;
            };
        }

        private HierarchialMethodsViewModel ViewModel => this.DataContext as HierarchialMethodsViewModel;

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to these two properties reapply expansion and selection to the whole
            // tree.
            if (e.PropertyName == nameof(HierarchialMethodsViewModel.ExpandedNodes) || e.PropertyName == nameof(HierarchialMethodsViewModel.SelectedItem))
                TreeViewExpansion.Apply(this.methodsTree, this.ViewModel?.ExpandedNodes, this.ViewModel?.SelectedItem);
        }

        private void Node_Loaded(object sender, RoutedEventArgs e)
        {
            // Node containers appear when they load, so each applies the stored expansion and
            // selection as it appears.
            TreeViewExpansion.Apply((TreeViewItem)sender, this.ViewModel?.ExpandedNodes, this.ViewModel?.SelectedItem);
        }

        /// <summary>
        /// Loads the children of the expanded node through the view model's expanding command.
        /// </summary>
        private void Node_Expanded(object sender, RoutedEventArgs e)
        {
            var node = TreeViewExpansion.NodeOf(e) as MethodsViewItem;
            var viewModel = this.ViewModel;
            if (node == null || viewModel == null)
                return;

            // A null command, or one that refuses this node, is skipped; the expansion is still
            // recorded below.
            if (viewModel.ExpandingCommand?.CanExecute(node) == true)
                viewModel.ExpandingCommand.Execute(node);
            // ExpandedNodes is reassigned only when TryToggle reports a change, so an already
            // recorded node causes no extra update.
            if (TreeViewExpansion.TryToggle(viewModel.ExpandedNodes, node, true, out object[] expandedNodes))
                viewModel.ExpandedNodes = expandedNodes;
        }

        private void Node_Collapsed(object sender, RoutedEventArgs e)
        {
            var viewModel = this.ViewModel;
            // A null view model leaves the collapse unrecorded.
            if (viewModel != null && TreeViewExpansion.TryToggle(viewModel.ExpandedNodes, TreeViewExpansion.NodeOf(e), false, out object[] expandedNodes))
                viewModel.ExpandedNodes = expandedNodes;
        }

        private void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Any selected item that isn't a MethodsViewItem is passed on as null.
            if (this.ViewModel != null)
                this.ViewModel.SelectedItem = e.NewValue as MethodsViewItem;
        }
    }
}
