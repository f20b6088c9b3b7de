/*
 * Builds the managed summary entry of the real-time view from the data provider's current
 * snapshot. Type summary entries that pass the execution context filter are added with their
 * runtime's buffer data, and GC figures are taken from each included runtime's latest or indexed
 * GC reports. Update applies incremental changes by copying GC figures only for flagged field
 * groups and clearing them on reset, and Reset clears all seven figures. Instances are made
 * through ViewModelSource.Factory, which calls the protected constructor for the generated POCO
 * view model type.
 */
using System;

using System.Linq.Expressions;
using DevExpress.Mvvm;


using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;

using GaltaVan.Profiler;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.RealTime;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Runtime;


namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    [POCOViewModel]
    public class RealTimeManagedStatistics:CombinedRealTimeInstanceSetEntry
    {
        private CombinedRealTimeDataProvider m_dataProvider;

        protected RealTimeManagedStatistics(CombinedRealTimeDataProvider dataProvider)
            :base(true)
        {
            // A null provider is rejected here, since every later update reads from it.
            ArgumentChecker.NotNull(dataProvider, "dataProvider");
            this.m_dataProvider = dataProvider;
        }

        internal bool HasFullInstanceTracking
        {
            get;
            set;
        }


        /// <summary>
        /// The lambda dp =&gt; new RealTimeManagedStatistics(dp) is built by hand around the
        /// non-public constructor, and ViewModelSource.Factory turns it into a delegate that
        /// creates the generated type with the same argument.
        /// </summary>
        internal static RealTimeManagedStatistics Create(
            CombinedRealTimeDataProvider dataProvider)
        {
            ParameterExpression dataProviderParam = Expression.Parameter(typeof(CombinedRealTimeDataProvider), "dp");

            var newExpression = Expression.New(typeof(RealTimeManagedStatistics).GetConstructor(
              System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
              null,
              new Type[] { typeof(CombinedRealTimeDataProvider) },
              null),
              dataProviderParam);

            var factory = ViewModelSource.Factory(Expression.Lambda<Func<CombinedRealTimeDataProvider, RealTimeManagedStatistics>>(newExpression, dataProviderParam));
            return factory(dataProvider);
        }

        internal void InitRealTimeData()
        {
            // The base Clear runs before UpdateRealTimeData; the GC figures are cleared separately
            // inside UpdateRealTimeData.
            Clear();

            UpdateRealTimeData();
        }

        internal void UpdateRealTimeData()
        {
            ProcessRealTimeData realTimeData = this.m_dataProvider.RealTimeData;
            // With no snapshot, nothing is added and the GC figures keep their previous values.
            if (realTimeData != null)
            {
                ManagedExecutionContextFilter filter = m_dataProvider.ExecutionContextFilter;
                foreach (RealTimeTypeSummaryEntry typeEntry in realTimeData.ManagedSummaryEntries)
                {
                    // An entry is kept only when the filter accepts its runtime, app domain and
                    // thread, and it is added with the buffer data of its own runtime.
                    if (filter.Include(typeEntry.Runtime,  typeEntry.AppDomain, typeEntry.Thread))
                    {
                        RealTimeBufferData bufferData = this.m_dataProvider.GetRuntimeBufferData(typeEntry.Runtime);
                        Add(typeEntry, bufferData);
                    }
                }

                // The GC statistics are gathered anew from the runtimes that pass the filter.
                m_gcStatistics.Clear();
                // Each field is filled with ??, so the first included runtime that supplies a
                // value for it wins. For example, if runtimes A and B report 5 and 8 gen 0
                // collections, the entry shows 5, not 13.
                foreach (RuntimeRealTimeData runtimeData in realTimeData.GetRuntimes())
                {
                    if (filter.Include(runtimeData.Runtime))
                    {
                        AccumulateGcStatistics(runtimeData);
                        AccumulateFullGcStatistics(runtimeData);
                    }
                }
            }
        }

        internal override void Update(AggregatedRealTimeEntryData data, bool reset)
        {
            // Only managed summary data carries GC figures; any other data goes straight to the
            // base update.
            AggregatedRealTimeManagedSummaryData summaryData = data as AggregatedRealTimeManagedSummaryData;
            if (summaryData != null)
            {
                RealTimeFieldFlags changedFields = data.ChangedFields;
                // The six ordinary GC figures are copied only when their flag is set in
                // ChangedFields. Without the flag they keep their values, unless reset is true,
                // which sets them to null.
                if ((changedFields & RealTimeFieldFlags.GcStatistics) != 0)
                {
                    this.GcStatistics.Gen0GcCount = summaryData.Gen0GcCounts;
                    this.GcStatistics.Gen1GcCount = summaryData.Gen1GcCounts;
                    this.GcStatistics.Gen2GcCount = summaryData.Gen2GcCounts;
                    this.GcStatistics.BytesMoved = summaryData.BytesMoved;
                    this.GcStatistics.RootReferencesCount = summaryData.RootReferencesCount;
                    this.GcStatistics.NonNullRootReferencesCount = summaryData.NonNullReferencesCount;
                }
                else if (reset)
                {
                    this.GcStatistics.Gen0GcCount = null;
                    this.GcStatistics.Gen1GcCount = null;
                    this.GcStatistics.Gen2GcCount = null;
                    this.GcStatistics.BytesMoved = null;
                    this.GcStatistics.RootReferencesCount = null;
                    this.GcStatistics.NonNullRootReferencesCount = null;
                }

                // The object reference count has its own full-GC flag, so it changes independently
                // of the other six figures.
                if ((changedFields & RealTimeFieldFlags.GcFullGcStatistics) != 0)
                {
                    this.GcStatistics.ObjectReferencesCount = summaryData.ObjectReferencesCount;
                }
                else if (reset)
                {
                    this.GcStatistics.ObjectReferencesCount = null;
                }

            }

            // The base update runs last, after the GC figures are set.
            base.Update(data, reset);
        }

        /// <summary>
        /// All seven GC figures are cleared through the internal setters before the base entry
        /// resets.
        /// </summary>
        internal override void Reset()
        {
            this.GcStatistics.Gen0GcCount = null;
            this.GcStatistics.Gen1GcCount = null;
            this.GcStatistics.Gen2GcCount = null;
            this.GcStatistics.BytesMoved = null;
            this.GcStatistics.RootReferencesCount = null;
            this.GcStatistics.NonNullRootReferencesCount = null;
            this.GcStatistics.ObjectReferencesCount =null;
            base.Reset();
        }

        /// <summary>
        /// Created once with the entry and handed out by the property, so anyone holding it sees
        /// later updates.
        /// </summary>
        private GcStatistics m_gcStatistics = new GcStatistics();
        public GcStatistics GcStatistics
        {
            get
            {
                return this.m_gcStatistics;
            }
        }

        private void AccumulateGcStatistics(RuntimeRealTimeData runtimeData)
        {
            CompressedIndices indices;
            RealTimeRuntimeGcBuffer gcData = runtimeData.GcReports;
            // Live data reads the newest GC report; otherwise the m_gcIndex stored in this
            // runtime's buffer data is mapped to compressed indices.
            if (this.m_dataProvider.IsLiveData)
            {
                indices = gcData.GetLastCompressedIndices();
            }
            else
            {
                RealTimeBufferData bufferData = this.m_dataProvider.GetRuntimeBufferData(runtimeData.Runtime);
                indices = gcData.GetCompressedIndices(bufferData.m_gcIndex);
            }

            // A negative compressed index means there is no report to read, so the figures are
            // left unchanged.
            if (indices.CompressedIndex >= 0)
            {
                RealTimeRuntimeGcBufferItem item = gcData.GetAtCompressedIndex(indices.CompressedIndex);
                AccumulateGcStatistics(ref item);
            }
        }

        private void AccumulateGcStatistics(ref RealTimeRuntimeGcBufferItem item)
        {
            GcStatistics stats = m_gcStatistics;
            stats.BytesMoved = stats.BytesMoved ?? item.BytesMoved;
            stats.NonNullRootReferencesCount = stats.NonNullRootReferencesCount ?? item.NonNullRootReferencesCount;
            stats.RootReferencesCount = stats.RootReferencesCount ?? item.RootReferencesCount;
            stats.Gen0GcCount = stats.Gen0GcCount ?? item.Gen0GcCount;
            stats.Gen1GcCount = stats.Gen1GcCount ?? item.Gen1GcCount;
            stats.Gen2GcCount = stats.Gen2GcCount ?? item.Gen2GcCount;
        }

        private void AccumulateFullGcStatistics(RuntimeRealTimeData runtimeData)
        {
            CompressedIndices indices;
            RealTimeRuntimeFullGcBuffer gcData = runtimeData.FullGcReports;
            // Same lookup as for ordinary GC reports, but on the full GC buffer and using
            // m_fullGcIndex.
            if (this.m_dataProvider.IsLiveData)
            {
                indices = gcData.GetLastCompressedIndices();
            }
            else
            {
                RealTimeBufferData bufferData = this.m_dataProvider.GetRuntimeBufferData(runtimeData.Runtime);
                indices = gcData.GetCompressedIndices(bufferData.m_fullGcIndex);
            }

            if (indices.CompressedIndex >= 0)
            {
                RealTimeRuntimeFullGcBufferItem item = gcData.GetAtCompressedIndex(indices.CompressedIndex);
                AccumulateFullGcStatistics(ref item);
            }
        }

        private void AccumulateFullGcStatistics(ref RealTimeRuntimeFullGcBufferItem item)
        {
            GcStatistics stats = m_gcStatistics;
            // Full GC reports supply only the object reference count, which is filled with ?? like
            // the other figures.
            stats.ObjectReferencesCount = stats.ObjectReferencesCount ?? item.ObjectReferencesCount;
        }

    }
}
