/*
 * Re-expresses a base series relative to an origin time taken from a SeriesTimeOffsets. Samples
 * before the origin are hidden, timestamps are shifted so the origin becomes 0, and values can
 * have the origin value subtracted. UpdateCore finds the origin in the base series by binary
 * search and caches the offset index, origin value and time settings. The getters then map each
 * index onto the base series using that cache. A change to the offsets object clears the cache and
 * raises Changed, so the next update searches again.
 */
using System;
using System.ComponentModel;

using GaltaVan.Threading;

namespace GaltaVan.Profiler.RealTime.Series
{
    public class TimeOffsetSeries<TY> : TransformSeries<TY, TY>, ITimeOffsetSeries
    {
        private static readonly ICalculator<TY> calculator = Calculator.GetCalculator<TY>();

        /// <summary>
        /// The base index that index 0 maps to; UpdatedCount subtracts it from the base count.
        /// </summary>
        private int baseIndex;

        private int baseChangeCount = -1;

        private bool hasBaseIndex;

        private double timeFactor = 1;

        private double timeOrigin;

        private Nullable<double> endTime;

        private TY originValue;

        private readonly bool subtractOriginValue;

        private readonly bool includeInterpolatedOriginValue;

        private int baseCount;

        /// <summary>
        /// Set when index 0 is a synthetic sample at time 0 that holds the interpolated origin
        /// value rather than a real base sample.
        /// </summary>
        private bool useOriginalValueAtZero;

        private readonly object syncRoot = new object();

        /// <summary>
        /// True when the origin lies beyond the last base sample. The series is then empty and is
        /// searched again whenever the base count changes.
        /// </summary>
        private bool isEmpty;

        public TimeOffsetSeries(TimedRealTimeSeries<TY> baseBuffer, SeriesTimeOffsets timeOffset, bool subtractOriginValue, bool includeInterpolatedOriginValue)
            : base(baseBuffer)
        {

            this.TimeOffset = timeOffset;
            this.subtractOriginValue = subtractOriginValue;
            this.includeInterpolatedOriginValue = includeInterpolatedOriginValue;
            this.TimeOffset.PropertyChanged += TimeOffset_PropertyChanged;
        }

        TimedRealTimeSeriesBase ITimeOffsetSeries.BaseBuffer => this.BaseBuffer;

        protected override void OnReleased()
        {
            this.TimeOffset.PropertyChanged -= TimeOffset_PropertyChanged;
            base.OnReleased();
        }

        void TimeOffset_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            hasBaseIndex = false;
            RaiseDataChanged(RealTimeSeriesChangeType.Changed);
        }

        public bool SubtractOriginValue => this.subtractOriginValue;

        public bool IncludeInterpolatedOriginValue => this.includeInterpolatedOriginValue;

        public SeriesTimeOffsets TimeOffset { get; }

        public double TimeOrigin => this.TimeOffset.OriginTime; 

        public Nullable<double> EndTime => this.TimeOffset.EndTime; 
        
        /// <inheritdoc />
        public override TY GetInterpolatedValue(double time, TimedSample<TY> lowSample, TimedSample<TY> highSample)
        {
            return this.BaseBuffer.GetInterpolatedValue(time, lowSample, highSample);
        }

        public override TimedSample<TY> GetUpdatedSample(int index)
        {
            if (useOriginalValueAtZero && index == 0)
            {
                // With subtraction, the synthetic sample's value is default(TY), the origin value
                // minus itself; otherwise it is the interpolated origin value.
                return new TimedSample<TY>(0, subtractOriginValue ? default(TY): originValue);
            }

            // Other indexes are shifted by baseIndex. With a synthetic sample, baseIndex was
            // lowered by one, so index 1 lands on the first base sample after the origin.
            TimedSample<TY> baseSample = this.BaseBuffer.GetUpdatedSample(index + baseIndex);
            var value = subtractOriginValue ?
                calculator.Subtract(baseSample.Value, originValue) : baseSample.Value;

            var result = new TimedSample<TY>(
                this.endTime.HasValue ?
                    ((baseSample.TimeStamp - timeOrigin) * timeFactor) :
                    baseSample.TimeStamp - timeOrigin,
                value);
            return result;
        }

