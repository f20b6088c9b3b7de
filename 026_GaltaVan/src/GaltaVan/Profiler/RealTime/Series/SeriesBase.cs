/*
 * Defines timed samples and the series types built on them. The indexer runs Update before reading
 * GetUpdatedSample. The list-backed series stores samples under a shallow write lock and raises
 * change notifications. TimedRealTimeSeriesBase binary-searches timestamps by index through a
 * cached delegate. The extension methods look up a value at any time, using a hint index, linear
 * interpolation between neighbours, or the optional values before the first and after the last
 * sample.
 */
using System;
using GaltaVan.Collections;

namespace GaltaVan.Profiler.RealTime.Series
{
    /// <summary>
    /// Immutable pairing of a time with a value of any type.
    /// </summary>
    public readonly struct TimedSample<TY>
    {
        public double TimeStamp { get; }

        public TY Value { get; }
        public TimedSample(double timeStamp, TY value)
        {
            this.TimeStamp = timeStamp;
            this.Value = value;
        }

        public override string ToString()
        {
            return string.Format("TimeStamp: {0}, Value: {1}", this.TimeStamp, this.Value);
        }
    }

    /// <summary>
    /// Carries a Y value together with its own Time, which can differ from the timestamp of the
    /// sample that holds it.
    /// </summary>
    public struct TimeValue
    {
        public readonly double Y;
        public readonly double Time;

        public TimeValue(double y, double time)
        {
            this.Y = y;
            this.Time = time;
        }
    }

    public abstract class TimedRealTimeSeries<TY> : TimedRealTimeSeriesBase, System.Collections.Generic.IEnumerable<TimedSample<TY>>, System.Collections.IEnumerable
    {
        public abstract TY GetInterpolatedValue(double time, TimedSample<TY> lowSample, TimedSample<TY> highSample);

        /// <summary>
        /// Reads without triggering Update; callers that need fresh data use the indexer.
        /// </summary>
        public abstract TimedSample<TY> GetUpdatedSample(int index);

        protected TimedRealTimeSeries(RealTimeSeriesLock bufferLock = null)
            :base(bufferLock)
        {
        }

        /// <summary>
        /// Describe the value assumed after the last sample; GetValueAt returns ValueAfterEnd for
        /// times past the end only when HasValueAfterEnd is set, otherwise null.
        /// </summary>
        public bool HasValueAfterEnd { get; protected set; }
        public bool HasValueBeforeStart { get; protected set; }

        public TY ValueAfterEnd { get; protected set; }
        public TY ValueBeforeStart { get; protected set; }

        public TimedSample<TY> this[int index]
        {
            get
            {
                // Every indexed read first brings the series up to date, so derived series compute
                // lazily on access.
                Update(false);
                return this.GetUpdatedSample(index);
            }
        }

        public System.Collections.Generic.IEnumerator<TimedSample<TY>> GetEnumerator()
        {
            // UpdatedCount is read again on each pass, so samples added during enumeration are
            // included.
            for(int i = 0; i < UpdatedCount; i++)
            {
                yield return this[i];
            }
        }

        public override double GetUpdatedTimeStamp(int index)
        {
            return GetUpdatedSample(index).TimeStamp;
        }

