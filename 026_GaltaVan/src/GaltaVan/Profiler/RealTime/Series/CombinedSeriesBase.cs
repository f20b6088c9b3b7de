using System.Collections.Generic;

namespace GaltaVan.Profiler.RealTime.Series
{
    /// <summary>
    /// A series with a sample at every time stamp of any of its base series; the value at a time
    /// combines the base series' values at that time (interpolated between their samples, and the
    /// default value where a base series has no value).
    /// </summary>
    public abstract class CombinedSeriesBase<TY, TBaseY> : MultiTransformSeries<TY, TBaseY>
    {
        private readonly List<TimedSample<TY>> samples = new List<TimedSample<TY>>();

        protected CombinedSeriesBase(IReadOnlyList<TimedRealTimeSeries<TBaseY>> baseSeries)
            : base(baseSeries)
        {
        }

        protected abstract TY GetCombinedValue(double time, TBaseY[] baseValues);

        public override int UpdatedCount => this.samples.Count;

        public override TimedSample<TY> GetUpdatedSample(int index)
        {
            return this.samples[index];
        }

        protected override bool UpdateCore(bool allowStopOnPendingWrite)
        {
            var baseSeries = this.BaseSeries;
            foreach (var series in baseSeries)
            {
                // Every base series must finish its update first; if one stops on a pending write,
                // the update returns false and the previous combined samples stay as they are.
                if (!series.Update(allowStopOnPendingWrite))
                    return false;
            }

            // The sorted set merges time stamps shared by several base series into one sample and
            // orders all samples by ascending time, e.g. stamps {1, 3} and {2, 3} give samples at
            // 1, 2 and 3.
            var times = new SortedSet<double>();
            foreach (var series in baseSeries)
            {
                for (int i = 0; i < series.UpdatedCount; i++)
                    times.Add(series.GetUpdatedTimeStamp(i));
            }

            // The combined samples are rebuilt from scratch on every completed update.
            this.samples.Clear();
            // One array is refilled for every time stamp, so GetCombinedValue must not keep a
            // reference to it.
            var values = new TBaseY[baseSeries.Count];
            foreach (double time in times)
            {
                for (int i = 0; i < values.Length; i++)
                    values[i] = GetBaseValue(baseSeries[i], time);

                this.samples.Add(new TimedSample<TY>(time, this.GetCombinedValue(time, values)));
            }

            return true;
        }

        private static TBaseY GetBaseValue(TimedRealTimeSeries<TBaseY> series, double time)
        {
            int count = series.UpdatedCount;
            if (count > 0 && time > series.GetUpdatedTimeStamp(count - 1))
                return series.HasValueAfterEnd ? series.ValueAfterEnd : default(TBaseY);

            int index = series.FindLastLowerOrEqual(time);
            if (index < 0)
                return series.HasValueBeforeStart ? series.ValueBeforeStart : default(TBaseY);

            var low = series.GetUpdatedSample(index);
            if (low.TimeStamp == time)
                return low.Value;

            // The time is neither after the last stamp nor equal to the sample at index, so a
            // sample at index + 1 follows.
            return series.GetInterpolatedValue(time, low, series.GetUpdatedSample(index + 1));
        }
    }
}
