namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// A column of a view model driven grid: the field it shows, how it is shown, and whether it
    /// is available and visible. Captions come from ColumnHeader.
    /// </summary>
    public class ColumnVM : ColumnHeader
    {
        private bool visible;
        private bool available = true;
        private FieldCaption format;
        private int sortIndex = -1;
        private int groupIndex = -1;

        public ColumnVM(string fieldName, ColumnType columnType)
        {
            this.FieldName = fieldName;
            this.ColumnType = columnType;
        }

        public string FieldName { get; private set; }

        public ColumnType ColumnType { get; private set; }

        /// <summary>
        /// The name of the grid column, when it differs from the field name.
        /// </summary>
        public string ColumnName { get; set; }

        public NumericProgressType ProgressType { get; set; }

        public bool Visible
        {
            get { return this.visible; }
            set
            {
                if (this.visible != value)
                {
                    this.visible = value;
                    RaisePropertyChanged(nameof(Visible));
                }
            }
        }

        /// <summary>
        /// False when the column does not apply to the current data; it is then not offered at all.
        /// </summary>
        public bool Available
        {
            get { return this.available; }
            set
            {
                if (this.available != value)
                {
                    this.available = value;
                    RaisePropertyChanged(nameof(Available));
                }
            }
        }

        /// <summary>
        /// The number format of the column's values.
        /// </summary>
        public FieldCaption Format
        {
            get { return this.format; }
            set
            {
                if (this.format != value)
                {
                    this.format = value;
                    RaisePropertyChanged(nameof(Format));
                }
            }
        }

        /// <summary>
        /// The position of the column in the grid's sort order, or -1 when it doesn't sort.
        /// </summary>
        public int SortIndex
        {
            get { return this.sortIndex; }
            set
            {
                if (this.sortIndex != value)
                {
                    this.sortIndex = value;
                    RaisePropertyChanged(nameof(SortIndex));
                }
            }
        }

        /// <summary>
        /// The position of the column among the grid's group columns, or -1 when it doesn't group.
        /// </summary>
        public int GroupIndex
        {
            get { return this.groupIndex; }
            set
            {
                if (this.groupIndex != value)
                {
                    this.groupIndex = value;
                    RaisePropertyChanged(nameof(GroupIndex));
                }
            }
        }

        /// <summary>
        /// The band that lists this column (set when the band's columns are assigned).
        /// </summary>
        public BandVM ParentBand { get; internal set; }
    }
}
