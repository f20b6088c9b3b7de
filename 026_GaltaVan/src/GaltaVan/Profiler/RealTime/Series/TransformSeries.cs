using System;
using System.Collections.Generic;

namespace GaltaVan.Profiler.RealTime.Series
{
    /// <summary>
    /// A series derived from one base series. It holds a reference on the base series, forwards its
    /// change events, chains its lock and reports its issues alongside its own. Unless a subclass
    /// says otherwise it has one sample per base sample.
    /// </summary>
    public abstract class TransformSeries<TY, TBaseY> : TimedRealTimeSeries<TY>
    {
        private TimedRealTimeSeries<TBaseY> baseBuffer;

        protected TransformSeries(TimedRealTimeSeries<TBaseY> baseBuffer) : base(null)
        {
            if (baseBuffer == null)
                throw new ArgumentNullException(nameof(baseBuffer));

            this.baseBuffer = baseBuffer;
            baseBuffer.AddRef();
            baseBuffer.DataChanged += this.baseBuffer_DataChanged;
            this.SeriesLock.SetBaseBufferLocks(new[] { baseBuffer.SeriesLock });
        }

        public TimedRealTimeSeries<TBaseY> BaseBuffer => this.baseBuffer;

        /// <summary>
        /// This series' own issues come first, then the base series' issues.
        /// </summary>
        public override IEnumerable<RealTimeSeriesIssue> AllIssues
        {
            get
            {
                foreach (RealTimeSeriesIssue issue in this.Issues)
                    yield return issue;

                if (this.baseBuffer != null)
                {
                    foreach (RealTimeSeriesIssue issue in this.baseBuffer.AllIssues)
                        yield return issue;
                }
            }
        }

        public override int UpdatedCount => this.baseBuffer.UpdatedCount;

        /// <summary>
        /// Brings the base series up to date; subclasses derive their own samples after this
        /// returns true.
        /// </summary>
        protected override bool UpdateCore(bool allowStopOnPendingWrite)
        {
            return this.baseBuffer.Update(allowStopOnPendingWrite);
        }

        protected virtual void OnBaseDataChanged(RealTimeSeriesChangeType changeType)
        {
            this.RaiseDataChanged(changeType);
        }

        protected override void OnReleased()
        {
            base.OnReleased();
            this.baseBuffer.DataChanged -= this.baseBuffer_DataChanged;
            this.baseBuffer.Release();
        }

        private void baseBuffer_DataChanged(object sender, RealTimeSeriesChangeTypeEventArgs e)
        {
            this.OnBaseDataChanged(e.ChangeType);
        }
    }
}
