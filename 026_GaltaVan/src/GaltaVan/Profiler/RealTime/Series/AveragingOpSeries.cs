namespace GaltaVan.Profiler.RealTime.Series
{
    public class AveragingOpSeries : AveragingSeriesBase<OperationValue>
    {
        public AveragingOpSeries(TimedRealTimeSeries<OperationValue> baseBuffer, SeriesValueType valueType, IAveragingWindowProvider settings) 
            : base(baseBuffer, valueType, settings)
        {
        }

        protected override QueueValue GetSampleData(ref TimedSample<OperationValue> sample, ref QueueValue prevValue)
        {
            // Passes the operation's own sample count through unchanged; the value type and the
            // previous value are not used.
            return new QueueValue(sample.TimeStamp, sample.Value.Value, sample.Value.SampleCount);
        }
    }
}
