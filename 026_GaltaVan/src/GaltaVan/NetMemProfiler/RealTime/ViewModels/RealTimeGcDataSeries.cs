/*
 * Four sealed series adapt the generic GC data series to runtime-wide and per-type counters, split
 * by whether their samples arrive at every GC or only at full GCs. Each one overrides two hooks.
 * GetReportIndices picks which history buffer of report indices in RuntimeRealTimeData the series
 * follows: GcReportIndices or FullGcReportIndices. GetValueFromItem reads one counter out of a
 * buffer item, chosen by the inherited PlotType. The constructors only forward the plotter, plot
 * type, report group and connect flag to the base class.
 */
using System;
using Abt.Controls.SciChart.Model.DataSeries;
using I = System.Collections.Generic;
using GaltaVan.NetMemProfiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.RealTime;

namespace GaltaVan.NetMemProfiler.RealTime.ViewModels
{
    internal sealed class RealTimeRuntimeGcDataSeries : RealTimeGcDataSeries<RealTimeRuntimeGcBufferItem>
    {
        internal RealTimeRuntimeGcDataSeries(RealTimeGcPlotter<RealTimeRuntimeGcBufferItem> plotter, 
            RealTimePlotType plotIndex, RealTimeEntriesReportGroup group, bool connect): 
            base(plotter, plotIndex, group, connect)
        {
        }

        /// <summary>
        /// Runtime counters sampled at every GC are located through the GC report index history,
        /// not the full-GC one.
        /// </summary>
        protected override HistoryBuffer<int> GetReportIndices(RuntimeRealTimeData realTimeData)
        {
            return realTimeData.GcReportIndices;
        }

        protected override long GetValueFromItem(ref RealTimeRuntimeGcBufferItem item)
        {
            // Each plot type in this switch maps to exactly one counter of the item; a plot type
            // meant for another series class falls to the default and throws.
            switch (PlotType)
            {
                case RealTimePlotType.Gen0Garbages:
                    return item.Gen0GcCount;
                case RealTimePlotType.Gen1Garbages:
                    return item.Gen1GcCount;
                case RealTimePlotType.Gen2Garbages:
                    return item.Gen2GcCount;
                case RealTimePlotType.RootReferences:
                    return item.RootReferencesCount;
                case RealTimePlotType.NonNullRootReferences:
                    return item.NonNullRootReferencesCount;
                case RealTimePlotType.GCBytesMoved:
                    return item.BytesMoved;
                default:
                    throw new InvalidOperationException();
            }
        }
    }

    internal sealed class RealTimeRuntimeFullGcDataSeries : RealTimeGcDataSeries<RealTimeRuntimeFullGcBufferItem>
    {
        internal RealTimeRuntimeFullGcDataSeries(RealTimeGcPlotter<RealTimeRuntimeFullGcBufferItem> plotter,
            RealTimePlotType plotIndex, RealTimeEntriesReportGroup group, bool connect) :
            base(plotter, plotIndex, group, connect)
        {
        }

        /// <summary>
        /// Object reference counts are only gathered at full GCs, so this series follows the
        /// full-GC report indices.
        /// </summary>
        protected override HistoryBuffer<int> GetReportIndices(RuntimeRealTimeData realTimeData)
        {
            return realTimeData.FullGcReportIndices;
        }

        protected override long GetValueFromItem(ref RealTimeRuntimeFullGcBufferItem item)
        {
            switch (PlotType)
            {
                // ObjectReferences is the only plot type this series can show; any other throws
                // InvalidOperationException.
                case RealTimePlotType.ObjectReferences:
                    return item.ObjectReferencesCount;
                default:
                    throw new InvalidOperationException();
            }
        }
    }

    internal sealed class RealTimeClassGcDataSeries : RealTimeGcDataSeries<RealTimeTypeGcBufferItem>
    {
        internal RealTimeClassGcDataSeries(RealTimeGcPlotter<RealTimeTypeGcBufferItem> plotter,
            RealTimePlotType plotIndex, RealTimeEntriesReportGroup group, bool connect) :
            base(plotter, plotIndex, group, connect)
        {
        }

        /// <summary>
        /// Per-type counters for undisposed and finalized instances come from items recorded at
        /// each GC, matching the GC report indices below.
        /// </summary>
        protected override long GetValueFromItem(ref RealTimeTypeGcBufferItem item)
        {
            switch(PlotType)
            {
                case RealTimePlotType.UndisposedGarbageInstances:
                    return item.UndisposedInstancesCount;
                case RealTimePlotType.FinalizedGarbageInstance:
                    return item.FinalizedInstancesCount;
                default:
                    throw new InvalidOperationException();
            }
        }

        protected override HistoryBuffer<int> GetReportIndices(RuntimeRealTimeData realTimeData)
        {
            return realTimeData.GcReportIndices;
        }
    }

    internal sealed class RealTimeClassFullGcDataSeries : RealTimeGcDataSeries<RealTimeTypeFullGcBufferItem>
    {
        internal RealTimeClassFullGcDataSeries(RealTimeGcPlotter<RealTimeTypeFullGcBufferItem> plotter,
            RealTimePlotType plotIndex, RealTimeEntriesReportGroup group, bool connect) :
            base(plotter, plotIndex, group, connect)
        {
        }

        /// <summary>
        /// Live instance, live byte and disposed counts come from full-GC items. An unknown plot
        /// type here throws ArgumentException, not the InvalidOperationException the other three
        /// series use, so a caller catching one type will not catch the other.
        /// </summary>
        protected override long GetValueFromItem(ref RealTimeTypeFullGcBufferItem item)
        {
            switch (PlotType)
            {
                case RealTimePlotType.InstancesAlive:
                    return item.LiveInstancesCount;
                case RealTimePlotType.BytesAlive:
                    return item.LiveBytesCount;
                case RealTimePlotType.DisposedInstances:
                    return item.DisposedInstancesCount;
                default:
                    throw new ArgumentException();
            }
        }

        protected override HistoryBuffer<int> GetReportIndices(RuntimeRealTimeData realTimeData)
        {
            return realTimeData.FullGcReportIndices;
        }
    }
}
