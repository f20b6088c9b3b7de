using System;
using System.Threading;
using GaltaVan.MemProfiler.RealTime.Series;
using GaltaVan.Profiler.RealTime.Series;
using Xunit;

namespace GaltaVan.Tests.RealTime
{
    // The background updater of the real-time series.
    public class RealTimeSeriesUpdaterTests
    {
        private sealed class TestSeries : RealTimeSeries
        {
            private readonly bool failFirstUpdate;
            private int updateCalls;

            internal TestSeries(bool failFirstUpdate)
            {
                this.failFirstUpdate = failFirstUpdate;
            }

            internal readonly ManualResetEventSlim Attempted = new ManualResetEventSlim();
            internal readonly ManualResetEventSlim Updated = new ManualResetEventSlim();

            public override int UpdatedCount => 0;

            protected override bool UpdateCore(bool allowStopOnPendingWrite)
            {
                // UpdateCore can run on the updater's thread, so the count is incremented
                // atomically; only the first call throws.
                bool fail = this.failFirstUpdate && Interlocked.Increment(ref this.updateCalls) == 1;
                this.Attempted.Set();
                if (fail)
                    throw new InvalidOperationException("Update failed.");
                this.Updated.Set();
                return true;
            }
        }

        [Fact]
        public void SeriesAddedAfterAFailedUpdate_IsStillUpdated()
        {
            var updater = new RealTimeSeriesUpdater();
            var failing = new TestSeries(true);
            updater.Add(failing);
            // Waits for the failing update to run, so the second series is added after the
            // exception. The 5 s timeouts make a stalled updater fail the test instead of blocking
            // it.
            Assert.True(failing.Attempted.Wait(5000));

            var next = new TestSeries(false);
            updater.Add(next);

            // The updater has to keep working after an update throws.
            Assert.True(next.Updated.Wait(5000));
        }
    }
}
