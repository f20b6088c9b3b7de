using System.Collections;
using System.Collections.Generic;

using GaltaVan.Collections;
using GaltaVan.Mvvm;
using GaltaVan.Profiler.Memory.Presenters;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    partial class InstancesListViewModelBase
    {
        private IList selection;
        private IReadOnlyList<AdditionalFieldColumnInfo> additionalFieldColumns = ArrayUtilities<AdditionalFieldColumnInfo>.Empty;

        /// <summary>
        /// The entries selected in the view's grid; a change is announced so that the presenters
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

        /// <summary>
        /// The service of the view's grid, through which layouts are saved and restored.
        /// </summary>
        public IGridService GridService { get; set; }

        /// <summary>
        /// The name of the grid layout of the current column set.
        /// </summary>
        public string LayoutName { get; protected set; }

        public ColumnVM IsReachableColumn { get; } = new ColumnVM("IsReachable", ColumnType.ImageCheck) { CaptionText = "Reachable", Visible = true };

        public ColumnVM IsNewColumn { get; } = new ColumnVM("IsNew", ColumnType.ImageCheck) { CaptionText = "New", Visible = true };

        public ColumnVM IsDisposedColumn { get; } = new ColumnVM("IsDisposed", ColumnType.ImageCheck) { CaptionText = "Disposed", Visible = true };

        public ColumnVM IsMemLeakColumn { get; } = new ColumnVM("IsMemoryLeak", ColumnType.ImageCheck) { CaptionText = "Memory leak", Visible = true };

        public ColumnVM InstanceAddressColumn { get; } = new ColumnVM("InstanceAddress", ColumnType.Numeric) { CaptionText = "Address", Visible = true };

        public ColumnVM UsedArrayComponentsColumn { get; } = new ColumnVM("UsedArrayComponentsCount", ColumnType.Numeric) { CaptionText = "Used components", Visible = true };

        public ColumnVM ArrayComponentsColumn { get; } = new ColumnVM("ArrayComponentsCount", ColumnType.Numeric) { CaptionText = "Components", Visible = true };

        public ColumnVM UnusedArrayComponentsColumn { get; } = new ColumnVM("UnusedArrayComponentsCount", ColumnType.Numeric) { CaptionText = "Unused components", Visible = true };

        public ColumnVM ArrayUsageColumn { get; } = new ColumnVM("ArrayUsageFraction", ColumnType.Percentage) { CaptionText = "Array usage", Visible = true };

        public ColumnVM AgeColumn { get; } = new ColumnVM("Age", ColumnType.Numeric) { CaptionText = "Age", Visible = true };

        public ColumnVM KindColumn { get; } = new ColumnVM("RootKindText", ColumnType.Text) { CaptionText = "Kind", Visible = true };

        public ColumnVM ValueColumn { get; } = new ColumnVM("Value", ColumnType.Text) { CaptionText = "Value", Visible = true };

        public ColumnVM NumericValueColumn { get; } = new ColumnVM("NumericValue", ColumnType.Numeric) { CaptionText = "Value", Visible = true };

        /// <summary>
        /// The extra field columns of the list, in column order.
        /// </summary>
        public IReadOnlyList<AdditionalFieldColumnInfo> AdditionalFieldFieldColumns
        {
            get { return this.additionalFieldColumns; }
        }

        protected void UpdateAdditionalFieldColumns(IReadOnlyList<AdditionalFieldColumnInfo> additionalFields)
        {
            this.additionalFieldColumns = additionalFields ?? ArrayUtilities<AdditionalFieldColumnInfo>.Empty;
            this.RaisePropertyChanged(nameof(AdditionalFieldFieldColumns));
        }
    }
}
