/*
 * Feeds samples from a timed real-time series into a chart data series of doubles, copying them on
 * a background task. A data-updated notification starts a run only when none is marked as running,
 * which is guarded by signalLock and isAppending. Each run copies new samples while holding the
 * source's read lock and the chart's SyncRoot. It appends incrementally unless the source's
 * ChangeCount shows the data was replaced, in which case the chart is cleared and refilled. The
 * instance is reference counted: when Release reports the last reference gone, it detaches from
 * the source, removes the source from the updater and releases its own reference to it.
 */
using SciChart.Charting.Model.DataSeries;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler.RealTime.Series;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace GaltaVan.Profiler.RealTime.ViewModels
{
    public sealed class RealTimeXyDataSeries : XyDataSeries<double, double>, IWeakRefCounted
    {
        /// <summary>
        /// Samples are copied into the chart this many at a time; a full batch is appended straight
        /// from the shared buffers.
        /// </summary>
        private const int BatchSize = 128;

        private GaltaVan.MemProfiler.RealTime.Series.RealTimeSeriesUpdater seriesUpdater;

        private RefCountImpl refCountImpl;
        private TimedRealTimeSeries<double> signal;
        /// <summary>
        /// Number of updated samples already copied for the current ChangeCount; the next run
        /// starts from this position.
        /// </summary>
        private int countLastUpdate;

        /// <summary>
        /// ChangeCount that the chart contents were built from; it is set to -1 when a run ends
        /// after the signal was released.
        /// </summary>
        private int activeChangeCount;
        /// <summary>
        /// True while an appender task is scheduled or running; it is read and written only under
        /// signalLock.
        /// </summary>
        private bool isAppending;

        private object appendLock = new object();
        private object signalLock = new object();

        /// <summary>
        /// Reusable batch buffers shared by every SeriesAppender of this instance; runs fill them
        /// only while holding SyncRoot.
        /// </summary>
        private readonly double[] xBatchData = new double[BatchSize];
        private readonly double[] yBatchData = new double[BatchSize];

        public RealTimeXyDataSeries(TimedRealTimeSeries<double> signal, MemProfiler.RealTime.Series.RealTimeSeriesUpdater updater, bool isDigitalLine)
        {
            this.signal = signal;
            // Keeps the signal alive until OnReleased releases it.
            this.signal.AddRef();
            this.signal.DataUpdated += this.signal_DataUpdated;
            this.signal.PropertyChanged += Signal_PropertyChanged;
            this.refCountImpl.Init();

            this.seriesUpdater = updater;
            this.seriesUpdater.Add(this.signal);

            this.SeriesName = signal.Name;
            this.IsDigitalLine = isDigitalLine;
            // Copies any data the signal already holds right away, instead of waiting for the next
            // DataUpdated.
            this.UpdateDataSeries();
        }

        public bool IsDigitalLine { get; }

        public int ActiveChangeCount => this.activeChangeCount;

        public TimedRealTimeSeries<double> Signal => this.signal;

        private void RunAppender()
        {
            TimedRealTimeSeries<double> seriesData;
            lock (this.signalLock)
            {
                // Snapshot taken under signalLock; it is null if the run was cancelled before it
                // started, so the loop does not run.
                seriesData = isAppending ? this.signal : null;
            }

            while (seriesData != null)
            {
                bool hasPendingWriter = false;
                // If TryAddRef fails, nothing is read, hasPendingWriter stays false and the loop
                // ends at the check below.
                if (seriesData.TryAddRef())
                {
                    try
                    {
                        using (var readLock = seriesData.EnterRead())
                        {
                            if (seriesData.IsUpdated)
                            {
                                lock (this.SyncRoot)
                                {
                                    int batchStartOffset;
                                    bool clearBuffer = false;
                                    var currentChangeCount = seriesData.ChangeCount;
                                    // A different ChangeCount means the signal's data was
                                    // replaced, so the chart is rebuilt from sample 0 and cleared
                                    // at the first batch or at EndAppend.
                                    if (this.activeChangeCount != currentChangeCount)
                                    {
                                        batchStartOffset = 0;
                                        clearBuffer = true;

                                        this.activeChangeCount = currentChangeCount;
                                        this.countLastUpdate = 0;
                                    }
                                    else
                                    {
                                        // When the data is unchanged, only samples after those
                                        // already copied are appended. Example: 300 samples copied
                                        // and UpdatedCount now 420 copies samples 300 to 419.
                                        batchStartOffset = this.countLastUpdate;
                                    }

                                    int countNewUpdate = seriesData.UpdatedCount;

                                    TimedSample<double> prevSample = default;
                                    var appender = new SeriesAppender(this, clearBuffer);
                                    if (batchStartOffset > 0)
                                    {
                                        // The last copied sample is read again, and the chart's
                                        // last Y value is overwritten in place if it differs;
                                        // prevSample also seeds the digital-line comparison.
                                        prevSample = seriesData.GetUpdatedSample(batchStartOffset - 1);

                                        if (this.YValues[this.YValues.Count - 1] != prevSample.Value)
                                        {
                                            this.Update(this.YValues.Count - 1, prevSample.Value);
                                        }
                                    }

                                    for (int i = batchStartOffset; i < countNewUpdate; i++)
                                    {
                                        var updatedSample = seriesData.GetUpdatedSample(i);
                                        // Digital lines step: when the value changes, an extra
                                        // point at the new time with the previous value draws a
                                        // vertical edge instead of a slope. Example: (1, 0) then
                                        // (2, 5) appends (2, 0) and then (2, 5).
                                        if (IsDigitalLine && i > 0 && updatedSample.Value != prevSample.Value)
                                        {
                                            var digitalAddition = new TimedSample<double>(updatedSample.TimeStamp, prevSample.Value);
                                            appender.Append(in digitalAddition);
                                        }

                                        appender.Append(in updatedSample);
                                        prevSample = updatedSample;
                                    }

                                    appender.EndAppend();
                                    this.countLastUpdate = countNewUpdate;
                                    // Read while the read lock is still held; if a writer is
                                    // waiting, the loop runs again to pick up what that writer
                                    // adds.
                                    hasPendingWriter = seriesData.HasPendingWriter;
                                }
                            }
                        }
                    }
                    finally
                    {
                        seriesData.Release();
                    }
                }

                lock (this.signalLock)
                {
                    // Re-read under signalLock because the signal may have been released
                    // meanwhile; in that case the run stops and activeChangeCount is set to -1.
                    seriesData = this.signal;
                    if (seriesData == null || !hasPendingWriter)
                    {
                        isAppending = false;
                        if (seriesData == null)
                        {
                            this.activeChangeCount = -1;
                        }
                        break;
                    }
                }
            }
        }

        protected override void ClearColumns()
        {
            this._xColumn.Clear();
            this._yColumn.Clear();
        }

        private void UpdateDataSeries()
        {
            // Only the caller that changes isAppending from false to true starts a task; other
            // callers return without starting a second run.
            bool startedAppending = false;
            lock (signalLock)
            {
                if (!isAppending && signal != null)
                {
                    isAppending = true;
                    startedAppending = true;
                }
            }

            if (startedAppending)
            {
                Task.Run(() => RunAppender());
            }
        }

        private void signal_DataUpdated(object sender, EventArgs e)
        {
            UpdateDataSeries();
        }

        private void Signal_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null or empty property name means that all properties changed, so the name is
            // refreshed then as well.
            if (e.PropertyName == "Name" || string.IsNullOrEmpty(e.PropertyName))
            {
                this.SeriesName = this.signal.Name;
            }
        }

        /// <summary>
        /// Clearing signal and isAppending under signalLock blocks new runs and stops a running
        /// appender at its next check; the rest of the detaching happens outside the lock.
        /// </summary>
        private void OnReleased()
        {
            if (this.signal != null)
            {
                var series = this.signal;

                lock (signalLock)
                {
                    this.signal = null;
                    this.isAppending = false;
                }

                this.seriesUpdater.Remove(series);
                series.DataUpdated -= this.signal_DataUpdated;
                series.PropertyChanged -= Signal_PropertyChanged;
                
                series.Release();
            }
        }

        /// <summary>
        /// Collects samples into the shared batch buffers and pushes each full batch to the chart;
        /// as a ref struct it exists only on the stack during one run.
        /// </summary>
        private ref struct SeriesAppender
        {
            readonly RealTimeXyDataSeries series;
            private readonly double[] xData;
            private readonly double[] yData;
            private int batchIndex;
            private bool clearBuffer;

            public SeriesAppender(RealTimeXyDataSeries series, bool clearBuffer)
            {
                this.series = series;
                this.xData = series.xBatchData;
                this.yData = series.yBatchData;
                this.clearBuffer = clearBuffer;
                this.batchIndex = 0;
            }

            internal void Append(in TimedSample<double> data)
            {
                this.xData[this.batchIndex] = data.TimeStamp;
                this.yData[this.batchIndex] = data.Value;
                this.batchIndex++;
                if (this.batchIndex >= xData.Length)
                {
                    // The pending clear is delayed until the first full batch, so the chart is
                    // emptied and refilled within the same locked pass.
                    if (this.clearBuffer)
                    {
                        this.series.Clear();
                        this.clearBuffer = false;
                    }
                    this.series.Append(xData, yData);
                    this.batchIndex = 0;
                }
            }

            internal void EndAppend()
            {
                // Clears even when no samples arrived, so a replaced but empty signal leaves the
                // chart empty.
                if (this.clearBuffer)
                {
                    this.series.Clear();
                    this.clearBuffer = false;
                }

                if (batchIndex > 0)
                {
                    // The trailing partial batch is copied into arrays of exact length, so only
                    // the filled part of the buffers is appended.
                    var xValues = new double[batchIndex];
                    var yValues = new double[batchIndex];
                    Array.Copy(xData, xValues, batchIndex);
                    Array.Copy(yData, yValues, batchIndex);
                    this.series.Append(xValues, yValues);
                }
            }
        }

        public bool HasReference => this.refCountImpl.HasReference;

        public void AddRef()
        {
            this.refCountImpl.AddRef();
        }

        public bool TryAddRef()
        {
            return this.refCountImpl.TryAddRef();
        }

        public bool Release()
        {
            // When Release reports true, OnReleased detaches the signal; an earlier release only
            // lowers the count.
            if (refCountImpl.Release())
            {
                OnReleased();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Disposal drops a reference through Release, so the signal is detached when the count
        /// reaches zero.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.Release();
        }
    }
}
