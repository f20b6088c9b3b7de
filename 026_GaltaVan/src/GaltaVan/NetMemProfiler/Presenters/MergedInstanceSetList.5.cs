/*
 * Gives MergedInstanceSetList, a BindableTypeList, a fixed table of property names and types,
 * built once for the type in the static constructor, and a cache of analysis issues keyed by
 * ManagedType. AssignAnalysisResult rebuilds the cache from an AnalysisResult, and
 * GetCachedTypeIssues looks a type up in it. As a result, lookups reflect only the result most
 * recently assigned.
 */
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory.Analysis;
using App.Views;

namespace GaltaVan.NetMemProfiler.Presenters
{
    internal sealed partial class MergedInstanceSetList : BindableTypeList
    {
        static MergedInstanceSetList()
        {
            // Each PropertyInfoEntry pairs a property name with its value type, and the table is
            // static, so every instance shares it. AllocatedInstancesCount, AllocatedBytesCount
            // and the Gen0, Gen1, Gen2 and large allocation counts are double. The remaining
            // instance counts and AnalysisIssue are int, and the remaining byte counts and the
            // sizes are long.
            properties = new PropertyInfoEntry[]{    
                                                    new PropertyInfoEntry("IsResource", typeof(bool)),
                                                    new PropertyInfoEntry("IsFilter", typeof(bool)),
                                                    new PropertyInfoEntry("AssemblyOrModule", typeof(string)),
                                                    new PropertyInfoEntry("AnalysisIssue", typeof(int)),
                                                    new PropertyInfoEntry("Namespace", typeof(string)),
                                                    new PropertyInfoEntry("Name", typeof(string)),
                                                    new PropertyInfoEntry("FullName", typeof(string)),
                                                    new PropertyInfoEntry("LiveInstancesCount", typeof(int)),
                                                    new PropertyInfoEntry("NewLiveInstancesCount", typeof(int)),
                                                    new PropertyInfoEntry("RemovedLiveInstancesCount", typeof(int)),
                                                    new PropertyInfoEntry("DeltaLiveInstancesCount", typeof(int)),
                                                    new PropertyInfoEntry("LiveBytesCount", typeof(long)),
                                                    new PropertyInfoEntry("NewLiveBytesCount", typeof(long)),
                                                    new PropertyInfoEntry("RemovedLiveBytesCount", typeof(long)),
                                                    new PropertyInfoEntry("MaxSize", typeof(long)),
                                                    new PropertyInfoEntry("MinSize", typeof(long)),
                                                    new PropertyInfoEntry("DeltaLiveBytesCount", typeof(long)),
                                                    new PropertyInfoEntry("AllocatedInstancesCount", typeof(double)),
                                                    new PropertyInfoEntry("AllocatedBytesCount", typeof(double)),
                                                    new PropertyInfoEntry("DisposedInstancesCount", typeof(int)),
                                                    new PropertyInfoEntry("NewDisposedInstancesCount", typeof(int)),
                                                    new PropertyInfoEntry("RemovedDisposedInstancesCount", typeof(int)),
                                                    new PropertyInfoEntry("DeltaDisposedInstancesCount", typeof(int)),
                                                    new PropertyInfoEntry("UndisposedInstancesCount", typeof(int)),
                                                    new PropertyInfoEntry("DeltaUndisposedInstancesCount", typeof(int)),
                                                    new PropertyInfoEntry("FinalizedInstancesCount", typeof(int)),
                                                    new PropertyInfoEntry("DeltaFinalizedInstancesCount", typeof(int)),
                                                    new PropertyInfoEntry("MemoryLeakInstancesCount", typeof(int)),
                                                    new PropertyInfoEntry("DeltaMemoryLeakInstancesCount", typeof(int)),
                                                    new PropertyInfoEntry("Gen0AllocsCount", typeof(double)),
                                                    new PropertyInfoEntry("Gen1AllocsCount", typeof(double)),
                                                    new PropertyInfoEntry("Gen2AllocsCount", typeof(double)),
                                                    new PropertyInfoEntry("LargeAllocsCount", typeof(double)),
                                                    new PropertyInfoEntry("UnreachableInstancesCount", typeof(int)),
                                                    new PropertyInfoEntry("UnreachableBytesCount", typeof(long)),
                                                    new PropertyInfoEntry("PeakInstancesCount", typeof(int)),
                                                    new PropertyInfoEntry("PeakBytesCount", typeof(long)),
                                                    new PropertyInfoEntry("CollectedInstancesCount", typeof(int)),
                                                    new PropertyInfoEntry("CollectedBytesCount", typeof(long))
                                                };
        }

        internal void AssignAnalysisResult(AnalysisResult analysisResult)
        {
            // Clearing first means a null result leaves the cache empty, so every later lookup
            // finds nothing, and issues from an earlier result never survive a reassignment.
            m_cachedTypeIssues.Clear();

            if (analysisResult != null)
            {
                // Only types the result reports as having issues get an entry, each holding the
                // array GetTypeIssues returns for it; a type without issues gets no entry rather
                // than an empty one.
                ManagedType[] typesWithIssues = analysisResult.GetTypesWithIssues();
                foreach (ManagedType managedType in typesWithIssues)
                {
                    FoundAnalysisIssue[] issues = analysisResult.GetTypeIssues(managedType);
                    m_cachedTypeIssues.Add(managedType, new CachedEntry(issues));
                }
            }
        }

        /// <summary>
        /// Returns the cached entry for the type, or the default value of CachedEntry when the
        /// cache holds no entry for it, as for a type without issues or after a null result.
        /// </summary>
        internal CachedEntry GetCachedTypeIssues(ManagedType managedType)
        {
            CachedEntry cachedIssues;
            m_cachedTypeIssues.TryGetValue(managedType, out cachedIssues);
            return cachedIssues;
        }
    }
}
