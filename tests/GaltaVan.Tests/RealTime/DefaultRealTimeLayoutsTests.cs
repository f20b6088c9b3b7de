using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Metadata;
using GaltaVan.Profiler;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.Series;
using Xunit;

namespace GaltaVan.Tests.RealTime
{
    // Without a saved file the default layouts are the factory ones (the "Standard" layout made from
    // the series a factory lists); what the user keeps as defaults is read back from its file.
    public class DefaultRealTimeLayoutsTests
    {
        /// <summary>
        /// The standard layout is built from the two items this factory lists, each a Sum series
        /// named by its key.
        /// </summary>
        private sealed class Factory : RealTimeSeriesFactory
        {
            public static readonly RealTimeSeriesCategory Category =
                new RealTimeSeriesCategory(KnownRealTimeSeriesFactories.ManagedSeries, RealTimeSeriesCategoryType.ProfilerSeries, "Managed", "managed");

            public Factory() : base(KnownRealTimeSeriesFactories.ManagedSeries) { }

            public override Task<RealTimeItemDescription[]> GetAvailableItemsAsync(RealTimeSource s, string c, NameProvider n, CancellationToken t)
                => Task.FromResult(new[] { "LiveBytes", "Gen0GCs" }.Select(key => (RealTimeItemDescription)new RealTimeSeriesDescription(new RealTimeSeriesDescriptionData
                {
                    Factory = this, ItemKey = key, CategoryKey = c, Name = key, ValueType = SeriesValueType.Sum
                })).ToArray());

            public override Task<RealTimeSeriesCategory[]> GetAvailableCategoriesAsync(RealTimeSource s, CancellationToken t) => Task.FromResult(new[] { Category });
            public override Task<RealTimeItemDescription> GetItemDescriptionAsync(RealTimeSource s, string k, NameProvider n) => null;
            public override bool IsItemAvailable(RealTimeSource s, string k) => true;
            public override RealTimeSeries[] CreateSeries(RealTimeSource s, string k, bool d) => null;
        }

        [Fact]
        public void DefaultsStartAsFactoryLayouts_AndSavedDefaultsReadBack()
        {
            // The file is removed first, so loading starts without one.
            string path = Path.Combine(Path.GetTempPath(), "rt-default-layouts", "DefaultRealTimeLayouts.xml");
            if (File.Exists(path))
                File.Delete(path);
            var defaults = new RealTimeLayoutsStorage();
            // With no file, loading returns false and leaves the storage as it was.
            Assert.False(ProfilerApplicationCore.LoadRealTimeLayouts(path, defaults));

            var factoryLayouts = new RealTimeLayoutsStorage();
            factoryLayouts.Collection.Add(ProfilerApplicationCore.CreateStandardLayout(new Factory()));
            // The factory layouts become the defaults, then a layout of the user's is added and
            // selected.
            defaults.Assign(factoryLayouts);
            var mine = new RealTimePresentationLayout("Mine");
            defaults.Collection.Add(mine);
            defaults.SelectedLayout = mine;
            ProfilerApplicationCore.SaveRealTimeLayouts(path, defaults);

            var read = new RealTimeLayoutsStorage();
            Assert.True(ProfilerApplicationCore.LoadRealTimeLayouts(path, read));
            // The layout order is kept, and the selection comes back by name.
            Assert.Equal(new[] { "Standard", "Mine" }, read.Collection.Select(l => l.Name));
            Assert.Equal("Mine", read.SelectedLayout.Name);
            RealTimePresentationLayout standard = read.Collection.First();
            RealTimeSourceItem source = standard.Sources.Single();
            Assert.True(source.IsPrimary && source.IsIncluded);
            // The standard layout's one source is primary and included, and its reference holds no
            // session.
            Assert.Null(source.SourceReference.Session);
            RealTimeSeriesCategorySettings category = standard.Categories.Single();
            // The category keeps the factory and key the factory gave it.
            Assert.Equal((KnownRealTimeSeriesFactories.ManagedSeries, "managed"), (category.FactoryId, category.CategoryKey));
            // Each series is shown or not as its description says.
            Assert.Equal(new[] { "LiveBytes", "Gen0GCs" }, category.Items.Select(i => i.ItemKey));
            Assert.All(category.Items, i => Assert.Null(((RealTimeSeriesSettings)i).IsIncluded));
        }
    }
}
