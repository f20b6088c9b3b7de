using GaltaVan.Profiler.Presenters;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// The running total of a summary of the types and resources list: type (managed) rows and
    /// resource (unmanaged) rows are summed apart, since both stand in one grid.
    /// </summary>
    public class TypesAndResourcesSummaryValue
    {
        /// <summary>
        /// The sum of the type rows (their mean once the summary of a percent column is finished).
        /// </summary>
        public double managed;

        /// <summary>
        /// The sum of the resource rows.
        /// </summary>
        public double unmanaged;

        /// <summary>
        /// The number of type rows summed.
        /// </summary>
        public int nManaged;

        /// <summary>
        /// Whether the column holds utilisation ratios, shown as percentages.
        /// </summary>
        public bool isPercent;

        /// <summary>
        /// Whether any resource row was summed.
        /// </summary>
        public bool HasUnmanaged { get; set; }

        public string ManagedText
        {
            get { return Format(this.managed); }
        }

        public string UnmanagedText
        {
            get { return Format(this.unmanaged); }
        }

        private string Format(double value)
        {
            return value.ToString(this.isPercent ? "P1" : "N0", ProfilerCultureInfo.CurrentCulture);
        }
    }
}
