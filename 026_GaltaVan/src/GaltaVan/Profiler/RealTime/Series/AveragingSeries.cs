/*
 * Turns base samples into the queue entries used by the averaging base class, according to
 * ValueType. PerSecond gives the trapezoid area since the previous entry, Accumulated adds the
 * previous entry's value, and any other type keeps the raw value.
 */
using System;

namespace GaltaVan.Profiler.RealTime.Series
{
    public class AveragingSeries : AveragingSeriesBase<double>
    {
        public AveragingSeries(TimedRealTimeSeries<double> baseBuffer, SeriesValueType valueType, IAveragingWindowProvider settings) 
            : base(baseBuffer, valueType, settings)
        {
        }

        protected override QueueValue GetSampleData(ref TimedSample<double> sample, ref QueueValue prevValue)
        {
            double value;

            switch (this.ValueType)
            {
                case SeriesValueType.PerSecond:
                    // Example: a previous entry of 4 at time 1 and a sample of 6 at time 3 give (6
                    // + 4) / 2 * 2 = 10.
                    value = ((sample.Value + prevValue.Value) / 2 * (sample.TimeStamp - prevValue.TimeStamp));
                    break;

                case SeriesValueType.Accumulated:
                    value = sample.Value + prevValue.Value;
                    break;

                default:
                    value = sample.Value;
                    break;
            }
            // The sample's timestamp is passed both as the entry time and as the third QueueValue
            // argument.
            return new QueueValue(sample.TimeStamp, value, sample.TimeStamp);
        }
    }

    /// <summary>
    /// Same as AveragingSeries, but it reads Y from a TimeValue.
    /// </summary>
    public class AveragingSeriesWithTime : AveragingSeriesBase<TimeValue>
    {
        public AveragingSeriesWithTime(TimedRealTimeSeries<TimeValue> baseBuffer, SeriesValueType valueType, IAveragingWindowProvider settings) 
            : base(baseBuffer, valueType, settings)
        {
        }

        protected override QueueValue GetSampleData(ref TimedSample<TimeValue> sample, ref QueueValue prevValue)
        {
            double value;

            switch (this.ValueType)
            {
                case SeriesValueType.PerSecond:
                    // As in AveragingSeries, this is the trapezoid area between the previous and
                    // current sample.
                    value = ((sample.Value.Y + prevValue.Value) / 2 * (sample.TimeStamp - prevValue.TimeStamp));
                    break;

                case SeriesValueType.Accumulated:
                    value = sample.Value.Y + prevValue.Value;
                    break;

                default:
                    value = sample.Value.Y;
                    break;
            }
            // The entry time comes from the value's own Time rather than the sample timestamp.
            return new QueueValue(sample.Value.Time, value, sample.Value.Time);
        }
    }
}
