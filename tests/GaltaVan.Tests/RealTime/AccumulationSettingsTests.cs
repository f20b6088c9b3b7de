using GaltaVan.Profiler.RealTime.Presenters;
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
            recent.PropertyChanged += (s, e) => recentChanges++;

            settings.RecentDataAccumulationInterval = 10;

            Assert.Equal(60d, all.AccumulationInterval);
            Assert.Equal(10d, recent.AccumulationInterval);
            Assert.Equal(1, recentChanges);
            Assert.Same(recent, settings.GetAccumulationIntervalProvider(true));
        }
    }
}
