/*
 * Feeds SciChart XY series for the real-time memory plots from profiler buffers.
 * RealTimeDataSeries pulls points one index at a time through an abstract GetDataAt, up to
 * CountCore, and appends them in batches. DataAppended appends only the indices added since the
 * last append, while DataChanged clears the series and replays it from index 0. Delta series sum
 * one counter across every expanded buffer at a shared end-aligned index and take X from report
 * times. Averaging series turn those sums into a rate over a sliding time window, kept as a queue
 * of running sums. GC series place points at the report time of each GC and can extend the last
 * value to the newest report time.
 */
using System;
using System.Collections.Generic;
using GaltaVan.NetMemProfiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;
using Abt.Controls.SciChart.Model.DataSeries;
using Math = System.Math;

namespace GaltaVan.NetMemProfiler.RealTime.ViewModels
{
    /// <summary>
    /// Represent a series used as the real-time data source for one plot.
    /// </summary>
    public abstract class RealTimeDataSeries : XyDataSeries<double, double>
    {
        /// <summary>
        /// Largest batch handed to Append at once, and also the length of the shared xBatchData and
        /// yBatchData arrays.
        /// </summary>
        private const int BatchSize = 128;
        private readonly RealTimeEntriesReportGroup m_reportGroup;
        private RealTimePlotType plotType;
        /// <summary>
        /// Report times give the X value of every plotted point; the accumulated times are used
        /// only by the averaging series, as the time axis of the sliding window.
        /// </summary>
        private readonly TimeCollection m_reportTimes;
        private readonly TimeCollection m_accumulatedTimes;
        /// <summary>
        /// Reused for every full batch so steady appends do not allocate; a shorter batch gets a
        /// fresh array of its exact length.
        /// </summary>
        protected readonly double[] xBatchData = new double[BatchSize];
        protected readonly double[] yBatchData = new double[BatchSize];
        /// <summary>
        /// CountCore as it stood after the last AppendData, so DataAppended starts from the first
        /// index not yet plotted and AllAppended can tell whether new data arrived.
        /// </summary>
        private int countLastUpdate;

        protected RealTimeDataSeries(RealTimeEntriesReportGroup reportGroup, RealTimePlotType plotType)
        {
            this.m_reportGroup = reportGroup;
            this.plotType = plotType;
            // Both time collections are cached once here, so a series stays bound to the report
            // data of the group it was created with.
            RealTimeDataBase realTimeData = reportGroup.BufferData.RealTimeData;
            m_reportTimes = realTimeData.Owner.ReportTimes;
            m_accumulatedTimes = realTimeData.AccumulatedReportTimes;
        }

        /// <summary>
        /// True when CountCore has not grown since the last append; GC series use it to add their
        /// extra trailing point only when nothing is pending.
        /// </summary>
        protected bool AllAppended
        {
            get { return CountCore == countLastUpdate; }
        }

        protected abstract int CountCore { get; }

        /// <summary>
        /// Rebuilds the whole series: clears all plotted points and appends every index from 0.
        /// </summary>
        private void InitDataSeries()
        {
            this.Clear();
            this.AppendData(0);
        }

        /// <summary>
        /// Records CountCore afterwards, so the next DataAppended resumes exactly where this call
        /// stopped.
        /// </summary>
        protected void AppendData(int startIndex)
        {
            AppendDataCore(startIndex);
            countLastUpdate = CountCore;
        }

        /// <summary>
        /// Fills batches from startIndex up to CountCore and flushes each one when it is full. With
        /// startIndex 0 and CountCore 300, the batches hold 128, 128 and 44 points, the last in a
        /// new 44-element array. When startIndex already equals CountCore, nothing is appended.
        /// </summary>
        protected virtual void AppendDataCore(int startIndex)
        {

            double[] xData = null;
            double[] yData = null;
            int nData = CountCore;

            int batchIndex = 0;
            int currentBatchSize = 0;
            for (int i = startIndex; i < nData; i++)
            {
                if (batchIndex == 0)
                {
                    // The size of each batch is fixed when the batch starts, so the flush check
                    // below fires exactly at the last remaining index.
                    currentBatchSize = Math.Min(BatchSize, nData - i);
                    // Arrays are swapped only when the batch size changes, so consecutive full
                    // batches keep reusing the shared arrays.
                    if (xData == null || currentBatchSize != xData.Length)
                    {
                        xData = (currentBatchSize == BatchSize) ? xBatchData : new double[currentBatchSize];
                        yData = (currentBatchSize == BatchSize) ? yBatchData : new double[currentBatchSize];
                    }
                }

                var xyValue = GetDataAt(i);

                xData[batchIndex] = xyValue.X;
                yData[batchIndex] = xyValue.Y;

                batchIndex++;

                if (batchIndex >= currentBatchSize)
                {
                    batchIndex = 0;
                    Append(xData, yData);
                }
            }
        }