        public override double GetUpdatedTimeStamp(int index)
        {
            if (useOriginalValueAtZero && index == 0)
                return 0;

            double timestamp = this.BaseBuffer.GetUpdatedTimeStamp(index + baseIndex);
            if (!this.endTime.HasValue)
                return timestamp - timeOrigin;

            return (timestamp - timeOrigin) * timeFactor;
        }

        public override int UpdatedCount => this.BaseBuffer.UpdatedCount - this.baseIndex;

        protected override bool UpdateCore(bool allowStopOnPendingWrite)
        {
            if (base.UpdateCore(allowStopOnPendingWrite))
            {
                lock (syncRoot)
                {
                    // Read once into locals so that the staleness check and the rebuild use the
                    // same base state.
                    int baseChangeCountLocal = this.BaseBuffer.ChangeCount;
                    int bufferCountLocal = this.BaseBuffer.UpdatedCount;

                    // Searches again when the cache was invalidated, when the base data changed in
                    // place, or when an empty result may now be filled by appended samples.
                    if (!this.hasBaseIndex || this.baseChangeCount != baseChangeCountLocal ||
                        (this.isEmpty && this.baseCount != bufferCountLocal))
                    {
                        baseChangeCount = baseChangeCountLocal;
                        baseCount = bufferCountLocal;

                        double originTimeTmp = TimeOrigin;

                        this.timeOrigin = originTimeTmp;
                        this.endTime = EndTime;
                        this.useOriginalValueAtZero = false;

                        var lowIndex = this.BaseBuffer.BinarySearch(originTimeTmp, 0, bufferCountLocal);
                        if (lowIndex >= 0)
                        {
                            var originSample = this.BaseBuffer[lowIndex];
                            // Steps back over equal timestamps so that the earliest sample exactly
                            // at the origin is kept.
                            while (lowIndex > 0)
                            {
                                var prevSample = this.BaseBuffer[lowIndex - 1];
                                if (prevSample.TimeStamp != originTimeTmp)
                                    break;

                                originSample = prevSample;
                                lowIndex--;
                            }

                            this.originValue = originSample.Value;
                            this.baseIndex = lowIndex;
                            this.isEmpty = false;
                        }
                        else
                        {
                            // The complement of a negative result is the insertion point, the
                            // first sample after the origin. Example: base times [0, 10, 20, 30]
                            // and origin 15 give 2. With an interpolated origin, baseIndex becomes
                            // 1 and the series shows times 0, 5 and 15; otherwise baseIndex stays
                            // 2 and it shows 5 and 15.
                            lowIndex = ~lowIndex;
                            if (lowIndex < bufferCountLocal)
                            {
                                if (this.subtractOriginValue || includeInterpolatedOriginValue)
                                {
                                    var sample1 = this.BaseBuffer[lowIndex];

                                    if (lowIndex > 0)
                                    {
                                        var sample0 = this.BaseBuffer[lowIndex - 1];
                                        this.originValue = this.GetInterpolatedValue(originTimeTmp, sample0, sample1);
                                        if (includeInterpolatedOriginValue)
                                        {
                                            this.useOriginalValueAtZero = true;
                                            lowIndex--;
                                        }
                                    }
                                    else
                                    {
                                        // If the origin is before the first sample, the first
                                        // sample's value serves as the origin value and nothing is
                                        // interpolated.
                                        this.originValue = sample1.Value;
                                    }
                                }

                                isEmpty = false;
                            }
                            else
                            {
                                // If the origin is past the end, baseIndex equals the base count,
                                // so UpdatedCount is 0.
                                this.isEmpty = true;
                            }

                            this.baseIndex = lowIndex;
                            this.hasBaseIndex = true;
                        }
                    }
                }

                return true;
            }

            // When the transform base cannot update, nothing here is recomputed and the failure
            // passes up.
            return false;
        }
    }
}
