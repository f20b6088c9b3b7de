/*
 * Builds the per-type grouping of the current instances on a background worker and supplies
 * lookups of per-instance values to the rows and groups. Group walks m_Instances under a read lock
 * on the comparison and files each instance into one GroupedInstancesItem per ManagedType. For
 * each instance it reads held and reachable sizes from an InstanceRetriever, and it reports one
 * progress step per instance. InstanceRetriever wraps the size and analysis dictionaries,
 * returning null for unknown ids. It also caches formatted value strings per instance id, so each
 * value-type instance is formatted at most once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using M = GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;
using GaltaVan.Util;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Presenters
{
    partial class TypeInstancesPresenter
    {
        /// <summary>
        /// Runs on the worker; the expected progress total equals the instance count and each
        /// instance adds one step. For instances of types A, B, A, the result holds two groups,
        /// with A holding two instances. The array order comes from the dictionary's values, and no
        /// sorting is done here.
        /// </summary>
        private GroupedInstancesItem[] Group(
            InstanceRetriever instanceRetriever, AsyncWorkerBase worker)
        {
            Dictionary<ManagedType, GroupedInstancesItem> groups = new Dictionary<ManagedType, GroupedInstancesItem>();

            ProgressTracker progressTracker = worker.ProgressTracker;
            progressTracker.StartWork("Grouping instances", GaltaVan.Threading.ProgressType.Definite, false);

            progressTracker.ExpectedTotalProgress = m_Instances.Count;

            // The read lock is taken before the loop, and the finally block releases it even when
            // the loop ends with an exception, such as from a cancellation check.
            m_ProfilerComparison.EnterRead();
            ComparedDataFlag flags = m_ProfilerComparison.GetFullComparedTypeFlags(true, true);
            try
            {
                foreach (TypeInstanceId instanceId in m_Instances)
                {
                    // Cancellation is checked once per instance, so a cancel takes effect before
                    // the next instance is grouped.
                    worker.CheckCancelled();
                    TypeInstanceAccessor tia = m_ProfilerComparison.GetTypeInstanceAccessor(instanceId);
                    RuntimeTypeId typeId = tia.TypeId;
                    ManagedType managedType = m_Session.GetManagedType(typeId);

                    GroupedInstancesItem groupedInstances;
                    // Type-level analysis issues are attached once, when the group for a type is
                    // first created, and only if a type analysis map exists.
                    if (!groups.TryGetValue(managedType, out groupedInstances))
                    {
                        groupedInstances = new GroupedInstancesItem(
                            managedType,
                            flags, base.ViewActions);
                        groups.Add(managedType, groupedInstances);
                        FoundAnalysisIssue[] analysisIssues;
                        if (m_InstanceTypeAnalysis != null && m_InstanceTypeAnalysis.TryGetValue(managedType, out analysisIssues))
                        {
                            groupedInstances.AssignAnalysisIssues(analysisIssues);
                        }
                    }
                    groupedInstances.AddInstance(instanceId, ref tia,
                        instanceRetriever.GetHeldInstances(instanceId),
                        instanceRetriever.GetReachableInstances(instanceId),
                        managedType.IsArray);
                    progressTracker.IncreaseProgress();
                }
            }
            finally
            {
                m_ProfilerComparison.LeaveRead();
            }

            return M.CollectionUtils.ToArray(groups.Values);
        }

        /// <summary>
        /// Read-side access to per-instance figures captured at construction. Every lookup returns
        /// null for an id it does not know, and value strings are cached per id for the retriever's
        /// lifetime.
        /// </summary>
        private sealed class InstanceRetriever : IDynamicInstanceFieldsRetriever
        {
            private readonly Dictionary<TypeInstanceId, string> m_ValueStrings;
            private readonly ProfilerComparison m_ProfilerComparison;
            private readonly IDictionary<TypeInstanceId, ExtendedSize> m_ReachableInstances;
            private readonly CachedCountDictionary m_HeldInstances;
            private readonly IDictionary<TypeInstanceId, AnalysisInfoLevel> m_AnalysisIssues;
            private readonly NameProvider m_NameProvider;

            internal InstanceRetriever(
                ProfilerComparison profilerComparison,
                NameProvider nameProvider,
                IDictionary<TypeInstanceId, ExtendedSize> reachableInstances,
                CachedCountDictionary heldInstances,
                IDictionary<TypeInstanceId, AnalysisInfoLevel> analysisIssues,
                bool includeAll)
            {
                m_ValueStrings = new Dictionary<TypeInstanceId, string>();
                m_ProfilerComparison = profilerComparison;
                m_ReachableInstances = reachableInstances;
                m_HeldInstances = heldInstances;
                m_AnalysisIssues = analysisIssues;
                m_NameProvider = nameProvider;
            }

            public ExtendedSize? GetReachableInstances(TypeInstanceId instanceId)
            {
                // The lookup runs under a lock on the reachable-sizes dictionary object.
                lock (m_ReachableInstances)
                {
                    ExtendedSize size;
                    if (m_ReachableInstances.TryGetValue(instanceId, out size))
                    {
                        return size;
                    }
                    return null;
                }
            }

            /// <summary>
            /// A null held-instances dictionary is tolerated and yields null for every id.
            /// </summary>
            public ExtendedSize? GetHeldInstances(TypeInstanceId instanceId)
            {
                ExtendedSize size;
                if (m_HeldInstances != null && m_HeldInstances.TryGetValue(instanceId, out size))
                {
                    return size;
                }
                return null;
            }

            public AnalysisInfoLevel? GetAnalysisIssue(TypeInstanceId instanceId)
            {
                AnalysisInfoLevel level;
                if (m_AnalysisIssues != null && m_AnalysisIssues.TryGetValue(instanceId, out level))
                {
                    return level;
                }
                return null;
            }

            /// <summary>
            /// Checks the cache first. On a miss, it reads only the type id through the accessor to
            /// test for a primitive or value type before loading the full instance, so
            /// reference-type ids return null without that load.
            /// </summary>
            public string GetValueString(TypeInstanceId instanceId)
            {
                string valueString;
                if (m_ValueStrings.TryGetValue(instanceId, out valueString))
                {
                    return valueString;
                }

                TypeInstanceAccessor accessor = m_ProfilerComparison.GetTypeInstanceAccessor(instanceId);
                ManagedType managedType = m_ProfilerComparison.PrimarySession.GetManagedType(accessor.TypeId);
                if (managedType.IsPrimitive || managedType.IsValueType)
                {
                    TypeInstance instance = m_ProfilerComparison.GetTypeInstance(instanceId);
                    return CreateValueString(instance);
                }
                return null;
            }

            /// <summary>
            /// Returns null for a null instance or a reference type. Otherwise the value is
            /// formatted on a single line, the details output is discarded, and the value is
            /// cached. The cache check above means Add receives an id not yet stored.
            /// </summary>
            internal string CreateValueString(TypeInstance instance)
            {
                if (instance != null)
                {
                    string valueString;
                    if (m_ValueStrings.TryGetValue(instance.InstanceId, out valueString))
                    {
                        return valueString;
                    }

                    ManagedType managedType = instance.ManagedType;
                    if (managedType.IsPrimitive || managedType.IsValueType)
                    {
                        string value, details;
                        InstanceValueFormatter.FormatValue(
                            m_ProfilerComparison,
                            m_NameProvider,
                            instance,
                            new ValueFormatOptions() { SingleLine = true },
                            out value,
                            out details);
                        m_ValueStrings.Add(instance.InstanceId, value);
                        return value;
                    }
                }
                return null;
            }
        }
    }
}
