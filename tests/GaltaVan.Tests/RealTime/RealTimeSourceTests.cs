using System.Threading;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Threading;
using Xunit;

namespace GaltaVan.Tests.RealTime
{
    // A layout's source without a session of its own shows the session of the view: the primary
    // session of its comparison, also a saved one that has no real-time data, and only while it
    // stays the primary session.
    public class RealTimeSourceTests
    {
        private sealed class SavedSession : ProfilerSession
        {
        }

        [Fact]
        public void CurrentSessionSource_FollowsThePrimarySession_WithoutRealTimeData()
        {
            var session = new SavedSession();
            var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null)) { PrimarySession = session };

            var source = new RealTimeSource(new RealTimeSourceReference(null, null), comparison, null);

            Assert.Same(session, source.Session);
            Assert.True(source.IsResolved);
            Assert.Null(source.PerfCounters);

            int changes = 0;
            source.SourceChanged += (s, e) => changes++;
            comparison.PrimarySession = new SavedSession();

            Assert.Null(source.Session);
            Assert.Equal(1, changes);
        }
    }
}
