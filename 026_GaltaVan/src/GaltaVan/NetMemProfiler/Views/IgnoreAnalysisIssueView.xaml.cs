using System.Collections.Generic;
using System.Windows.Controls;

using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for IgnoreAnalysisIssueView.xaml
    /// </summary>
    public partial class IgnoreAnalysisIssueView : UserControl
    {
        public IgnoreAnalysisIssueView()
        {
            // Loads the XAML layout; selection handling is below.
            this.InitializeComponent();
        }

        /// <summary>
        /// The types, methods or instances selected in a tab's list are the ones its selector
        /// holds as ignored (the settings' own collections).
        /// </summary>
        private void AvailableItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Dispatches on the list's data context; a context of any other type is ignored.
            switch (((ListBox)sender).DataContext)
            {
                case SelectIgnoreItemsViewModel<TypeName> types:
                    UpdateSelectedItems(types.SelectedItems, e);
                    break;
                case SelectIgnoreItemsViewModel<FunctionBase> methods:
                    UpdateSelectedItems(methods.SelectedItems, e);
                    break;
                case SelectIgnoreItemsViewModel<TypeInstanceId> instances:
                    UpdateSelectedItems(instances.SelectedItems, e);
                    break;
            }
        }

        private static void UpdateSelectedItems<T>(ICollection<IgnoreItem<T>> selectedItems, SelectionChangedEventArgs e)
        {
            // Removals are applied before additions, so an item both removed and added in one
            // event ends up selected.
            foreach (IgnoreItem<T> item in e.RemovedItems)
                selectedItems.Remove(item);
            foreach (IgnoreItem<T> item in e.AddedItems)
            {
                // The Contains check keeps duplicates out of the settings' collection when the
                // list reselects an item it already holds.
                if (!selectedItems.Contains(item))
                    selectedItems.Add(item);
            }
        }
    }
}
