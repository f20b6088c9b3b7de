/*
 * Sums each TimeValue sample's Y at its own timestamp, so each interval holds the total Y of the
 * samples falling inside it.
 */
namespace GaltaVan.Profiler.RealTime.Series
{
    public class TimeValueIntervalSeries : IntervalSeries<TimeValue>
    {
        public TimeValueIntervalSeries(TimedRealTimeSeries<TimeValue> baseBuffer, IAccumulationIntervalProvider settings) : base(baseBuffer, settings)
        {
        }

        protected override (double time, double value) GetValueFromSample(TimedSample<TimeValue> sample)
        {
            return (sample.TimeStamp, sample.Value.Y);
        }
    }
}
