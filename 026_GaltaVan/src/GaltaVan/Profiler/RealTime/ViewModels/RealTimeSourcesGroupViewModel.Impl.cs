/*
 * Holds a sources list, a selection and an add command for a sources panel, and stores its
 * expanded state on the selected layout, so the state follows whichever layout is chosen.
 */
using System.Windows.Input;
using GaltaVan.Collections;

namespace GaltaVan.Profiler.RealTime.ViewModels
{
    public class RealTimeSourcesGroupViewModel : GaltaVan.ComponentModel.ObservableBase
    {
        public BulkObservableCollection<RealTimeSourceViewModel> Items { get; } = new BulkObservableCollection<RealTimeSourceViewModel>();

        public BulkObservableCollection<RealTimeSourceViewModel> SelectedItems { get; } = new BulkObservableCollection<RealTimeSourceViewModel>();

        public ICommand AddCommand { get; internal set; }

        /// <summary>
        /// With no layout, this reads false and writes are dropped; the setter raises no change
        /// notification itself.
        /// </summary>
        public bool IsExpanded
        {
            get => this.SelectedLayout?.SourcesExpanded ?? false;

            set
            {
                if (this.SelectedLayout != null)
                {
                    this.SelectedLayout.SourcesExpanded = value;
                }
            }
        }

        private GaltaVan.Profiler.RealTime.Presenters.RealTimePresentationLayout selectedLayout;

        internal GaltaVan.Profiler.RealTime.Presenters.RealTimePresentationLayout SelectedLayout
        {
            get => selectedLayout;

            set
            {
                this.selectedLayout = value;
                // IsExpanded is read from the layout, so replacing the layout must notify bindings
                // even though IsExpanded was not set.
                this.RaisePropertyChanged(nameof(this.IsExpanded));
            }
        }
    }
}
