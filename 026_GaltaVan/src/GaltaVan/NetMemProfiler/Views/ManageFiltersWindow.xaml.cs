using System.Linq;
using DevExpress.Xpf.Grid;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.NetMemProfiler.WpfControls;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for ManageFiltersWindow.xaml
    /// </summary>
    [ViewFor(typeof(ManageFiltersViewModel))]
    public partial class ManageFiltersWindow : DialogWindow
    {
        /// <summary>
        /// Marked ViewFor ManageFiltersViewModel; layout and bindings live in the XAML.
        /// </summary>
        public ManageFiltersWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The selected filters are the items that the view model's remove command removes.
        /// </summary>
        private void FiltersList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (this.DataContext is ManageFiltersViewModel viewModel)
            {
                viewModel.SelectedItems.Clear();
                foreach (StorableItem<Profiler.Memory.TypeInstancesFilterDefinition> item in this.filtersList.SelectedItems)
                    viewModel.SelectedItems.Add(item);
            }
        }

        /// <summary>
        /// A new list each time, so the view model announces the change and the presenter updates
        /// the add button.
        /// </summary>
        private void PredefinedList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (this.DataContext is ManageFiltersViewModel viewModel)
                viewModel.SelectedPredefinedFilters = new System.Collections.Generic.List<object>(this.predefinedList.SelectedItems.Cast<object>());
        }
    }
}
