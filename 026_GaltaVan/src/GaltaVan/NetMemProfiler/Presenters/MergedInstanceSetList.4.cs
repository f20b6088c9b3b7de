/*
 * Caches per-type analysis issues for a bindable list and defines the typed columns that list
 * exposes. AssignAnalysisResult replaces the whole cache with new results, keeping only types that
 * have at least one issue, and GetCachedTypeIssues looks a type up, giving null when it has no
 * entry. The static constructor builds one shared column table: identity and naming columns first,
 * then groups for live instances and bytes, allocation tracking, disposed, undisposed, finalized,
 * leak, per-generation allocations, unreachable, peak, collected and held data.
 */
using System.Collections.Generic;
using GaltaVan.Metadata.Managed;
using DevExpress.XtraCharts;
using System.Diagnostics.CodeAnalysis;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.NetMemProfiler.Presenters;
using App.CallStackPresentation;

namespace GaltaVan.NetMemProfiler.Presenters
{
    internal sealed partial class MergedInstanceSetList : BindableItemList
    {
        internal void AssignAnalysisResult(IDictionary<ManagedType, FoundAnalysisIssue[]> typeIssues)
        {
            // Cleared first, so a call with null empties the cache instead of keeping results from
            // an earlier analysis.
            m_cachedTypeIssues.Clear();
            if (typeIssues != null)
            {
                foreach (var kv in typeIssues)
                {
                    ManagedType type = kv.Key;
                    FoundAnalysisIssue[] issues = kv.Value;
                    // Types with a null or empty issue array get no entry, so a lookup for them
                    // returns null rather than an empty TypeIssues.
                    if (issues != null && issues.Length > 0)
                        m_cachedTypeIssues.Add(type, new TypeIssues(issues));
                }
            }
        }

        internal TypeIssues GetCachedTypeIssues(ManagedType managedType)
        {
            TypeIssues issues;
            // On a miss TryGetValue leaves issues at its default, so callers must handle null.
            m_cachedTypeIssues.TryGetValue(managedType, out issues);
            return issues;
        }

        /// <summary>
        /// The static constructor runs once, before the class is first used, so every list instance
        /// shares this one column table.
        /// </summary>
        static MergedInstanceSetList()
        {
            // Each entry pairs a column name with the value type binding reports for it: instance
            // counts are int, byte counts long, and allocation tracking and per-generation counts
            // double, so consumers must expect these exact types.
            properties = new TypeProperty[]{
                                               new TypeProperty("IsResource", typeof(bool)),
                                               new TypeProperty("IsFilter", typeof(bool)),
                                               new TypeProperty("AssemblyOrModule", typeof(string)),
                                               new TypeProperty("AnalysisIssue", typeof(int)),
                                               new TypeProperty("Namespace", typeof(string)),
                                               new TypeProperty("Name", typeof(string)),
                                               new TypeProperty("FullName", typeof(string)),

                                               // Instance data
                                               new TypeProperty("LiveInstancesCount", typeof(int)),
                                               new TypeProperty("NewLiveInstancesCount", typeof(int)),
                                               new TypeProperty("RemovedLiveInstancesCount", typeof(int)),
                                               new TypeProperty("DeltaLiveInstancesCount", typeof(int)),

                                               // Size data
                                               new TypeProperty("LiveBytesCount", typeof(long)),
                                               new TypeProperty("NewLiveBytesCount", typeof(long)),
                                               new TypeProperty("RemovedLiveBytesCount", typeof(long)),
                                               new TypeProperty("MaxSize", typeof(long)),
                                               new TypeProperty("MinSize", typeof(long)),
                                               new TypeProperty("DeltaLiveBytesCount", typeof(long)),

                                               // Tracking data
                                               new TypeProperty("AllocatedInstancesCount", typeof(double)),
                                               new TypeProperty("AllocatedBytesCount", typeof(double)),

                                               // Disposed data
                                               new TypeProperty("DisposedInstancesCount", typeof(int)),
                                               new TypeProperty("NewDisposedInstancesCount", typeof(int)),
                                               new TypeProperty("RemovedDisposedInstancesCount", typeof(int)),
                                               new TypeProperty("DeltaDisposedInstancesCount", typeof(int)),

                                               // Undisposed data
                                               new TypeProperty("UndisposedInstancesCount", typeof(int)),
                                               new TypeProperty("DeltaUndisposedInstancesCount", typeof(int)),

                                               // Finalized data
                                               new TypeProperty("FinalizedInstancesCount", typeof(int)),
                                               new TypeProperty("DeltaFinalizedInstancesCount", typeof(int)),

                                               // MemoryLeak data
                                               new TypeProperty("MemoryLeakInstancesCount", typeof(int)),
                                               new TypeProperty("DeltaMemoryLeakInstancesCount", typeof(int)),

                                               // Allocation data
                                               new TypeProperty("Gen0AllocsCount", typeof(double)),
                                               new TypeProperty("Gen1AllocsCount", typeof(double)),
                                               new TypeProperty("Gen2AllocsCount", typeof(double)),
                                               new TypeProperty("LargeAllocsCount", typeof(double)),

                                               // Unreachable data
                                               new TypeProperty("UnreachableInstancesCount", typeof(int)),
                                               new TypeProperty("UnreachableBytesCount", typeof(long)),

                                               // Peak data
                                               new TypeProperty("PeakInstancesCount", typeof(int)),
                                               new TypeProperty("PeakBytesCount", typeof(long)),

                                               // Collected data
                                               new TypeProperty("CollectedInstancesCount", typeof(int)),
                                               new TypeProperty("CollectedBytesCount", typeof(long)),

                                               // Held data
                                               new TypeProperty("HeldInstancesCount", typeof(int)),
                                               new TypeProperty("HeldBytesCount", typeof(long))
                                           };
        }
    }
}
