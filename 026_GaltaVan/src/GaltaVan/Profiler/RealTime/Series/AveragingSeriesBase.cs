using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace GaltaVan.Profiler.RealTime.Series
{
    /// <summary>
    /// Series with the moving average of another series over the averaging window, lazily updated
    /// when requested. Each base sample gives a queue value (its time, the value to sum, and a
    /// running weight such as the time or the number of operations). A sample's average is the sum
    /// of the values in the window after its oldest entry, divided by the growth of the weight
    /// across the window; the oldest entry stays as the window start as long as the next one is
    /// still inside the window. NaN until the window spans some weight.
    /// </summary>
    /// <typeparam name="TBaseY">The type of the base series values.</typeparam>
    public abstract class AveragingSeriesBase<TBaseY> : TransformSeries<double, TBaseY>
    {
        private readonly object syncRoot = new object();
        private readonly IAveragingWindowProvider settings;
        private readonly SeriesValueType valueType;
        private readonly List<double> averagedValues = new List<double>();
        private readonly LinkedList<QueueValue> window = new LinkedList<QueueValue>();
        private double averagingWindow;
        private double windowSum;
        private QueueValue lastValue;
        private int baseChangeCount = -1;
        private int lastGenCount;

        protected AveragingSeriesBase(TimedRealTimeSeries<TBaseY> baseBuffer, SeriesValueType valueType, IAveragingWindowProvider settings) : base(baseBuffer)
        {
            this.valueType = valueType;
            this.settings = settings;
            this.settings.PropertyChanged += this.settings_PropertyChanged;
            this.averagingWindow = this.settings.AveragingWindow;
        }

        public IAveragingWindowProvider Settings => this.settings;

        public SeriesValueType ValueType => this.valueType;

        /// <summary>
        /// Makes the queue value of a base sample; prevValue is the queue value of the previous
        /// sample (default for the first one).
        /// </summary>
        protected abstract QueueValue GetSampleData(ref TimedSample<TBaseY> sample, ref QueueValue prevValue);

        public override double GetInterpolatedValue(double time, TimedSample<double> lowSample, TimedSample<double> highSample)
        {
            return TimedRealTimeSeriesExtensions.GetInterpolatedValue(time, lowSample, highSample);
        }

        public override TimedSample<double> GetUpdatedSample(int index)
        {
            return new TimedSample<double>(this.BaseBuffer[index].TimeStamp, this.averagedValues[index]);
        }

        protected override bool UpdateCore(bool allowStopOnPendingWrite)
        {
            if (base.UpdateCore(allowStopOnPendingWrite))
            {
                lock (this.syncRoot)
                {
                    var baseBuffer = this.BaseBuffer;
                    int changeCount = baseBuffer.ChangeCount;
                    if (this.baseChangeCount != changeCount)
                    {
                        this.baseChangeCount = changeCount;
                        this.ResetState();
                    }

                    int newCount = baseBuffer.UpdatedCount;
                    for (int i = this.lastGenCount; i < newCount; i++)
                    {
                        var sample = baseBuffer.GetUpdatedSample(i);
                        QueueValue queueValue = this.GetSampleData(ref sample, ref this.lastValue);
                        this.lastValue = queueValue;
                        this.averagedValues.Add(this.AddToWindow(queueValue));
                    }

                    this.lastGenCount = newCount;
                    return true;
                }
            }

            return false;
        }

        protected override void OnReleased()
        {
            this.settings.PropertyChanged -= this.settings_PropertyChanged;
            base.OnReleased();
        }

        private double AddToWindow(QueueValue value)
        {
            // A NaN value breaks the average: the window restarts at the next value.
            if (double.IsNaN(value.Value))
            {
                this.window.Clear();
                this.windowSum = 0;
                return double.NaN;
            }

            this.window.AddLast(value);
            this.windowSum += value.Value;
            while (this.window.Count > 2 && value.TimeStamp - this.window.First.Next.Value.TimeStamp >= this.averagingWindow)
            {
                this.windowSum -= this.window.First.Value.Value;
                this.window.RemoveFirst();
            }

            if (this.window.Count < 2)
                return double.NaN;
            double span = this.window.Last.Value.Weight - this.window.First.Value.Weight;
            if (span <= 0)
                return double.NaN;
            return (this.windowSum - this.window.First.Value.Value) / span;
        }

        private void ResetState()
        {
            this.lastGenCount = 0;
            this.lastValue = default(QueueValue);
            this.averagedValues.Clear();
            this.window.Clear();
            this.windowSum = 0;
        }

        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AveragingWindow" || string.IsNullOrEmpty(e.PropertyName))
            {
                using (this.EnterShallowWrite())
                {
                    lock (this.syncRoot)
                    {
                        this.averagingWindow = this.settings.AveragingWindow;
                        this.ResetState();
                    }
                    this.RaiseDataChanged(RealTimeSeriesChangeType.Changed);
                }
            }
        }

        /// <summary>
        /// One base sample as the window sees it.
        /// </summary>
        protected struct QueueValue
        {
            /// <summary>The time that places the value in the averaging window.</summary>
            public readonly double TimeStamp;

            /// <summary>The value summed over the window.</summary>
            public readonly double Value;

            /// <summary>The running weight; the sum is divided by its growth across the window.</summary>
            public readonly double Weight;

            public QueueValue(double timeStamp, double value, double weight)
            {
                this.TimeStamp = timeStamp;
                this.Value = value;
                this.Weight = weight;
            }
        }
    }
}
