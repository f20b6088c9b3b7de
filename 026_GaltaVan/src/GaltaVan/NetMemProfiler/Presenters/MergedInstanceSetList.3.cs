/*
 * Caches analysis issues per managed type and declares the fixed column table for the merged
 * instance set list. AssignAnalysisResult rebuilds m_cachedTypeIssues from an analysis result, and
 * GetCachedTypeIssues reads it back one type at a time, so results reflect only the most recent
 * assignment. The static constructor fills the shared properties array once for the class, pairing
 * each column name with the value type reported for it.
 */
namespace GaltaVan.NetMemProfiler.Presenters
{
    using System.Collections;
    using System.Collections.Generic;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.Profiler.Memory.Analysis;
    using MemoryProfilerUi;
	using GaltaVan.Metadata.Managed;
    internal sealed partial class MergedInstanceSetList : PropertyBindingList
    {
        /// <summary>
        /// Replaces the whole cache on each call. Types whose issue array is null or empty are left
        /// out, so a miss in the cache stands for "no issues". Example: {A: [i1, i2], B: []} leaves
        /// one entry, for A, holding both issues wrapped in an aE.
        /// </summary>
        internal void AssignAnalysisResult(IDictionary<ManagedType, FoundAnalysisIssue[]> typeIssues)
        {   
            // Clearing before the null check makes a null argument act as a reset that leaves the
            // cache empty.
            m_cachedTypeIssues.Clear();
            if (typeIssues != null)
            {
                foreach (KeyValuePair<ManagedType, FoundAnalysisIssue[]> item in typeIssues)
                {
                    ManagedType key = item.Key;
                    FoundAnalysisIssue[] value = item.Value;
                    // Both the null and the zero-length case are skipped so that no empty entry is
                    // ever stored.
                    if (value != null && value.Length > 0)
                    {
                        // Keys come from a dictionary and the cache was just cleared, so no key is
                        // added twice within one call.
                        m_cachedTypeIssues.Add(key, new aE(value));
                    }
                }
            }
        }

        /// <summary>
        /// Returns null both for a type with no issues and before any result has been assigned,
        /// because TryGetValue leaves result at its default on a miss. Callers must handle null.
        /// </summary>
        internal aE GetCachedTypeIssues(ManagedType managedType)
        {
            aE result;
            m_cachedTypeIssues.TryGetValue(managedType, out result);
            return result;
        }

        /// <summary>
        /// Runs once per type, before first use. Instance counts are declared as int, byte totals
        /// and sizes as long, and allocation and generation counts as double, so a value supplied
        /// for a column has to match the type listed here.
        /// </summary>
        static MergedInstanceSetList()
        {
            MergedInstanceSetList.properties = new PropertyBindingList.ColumnInfo[]
            {
                new PropertyBindingList.ColumnInfo("IsResource", typeof(bool)),
                new PropertyBindingList.ColumnInfo("IsFilter", typeof(bool)),
                new PropertyBindingList.ColumnInfo("AssemblyOrModule", typeof(string)),
                new PropertyBindingList.ColumnInfo("AnalysisIssue", typeof(int)),
                new PropertyBindingList.ColumnInfo("Namespace", typeof(string)),
                new PropertyBindingList.ColumnInfo("Name", typeof(string)),
                new PropertyBindingList.ColumnInfo("FullName", typeof(string)),
                new PropertyBindingList.ColumnInfo("LiveInstancesCount", typeof(int)),
                new PropertyBindingList.ColumnInfo("NewLiveInstancesCount", typeof(int)),
                new PropertyBindingList.ColumnInfo("RemovedLiveInstancesCount", typeof(int)),
                new PropertyBindingList.ColumnInfo("DeltaLiveInstancesCount", typeof(int)),
                new PropertyBindingList.ColumnInfo("LiveBytesCount", typeof(long)),
                new PropertyBindingList.ColumnInfo("NewLiveBytesCount", typeof(long)),
                new PropertyBindingList.ColumnInfo("RemovedLiveBytesCount", typeof(long)),
                new PropertyBindingList.ColumnInfo("MaxSize", typeof(long)),
                new PropertyBindingList.ColumnInfo("MinSize", typeof(long)),
                new PropertyBindingList.ColumnInfo("DeltaLiveBytesCount", typeof(long)),
                new PropertyBindingList.ColumnInfo("AllocatedInstancesCount", typeof(double)),
                new PropertyBindingList.ColumnInfo("AllocatedBytesCount", typeof(double)),
                new PropertyBindingList.ColumnInfo("DisposedInstancesCount", typeof(int)),
                new PropertyBindingList.ColumnInfo("NewDisposedInstancesCount", typeof(int)),
                new PropertyBindingList.ColumnInfo("RemovedDisposedInstancesCount", typeof(int)),
                new PropertyBindingList.ColumnInfo("DeltaDisposedInstancesCount", typeof(int)),
                new PropertyBindingList.ColumnInfo("UndisposedInstancesCount", typeof(int)),
                new PropertyBindingList.ColumnInfo("DeltaUndisposedInstancesCount", typeof(int)),
                new PropertyBindingList.ColumnInfo("FinalizedInstancesCount", typeof(int)),
                new PropertyBindingList.ColumnInfo("DeltaFinalizedInstancesCount", typeof(int)),
                new PropertyBindingList.ColumnInfo("MemoryLeakInstancesCount", typeof(int)),
                new PropertyBindingList.ColumnInfo("DeltaMemoryLeakInstancesCount", typeof(int)),
                new PropertyBindingList.ColumnInfo("Gen0AllocsCount", typeof(double)),
                new PropertyBindingList.ColumnInfo("Gen1AllocsCount", typeof(double)),
                new PropertyBindingList.ColumnInfo("Gen2AllocsCount", typeof(double)),
                new PropertyBindingList.ColumnInfo("LargeAllocsCount", typeof(double)),
                new PropertyBindingList.ColumnInfo("UnreachableInstancesCount", typeof(int)),
                new PropertyBindingList.ColumnInfo("UnreachableBytesCount", typeof(long)),
                new PropertyBindingList.ColumnInfo("PeakInstancesCount", typeof(int)),
                new PropertyBindingList.ColumnInfo("PeakBytesCount", typeof(long)),
                new PropertyBindingList.ColumnInfo("CollectedInstancesCount", typeof(int)),
                new PropertyBindingList.ColumnInfo("CollectedBytesCount", typeof(long)),
                new PropertyBindingList.ColumnInfo("HeldInstancesCount", typeof(int)),
                new PropertyBindingList.ColumnInfo("HeldBytesCount", typeof(long))
            };
        }
    }
}
