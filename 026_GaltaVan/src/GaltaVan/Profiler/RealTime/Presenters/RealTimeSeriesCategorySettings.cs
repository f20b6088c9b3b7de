using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GaltaVan.Profiler.RealTime.Series;

namespace GaltaVan.Profiler.RealTime.Presenters
{
    /// <summary>
    /// The layout settings of one series category of a factory: whether it is expanded, and the
    /// settings of the series and groups shown in it.
    /// </summary>
    public class RealTimeSeriesCategorySettings : RealTimePresentationItem
    {
        private string name;
        private bool isExpanded;

        public RealTimeSeriesCategorySettings(RealTimeSeriesFactoryId factoryId, string categoryKey, string name)
        {
            this.FactoryId = factoryId;
            this.CategoryKey = categoryKey;
            this.name = name;
            // A new category starts with no items. Items are added to the collection later.
            this.Items = this.CreateChildren(Enumerable.Empty<RealTimeItemSettings>());
        }

        private RealTimeSeriesCategorySettings(RealTimeSeriesCategorySettings other)
        {
            this.FactoryId = other.FactoryId;
            this.CategoryKey = other.CategoryKey;
            this.name = other.name;
            this.isExpanded = other.isExpanded;
            // Each item is cloned, so editing the copy's items leaves the original's items
            // untouched.
            this.Items = this.CreateChildren(other.Items.Select(i => i.Clone()));
        }

        public RealTimeSeriesFactoryId FactoryId { get; }

        public string CategoryKey { get; }

        public string Name { get => this.name; set => this.SetValue(ref this.name, value, nameof(Name)); }

        public bool IsExpanded { get => this.isExpanded; set => this.SetValue(ref this.isExpanded, value, nameof(IsExpanded)); }

        public ObservableCollection<RealTimeItemSettings> Items { get; }

        internal RealTimeSeriesCategorySettings Clone() => new RealTimeSeriesCategorySettings(this);

        /// <summary>
        /// Items are left out here; they are reported separately through Children.
        /// </summary>
        protected override IEnumerable<object> Values => new object[] { this.FactoryId, this.CategoryKey, this.name, this.isExpanded };

        protected override IEnumerable<RealTimePresentationItem> Children => this.Items;
    }
}