        /// <summary>
        /// Returns the point for an index in 0..CountCore-1, with X as a time and Y as the value.
        /// </summary>
        protected abstract XyValue GetDataAt(int pos);


        protected TimeCollection ReportTimes
        {
            get { return m_reportTimes; }
        }
        internal TimeCollection AccumulatedReportTimes
        {
            get { return m_accumulatedTimes; }
        }

        /// <summary>
        /// Incremental update: appends only the indices from the count recorded at the last append.
        /// </summary>
        internal virtual void DataAppended()
        {
            this.AppendData(countLastUpdate);
        }

        /// <summary>
        /// Full rebuild, for when the underlying data has been replaced rather than extended.
        /// </summary>
        internal virtual void DataChanged()
        {
            InitDataSeries();
        }

        internal RealTimeEntriesReportGroup ReportGroup
        {
            get { return m_reportGroup; }
        }
        internal RealTimePlotType PlotType
        {
            get { return plotType; }
        }
    }


    /// <summary>
    /// Base series for expandable plots
    /// </summary>
    abstract class RealTimeAveragingDeltaDataSeries : RealTimeDataSeries
    {
        internal RealTimeAveragingDeltaDataSeries(RealTimeEntriesReportGroup group, RealTimePlotType plotIndex)
            : base(group, plotIndex)
        {
        }

        /// <summary>
        /// Width of the sliding window, in the units of the accumulated report times; the rate at
        /// each point covers roughly this much time back.
        /// </summary>
        private double averagingTime = 0.95;

        public double AveragingTime
        {
            get { return averagingTime; }
            // Setting a new value rebuilds the series, since every averaged point depends on the
            // window; assigning the same value does nothing.
            set
            {
                if (averagingTime != value)
                {
                    averagingTime = value;
                    this.DataChanged();
                }
            }
        }
    }


    abstract class RealTimeAveragingDeltaDataSeries<T> : RealTimeAveragingDeltaDataSeries where T : ICompressedItem<T>
    {
        internal RealTimeAveragingDeltaDataSeries(
            RealTimePlotType plotIndex,
            RealTimeEntriesReportGroup group,
            ExpandedBuffersCollection<T> reportBuffers)
            : base(group, plotIndex)
        {
            m_reportBuffers = reportBuffers;
            // Seeds the window state from index 0 if data already exists.
            ResetState();
        }

        /// <summary>
        /// The window state must be reset before the base rebuild; otherwise the replay from index
        /// 0 would continue the old running sum.
        /// </summary>
        internal override void DataChanged()
        {
            ResetState();
            base.DataChanged();
        }

        protected abstract long GetValueFromItem(ref T item);

        /// <summary>
        /// Shadows the base batch size. A full 1024-point span still uses the base class's
        /// 128-element shared arrays, and because the flush below compares against xData.Length,
        /// those arrays are appended every 128 points.
        /// </summary>
        private const int BatchSize = 1024;
        /// <summary>
        /// Pairs of accumulated time and running sum, oldest first; entries older than the window
        /// are dequeued, and the last one removed becomes averagingTail.
        /// </summary>
        private Queue<XyValue> averagingQueue = new Queue<XyValue>();
        /// <summary>
        /// Reference point at the start of the window: the rate is the sum gained since this point
        /// divided by the time elapsed since it.
        /// </summary>
        private XyValue averagingTail;
        /// <summary>
        /// Running total of every non-NaN value since the state was seeded; it keeps growing across
        /// incremental appends.
        /// </summary>
        private double averagingSum;
        /// <summary>
        /// False until a point at index 0 exists to seed the window; Generate retries the seeding
        /// on each call while this stays false.
        /// </summary>
        private bool stateInitialized;
        private ExpandedBuffersCollection<T> m_reportBuffers;

