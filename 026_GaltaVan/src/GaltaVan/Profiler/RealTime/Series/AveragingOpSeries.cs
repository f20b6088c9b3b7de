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
            // The weight runs on with the operations counted, so the average is per operation;
            // the value type is not used.
            return new QueueValue(sample.TimeStamp, sample.Value.Value, prevValue.Weight + sample.Value.SampleCount);
        }
    }
}
