/*
 * Turns a timed base series into a stepped series with one value per fixed-length time interval,
 * each value being the sum of the non-NaN sample values whose times fall in that interval.
 * UpdateCore pulls the base samples not yet seen and hands them to Generate, which appends new
 * intervals or amends the last one. A changed base change count or a new interval length from the
 * settings clears the list, so it is rebuilt from the first base sample.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace GaltaVan.Profiler.RealTime.Series
{
    public abstract class IntervalSeries<TY> : TransformSeries<double, TY>
    {
        /// <summary>
        /// Interval number, time divided by length and floored, of the first entry in
        /// intervalSignal; output index i is interval baseIntervalIndex + i.
        /// </summary>
        int baseIntervalIndex;
        IAccumulationIntervalProvider settings;
        double intervalLength;
        object syncRoot = new object();
        /// <summary>
        /// Last base ChangeCount seen; a mismatch in UpdateCore discards the built intervals.
        /// </summary>
        int baseChangeCount = -1;

        List<double> intervalSignal = new List<double>();

        /// <summary>
        /// Index of the last base sample folded into intervalSignal; -1 means none, so Generate
        /// starts at base index 0.
        /// </summary>
        int lastUpdatedIndex = -1;

        public IntervalSeries(TimedRealTimeSeries<TY> baseBuffer, IAccumulationIntervalProvider settings) : base(baseBuffer)
        {
            this.settings = settings; 
            this.settings.PropertyChanged += settings_PropertyChanged;
            this.intervalLength = this.settings.AccumulationInterval;
        }

        public IAccumulationIntervalProvider Settings
        {
            get {
                return this.settings;
            }
        }

        /// <summary>
        /// Derived classes choose the time and the value to accumulate from each base sample.
        /// </summary>
        protected abstract (double time, double value) GetValueFromSample(TimedSample<TY> sample);


        /// <summary>
        /// Each interval value holds until the next sample, so the series is drawn as steps rather
        /// than as a line.
        /// </summary>
        public override double GetInterpolatedValue(double time, TimedSample<double> lowSample, TimedSample<double> highSample)
        {
            return lowSample.Value;
        }


        public override TimedSample<double> GetUpdatedSample(int index)
        {
            // Samples sit at interval centres: with length 2 and baseIntervalIndex 3, index 1
            // lands at (1 + 3 + 0.5) * 2 = 9.
            return new TimedSample<double>((index + this.baseIntervalIndex + 0.5) * this.intervalLength, this.intervalSignal[index]);
        }

        public override int UpdatedCount
        {
            get {
                return this.intervalSignal.Count;
            }
        }

        protected override bool UpdateCore(bool allowStopOnPendingWrite)
        {
            if( base.UpdateCore(allowStopOnPendingWrite))
            {
                lock(this.syncRoot)
                {
                    int baseChangeCount = this.BaseBuffer.ChangeCount;
                    // A different count means the base data was replaced, not only extended, so
                    // the earlier sums are cleared and regenerated from base index 0.
                    if( this.baseChangeCount != baseChangeCount)
                    {
                        this.baseChangeCount = baseChangeCount;
                        this.ResetState();
                    }
                    return this.Generate(this.lastUpdatedIndex + 1 , this.BaseBuffer.UpdatedCount - 1, allowStopOnPendingWrite);
                }
            }

            return false;
        }

        protected override void OnReleased()
        {
            // Detaching stops the settings object from holding a reference to this released
            // series.
            this.settings.PropertyChanged -= settings_PropertyChanged;
            base.OnReleased();
        }


        bool Generate(int startIndex, int endIndex, bool allowStopOnPendingWrite)
        {
            bool changed = false;
            bool appendedChanged = false;
            if (endIndex >= startIndex)
            {
                var baseBuffer = this.BaseBuffer;

                int signalCount = this.intervalSignal.Count;
                // Resumes the running sum of the last, possibly still open, interval, so samples
                // that arrive across several updates add up.
                double currentIntervalValue = (signalCount > 0)
                    ? this.intervalSignal[signalCount - 1]
                    : double.NaN;
                bool firstIteration = signalCount > 0;
                int currentIntervalIndex = baseIntervalIndex + signalCount - 1;

                for (int i = startIndex; i <= endIndex; i++)
                {
                    var sample = baseBuffer.GetUpdatedSample(i);
                    var (time, value) = GetValueFromSample(sample);

                    // Example: time 7.3 with length 2 gives interval 3.
                    int intervalIndex = (int) Math.Floor(time / this.intervalLength);
                    // For the very first sample a placeholder entry is added and the running value
                    // is set to NaN, so the value below replaces it.
                    if( signalCount == 0)
                    {
                        this.baseIntervalIndex = intervalIndex;
                        currentIntervalIndex = intervalIndex;
                        signalCount = 1;
                        this.intervalSignal.Add(0);
                        changed = true;

                        currentIntervalValue = double.NaN;
                    }
                    else if( intervalIndex != currentIntervalIndex)
                    {
                        // New interval
                        this.intervalSignal[signalCount - 1] = currentIntervalValue;
                        // Skipped intervals and the new one start at 0 after an interval that held
                        // a number, but stay NaN after a NaN interval.
                        if (!double.IsNaN(currentIntervalValue))
                            currentIntervalValue = 0;

                        // Adds one entry per interval stepped over: going from interval 3 to 5
                        // adds entries for 4 and 5, and the last becomes the open interval.
                        while( currentIntervalIndex < intervalIndex)
                        {
                            this.intervalSignal.Add(currentIntervalValue);
                            changed = true;
                            signalCount++;
                            currentIntervalIndex++;
                        }

                    }

                    if( !double.IsNaN(currentIntervalValue)) 
                    { 
                        if (!double.IsNaN(value))
                        {
                            currentIntervalValue += value;
                            if ( firstIteration )
                            { 
                                appendedChanged = true;
                                firstIteration = false;
                            }
                        }
                    }
                    else
                    {
                        currentIntervalValue = value;
                        if( firstIteration)
                        {
                            appendedChanged = true;
                            firstIteration = false;
                        }
                    }
                }

                // The open interval's sum lives only in the local until here, so it must be
                // written back.
                this.intervalSignal[signalCount - 1] = currentIntervalValue;
                this.lastUpdatedIndex = endIndex;

                // appendedChanged covers updates that changed only the existing last entry without
                // appending any.
                if ( changed || appendedChanged )
                    this.RaiseDataChanged(RealTimeSeriesChangeType.Appended);
            }
            return true;
        }

        void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty or null name signals that all properties may have changed.
            if ( e.PropertyName == "AccumulationInterval" || string.IsNullOrEmpty(e.PropertyName))
            { 
                using (this.EnterShallowWrite())
                {
                    this.intervalLength = this.settings.AccumulationInterval;

                    // Clearing sets lastUpdatedIndex to -1, so the next update refolds every base
                    // sample with the new length.
                    this.ResetState();
                    this.RaiseDataChanged(RealTimeSeriesChangeType.Changed);
                }
            }
        }

        void ResetState()
        {
            this.lastUpdatedIndex = -1;
            this.intervalSignal.Clear();
        }
    }
}
