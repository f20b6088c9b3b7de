using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GaltaVan.Profiler.RealTime.Series;

namespace GaltaVan.Profiler.RealTime.Presenters
{
    /// <summary>
    /// The layout settings of a group of series, with the settings of the series added to it.
    /// IsIncluded is kept by the group itself only while it has no series.
    /// </summary>
    public class RealTimeSeriesGroup : RealTimeItemSettings
    {
        private bool? isIncluded;

        public RealTimeSeriesGroup(RealTimeSeriesFactoryId factoryId, string itemKey)
            : base(factoryId, itemKey)
        {
            this.Series = this.CreateChildren(Enumerable.Empty<RealTimeSeriesSettings>());
        }

        private RealTimeSeriesGroup(RealTimeSeriesGroup other) : base(other)
        {
            this.isIncluded = other.isIncluded;
            this.Series = this.CreateChildren(other.Series.Select(s => (RealTimeSeriesSettings)s.Clone()));
        }

        public bool? IsIncluded { get => this.isIncluded; set => this.SetValue(ref this.isIncluded, value, nameof(IsIncluded)); }

        public ObservableCollection<RealTimeSeriesSettings> Series { get; }

        public void AddSeries(RealTimeSeriesSettings seriesSettings)
        {
            this.Series.Add(seriesSettings);
        }

        internal override RealTimeItemSettings Clone() => new RealTimeSeriesGroup(this);

        protected override IEnumerable<object> Values => base.Values.Concat(new object[] { this.isIncluded });

        protected override IEnumerable<RealTimePresentationItem> Children => this.Series;
    }
}