        /// <summary>
        /// Same batching as the base version, but the points come from Generate, which reads each
        /// index one position ahead and turns its value into a windowed rate.
        /// </summary>
        protected override void AppendDataCore(int startIndex)
        {
            int nData = CountCore;

            int batchIndex = 0;
            int currentBatchSize = 0;
            double[] xData = null;
            double[] yData = null;

            // Appears that the X-vaalue must be shifted one index forward
            // to avoid the average value appearring too early in the graph.
            Generate(startIndex, nData - 1,
                (index, xyValue) =>
                {
                    if (batchIndex == 0)
                    {
                        currentBatchSize = Math.Min(BatchSize, nData - index);
                        if (xData == null || currentBatchSize != xData.Length)
                        {
                            xData = (currentBatchSize == BatchSize) ? xBatchData : new double[currentBatchSize];
                            yData = (currentBatchSize == BatchSize) ? yBatchData : new double[currentBatchSize];
                        }
                    }

                    xData[batchIndex] = xyValue.X;
                    yData[batchIndex] = xyValue.Y;

                    batchIndex++;

                    // Flushes when the array in use is full; with the shared arrays that happens
                    // every 128 points.
                    if (batchIndex >= xData.Length)
                    {
                        batchIndex = 0;
                        Append(xData, yData);
                    }
                });
        }

        /// <summary>
        /// Produces one averaged point per idx from startIndex to endIndex, reading data and
        /// accumulated time at idx + 1, so index 0 only seeds the window. Example with window 0.95,
        /// tail (0, 10) and sum 10: value 5 at time 0.5 gives sum 15 and y = 5 / 0.5 = 10. Value 3
        /// at time 1.2 gives y = 8 / 1.2 ≈ 6.67. At time 1.6 the entry (0.5, 15) is dequeued as the
        /// new tail, and value 2 gives y = 5 / 1.1 ≈ 4.55.
        /// </summary>
        private void Generate(int startIndex, int endIndex, Action<int, XyValue> callback)
        {
            // Does nothing once the state is set, so incremental calls continue the running sum
            // from the previous call.
            this.InitializeState();

            double averagingTime = AveragingTime;
            for (int idx = startIndex; idx <= endIndex; idx++)
            {
                var xyValue = GetDataAt(idx + 1);
                double thisAccumulatedTime = this.GetAccumulatedTime(idx + 1);

                XyValue item;
                // Drops every entry more than the window older than the current time; the last one
                // dropped becomes the tail, so the tail is the newest point outside the window.
                while (averagingQueue.Count > 0)
                {
                    item = averagingQueue.Peek();
                    if (!(thisAccumulatedTime - item.X > averagingTime))
                        break;
                    averagingTail = averagingQueue.Dequeue();
                }

                double y;
                // NaN values enter neither the sum nor the queue, so the window carries on from
                // the surrounding valid points, while the plotted Y for this point is NaN.
                if (!Double.IsNaN(xyValue.Y))
                {
                    averagingSum += xyValue.Y;
                    averagingQueue.Enqueue(new XyValue(thisAccumulatedTime, averagingSum));

                    // dt is measured from the point's report time to the tail's time; when it is
                    // below Double.Epsilon, the point is left as NaN.
                    double dt = xyValue.X - averagingTail.X;
                    if (dt < averagingTime)
                    {
                        if (dt < Double.Epsilon)
                            y = Double.NaN;
                        else
                            y = (averagingSum - averagingTail.Y) / (thisAccumulatedTime - averagingTail.X);
                    }
                    else
                    {
                        // Rate over the window: the value gained since the tail divided by the
                        // accumulated time elapsed since the tail.
                        y = (averagingSum - averagingTail.Y) / (thisAccumulatedTime - averagingTail.X);
                    }
                }
                else
                {
                    y = Double.NaN;
                }

                // X stays the report time of the point, while the window itself runs on
                // accumulated time.
                callback.Invoke(idx, new XyValue(xyValue.X, y));
            }
        }

