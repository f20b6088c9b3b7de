using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

using GaltaVan.Profiler.RealTime.ViewModels;

namespace GaltaVan.Profiler.RealTime.Views
{
    public partial class SaveLayoutView : UserControl
    {
        private bool updatingSelection;

        public SaveLayoutView()
        {
            InitializeComponent();
            // The handler follows the DataContext, so a replaced view model no longer drives this
            // list.
            this.DataContextChanged += (s, e) =>
            {
                if (e.OldValue is INotifyPropertyChanged oldViewModel)
                    oldViewModel.PropertyChanged -= this.ViewModel_PropertyChanged;
                if (e.NewValue is INotifyPropertyChanged newViewModel)
                    newViewModel.PropertyChanged += this.ViewModel_PropertyChanged;
            };
        }

        /// <summary>
        /// The layouts the presenter selects (all of them, once they are retrieved) are shown
        /// selected in the list.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The flag stops the loop: adding items here raises SelectionChanged, which would
            // otherwise write SelectedLayouts back while the list is being rebuilt.
            if (e.PropertyName == nameof(SaveLayoutViewModel.SelectedLayouts) && !this.updatingSelection)
            {
                this.updatingSelection = true;
                try
                {
                    this.layoutsList.SelectedItems.Clear();
                    // A null SelectedLayouts leaves nothing selected.
                    foreach (object layout in ((SaveLayoutViewModel)sender).SelectedLayouts ?? new List<object>())
                        this.layoutsList.SelectedItems.Add(layout);
                }
                finally
                {
                    this.updatingSelection = false;
                }
            }
        }

        private void LayoutsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.updatingSelection && this.DataContext is SaveLayoutViewModel viewModel)
            {
                this.updatingSelection = true;
                try
                {
                    // A new list is assigned on every change, so the view model always gets a
                    // fresh instance.
                    viewModel.SelectedLayouts = this.layoutsList.SelectedItems.Cast<object>().ToList();
                }
                finally
                {
                    this.updatingSelection = false;
                }
            }
        }
    }
}
