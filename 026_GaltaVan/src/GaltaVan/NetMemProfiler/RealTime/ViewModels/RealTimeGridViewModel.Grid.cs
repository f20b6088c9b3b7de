using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.RealTime.ViewModels
{
    /// <summary>
    /// The real-time types and resources grid: the combined entries of the data provider, one
    /// column per entry field, and the grid service through which the provider's updates are
    /// batched.
    /// </summary>
    public class RealTimeGridViewModel : ProfilerViewModelBase
    {
        private System.Collections.IEnumerable realTimeList;
        private string layoutName;
        private bool hasStaleEntries;

        protected RealTimeGridViewModel(FieldCaptions fieldCaptions)
        {
            this.TotalInstancesColumn = new ColumnVM("TotalInstancesCount", ColumnType.Numeric) { CaptionText = "Total instances", Visible = true };
            this.TotalBytesColumn = new ColumnVM("TotalBytesCount", ColumnType.Numeric) { CaptionText = "Total bytes", Visible = true };
            this.Columns = new ColumnVM[]
            {
                new ColumnVM("Collect", ColumnType.Check) { CaptionText = "Collect", Visible = true },
                new ColumnVM("NamespaceOrSystem", ColumnType.Text) { Caption = fieldCaptions.NamespaceOrSystem, Visible = true },
                new ColumnVM("TypeOrResourceName", ColumnType.Text) { Caption = fieldCaptions.TypeOrResourceName, Visible = true },
                new ColumnVM("LiveInstancesCount", ColumnType.Numeric) { CaptionText = "Live instances", Visible = true },
                new ColumnVM("LiveBytesCount", ColumnType.Numeric) { CaptionText = "Live bytes", Visible = true },
                this.TotalInstancesColumn,
                this.TotalBytesColumn,
                new ColumnVM("AllocsPerSec", ColumnType.Numeric) { CaptionText = "Allocs/sec", Visible = true },
                new ColumnVM("BytesPerSec", ColumnType.Numeric) { CaptionText = "Bytes/sec", Visible = true },
                new ColumnVM("DisposedInstancesCount", ColumnType.Numeric) { CaptionText = "Disposed instances" },
                new ColumnVM("UndisposedInstancesCount", ColumnType.Numeric) { CaptionText = "Undisposed instances" },
                new ColumnVM("FinalizedInstancesCount", ColumnType.Numeric) { CaptionText = "Finalized instances" },
            };
        }

        public static RealTimeGridViewModel Create(FieldCaptions fieldCaptions)
        {
            return DevExpress.Mvvm.POCO.ViewModelSource.Factory((FieldCaptions fc) => new RealTimeGridViewModel(fc))(fieldCaptions);
        }

        public ColumnVM[] Columns { get; }

        /// <summary>
        /// Available only with full instance tracking (set by the presenter).
        /// </summary>
        public ColumnVM TotalInstancesColumn { get; }

        public ColumnVM TotalBytesColumn { get; }

        /// <summary>
        /// The combined type and resource entries shown in the grid.
        /// </summary>
        public System.Collections.IEnumerable RealTimeList
        {
            get { return this.realTimeList; }
            set
            {
                if (this.realTimeList != value)
                {
                    this.realTimeList = value;
                    this.RaisePropertyChanged(nameof(this.RealTimeList));
                }
            }
        }

        public string LayoutName
        {
            get { return this.layoutName; }
            set
            {
                if (this.layoutName != value)
                {
                    this.layoutName = value;
                    this.RaisePropertyChanged(nameof(this.LayoutName));
                }
            }
        }

        /// <summary>
        /// True while the shown entries are older than the current data (until the next retrieve).
        /// </summary>
        public bool HasStaleEntries
        {
            get { return this.hasStaleEntries; }
            set
            {
                if (this.hasStaleEntries != value)
                {
                    this.hasStaleEntries = value;
                    this.RaisePropertyChanged(nameof(this.HasStaleEntries));
                }
            }
        }

        /// <summary>
        /// Describes the grid's custom filter (a CustomFilterCommandParameter) in words.
        /// </summary>
        public System.Windows.Input.ICommand UpdateFilterCommand { get; set; }

        public GaltaVan.Mvvm.IGridService GridService { get; set; }
    }
}
