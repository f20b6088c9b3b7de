/*
 * Code-behind for a grouped instances view that follows its DataContext. Each DataContextChanged
 * event recasts the new context and stores it in a private field typed as the base list view
 * model.
 */
using System.Windows.Controls;
using System.Windows;
using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for GroupedInstancesListView.xaml
    /// </summary>
    public partial class GroupedInstancesListView : UserControl
    {
        private InstancesListViewModelBase viewModel;

        public GroupedInstancesListView()
        {
            this.InitializeComponent();
            this.DataContextChanged += this.FilterInstancesControl_DataContextChanged;
        }

        private InstancesListViewModelBase ViewModel
        {
            get { return viewModel; }
            set
            {
                viewModel = value;
            }
        }

        private void FilterInstancesControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any DataContext that is not a TypeInstancesListViewModel, including null, leaves
            // ViewModel null, even if it derives from InstancesListViewModelBase.
            this.ViewModel = this.DataContext as TypeInstancesListViewModel;
        }

    }
}
