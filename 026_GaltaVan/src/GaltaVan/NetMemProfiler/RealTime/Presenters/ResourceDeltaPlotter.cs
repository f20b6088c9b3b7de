/*
 * Delta plotter for resource entries, where each entry supplies its delta buffer to the base
 * class. A series is built over the expanded buffers of a report group, and the series class
 * depends on the plot type.
 */
using System;

using GaltaVan.Profiler.RealTime.Memory;

using GaltaVan.NetMemProfiler.RealTime.ViewModels;
using GaltaVan.Profiler.RealTime;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters {
  internal sealed class ResourceDeltaPlotter : RealTimeDeltaPlotter<RealTimeResourceDeltaBufferItem> {
    /// <summary>
    /// Passed into every series CreateDataSeries builds, so setting AssociateMemory later only
    /// affects series created after that.
    /// </summary>
    private bool m_associateMemory;

    internal ResourceDeltaPlotter(CombinedRealTimeResourceEntry entries, bool associateMemory)
      : base(entries) {
      this.m_associateMemory = associateMemory;
    }

    internal bool AssociateMemory {
      get { return this.m_associateMemory; }
      set { this.m_associateMemory = value; }
    }

    /// <summary>
    /// The cast throws InvalidCastException if the entry is not a RealTimeResourceEntry.
    /// </summary>
    protected override CompressedBuffer<RealTimeResourceDeltaBufferItem> GetBuffer(RealTimeDataEntry entry) {
      return ((RealTimeResourceEntry)entry).DeltaBuffer;
    }

    /// <summary>
    /// Count and size share one series type, the two cumulative averages the averaging type; any
    /// other plot type throws ArgumentException.
    /// </summary>
    public override RealTimeDataSeries CreateDataSeries(RealTimeEntriesReportGroup reportGroup, RealTimePlotType plotType) {
      // Buffers are expanded before the plot type is checked, so an unsupported type still does
      // this work before throwing.
      ExpandedBuffersCollection<RealTimeResourceDeltaBufferItem> buffers = this.GetExpandedBuffers(reportGroup);
      switch (plotType) {
        case RealTimePlotType.ObjectCount:
        case RealTimePlotType.SampledObjectSize:
          return new RealTimeResourceDeltaDataSeries(plotType, reportGroup, buffers, this.m_associateMemory);
        case RealTimePlotType.CumulativeObjectCountAverage:
        case RealTimePlotType.CumulativeObjectSizeAverage:
          return new RealTimeResourceAveragingDataSeries(plotType, reportGroup, buffers, this.m_associateMemory);
        default:
          throw new ArgumentException();
      }
    }
  }
}
