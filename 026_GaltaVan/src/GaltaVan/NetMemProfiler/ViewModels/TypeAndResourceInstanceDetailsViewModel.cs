using System.Collections.Generic;
using DevExpress.Mvvm.POCO;
using GaltaVan.NetMemProfiler.ResourceTracker;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// The instance details page: switches between the type instance and the resource instance
    /// details, and holds the instance set picker, the instance picker and its navigator.
    /// </summary>
    public class TypeAndResourceInstanceDetailsViewModel : NavigatableDetailsViewModel
    {
        /// <summary>
        /// Starts on the type details sub view.
        /// </summary>
        private DetailsSubView selectedSubView = DetailsSubView.Types;
        private bool subViewSelectorVisible;
        private string? noSelectionText;
        private InstanceSetItem? selectedInstanceSetItem;
        private IList<InstanceSetItem>? instanceSetItems;
        private IList<object>? instances;
        private object? selectedInstance;
        /// <summary>
        /// -1 matches what UpdateIndex gives while both the list and the selection are still null.
        /// </summary>
        private int selectedInstanceIndex = -1;

        // Called by the POCO view model factory
        protected TypeAndResourceInstanceDetailsViewModel()
        {
            // The navigator is created once here and has a private setter, so it is never
            // replaced.
            this.Header = "Instance details";
            this.Navigator = new NavigatorViewModel();
        }

        public static TypeAndResourceInstanceDetailsViewModel Create()
        {
            return ViewModelSource.Create(() => new TypeAndResourceInstanceDetailsViewModel());
        }

        public NavigatorViewModel Navigator { get; private set; }

        /// <summary>
        /// Both stay null until assigned from inside the assembly.
        /// </summary>
        public TypeInstanceDetailsViewModel? TypeDetails { get; internal set; }

        public ResourceInstanceDetailsViewModel? ResourceDetails { get; internal set; }

        public DetailsSubView SelectedSubView
        {
            get
            {
                return this.selectedSubView;
            }
            set
            {
                if (this.selectedSubView != value)
                {
                    this.selectedSubView = value;
                    this.RaisePropertyChanged("SelectedSubView");
                }
            }
        }

        public bool SubViewSelectorVisible
        {
            get
            {
                return this.subViewSelectorVisible;
            }
            set
            {
                if (this.subViewSelectorVisible != value)
                {
                    this.subViewSelectorVisible = value;
                    this.RaisePropertyChanged("SubViewSelectorVisible");
                }
            }
        }

        public string? NoSelectionText
        {
            get
            {
                return this.noSelectionText;
            }
            set
            {
                if (this.noSelectionText != value)
                {
                    this.noSelectionText = value;
                    this.RaisePropertyChanged("NoSelectionText");
                }
            }
        }

        public InstanceSetItem? SelectedInstanceSetItem
        {
            get
            {
                return this.selectedInstanceSetItem;
            }
            set
            {
                // object.Equals handles null on either side and uses the item's own Equals, so an
                // equal but distinct item raises nothing.
                if (!Equals(this.selectedInstanceSetItem, value))
                {
                    this.selectedInstanceSetItem = value;
                    this.RaisePropertyChanged("SelectedInstanceSetItem");
                }
            }
        }

        public IList<InstanceSetItem>? InstanceSetItems
        {
            get
            {
                return this.instanceSetItems;
            }
            set
            {
                // Compared by reference. Editing the assigned list in place updates neither
                // InstancesCount nor SelectedInstanceIndex; assign a new list instead.
                if (this.instanceSetItems != value)
                {
                    this.instanceSetItems = value;
                    this.RaisePropertyChanged("InstanceSetItems");
                }
            }
        }

        /// <summary>
        /// The instance ids offered by the instance picker.
        /// </summary>
        public IList<object>? Instances
        {
            get
            {
                return this.instances;
            }
            set
            {
                if (this.instances != value)
                {
                    this.instances = value;
                    // The index is updated before notifying, so handlers of Instances already read
                    // the matching index. SelectedInstanceIndex raises no notification of its own,
                    // so read it again when Instances or SelectedInstance changes.
                    this.UpdateIndex();
                    this.RaisePropertyChanged("Instances");
                    // InstancesCount is derived from the list, so it is raised together with
                    // Instances.
                    this.RaisePropertyChanged("InstancesCount");
                }
            }
        }

        public int InstancesCount
        {
            get
            {
                // A null list counts as 0.
                return this.instances == null ? 0 : this.instances.Count;
            }
        }

        public object? SelectedInstance
        {
            get
            {
                return this.selectedInstance;
            }
            set
            {
                // Ids are objects. Boxed values compare by value here (two boxed 5s are equal), so
                // reselecting the same id raises nothing.
                if (!Equals(this.selectedInstance, value))
                {
                    this.selectedInstance = value;
                    this.UpdateIndex();
                    this.RaisePropertyChanged("SelectedInstance");
                }
            }
        }

        /// <summary>
        /// -1 when there is no list, nothing is selected or the selection isn't in the list.
        /// </summary>
        public int SelectedInstanceIndex
        {
            get
            {
                return this.selectedInstanceIndex;
            }
        }

        /// <summary>
        /// Recomputed whenever the selection or the list changes, so the index always matches both.
        /// </summary>
        private void UpdateIndex()
        {
            // Example: list [a, b, c] with b selected gives 1. Replacing the list with [c, d]
            // gives -1, because IndexOf finds no b.
            this.selectedInstanceIndex = this.instances != null && this.selectedInstance != null
                ? this.instances.IndexOf(this.selectedInstance)
                : -1;
        }
    }
}