        /// <summary>
        /// Maps a series index onto the accumulated report times, aligned at the newest end. With
        /// MaxExpandedItemCount 10, index 9 gives linear index -1 and reads the last accumulated
        /// time.
        /// </summary>
        private double GetAccumulatedTime(int index)
        {
            int linearIndex = index - m_reportBuffers.MaxExpandedItemCount;
            var accumulatedTimes = AccumulatedReportTimes;
            int bufferIndex = linearIndex + accumulatedTimes.TotalCount;
            double time = accumulatedTimes[bufferIndex];
            return time;
        }

        private void ResetState()
        {
            stateInitialized = false;
            InitializeState();
        }

        /// <summary>
        /// Clears the queue and seeds the tail and sum from the value at index 0 and its
        /// accumulated time. With no data, the state stays unset and the queue stays empty.
        /// </summary>
        private void InitializeState()
        {
            if (!stateInitialized)
            {
                averagingQueue.Clear();
                if (this.CountCore > 0)
                {
                    XyValue data = GetDataAt(0);
                    double accumulatedTimes = GetAccumulatedTime(0);

                    averagingTail = new XyValue(accumulatedTimes, data.Y);
                    averagingSum = data.Y;

                    stateInitialized = true;
                }
                else
                {
                    stateInitialized = false;
                }
            }
        }

        /// <summary>
        /// Sums one counter across every buffer at the same position, counted back from each
        /// buffer's end. For example, with MaxExpandedItemCount 10 and index 2, linearIndex is -8,
        /// and a buffer whose ExpandedTotalCount is 50 is read at 42.
        /// </summary>
        protected override XyValue GetDataAt(int index)
        {

            int maxExpandedItemCount = m_reportBuffers.MaxExpandedItemCount;
            double dataValue = 0;

            int linearIndex = index - maxExpandedItemCount;
            for (int i = 0; i < m_reportBuffers.Count; i++)
            {
                ExpandedBuffer<T> buffer = m_reportBuffers[i];

                // Use same linear index for all buffers
                // and add buffer.MaxExpandedCount as
                // the lower buffers may have fewer elements so we
                // are sure that linearIndex in positive
                int bufferIndex = linearIndex + buffer.ExpandedTotalCount;
                // This position is no longer held by this buffer: a reduced buffer makes the whole
                // point NaN and stops the sum; any other buffer just contributes nothing.
                if (bufferIndex < buffer.LinearIndexBase)
                {
                    if (buffer.IsReduced)
                    {
                        dataValue = Double.NaN;
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }

                var item = buffer[bufferIndex];

                dataValue += GetValueFromItem(ref item);
            }

            // X comes from the report times, aligned at their newest end in the same way.
            int timeIndex = linearIndex + ReportTimes.TotalCount;
            double time = ReportTimes[timeIndex];

            return new XyValue(time, dataValue);
        }

        /// <summary>
        /// Math.Max keeps the count at zero while no items are expanded yet.
        /// </summary>
        protected override int CountCore
        {
            // We do not use the last item as this is the real-time value
            // not added to any of the buffers and already displayed
            // by the real-time indicator (especially for deltas)
            // The first value will be 0 if the i - 1 index is used.
            get { return Math.Max(0, m_reportBuffers.MaxExpandedItemCount - 1); }
        }
    }

    sealed class RealTimeClassAveragingDataSeries : RealTimeAveragingDeltaDataSeries<RealTimeDeltaBufferItem>
    {
        internal RealTimeClassAveragingDataSeries(
            RealTimePlotType plotIndex,
            RealTimeEntriesReportGroup group,
            ExpandedBuffersCollection<RealTimeDeltaBufferItem> reportBuffers)
            : base(plotIndex, group, reportBuffers)
        { }

        /// <summary>
        /// Picks the counter by plot type; a series built for any other plot type throws
        /// InvalidOperationException when reading values.
        /// </summary>
        protected override long GetValueFromItem(ref RealTimeDeltaBufferItem item)
        {
            switch (PlotType)
            {
                case RealTimePlotType.AverageInstances:
                    return item.AllocsCount;
                case RealTimePlotType.AverageBytes:
                    return item.BytesCount;
                default:
                    throw new InvalidOperationException();
            }
        }
    }

    sealed class RealTimeResourceAveragingDataSeries : RealTimeAveragingDeltaDataSeries<RealTimeResourceDeltaBufferItem>
    {
        /// <summary>
        /// When true, values come from the associated counters instead of the plain ones.
        /// </summary>
        private bool m_associateMemory;
        internal RealTimeResourceAveragingDataSeries(
            RealTimePlotType plotIndex,
            RealTimeEntriesReportGroup group,
            ExpandedBuffersCollection<RealTimeResourceDeltaBufferItem> reportBuffers,
            bool associateMemory)
            : base(plotIndex, group, reportBuffers)
        {
            this.m_associateMemory = associateMemory;
        }

