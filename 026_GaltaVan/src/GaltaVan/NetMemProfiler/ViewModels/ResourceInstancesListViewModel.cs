using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;

using GaltaVan.Collections;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// The instances list of the resource details: the instance entries of the selected resource,
    /// the selection and filtered entries of the view's grid, and the commands the presenter
    /// hands in.
    /// </summary>
    public class ResourceInstancesListViewModel : ProfilerViewModelBase
    {
        private IReadOnlyList<ResourceInstanceEntry> instances = ArrayUtilities<ResourceInstanceEntry>.Empty;
        private IList selection;

        public ResourceInstancesListViewModel()
        {
            this.IsNewColumn = new ColumnVM("IsNew", ColumnType.ImageCheck) { CaptionText = "New", Visible = true };
            this.InstanceBytesColumn = new ColumnVM("Size", ColumnType.Numeric) { CaptionText = "Size", Visible = true };
        }

        /// <summary>
        /// Available only when the comparison has new and removed data (set by the presenter).
        /// </summary>
        public ColumnVM IsNewColumn { get; }

        /// <summary>
        /// Available only when the resource instances have sizes (set by the presenter).
        /// </summary>
        public ColumnVM InstanceBytesColumn { get; }

        public IReadOnlyList<ResourceInstanceEntry> Instances
        {
            get { return this.instances; }
        }

        /// <summary>
        /// The entries selected in the view's grid; a change is announced so that the call stacks
        /// can follow the selection.
        /// </summary>
        public IList Selection
        {
            get { return this.selection; }
            set
            {
                if (this.selection != value)
                {
                    this.selection = value;
                    this.RaisePropertyChanged(nameof(Selection));
                }
            }
        }

        /// <summary>
        /// The entry of the grid's focused row, as the view sets it.
        /// </summary>
        public object FocusedEntry { get; set; }

        /// <summary>
        /// The entries that pass the grid's filter, in the grid's order, as the view sets them.
        /// </summary>
        public IList FilteredItems { get; set; }

        public ICommand ShowInstanceDetailsCommand { get; internal set; }

        public ICommand ActivateCommand { get; internal set; }

        /// <summary>
        /// Replaces the listed entries.
        /// </summary>
        internal void SetInstances(ResourceInstanceEntry[] newInstances)
        {
            this.instances = newInstances;
            this.RaisePropertyChanged(nameof(Instances));
        }
    }
}
