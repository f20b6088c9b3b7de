using System.Collections.Generic;
using System.Linq;
using GaltaVan.Profiler.RealTime.Series;

namespace GaltaVan.Profiler.RealTime.Presenters
{
    /// <summary>
    /// The layout settings of one series. IsIncluded is null while the series follows the
    /// default inclusion of its description.
    /// </summary>
    public class RealTimeSeriesSettings : RealTimeItemSettings
    {
        private bool? isIncluded;
        private bool hideIfMatchingSeriesAvailable = true;

        public RealTimeSeriesSettings(RealTimeSeriesFactoryId factoryId, string itemKey, SeriesPresentationType presentationType)
            : base(factoryId, itemKey)
        {
            this.PresentationType = presentationType;
        }

        private RealTimeSeriesSettings(RealTimeSeriesSettings other) : base(other)
        {
            this.isIncluded = other.isIncluded;
            this.hideIfMatchingSeriesAvailable = other.hideIfMatchingSeriesAvailable;
        }

        public bool? IsIncluded { get => this.isIncluded; set => this.SetValue(ref this.isIncluded, value, nameof(IsIncluded)); }

        /// <summary>
        /// When set, the series is hidden while a matching profiler series is available.
        /// </summary>
        public bool HideIfMatchingSeriesAvailable
        {
            get => this.hideIfMatchingSeriesAvailable;
            set => this.SetValue(ref this.hideIfMatchingSeriesAvailable, value, nameof(HideIfMatchingSeriesAvailable));
        }

        internal override RealTimeItemSettings Clone() => new RealTimeSeriesSettings(this);

        protected override IEnumerable<object> Values
            => base.Values.Concat(new object[] { this.isIncluded, this.hideIfMatchingSeriesAvailable });
    }
}