        protected override long GetValueFromItem(ref RealTimeResourceDeltaBufferItem item)
        {
            switch (PlotType)
            {
                case RealTimePlotType.AverageInstances:
                    return m_associateMemory ? item.AllocedAssociatedInstancesCount : item.AllocedInstancesCount;
                case RealTimePlotType.AverageBytes:
                    return m_associateMemory ? item.AllocedAssociatedBytesCount : item.AllocedBytesCount;
                default:
                    throw new InvalidOperationException();
            }
        }
    }

    /// <summary>
    /// Immutable X/Y pair passed between GetDataAt, the averaging window and the plotted points.
    /// </summary>
    public struct XyValue
    {
        double x, y;
        public XyValue(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public double X
        {
            get { return x; }
        }

        public double Y
        {
            get { return y; }
        }
    }

    /// <summary>
    /// Plots the summed counter at each report as it is, counting every expanded item, whereas the
    /// averaging series leaves out the last one.
    /// </summary>
    abstract class RealTimeDeltaDataSeries<T> : RealTimeDataSeries where T : ICompressedItem<T>
    {
        internal RealTimeDeltaDataSeries(RealTimePlotType plotIndex, RealTimeEntriesReportGroup reportGroup,
            ExpandedBuffersCollection<T> reportBuffers)
            :base(reportGroup, plotIndex)
        {
            this.m_reportBuffers = reportBuffers;
        }

        protected abstract long GetValueFromItem(ref T item);
        protected override XyValue GetDataAt(int pos)
        {
            int maxExpandedItemCount = m_reportBuffers.MaxExpandedItemCount;
            double dataValue = 0;

            // Index counted back from the newest expanded item, shared by every buffer and by the
            // report times.
            int linearIndex = pos - maxExpandedItemCount;

            for (int i = 0; i < m_reportBuffers.Count; i++)
            {
                ExpandedBuffer<T> buffer = m_reportBuffers[i];

                // Use same linear index for all buffers
                // and add buffer.MaxExpandedCount as
                // the lower buffers may have fewer elements so we
                // are sure that linearIndex in positive
                int bufferIndex = linearIndex + buffer.ExpandedTotalCount;
                // As in the averaging series, a reduced buffer missing this position turns the
                // point into NaN, and a non-reduced one is skipped.
                if (bufferIndex < buffer.LinearIndexBase)
                {
                    if (buffer.IsReduced)
                    {
                        dataValue = Double.NaN;
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }

                var item = buffer[bufferIndex];
                dataValue += GetValueFromItem(ref item);
            }

            int timeIndex = linearIndex + ReportTimes.TotalCount;
            double time = ReportTimes[timeIndex];

            return new XyValue(time, dataValue);
        }

        protected override int CountCore
        {
            get { return m_reportBuffers.MaxExpandedItemCount; }
        }

        private ExpandedBuffersCollection<T> m_reportBuffers;
    }


    sealed class RealTimeClassDeltaDataSeries : RealTimeDeltaDataSeries<RealTimeDeltaBufferItem>
    {
        internal RealTimeClassDeltaDataSeries(
            RealTimePlotType plotIndex,
            RealTimeEntriesReportGroup group,
            ExpandedBuffersCollection<RealTimeDeltaBufferItem> reportBuffers)
            : base(plotIndex, group, reportBuffers)
        { }

        /// <summary>
        /// Undisposed plots total instances and UndisposedMemory plots total bytes; any other plot
        /// type throws.
        /// </summary>
        protected override long GetValueFromItem(ref RealTimeDeltaBufferItem item)
        {
            switch(PlotType)
            {
                case RealTimePlotType.Undisposed:
                    return item.TotalInstancesCount;
                case RealTimePlotType.UndisposedMemory:
                    return item.TotalBytesCount;
                default:
                    throw new InvalidOperationException();
            }

        }
    }

