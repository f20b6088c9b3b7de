using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Metadata;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.Series;
using Xunit;

namespace GaltaVan.Tests.RealTime
{
    // A factory's descriptions name the series of a layout: a series inside a group reads
    // "Group (Series)", and a description given no presentation takes the default of its value type.
    // (The memory factories themselves build WPF colour palettes, which don't load under Mono.)
    public class SeriesFactoryTests
    {
        /// <summary>
        /// Only the factory's key matters here; the overrides return null or true just to make the
        /// class concrete.
        /// </summary>
        private sealed class Factory : RealTimeSeriesFactory
        {
            public Factory() : base(KnownRealTimeSeriesFactories.ManagedSeries) { }
            public override Task<RealTimeItemDescription[]> GetAvailableItemsAsync(RealTimeSource s, string c, NameProvider n, CancellationToken t) => null;
            public override Task<RealTimeSeriesCategory[]> GetAvailableCategoriesAsync(RealTimeSource s, CancellationToken t) => null;
            public override Task<RealTimeItemDescription> GetItemDescriptionAsync(RealTimeSource s, string k, NameProvider n) => null;
            public override bool IsItemAvailable(RealTimeSource s, string k) => true;
            public override RealTimeSeries[] CreateSeries(RealTimeSource s, string k, bool d) => null;
        }

        [Fact]
        public void SeriesDescription_InGroup_GetsGroupedNamesAndValueTypeDefaults()
        {
            var factory = new Factory();
            // The group's name "String" is what leads the series names below.
            var group = new RealTimeGroupDescription(factory, @"(all)\System.String", "types", "String", "palette", true);
            var series = new RealTimeSeriesDescription(new RealTimeSeriesDescriptionData
            {
                Factory = factory, ItemKey = @"LiveBytes\System.String", CategoryKey = "types", Name = "Live bytes",
                NamePerTimeUnit = "Live bytes/{0}", ValueType = SeriesValueType.Sum, Group = group
            });

            // Inside a group the group name comes first and the series name goes in parentheses.
            // The per-time-unit form keeps its "{0}" placeholder unfilled.
            Assert.Equal("String (Live bytes)", series.FullName);
            Assert.Equal("String (Live bytes/{0})", series.FullNamePerTimeUnit);
            // LongName stays the plain series name even though the series is in a group.
            Assert.Equal("Live bytes", series.LongName);
            // No presentation was given, so both defaults come from the Sum value type.
            Assert.Equal(SeriesPresentationType.Value, series.DefaultPresentationType);
            Assert.Equal(ValueSeriesPresentationStyle.Continuous, series.DefaultPresentationStyle);
            // The full key pairs the factory's key with the series' own item key, not the group's
            // key.
            Assert.Equal(new FullRealTimeItemKey(KnownRealTimeSeriesFactories.ManagedSeries, @"LiveBytes\System.String"), series.FullItemKey);
        }
    }
}
