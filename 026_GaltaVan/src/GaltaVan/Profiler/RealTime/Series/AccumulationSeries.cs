/*
 * Keeps a cached running total of another timed series. The total is built lazily in UpdateCore,
 * under a private lock, after the base series has updated. Each call folds only the base samples
 * added since the last call. A changed base ChangeCount clears the cache and rebuilds it from
 * index 0. A NaN base value adds a NaN entry and starts a fresh sum. Subclasses only choose which
 * double to take from each base value, and Calculator hands out a shared subtraction helper for
 * double only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GaltaVan.Collections;
using GaltaVan.Rpc;

namespace GaltaVan.Profiler.RealTime.Series
{
    /// <summary>
    /// Series with values that are the running sum of the values in another series, and that are lazily updated when requested.
    /// </summary>
    /// <typeparam name="TBaseY">The type of the base series values.</typeparam>
    public abstract class DeltaAccumulationSeries<TBaseY> : TransformSeries<double, TBaseY>
    {
        /// <summary>
        /// Guards the cache and counters while UpdateCore extends or rebuilds them.
        /// </summary>
        private readonly object syncRoot = new object();

        // Each series has a list of values as large as the base series.
        // It is lazily updated upon the first request after a change,
        // and then it caches the calculated values in the list.
        private readonly List<double> accumulatedValues = new List<double>();
        /// <summary>
        /// ChangeCount of the base series at the last update; a different value means earlier base
        /// samples may no longer match the cache, so it is rebuilt.
        /// </summary>
        private int baseChangeCount;
        /// <summary>
        /// Count of base samples already folded into accumulatedValues; the next update resumes
        /// from this index.
        /// </summary>
        private int lastGenCount;
        /// <summary>
        /// False at the start and after a NaN, so the next valid value starts a new sum instead of
        /// adding to lastValue.
        /// </summary>
        private bool hasLastValue;
        private double lastValue;

        public DeltaAccumulationSeries(TimedRealTimeSeries<TBaseY> baseBuffer) : base(baseBuffer)
        {
        }

        /// <summary>
        /// Returns the number to accumulate from one base value; returning NaN marks a gap that
        /// resets the sum.
        /// </summary>
        protected abstract double GetBaseValue(ref TBaseY value);

        protected override void OnReleased()
        {
            base.OnReleased();
        }

        private void TimeOffset_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaiseDataChanged(RealTimeSeriesChangeType.Changed);
        }

        public override double GetInterpolatedValue(double time, TimedSample<double> lowSample, TimedSample<double> highSample)
        {
            return TimedRealTimeSeriesExtensions.GetInterpolatedValue(time, lowSample, highSample);
        }

        public override TimedSample<double> GetUpdatedSample(int index)
        {
            // The cache holds one entry per base sample, NaN entries included, so the same index
            // addresses both lists.
            return new TimedSample<double>(BaseBuffer[index].TimeStamp, accumulatedValues[index]);
        }

        protected override bool UpdateCore(bool allowStopOnPendingWrite)
        {
            // When the base update fails, false is returned and the cache is left as it was.
            if (base.UpdateCore(allowStopOnPendingWrite))
            {
                lock (syncRoot)
                {
                    var baseBuffer = this.BaseBuffer;

                    int changeCount = baseBuffer.ChangeCount;
                    if (baseChangeCount != changeCount)
                    {
                        baseChangeCount = changeCount;
                        ResetState();
                    }

                    int newCount = baseBuffer.UpdatedCount;
                    // Example: base values 2, 3, NaN, 4, 1 add the entries 2, 5, NaN, 4, 5.
                    for (int i = lastGenCount; i < newCount; i++)
                    {
                        var sample = baseBuffer.GetUpdatedSample(i);
                        var value = sample.Value;
                        double baseValue = GetBaseValue(ref value);
                        if (!double.IsNaN(baseValue))
                        {
                            if (hasLastValue)
                            {
                                lastValue = baseValue + lastValue;
                                accumulatedValues.Add(lastValue);
                            }
                            else
                            {
                                lastValue = baseValue;
                                hasLastValue = true;
                                accumulatedValues.Add(baseValue);
                            }
                        }
                        else
                        {
                            hasLastValue = false;
                            accumulatedValues.Add(Double.NaN);
                        }
                    }
                    // Recorded after the loop so that the next call only handles samples appended
                    // after this point.
                    lastGenCount = newCount;
                    return true;
                }
            }

            return false;
        }

        public override TimedRealTimeSeriesBase CreateTimeOffsetSeries(
            SeriesTimeOffsets timeOffset,
            bool subtractOriginalValue,
            bool includeInterpolatedOriginValue)
        {
            return base.CreateTimeOffsetSeries(timeOffset, subtractOriginalValue, includeInterpolatedOriginValue);
        }

        private void ResetState()
        {
            // Zeroing lastGenCount makes the following loop refold every base sample from the
            // start.
            lastGenCount = 0;
            hasLastValue = false;
            accumulatedValues.Clear();
        }
    }

    public class DeltaAccumulationSeries : DeltaAccumulationSeries<double>
    {
        public DeltaAccumulationSeries(TimedRealTimeSeries<double> baseBuffer) : base(baseBuffer)
        {
        }

        /// <summary>
        /// The base value is accumulated unchanged.
        /// </summary>
        protected override double GetBaseValue(ref double value)
        {
            return value;
        }
    }

    public class TimeValueDeltaAccumulationSeries : DeltaAccumulationSeries<TimeValue>
    {
        public TimeValueDeltaAccumulationSeries(TimedRealTimeSeries<TimeValue> baseBuffer) : base(baseBuffer)
        {
        }

        protected override double GetBaseValue(ref TimeValue value)
        {
            // Only the Y part is summed; Time is ignored.
            return value.Y;
        }
    }

    /// <summary>
    /// Only double is supported; asking for any other T throws NotSupportedException.
    /// </summary>
    public static class Calculator
    {
        private static readonly DoubleCalculatorImpl DoubleCalculator = new DoubleCalculatorImpl();

        public static ICalculator<T> GetCalculator<T>()
        {
            // The cast through object is needed because the compiler cannot convert the concrete
            // implementation to ICalculator<T> for an open T.
            if (typeof(T) == typeof(double))
                return (ICalculator<T>)(object)DoubleCalculator;

            throw new NotSupportedException();
        }

        private class DoubleCalculatorImpl : ICalculator<double>
        {
            public DoubleCalculatorImpl() { }

            public double Subtract(double value1, double value2)
            {
                return value1 - value2;
            }
        }
    }
}
