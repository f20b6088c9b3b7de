namespace GaltaVan.Profiler.RealTime.Series
{
    /// <summary>
    /// Interval series over a series of plain double samples (the IntervalCount presentation of
    /// Long and Double values); TimeValueIntervalSeries is its counterpart for TimeValue samples.
    /// </summary>
    public class IntervalSeries : IntervalSeries<double>
    {
        public IntervalSeries(TimedRealTimeSeries<double> baseBuffer, IAccumulationIntervalProvider settings) : base(baseBuffer, settings)
        {
        }

        /// <summary>
        /// Uses the sample's timestamp for slot placement and its value as the amount summed.
        /// </summary>
        protected override (double time, double value) GetValueFromSample(TimedSample<double> sample)
        {
            return (sample.TimeStamp, sample.Value);
        }
    }
}