        public override TimedRealTimeSeriesBase CreateTimeOffsetSeries(
            SeriesTimeOffsets timeOffset,
            bool subtractOriginalValue,
            bool includeInterpolatedOriginValue)
        {
            if(subtractOriginalValue && typeof(TY) == typeof(double))
            {
                return new TimeOffsetSeries<TY>(this, timeOffset, subtractOriginalValue, includeInterpolatedOriginValue);
            }
            else
            {
                return new TimeOffsetSeries<TY>(this, timeOffset, subtractOriginalValue, includeInterpolatedOriginValue);
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public abstract class SimpleTimedRealTimeSeries<TY> : TimedRealTimeSeries<TY>
    {
        /// <summary>
        /// Samples are appended in call order; the timestamp searches assume they are sorted by
        /// TimeStamp.
        /// </summary>
        private System.Collections.Generic.List<TimedSample<TY>> samples = new System.Collections.Generic.List<TimedSample<TY>>();

        protected SimpleTimedRealTimeSeries()
            : base()
        {
        }

        public void Add(TimedSample<TY> sample)
        {
            using (var acquiredLock = EnterShallowWrite())
            {
                this.samples.Add(sample);
                // Appended tells listeners that only new samples were added.
                RaiseDataChanged(RealTimeSeriesChangeType.Appended);
            }
        }

        public void AddRange(System.Collections.Generic.IEnumerable<TimedSample<TY>> data, bool clearExisting = false)
        {
            using (var acquiredLock = EnterShallowWrite())
            {
                if (clearExisting)
                {
                    this.samples.Clear();
                }

                this.samples.AddRange(data);
                // Replacing the contents is reported as Changed, while a plain add is reported as
                // Appended.
                RaiseDataChanged(clearExisting ? RealTimeSeriesChangeType.Changed : RealTimeSeriesChangeType.Appended);
            }
        }

        public void Clear()
        {
            using (var acquiredLock = EnterShallowWrite())
            {
                this.samples.Clear();
                RaiseDataChanged(RealTimeSeriesChangeType.Changed);
            }
        }

        public override int UpdatedCount => this.samples.Count;

        public override TimedSample<TY> GetUpdatedSample(int index)
        {
            return this.samples[index];
        }

        /// <summary>
        /// Samples are stored as given, so there is nothing to compute and the update always
        /// succeeds.
        /// </summary>
        protected override bool UpdateCore(bool allowStopOnPendingWrite)
        {
            return true;
        }
    }

    public class SimpleDoubleTimedRealTimeSeries : SimpleTimedRealTimeSeries<double>
    {
        public SimpleDoubleTimedRealTimeSeries()
            : base()
        {
        }

        public void AssignValueBeforeStart(double? value)
        {
            using (var acquiredLock = this.EnterShallowWrite())
            {
                // The current state is compared as a nullable value: with no value set, passing
                // null changes nothing, and passing the same number raises no event.
                if ((this.HasValueBeforeStart ? this.ValueBeforeStart : (double?)null) != value)
                {
                    // Null stores 0, but HasValueBeforeStart becomes false, so the 0 is never
                    // returned by GetValueAt.
                    this.ValueBeforeStart = value ?? 0;
                    this.HasValueBeforeStart = value.HasValue;
                    RaiseDataChanged(RealTimeSeriesChangeType.Changed);
                }
            }
        }

        public void AssignValueAfterEnd(double? value)
        {
            using (var acquiredLock = this.EnterShallowWrite())
            {
                if ((this.HasValueAfterEnd ? this.ValueAfterEnd : (double?)null) != value)
                {
                    this.ValueAfterEnd = value ?? 0;
                    this.HasValueAfterEnd = value.HasValue;
                    RaiseDataChanged(RealTimeSeriesChangeType.Changed);
                }
            }
        }

        public override double GetInterpolatedValue(double time, TimedSample<double> lowSample, TimedSample<double> highSample)
        {
            return TimedRealTimeSeriesExtensions.GetInterpolatedValue(time, lowSample, highSample);
        }
    }

    public abstract class TimedRealTimeSeriesBase : RealTimeSeries
    {
        public abstract double GetUpdatedTimeStamp(int index);

        public abstract TimedRealTimeSeriesBase CreateTimeOffsetSeries(
            SeriesTimeOffsets timeOffset,
            bool subtractOriginalValue,
            bool includeInterpolatedOriginValue);

        /// <summary>
        /// Created once in the constructor, so the searches read timestamps by index without
        /// building a new delegate per call.
        /// </summary>
        private readonly Func<int, double> timeGetter;

        protected TimedRealTimeSeriesBase(RealTimeSeriesLock bufferLock = null)
            : base(bufferLock)
        {
            this.timeGetter = (index) => GetUpdatedTimeStamp(index);
        }

        public int BinarySearch(double time)
        {
            return this.BinarySearch(time, 0, this.UpdatedCount);
        }

        public virtual int BinarySearch(double time, int startIndex, int count)
        {
            // Callers treat a negative result as the bitwise complement of the insertion point.
            return ArrayUtilities.BinarySearch<double>(this.timeGetter, startIndex, count, time, (System.Collections.Generic.IComparer<double>)null);
        }

        public int FindLastLowerOrEqual(double time)
        {
            return this.FindLastLowerOrEqual(time, 0, this.UpdatedCount);
        }

        public int FindLastLowerOrEqual(double time, int startIndex, int count)
        {
            int index = this.BinarySearch(time, startIndex, count);
            if (index >= 0)
            {
                // On an exact match, steps back while the previous timestamp is equal, so it
                // returns the lowest matching index in the range; for timestamps 1, 2, 2, 2, 3 and
                // time 2 it returns 1.
                while (index > startIndex)
                {
                    if (this.GetUpdatedTimeStamp(index - 1) == time)
                        index--;
                    else
                        break;
                }

                return index;
            }
            else
            {
                // Example: timestamps 1, 3, 5 and time 4 give insertion point 2, so index 1 is
                // returned; time 0 gives insertion point 0, so -1 is returned.
                index = ~index;
                // An insertion point at the start of the range has no lower sample inside the
                // range, so -1 is returned.
                if (index > startIndex && index <= (startIndex + count))
                    return index - 1;
                else
                    return -1;
            }
        }
    }

    public static class TimedRealTimeSeriesExtensions
    {
        /// <summary>
        /// A hint of -1 forces a binary search over the whole series.
        /// </summary>
        public static double? GetValueAt(this TimedRealTimeSeries<double> series, double time)
        {
            int hintIndex = -1;
            return series.GetValueAt(time, ref hintIndex);
        }

        /// <summary>
        /// The hint is updated to the index used, so a series of calls with rising times usually
        /// finds its answer next to the hint without searching.
        /// </summary>
        public static double? GetValueAt(this TimedRealTimeSeries<double> series, double time, ref int hintIndex)
        {
            int count = series.UpdatedCount;

            // With no samples, only the value before the start can answer.
            if (count == 0)
            {
                if (series.HasValueBeforeStart)
                    return series.ValueBeforeStart;
                else
                    return null;
            }

            int startIndex;
            int searchCount;
            if(hintIndex >= 0 && hintIndex < count)
            {
                var sample1 = series[hintIndex];

                // Example: timestamps 0, 10, 20 with hint 1 and time 15 move the hint to 2 and
                // interpolate between 10 and 20.
                if(sample1.TimeStamp < time)
                {
                    if (hintIndex + 1 < count)
                    {
                        hintIndex++;
                        TimedSample<double> sample2 = series[hintIndex];
                        if (sample2.TimeStamp > time)
                        {
                            return GetInterpolatedValue(time, sample1, sample2);
                        }
                        else if (sample2.TimeStamp == time)
                        {
                            return sample2.Value;
                        }
                        else
                        {
                            // The time lies beyond the next sample, so the search is narrowed to
                            // the samples from the hint onward.
                            startIndex = hintIndex;
                            searchCount = count - hintIndex;
                        }
                    }
                    else
                    {
                        // The hint is the last sample and the time is later, so the value after
                        // the end applies.
                        if (series.HasValueAfterEnd)
                            return series.ValueAfterEnd;
                        else
                            return null;
                    }
                }
                else if (sample1.TimeStamp > time)
                {
                    if (hintIndex > 0)
                    {
                        var sample2 = series[hintIndex];
                        if (sample2.TimeStamp < time)
                        {
                            return GetInterpolatedValue(time, sample2, sample1);
                        }
                        else if (sample2.TimeStamp == time)
                        {
                            return sample2.Value;
                        }
                        else
                        {
                            // The search is narrowed to the samples before the hint.
                            startIndex = 0;
                            searchCount = hintIndex;
                        }
                    }
                    else
                    {
                        if (series.HasValueBeforeStart)
                            return series.ValueBeforeStart;
                        else
                            return null;
                    }
                }
                else
                {
                    // The hint sample's timestamp equals the time exactly.
                    return sample1.Value;
                }
            }
            else
            {
                // The hint is out of range, so the whole series is searched.
                startIndex = 0;
                searchCount = count;
            }

            int index = series.BinarySearch(time, startIndex, searchCount);
            if (index >= 0)
            {
                // Exact match: that sample's value is returned and its index is kept as the hint.
                hintIndex = index;
                return series[hintIndex].Value;
            }
            else
            {
                // The insertion point is the first sample later than the time; for timestamps 0,
                // 10, 20 and time 5 it is 1, so the value is interpolated between indexes 0 and 1.
                index = ~index;
                if (index < count)
                {
                    hintIndex = index;
                    var sample2 = series[hintIndex];
                    if(index > 0)
                    {
                        var sample1 = series[index - 1];

                        return series.GetInterpolatedValue(time, sample1, sample2);
                    }
                    else
                    {
                        // The time is before the first sample.
                        if (series.HasValueBeforeStart)
                            return series.ValueBeforeStart;
                        else
                            return null;
                    }
                }
                else
                {
                    // The time is past every sample, so the hint is cleared and the next call
                    // searches fully.
                    hintIndex = -1;

                    if (series.HasValueAfterEnd)
                        return series.ValueAfterEnd;
                    else
                        return null;

                }
            }
        }

        /// <summary>
        /// Straight-line interpolation through both samples that returns an endpoint's value
        /// directly when the time matches it; example: (10, 4) and (20, 8) at time 15 give a slope
        /// of 0.4 and 4 + 0.4 * 5 = 6.
        /// </summary>
        internal static double GetInterpolatedValue(double time, TimedSample<double> sample1, TimedSample<double> sample2)
        {
            if (sample1.TimeStamp == time)
                return sample1.Value;

            if (sample2.TimeStamp == time)
                return sample2.Value;

            double deltaY = sample1.Value - sample2.Value;
            double deltaX = sample1.TimeStamp - sample2.TimeStamp;
            double deltaD = deltaY / deltaX;

            return sample1.Value + deltaD * (time - sample1.TimeStamp);
        }
    }
}
