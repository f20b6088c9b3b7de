/*
 * Keeps, for each report group of a combined entry, a collection of expanded views over the
 * compressed buffers that subclasses pick from each data entry, plus the chart curves added to it.
 * DataChanged rebuilds those views when the entry's version moves; otherwise it advances them and
 * tells every registered series about changes or appends. The lookups filter curves by series
 * type, group and plot type.
 */
#region Using directives

using System;
using System.Collections.Generic;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.RealTime.ViewModels;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

#endregion

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    internal abstract class RealTimePlotter<TBufferItem> : IRealTimePlotter
        where TBufferItem : ICompressedItem<TBufferItem>
    {
        /// <summary>
        /// Curves registered through AddCurve; only those whose DataSeries is a RealTimeDataSeries
        /// take part in notifications and lookups.
        /// </summary>
        private List<ChartSeriesInfo> linePlots = new List<ChartSeriesInfo>();
        private CombinedRealTimeEntry m_combinedEntry;
        /// <summary>
        /// Version of the combined entry that the expanded buffers were last built from; a mismatch
        /// in DataChanged triggers a rebuild.
        /// </summary>
        private int m_entriesVersion;

        /// <summary>
        /// Starts empty so that the first rebuild sees a length mismatch and allocates one slot per
        /// report group.
        /// </summary>
        private ExpandedBuffersCollection<TBufferItem>[] m_expandedBuffers = ArrayUtilities<ExpandedBuffersCollection<TBufferItem>>.Empty;

        protected RealTimePlotter(CombinedRealTimeEntry combinedEntry)
        {
            ArgumentChecker.NotNull(combinedEntry, "combinedEntry");
            m_combinedEntry = combinedEntry;
            // This calls the abstract GetBuffer before a subclass constructor body has run, so
            // overrides must not rely on fields set there.
            UpdateExpandedBuffers();
        }

        public void AddCurve(ChartSeriesInfo curve)
        {
            linePlots.Add(curve);   
        }

        public void RemoveCurve(ChartSeriesInfo curve)
        {
            linePlots.Remove(curve);
        }

        protected IList<ChartSeriesInfo> LinePlots
        {
            get { return linePlots; }
        }


        private void UpdateExpandedBuffers()
        {
            // The outer array is reused when the group count is unchanged, but every slot is
            // replaced below, so old collections are dropped either way.
            if (m_expandedBuffers.Length != m_combinedEntry.Count)
            {
                m_expandedBuffers = new ExpandedBuffersCollection<TBufferItem>[m_combinedEntry.Count];
            }

            for (int i = 0; i < m_expandedBuffers.Length; i++)
            {
                var reportGroup = m_combinedEntry[i];
                var expandedBuffers = new ExpandedBuffer<TBufferItem>[reportGroup.Count];
                for (int j = 0; j < expandedBuffers.Length; j++)
                {
                    expandedBuffers[j] = new ExpandedBuffer<TBufferItem>(GetBuffer(reportGroup[j]), false);
                }

                m_expandedBuffers[i] = new ExpandedBuffersCollection<TBufferItem>(
                    expandedBuffers);
            }

            m_entriesVersion = m_combinedEntry.Version;
        }

        protected abstract CompressedBuffer<TBufferItem> GetBuffer(RealTimeDataEntry entry);

        public bool DataChanged()
        {
            if (m_entriesVersion != m_combinedEntry.Version)
            {
                UpdateExpandedBuffers();
                // After a rebuild, no series is notified on this call and false is returned; the
                // next call compares against the new version.
                return false;
            }

            bool anyAppended = false;
            bool anyChanged = false;

            for (int i = 0; i < m_expandedBuffers.Length; i++)
            {
                var expandedBuffers = m_expandedBuffers[i];
                // Every group's expansion is advanced even after a modification has been found, so
                // no group falls behind.
                BufferModification result = expandedBuffers.UpdateExpansion();

                switch (result)
                {
                    case BufferModification.Appended:
                        anyAppended = true;
                        break;
                    case BufferModification.Changed:
                        anyChanged = true;
                        break;
                    default:
                        break;
                }
            }

            foreach (ChartSeriesInfo curve in linePlots)
            {
                RealTimeDataSeries dataSeries = curve.DataSeries as RealTimeDataSeries;
                if (dataSeries != null)
                {
                    // The flags are combined over all groups, and every series gets the same
                    // notice. With one group Appended and another Changed, each series receives
                    // DataChanged, because Changed is checked first.
                    if (anyChanged)
                    {
                        dataSeries.DataChanged();
                    }
                    else if (anyAppended)
                    {
                        dataSeries.DataAppended();
                    }
                    else if ( dataSeries is RealTimeGcDataSeries<TBufferItem>)
                    {
                        ((RealTimeGcDataSeries<TBufferItem>)dataSeries).DeltaAppended();
                    }
                }
            }

            return true;
        }

       /// <summary>
       /// Matches by report group and plot type only, ignoring the connect flag, and returns the
       /// first match or null.
       /// </summary>
       public ChartSeriesInfo GetCurve( RealTimeEntriesReportGroup reportGroup, RealTimePlotType plotType)
        {
            foreach (var curve in linePlots)
            {
                var rtCurve = curve.DataSeries as RealTimeDataSeries;
                if( rtCurve != null)
                {
                    if( rtCurve.ReportGroup == reportGroup  && rtCurve.PlotType == plotType)
                    {
                        return curve;
                    }
                }
            }
            return null;
        }

        public ChartSeriesInfo[] GetCurves(RealTimePlotType plotType)
        {
            var result = new List<ChartSeriesInfo>();

            foreach (var curve in linePlots)
            {
                var rtCurve = curve.DataSeries as RealTimeDataSeries;
                if (rtCurve != null)
                {
                    if (rtCurve.PlotType == plotType)
                    {
                        result.Add(curve);
                    }
                }
            }

            return result.ToArray();
        }

        public ChartSeriesInfo[] GetCurves()
        {
            var result = new List<ChartSeriesInfo>();

            foreach (var curve in linePlots)
            {
                var rtCurve = curve.DataSeries as RealTimeDataSeries;
                if (rtCurve != null)
                {
                    result.Add(curve);
                }
            }

            return result.ToArray();
        }

        public CombinedRealTimeEntry CombinedEntry
        {
            get { return m_combinedEntry; }
        }

        /// <summary>
        /// Finds the group's position in the combined entry using ==. Returns null if the group is
        /// absent, and subclasses pass that null on to the series they create.
        /// </summary>
        public ExpandedBuffersCollection<TBufferItem> GetExpandedBuffers(
            RealTimeEntriesReportGroup runtime)
        {
            for (int i = 0; i < m_expandedBuffers.Length; i++)
            {
                if (m_combinedEntry[i] == runtime)
                {
                    return m_expandedBuffers[i];
                }
            }

            return null;
        }
    }
}