    sealed class RealTimeResourceDeltaDataSeries : RealTimeDeltaDataSeries<RealTimeResourceDeltaBufferItem>
    {
        private bool m_associateMemory;
        internal RealTimeResourceDeltaDataSeries(
            RealTimePlotType plotIndex,
            RealTimeEntriesReportGroup group,
            ExpandedBuffersCollection<RealTimeResourceDeltaBufferItem> reportBuffers,
            bool associateMemory)
            : base(plotIndex, group, reportBuffers)
        {
            this.m_associateMemory = associateMemory;
        }

        protected override long GetValueFromItem(ref RealTimeResourceDeltaBufferItem item)
        {
            switch (PlotType)
            {
                case RealTimePlotType.Undisposed:
                    return m_associateMemory ? item.TotalAssociatedInstancesCount : item.TotalInstancesCount;
                case RealTimePlotType.UndisposedMemory:
                    return m_associateMemory ? item.TotalAssociatedBytesCount : item.TotalBytesCount;
                default:
                    throw new InvalidOperationException();
            }
        }
    }

    /// <summary>
    /// Adds the connected flag fixed at construction; connected series extend their last value to
    /// the newest report time.
    /// </summary>
    abstract class RealTimeGcDataSeries : RealTimeDataSeries
    {
        private readonly bool connnected;

        internal RealTimeGcDataSeries(RealTimeEntriesReportGroup group, RealTimePlotType plotIndex, bool connnected)
            : base(group, plotIndex)
        { 
            this.connnected = connnected;
        }

        public bool Connected
        {
            get { return connnected; }
        }

        internal bool HasConnection { get; set; }

    }

    /// <summary>
    /// Points correspond to GC entries: values come from the buffers the plotter returns for this
    /// group, and each X is the report time looked up through the GC report indices.
    /// </summary>
    abstract class RealTimeGcDataSeries<T> : RealTimeGcDataSeries where T : ICompressedItem<T>
    {
        readonly ExpandedBuffersCollection<T> m_reportBuffers;
        readonly HistoryBuffer<int> m_reportIndices;

        RealTimeGcPlotter<T> m_plotter;
        /// <summary>
        /// Set after DeltaAppended adds its extra point, so the next DataAppended rebuilds the
        /// series instead of appending after that point.
        /// </summary>
        private bool m_deltaAppended;

        internal RealTimeGcDataSeries(RealTimeGcPlotter<T> plotter, RealTimePlotType plotIndex,
            RealTimeEntriesReportGroup group, bool connected)
            :base(group, plotIndex, connected)
        {
            this.m_plotter = plotter;
            this.m_reportBuffers = plotter.GetExpandedBuffers(group);

            var realTimeData = (RuntimeRealTimeData)group.BufferData.RealTimeData;
            // The cast requires the group's real-time data to be RuntimeRealTimeData; any other
            // type throws InvalidCastException here.
            m_reportIndices = GetReportIndices(realTimeData);
        }

        protected abstract HistoryBuffer<int> GetReportIndices(RuntimeRealTimeData realTimeData);

        protected abstract long GetValueFromItem(ref T item);

        internal override void DataChanged()
        {
            this.m_deltaAppended = false;
            base.DataChanged();
        }

        /// <summary>
        /// A pending extra point from DeltaAppended forces a full rebuild, which drops that point;
        /// otherwise only the new indices are appended.
        /// </summary>
        internal override void DataAppended()
        {
            if (m_deltaAppended)
            {
                this.m_deltaAppended = false;
                base.DataChanged();
            }
            else
                base.DataAppended();
        }

        /// <summary>
        /// Repeats the last Y at the newest report time so the line reaches the present. Done only
        /// when the series is connected, every index is already plotted and at least one point
        /// exists.
        /// </summary>
        internal void DeltaAppended()
        {
            if (this.Connected && this.AllAppended)
            {
                int xCount = this.Count;
                if (xCount > 0)
                {
                    TimeCollection reportTimes = ReportTimes;
                    int reportTimesTotalCount = reportTimes.TotalCount;
                    if (xCount > 0)
                    {
                        Append(reportTimes[reportTimesTotalCount - 1], this.YValues[xCount - 1]);
                        this.m_deltaAppended = true;
                    }
                }
            }
        }

