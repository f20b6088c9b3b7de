using System.Linq;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.ViewModels;
using Xunit;

namespace GaltaVan.Tests.RealTime
{
    // The interval providers that interval-count series are built with: recent data and all data
    // are summed over their own intervals, and a changed interval is announced to the series.
    public class AccumulationSettingsTests
    {
        [Fact]
        public void IntervalProviders_FollowTheirOwnInterval()
        {
            var settings = new AccumulationSettings { AccumulationInterval = 60, RecentDataAccumulationInterval = 1 };
            var all = settings.GetAccumulationIntervalProvider(false);
            var recent = settings.GetAccumulationIntervalProvider(true);
            int recentChanges = 0;
            // Only the recent-data provider's changes are counted.
            recent.PropertyChanged += (s, e) => recentChanges++;

            settings.RecentDataAccumulationInterval = 10;

            Assert.Equal(60d, all.AccumulationInterval);
            Assert.Equal(10d, recent.AccumulationInterval);
            // Only the recent provider announces the change; the all-data provider keeps 60.
            Assert.Equal(1, recentChanges);
            // The same provider comes back for each kind, so series built earlier see later
            // changes.
            Assert.Same(recent, settings.GetAccumulationIntervalProvider(true));
        }

        [Fact]
        public void AccumulationIntervals_OfferedAreNeverShorterThanTheRecentDataInterval()
        {
            var vm = new AccumulationSettingsVM(new AccumulationSettings { RecentDataAccumulationInterval = 1 });
            Assert.Equal(1d, vm.AvailableAccumulationIntervals.Min(i => i.Value));
            Assert.Equal(60d, vm.AvailableRecentDataAccumulationIntervals.Max(i => i.Value));

            vm.RecentDataAccumulationInterval = 60;

            // Raising the recent interval to 60 raises the shortest interval offered to 60.
            Assert.Equal(60d, vm.AvailableAccumulationIntervals.Min(i => i.Value));
        }
    }
}
