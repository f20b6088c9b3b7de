/*
 * Combines several double series into one whose value at each time is the sum of the base values.
 * An empty input array yields 0, and interpolation between samples uses the shared
 * TimedRealTimeSeriesExtensions helper.
 */
namespace GaltaVan.Profiler.RealTime.Series
{
    public class SumSeries : CombinedSeriesBase<double, double>
    {
        public SumSeries(System.Collections.Generic.IReadOnlyList<TimedRealTimeSeries<double>> baseSeries)
        : base(baseSeries)
        {
        }

        protected override double GetCombinedValue(double time, double[] baseValues)
        {
            double result = 0;
            for (int i = 0; i < baseValues.Length; i++)
            {
                result += baseValues[i];
            }

            return result;
        }

        public override double GetInterpolatedValue(double time, TimedSample<double> lowSample, TimedSample<double> highSample)
        {
            return TimedRealTimeSeriesExtensions.GetInterpolatedValue(time, lowSample, highSample);
        }
    }
}
