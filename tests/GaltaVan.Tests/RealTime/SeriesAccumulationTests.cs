using System.Linq;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.Series;
using Xunit;

namespace GaltaVan.Tests.RealTime
{
    // A real-time series and the accumulated series that the graphs derive from it.
    public class SeriesAccumulationTests
    {
        private static SimpleDoubleTimedRealTimeSeries Series(params double[] values)
        {
            var series = new SimpleDoubleTimedRealTimeSeries();
            // Sample times are the indices 0, 1, 2, and so on.
            series.AddRange(values.Select((v, i) => new TimedSample<double>(i, v)));
            return series;
        }

        private static double[] Values(TimedRealTimeSeries<double> series)
        {
            return series.Select(s => s.Value).ToArray();
        }

        [Fact]
        public void Accumulation_SumsBaseValues_AndRestartsAfterNaN()
        {
            var accumulated = new DeltaAccumulationSeries(Series(2, 3, double.NaN, 4));

            // 2, then 2 + 3 = 5; NaN stays NaN, and the sum starts again at 4 instead of carrying
            // NaN forward.
            Assert.Equal(new[] { 2d, 5d, double.NaN, 4d }, Values(accumulated));
        }

        [Fact]
        public void Accumulation_FollowsAppendedAndReplacedBaseValues()
        {
            var baseSeries = Series(1, 2);
            var accumulated = new DeltaAccumulationSeries(baseSeries);
            Assert.Equal(new[] { 1d, 3d }, Values(accumulated));

            baseSeries.Add(new TimedSample<double>(2, 4));
            // The appended 4 adds onto the last sum: 3 + 4 = 7.
            Assert.Equal(new[] { 1d, 3d, 7d }, Values(accumulated));

            // clearExisting replaces the base values, and the sum starts again from 5.
            baseSeries.AddRange(new[] { new TimedSample<double>(0, 5) }, clearExisting: true);
            Assert.Equal(new[] { 5d }, Values(accumulated));
        }

        [Fact]
        public void GetValueAt_InterpolatesBetweenSamples_AndIsNullOutside()
        {
            var series = new SimpleDoubleTimedRealTimeSeries();
            series.AddRange(new[] { new TimedSample<double>(0, 10), new TimedSample<double>(4, 30) });

            // Linear between (0, 10) and (4, 30): 10 + 20 × 1/4 = 15.
            Assert.Equal(15d, series.GetValueAt(1));
            Assert.Equal(30d, series.GetValueAt(4));
            Assert.Null(series.GetValueAt(-1));
            Assert.Null(series.GetValueAt(5));

            // After the last sample, GetValueAt gives the assigned value instead of null.
            series.AssignValueAfterEnd(7);
            Assert.Equal(7d, series.GetValueAt(5));
        }

        [Fact]
        public void IntervalCount_SumsEachSlotOnce()
        {
            // With an interval of 2, each value is counted in one slot only: 1 + 2 = 3 and 3 + 4 =
            // 7.
            var intervals = new IntervalSeries(Series(1, 2, 3, 4), new AccumulationSettings { AccumulationInterval = 2 });

            Assert.Equal(2, intervals.Count);
            Assert.Equal(new[] { 3d, 7d }, Values(intervals));
        }

        [Fact]
        public void FindLastLowerOrEqual_PastTheLastSample_GivesTheLastSample()
        {
            var series = Series(10, 20, 30);

            // Times are 0, 1 and 2: 5 gives the last index 2, 1.5 gives 1, and -1 before the first
            // gives -1.
            Assert.Equal(2, series.FindLastLowerOrEqual(5));
            Assert.Equal(1, series.FindLastLowerOrEqual(1.5));
            Assert.Equal(-1, series.FindLastLowerOrEqual(-1));
        }

        [Fact]
        public void SeriesLock_WritesAgainAfterAShallowWrite()
        {
            var seriesLock = new DefaultRealTimeSeriesLock();
            // Each enter has to succeed once the previous scope is disposed, shallow or not.
            using (seriesLock.EnterShallowWrite()) { }
            using (seriesLock.EnterWrite()) { }
            using (seriesLock.EnterShallowWrite()) { }
        }
    }
}
