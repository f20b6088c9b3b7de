/*
 * Timed series of double samples, built with a null base argument.
 */
using System.Windows.Threading;


namespace GaltaVan.Profiler.RealTime.Series {
    public class PerformanceCounterSeries : TimedRealTimeSeries<double> {
        public PerformanceCounterSeries()
            : base(null) {
        }

        /// <summary>
        /// Values between two samples come from the shared extension helper.
        /// </summary>
        public override double GetInterpolatedValue(double time, TimedSample<double> lowSample, TimedSample<double> highSample) {
            return TimedRealTimeSeriesExtensions.GetInterpolatedValue(time, lowSample, highSample);
        }
    }
}
