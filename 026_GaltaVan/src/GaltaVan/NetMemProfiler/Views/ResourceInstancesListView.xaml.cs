/*
 * Mirrors selection both ways between the instances list and ResourceInstancesListViewModel. When
 * the view model's Selection changes, the list's selected items are rebuilt from it. When the user
 * changes the list's selection, the listed items and a copy of the selected items are written to
 * the view model. One updatingSelection flag guards both directions, so each write does not set
 * off the other handler in a loop.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Serialization;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// Interaction logic for ResourceInstancesListView.xaml
    /// </summary>
    public partial class ResourceInstancesListView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// True while either handler is copying selection, so the change it causes is not copied
        /// back the other way.
        /// </summary>
        private bool updatingSelection;

        public ResourceInstancesListView()
        {
            InitializeComponent();
            // The handler follows the DataContext, so a replaced view model stops pushing
            // selection into this list.
            this.DataContextChanged += (s, e) =>
            {
                if (e.OldValue is INotifyPropertyChanged oldViewModel)
                    oldViewModel.PropertyChanged -= this.ViewModel_PropertyChanged;
                if (e.NewValue is INotifyPropertyChanged newViewModel)
                    newViewModel.PropertyChanged += this.ViewModel_PropertyChanged;
            };
        }

        /// <summary>
        /// The instances the presenter selects are shown selected in the list.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ResourceInstancesListViewModel.Selection) && !this.updatingSelection)
            {
                this.updatingSelection = true;
                try
                {
                    // Clearing first makes the view model's Selection replace the list's selection
                    // entirely; a null Selection leaves nothing selected.
                    this.instancesList.SelectedItems.Clear();
                    // The sender is cast, so the raising object must be a
                    // ResourceInstancesListViewModel.
                    foreach (object entry in ((ResourceInstancesListViewModel)sender).Selection ?? new ArrayList())
                        this.instancesList.SelectedItems.Add(entry);
                }
                finally
                {
                    this.updatingSelection = false;
                }
            }
        }

        /// <summary>
        /// The selected rows are the instances that "Show instance details" and the call stacks
        /// follow; the listed rows (the list has no filter) are the ones it navigates through.
        /// </summary>
        private void InstancesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.updatingSelection && this.DataContext is ResourceInstancesListViewModel viewModel)
            {
                this.updatingSelection = true;
                try
                {
                    viewModel.FilteredItems = this.instancesList.Items;
                    // new ArrayList copies the elements, so later changes to the control's
                    // SelectedItems do not alter the Selection held by the view model.
                    viewModel.Selection = new ArrayList(this.instancesList.SelectedItems);
                }
                finally
                {
                    this.updatingSelection = false;
                }
            }
        }

        private void instancesView_AllowProperty(object sender, AllowPropertyEventArgs e)
        {
            // Keeps the view's FormatConditions out of layout serialization by refusing the
            // property and marking the event handled.
            if(e.Property.Name == "FormatConditions")
            { 
                e.Allow=false;
                e.Handled = true;
            }
        }
    }
}
