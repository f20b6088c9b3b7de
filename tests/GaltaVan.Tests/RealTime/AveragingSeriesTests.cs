using System.Linq;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Util;
using Xunit;

namespace GaltaVan.Tests.RealTime
{
    // The Averaging presentation of a series: the sum over the averaging window per second, or per
    // operation for operation counters, following the window setting.
    public class AveragingSeriesTests
    {
        private sealed class OperationSeries : SimpleTimedRealTimeSeries<OperationValue>
        {
            /// <summary>
            /// The low sample is taken as it is, so operation values are never blended between
            /// samples.
            /// </summary>
            public override OperationValue GetInterpolatedValue(double time, TimedSample<OperationValue> lowSample, TimedSample<OperationValue> highSample)
            {
                return lowSample.Value;
            }
        }

        private static double[] Values(TimedRealTimeSeries<double> series)
        {
            return series.Select(s => s.Value).ToArray();
        }

        [Fact]
        public void Averaging_IsPerSecondOverTheWindow_AndFollowsTheWindowSetting()
        {
            var baseSeries = new SimpleDoubleTimedRealTimeSeries();
            baseSeries.AddRange(new[] { 1d, 2, 3, 4, 5 }.Select((v, i) => new TimedSample<double>(i, v)));
            var settings = new AccumulationSettings { AveragingWindow = 2 };
            var averaging = new AveragingSeries(baseSeries, SeriesValueType.Double, settings);

            // The first sample has nothing before it. With a window of 2, t=3 sums 3 and 4: 7 / 2
            // s = 3.5. At t=1 only one second lies behind: 2 / 1 = 2.
            Assert.Equal(new[] { double.NaN, 2, 2.5, 3.5, 4.5 }, Values(averaging));

            settings.AveragingWindow = 1;
            // The series follows the setting with no rebuild; a 1-second window gives each value
            // itself.
            Assert.Equal(new[] { double.NaN, 2d, 3, 4, 5 }, Values(averaging));
        }

        [Fact]
        public void OperationAveraging_IsPerOperation()
        {
            var baseSeries = new OperationSeries();
            baseSeries.AddRange(new[]
            {
                new TimedSample<OperationValue>(0, new OperationValue(10, 2)),
                new TimedSample<OperationValue>(1, new OperationValue(30, 3)),
                new TimedSample<OperationValue>(2, new OperationValue(20, 5)),
            });
            var averaging = new AveragingOpSeries(baseSeries, SeriesValueType.OperationValue, new AccumulationSettings { AveragingWindow = 10 });

            // 30 over the 3 operations after the first sample, then 50 over 8.
            Assert.Equal(new[] { double.NaN, 10, 6.25 }, Values(averaging));
        }

        [Fact]
        public void TimeUnitText_NamesRatesPerSecondAndIntervalCountsPerInterval()
        {
            var settings = new AccumulationSettings { AccumulationInterval = 10, RecentDataAccumulationInterval = 1 };
            string Text(SeriesPresentationType type, SeriesValueType valueType, bool isRecent = false) =>
                RealTimeSeriesCommon.GetTimeUnitText("Allocations", "Allocations/{0}", RelateTimeNameType.Graph, type, valueType, settings, isRecent);

            Assert.Equal("Allocations/sec", Text(SeriesPresentationType.Averaging, SeriesValueType.Long));
            // Interval counts take the accumulation interval: 10 gives "10 sec". The recent
            // interval of 1 gives plain "sec".
            Assert.Equal("Allocations/10 sec", Text(SeriesPresentationType.IntervalCount, SeriesValueType.Long));
            Assert.Equal("Allocations/sec", Text(SeriesPresentationType.IntervalCount, SeriesValueType.Long, isRecent: true));
            // Operation values and plain values get no time unit.
            Assert.Equal("Allocations", Text(SeriesPresentationType.Averaging, SeriesValueType.OperationValue));
            Assert.Equal("Allocations", Text(SeriesPresentationType.Value, SeriesValueType.Long));
        }
    }
}