        /// <summary>
        /// After the regular points, a connected series adds one point at the newest report time
        /// with the last Y, but only if the newest GC was recorded at an earlier report.
        /// </summary>
        protected override void AppendDataCore(int startIndex)
        {
            base.AppendDataCore(startIndex);

            if (Connected)
            {
                int nData = this.CountCore;
                int nx = this.Count;
                if (nData > 0 && nx > 0)
                {
                    // Position in ReportTimes of the report holding the newest GC.
                    int reportIndex = m_reportIndices[m_reportIndices.TotalCount - 1];
                    TimeCollection reportTimes = ReportTimes;
                    int nReportTimes = reportTimes.TotalCount;

                    // Append the final Y data point
                    if (reportIndex < nReportTimes - 1)
                        Append(reportTimes[nReportTimes-1], this.YValues[nx - 1]);
                }
            }
        }

        protected override XyValue GetDataAt(int pos)
        {
            double dataValue = 0;
            int maxExpandedItemCount = m_reportBuffers.MaxExpandedItemCount;

            int linearIndex = pos - maxExpandedItemCount;
            for (int i = 0; i < m_reportBuffers.Count; i++)
            {
                ExpandedBuffer<T> buffer = m_reportBuffers[i];

                // Use same linear index for all buffers
                // and add buffer.MaxExpandedCount as
                // the lower buffers may have fewer elements so we
                // are sure that linearIndex in positive
                int bufferIndex = linearIndex + buffer.ExpandedTotalCount;
                if (bufferIndex < buffer.LinearIndexBase)
                {
                    if (buffer.IsReduced)
                    {
                        dataValue = Double.NaN;
                        break;
                    }
                    else
                    {
                        continue;
                    }
                }

                var item = buffer[bufferIndex];
                dataValue += GetValueFromItem(ref item);
            }

            // The report index list is aligned at its newest end like the buffers; its entry gives
            // the position in ReportTimes, so X is the time of the report holding that GC.
            int reportTimesIndex = m_reportIndices[m_reportIndices.TotalCount + linearIndex];
            double time = ReportTimes[reportTimesIndex];

            return new XyValue(time, dataValue);
        }

        protected override int CountCore
        {
            get { return m_reportBuffers.MaxExpandedItemCount; }
        }

    }

    sealed class RealTimeSummaryGcDataSeries : RealTimeGcDataSeries<RealTimeTypeGcBufferItem>
    {
        internal RealTimeSummaryGcDataSeries(RealTimeGcPlotter<RealTimeTypeGcBufferItem> plotter, RealTimePlotType plotIndex, RealTimeEntriesReportGroup group, bool connected)
            : base(plotter, plotIndex, group, connected)
        { }

        /// <summary>
        /// Summary series read the regular GC report indices, while the full-GC series below reads
        /// FullGcReportIndices.
        /// </summary>
        protected override HistoryBuffer<int> GetReportIndices(RuntimeRealTimeData realTimeData)
        {
            return realTimeData.GcReportIndices;
        }

        protected override long GetValueFromItem(ref RealTimeTypeGcBufferItem item)
        {
            switch(PlotType)
            {
                case RealTimePlotType.GcUndisposed:
                    return item.UndisposedInstancesCount;
                case RealTimePlotType.GcFinalized:
                    return item.FinalizedInstancesCount;
                default:
                    throw new InvalidOperationException();

            }
        }
    }

    sealed class RealTimeSummaryFullGcDataSeries : RealTimeGcDataSeries<RealTimeTypeFullGcBufferItem>
    {
        internal RealTimeSummaryFullGcDataSeries(RealTimeGcPlotter<RealTimeTypeFullGcBufferItem> plotter,
            RealTimePlotType plotIndex, RealTimeEntriesReportGroup group, bool connect)
            : base(plotter, plotIndex, group, connect)
        { }

        protected override HistoryBuffer<int> GetReportIndices(RuntimeRealTimeData realTimeData)
        {
            return realTimeData.FullGcReportIndices;
        }

        protected override long GetValueFromItem(ref RealTimeTypeFullGcBufferItem item)
        {
            switch (PlotType)
            {
                case RealTimePlotType.FullGcReachable:
                    return item.LiveInstancesCount;
                case RealTimePlotType.FullGcReachableMemory:
                    return item.LiveBytesCount;
                case RealTimePlotType.FullGcDeleted:
                    return item.DisposedInstancesCount;
                default:
                    throw new InvalidOperationException();
            }
        }
    }


}
