/*
 * Wraps one compared instance set (a single managed type, a filter or a resource) as a display
 * row. The constructor resolves the three name columns once; every numeric column is computed on
 * each read from the wrapped component and the shared DataProvider. Most getters branch on the
 * runtime kind of the component. Resources can switch to associated-memory figures or return null,
 * type-only columns return null for other kinds, and allocation columns can be rescaled to a rate
 * or a ratio. The view flags, the snapshot interval, the analysis-issue cache and the dual-session
 * flag all live in one DataProvider that many entries can share.
 */
using System.Collections.Generic;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Profiler.Presenters;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Instances can only be built inside this assembly, because the constructor is internal and
    /// takes the internal DataProvider type.
    /// </summary>
    public class MergedInstanceSetEntry
    {
        /// <summary>
        /// The wrapped comparison data. It is set once in the constructor, and every count and size
        /// getter reads from it.
        /// </summary>
        private ComparedInstanceSetInfo component;
        private DataProvider dataProvider;
        /// <summary>
        /// The three name strings are fixed at construction. They stay null when the component is
        /// neither a ComparedSingleTypeInfo nor a ComparedResourceInfo, for example a filter.
        /// </summary>
        private string assemblyOrModule;
        private string namespaceOrSystem;
        private string typeOrResourceName;

        internal MergedInstanceSetEntry(
            ComparedInstanceSetInfo component, DataProvider dataProvider)
        {
            this.component = component;
            this.dataProvider = dataProvider;
            // The single-type case is tested first and resources second. A component matching
            // neither leaves all three names unset.
            var type = component as ComparedSingleTypeInfo;
            if (type != null)
            {
                // Namespace and nested type name come from the shared name provider, so all
                // entries that share one DataProvider format names the same way.
                namespaceOrSystem = dataProvider.nameProvider.GetNamespace(type.TypeInfo);
                typeOrResourceName = dataProvider.nameProvider.GetNestedName(type.TypeInfo);
                assemblyOrModule = PresentersCommon.GetAssemblyNameFromAssembly(type.TypeInfo.Assembly);
            }
            else if (component is ComparedResourceInfo resource)
            {
                // For resources, the namespace column holds the resource's system name and the
                // type column holds its resource name.
                namespaceOrSystem = resource.Resource.SystemName;
                typeOrResourceName = resource.Resource.ResourceName;
                // Module lookup runs only when a session exists. DataProvider sets session from
                // process?.Session, so a null process also means a null session, and the process
                // call is never reached in that case. Without a session, null is passed on as the
                // module list.
                UnmanagedModule[] mods = dataProvider.session != null ? dataProvider.process.GetResourceModules(resource.Resource) : null;
                assemblyOrModule = PresentersCommon.GetModuleStringFromModules(mods);
            }
        }

        public ComparedInstanceSetInfo InstanceSetInfo
        {
            get { return component; }
        }

        /// <summary>
        /// Each of the three typed views is a plain "as" cast, so at most one of them is non-null
        /// for a given entry.
        /// </summary>
        public ComparedSingleTypeInfo TypeInfo
        {
            get { return component as ComparedSingleTypeInfo; }
        }

        public ComparedFilterInfo FilterInfo
        {
            get { return component as ComparedFilterInfo; }
        }

        public ComparedResourceInfo ResourceInfo
        {
            get { return component as ComparedResourceInfo; }
        }

        /// <summary>
        /// Only a single type with a known module can report source. Filters, resources and types
        /// whose module is null all report false.
        /// </summary>
        public bool HasSource
        {
            get
            {
                var type = TypeInfo;
                if (type != null)
                {
                    if (type.TypeInfo.Module == null)
                        return false;
                    else
                        return type.TypeInfo.Module.HasSource;
                }
                return false;
            }
        }

        /// <summary>
        /// A single type counts as visible when it is externally visible itself, or failing that
        /// when its module has source. A missing module makes it invisible. Resources are always
        /// visible and filters never are.
        /// </summary>
        public bool IsExternallyVisible
        {
            get
            {
                var type = TypeInfo;
                if (type != null)
                {
                    if (type.TypeInfo.IsExternallyVisible)
                        return true;
                    else if (type.TypeInfo.Module == null)
                        return false;
                    else
                        return type.TypeInfo.Module.HasSource;
                }
                else
                    return IsResource;
            }
        }

        public bool IsResource
        {
            get
            {
                return this.component is ComparedResourceInfo;
            }
        }

        public bool IsFilter
        {
            get
            {
                return this.component is ComparedFilterInfo;
            }
        }

        /// <summary>
        /// Looks up the cached issues by the type's ManagedType key and returns their highest
        /// level. The result is null for non-type components and for types with no cache entry, so
        /// callers must handle null rather than a "no issue" level.
        /// </summary>
        public AnalysisInfoLevel? AnalysisIssue
        {
            get
            {
                var type = this.component as ComparedSingleTypeInfo;
                if (type != null)
                {
                    CachedAnalysisIssues issues;

                    if (dataProvider.m_cachedTypeIssues.TryGetValue(type.TypeInfo, out issues))
                        return issues.m_highestLevel;
                }

                return null;
            }
        }

        public string NamespaceOrSystem
        {
            get
            {
                return this.namespaceOrSystem;
            }
        }

        public string AssemblyOrModule
        {
            get
            {
                return this.assemblyOrModule;
            }
        }

        /// <summary>
        /// Unlike the name columns, the full name is read from the component on every call and
        /// works for every kind.
        /// </summary>
        public string FullName
        {
            get
            {
                return this.component.FullName;
            }
        }

        public string TypeOrResourceName
        {
            get
            {
                return this.typeOrResourceName;
            }
        }

        /// <summary>
        /// Associated figures are used only when both conditions hold: AssociateMemory is on and
        /// the component is a resource. Otherwise the component's own count is returned, whether it
        /// is a type, a filter or a resource.
        /// </summary>
        public int? LiveInstancesCount
        {
            get
            {
                var resource = this.component as ComparedResourceInfo;
                if (dataProvider.viewState.AssociateMemory && resource != null)
                {
                    return resource.AssociatedLiveInstancesCount;
                }
                else
                    return component.LiveInstancesCount;
            }
        }

        /// <summary>
        /// Uses the same resource and AssociateMemory switch as LiveInstancesCount.
        /// </summary>
        public int? NewLiveInstancesCount
        {
            get
            {
                var resource = this.component as ComparedResourceInfo;
                if (dataProvider.viewState.AssociateMemory && resource != null)
                {
                    return resource.AssociatedNewLiveInstancesCount;
                }
                else
                    return component.NewLiveInstancesCount;
            }
        }

        public int? RemovedLiveInstancesCount
        {
            get
            {
                var resource = this.component as ComparedResourceInfo;
                if (dataProvider.viewState.AssociateMemory && resource != null)
                {
                    return resource.AssociatedRemovedLiveInstancesCount;
                }
                else
                    return component.RemovedLiveInstancesCount;
            }
        }

        /// <summary>
        /// In dual-session mode resources return null before AssociateMemory is checked. Types and
        /// filters are not affected by the dual-session flag.
        /// </summary>
        public int? DeltaLiveInstancesCount
        {
            get
            {
                var resource = this.component as ComparedResourceInfo;
                if (resource != null)
                {
                    if (dataProvider.m_dualSessions)
                        return null;
                    if (dataProvider.viewState.AssociateMemory)
                        return resource.AssociatedDeltaLiveInstancesCount;
                }
                return component.DeltaLiveInstancesCount;
            }
        }

        /// <summary>
        /// Resources follow a three-way rule. With AssociateMemory on, the associated bytes are
        /// used. Otherwise a memory resource reports its own bytes, and any other resource gives
        /// null because it has no byte size. Non-resources always use the component's value.
        /// </summary>
        public long? LiveBytesCount
        {
            get
            {
                var resource = this.component as ComparedResourceInfo;
                if (resource != null)
                {
                    if (dataProvider.viewState.AssociateMemory)
                        return resource.AssociatedLiveBytesCount;
                    else if (resource.Resource.IsMemoryResource)
                        return resource.LiveBytesCount;
                    else
                        return null;
                }
                else
                {
                    return component.LiveBytesCount;
                }
            }
        }

        /// <summary>
        /// Uses the same three-way rule, but the component's figure here is NewBytesCount, not a
        /// "NewLiveBytes" member.
        /// </summary>
        public long? NewLiveBytesCount
        {
            get
            {
                var resource = this.component as ComparedResourceInfo;
                if (resource != null)
                {
                    if (dataProvider.viewState.AssociateMemory)
                        return resource.AssociatedNewLiveBytesCount;
                    else if (resource.Resource.IsMemoryResource)
                        return resource.NewBytesCount;
                    else
                        return null;
                }
                else
                {
                    return component.NewBytesCount;
                }
            }
        }

        /// <summary>
        /// Same rule, mapped onto RemovedBytesCount.
        /// </summary>
        public long? RemovedLiveBytesCount
        {
            get
            {
                var resource = this.component as ComparedResourceInfo;
                if (resource != null)
                {
                    if (dataProvider.viewState.AssociateMemory)
                        return resource.AssociatedRemovedLiveBytesCount;
                    else if (resource.Resource.IsMemoryResource)
                        return resource.RemovedBytesCount;
                    else
                        return null;
                }
                else
                {
                    return component.RemovedBytesCount;
                }
            }
        }

        /// <summary>
        /// Same three-way rule, applied to the largest size.
        /// </summary>
        public long? MaxSize
        {
            get
            {
                var resource = this.component as ComparedResourceInfo;
                if (resource != null)
                {
                    if (dataProvider.viewState.AssociateMemory)
                        return resource.AssociatedMaxSize;
                    else if (resource.Resource.IsMemoryResource)
                        return resource.MaxSize;
                    else
                        return null;
                }
                else
                {
                    return component.MaxSize;
                }
            }
        }

        /// <summary>
        /// Same three-way rule, applied to the smallest size.
        /// </summary>
        public long? MinSize
        {
            get
            {
                var resource = this.component as ComparedResourceInfo;
                if (resource != null)
                {
                    if (dataProvider.viewState.AssociateMemory)
                        return resource.AssociatedMinSize;
                    else if (resource.Resource.IsMemoryResource)
                        return resource.MinSize;
                    else
                        return null;
                }
                else
                {
                    return component.MinSize;
                }
            }
        }

        /// <summary>
        /// Combines both resource rules. The dual-session check comes first, so a dual-session
        /// resource returns null even when AssociateMemory is on. Only then is the three-way memory
        /// rule applied.
        /// </summary>
        public long? DeltaLiveBytesCount
        {
            get
            {
                var resource = this.component as ComparedResourceInfo;
                if (resource != null)
                {
                    if (dataProvider.m_dualSessions)
                        return null;
                    if (dataProvider.viewState.AssociateMemory)
                        return resource.AssociatedDeltaLiveBytesCount;
                    else if (resource.Resource.IsMemoryResource)
                        return resource.DeltaLiveBytesCount;
                    else
                        return null;
                }
                else
                {
                    return component.DeltaLiveBytesCount;
                }
            }
        }

        /// <summary>
        /// The raw count is chosen by the same switch as the live counts. With ShowPerSec on it is
        /// then divided by the snapshot interval: 500 allocations over an interval of 10 gives 50.
        /// A null count stays null through the lifted division. Because this is double division, a
        /// zero interval gives infinity for a positive count and NaN for zero.
        /// </summary>
        public double? AllocatedInstancesCount
        {
            get
            {
                var resource = this.component as ComparedResourceInfo;
                double? count;
                if (dataProvider.viewState.AssociateMemory && resource != null)
                {
                    count = resource.AssociatedAllocatedInstancesCount;
                }
                else
                    count = component.AllocatedInstancesCount;

                if (dataProvider.viewState.ShowPerSec)
                {
                    // This rescaling applies to every kind of component, including the associated
                    // figures of resources.
                    count /= dataProvider.timeBetweenSnapShots;
                }

                return count;
            }
        }

        /// <summary>
        /// The count starts as null, and the three-way resource rule may leave it null. The
        /// per-second division runs afterwards and keeps null as null.
        /// </summary>
        public double? AllocatedBytesCount
        {
            get
            {
                var resource = this.component as ComparedResourceInfo;
                double? count = null;
                if (resource != null)
                {
                    if (dataProvider.viewState.AssociateMemory)
                        count = resource.AssociatedAllocatedBytesCount;
                    else if (resource.Resource.IsMemoryResource)
                        count = resource.AllocatedBytesCount;
                    else
                        count = null;
                }
                else
                {
                    count = component.AllocatedBytesCount;
                }

                if (dataProvider.viewState.ShowPerSec)
                {
                    count /= dataProvider.timeBetweenSnapShots;
                }

                return count;
            }
        }

        /// <summary>
        /// The disposal, finalization, leak, unreachable, peak and collected columns all apply only
        /// when the component is a ComparedTypeInfo. Every other kind returns null, and
        /// AssociateMemory has no effect on them.
        /// </summary>
        public int? DisposedInstancesCount
        {
            get
            {

                var type = this.component as ComparedTypeInfo;
                if (type != null)
                {
                    return type.DisposedInstancesCount;
                }
                else
                    return null;
            }
        }

        public int? NewDisposedInstancesCount
        {
            get
            {
                var type = this.component as ComparedTypeInfo;
                if (type != null)
                {
                    return type.NewDisposedInstancesCount;
                }
                else
                    return null;
            }
        }

        public int? RemovedDisposedInstancesCount
        {
            get
            {
                var type = this.component as ComparedTypeInfo;
                if (type != null)
                {
                    return type.RemovedDisposedInstancesCount;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Reads the precomputed delta straight from the type. Unlike the resource deltas, it is
        /// not affected by the dual-session flag.
        /// </summary>
        public int? DeltaDisposedInstancesCount
        {
            get
            {

                var type = this.component as ComparedTypeInfo;
                if (type != null)
                {
                    return type.DeltaDisposedInstancesCount;
                }
                else
                    return null;
            }
        }

        public int? UndisposedInstancesCount
        {
            get
            {

                var type = this.component as ComparedTypeInfo;
                if (type != null)
                {
                    return type.UndisposedInstancesCount;
                }
                else
                    return null;
            }
        }

        public int? DeltaUndisposedInstancesCount
        {
            get
            {

                var type = this.component as ComparedTypeInfo;
                if (type != null)
                {
                    return type.DeltaUndisposedInstancesCount;
                }
                else
                    return null;
            }
        }

        public int? FinalizedInstancesCount
        {
            get
            {
                var type = this.component as ComparedTypeInfo;
                if (type != null)
                {
                    return type.FinalizedInstancesCount;
                }
                else
                    return null;
            }
        }

        public int? DeltaFinalizedInstancesCount
        {
            get
            {
                var type = this.component as ComparedTypeInfo;
                if (type != null)
                {
                    return type.DeltaFinalizedInstancesCount;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Uses the same ComparedTypeInfo-only rule as the disposal columns.
        /// </summary>
        public int? MemoryLeakInstancesCount
        {
            get
            {
                var type = this.component as ComparedTypeInfo;
                if (type != null)
                {
                    return type.MemoryLeakInstancesCount;
                }
                else
                    return null;
            }
        }

        public int? DeltaMemoryLeakInstancesCount
        {
            get
            {
                var type = this.component as ComparedTypeInfo;
                if (type != null)
                {
                    return type.DeltaMemoryLeakInstancesCount;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// ShowUtilPercent takes precedence over ShowPerSec, so at most one rescaling is applied.
        /// In utilisation mode the result is a fraction, not multiplied by 100: 30 gen-0
        /// allocations out of 120 allocated instances gives 0.25. A zero allocated count or a null
        /// generation count returns null instead of dividing.
        /// </summary>
        public double? Gen0AllocsCount
        {
            get
            {
                {
                    var type = this.component as ComparedTypeInfo;
                    if (type != null)
                    {
                        double? count = type.Gen0AllocsCount;
                        if (dataProvider.viewState.ShowUtilPercent)
                        {
                            // This guard is what prevents a division by zero in ratio mode.
                            if (type.AllocatedInstancesCount == 0 || count == null)
                                return null;

                            count = count / (double?)type.AllocatedInstancesCount;
                        }
                        else if (dataProvider.viewState.ShowPerSec)
                        {
                            count /= dataProvider.timeBetweenSnapShots;
                        }
                        return count;
                    }
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Uses the same ratio-or-rate scheme as Gen0AllocsCount, applied to generation-1
        /// allocations.
        /// </summary>
        public double? Gen1AllocsCount
        {
            get
            {
                {
                    var type = this.component as ComparedTypeInfo;
                    if (type != null)
                    {
                        double? count = type.Gen1AllocsCount;
                        if (dataProvider.viewState.ShowUtilPercent)
                        {
                            if (type.AllocatedInstancesCount == 0 || count == null)
                                return null;

                            count = count / (double?)type.AllocatedInstancesCount;
                        }
                        else if (dataProvider.viewState.ShowPerSec)
                        {
                            count /= dataProvider.timeBetweenSnapShots;
                        }
                        return count;
                    }
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Uses the same ratio-or-rate scheme as Gen0AllocsCount, applied to generation-2
        /// allocations.
        /// </summary>
        public double? Gen2AllocsCount
        {
            get
            {
                {
                    var type = this.component as ComparedTypeInfo;
                    if (type != null)
                    {
                        double? count = type.Gen2AllocsCount;
                        if (dataProvider.viewState.ShowUtilPercent)
                        {
                            if (type.AllocatedInstancesCount == 0 || count == null)
                                return null;

                            count = count / (double?)type.AllocatedInstancesCount;
                        }
                        else if (dataProvider.viewState.ShowPerSec)
                        {
                            count /= dataProvider.timeBetweenSnapShots;
                        }
                        return count;
                    }
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Uses the same ratio-or-rate scheme, applied to large allocations. The denominator is
        /// still the type's total allocated instance count.
        /// </summary>
        public double? LargeAllocsCount
        {
            get
            {
                {
                    var type = this.component as ComparedTypeInfo;
                    if (type != null)
                    {
                        double? count = type.LargeAllocsCount;
                        if (dataProvider.viewState.ShowUtilPercent)
                        {
                            if (type.AllocatedInstancesCount == 0 || count == null)
                                return null;

                            count = count / (double?)type.AllocatedInstancesCount;
                        }
                        else if (dataProvider.viewState.ShowPerSec)
                        {
                            count /= dataProvider.timeBetweenSnapShots;
                        }
                        return count;
                    }
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// The unreachable, peak and collected columns pass values through with no ShowPerSec or
        /// ShowUtilPercent rescaling.
        /// </summary>
        public int? UnreachableInstancesCount
        {
            get
            {
                var type = this.component as ComparedTypeInfo;
                if (type != null)
                {
                    return type.UnreachableInstancesCount;
                }
                else
                    return null;
            }
        }

        public long? UnreachableBytesCount
        {
            get
            {
                var type = this.component as ComparedTypeInfo;
                if (type != null)
                {
                    return type.UnreachableBytesCount;
                }
                else
                    return null;
            }
        }

        public int? PeakInstancesCount
        {
            get
            {
                var type = this.component as ComparedTypeInfo;
                if (type != null)
                {
                    return type.PeakInstancesCount;
                }
                else
                    return null;
            }
        }

        public long? PeakBytesCount
        {
            get
            {
                var type = this.component as ComparedTypeInfo;
                if (type != null)
                {
                    return type.PeakBytesCount;
                }
                else
                    return null;
            }
        }

        public int? CollectedInstancesCount
        {
            get
            {
                var type = this.component as ComparedTypeInfo;
                if (type != null)
                {
                    return type.CollectedInstancesCount;
                }
                else
                    return null;
            }
        }

        public long? CollectedBytesCount
        {
            get
            {
                var type = this.component as ComparedTypeInfo;
                if (type != null)
                {
                    return type.CollectedBytesCount;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Types are tried first and filters second, through a null-conditional cast. Resources,
        /// and anything else, get null.
        /// </summary>
        public int? HeldInstancesCount
        {
            get
            {

                var type = this.component as ComparedTypeInfo;
                if (type != null)
                {
                    return type.HeldInstancesCount;
                }
                else
                    return (this.component as ComparedFilterInfo)?.HeldInstancesCount;
            }
        }

        /// <summary>
        /// Uses the same type-then-filter fallback as HeldInstancesCount.
        /// </summary>
        public long? HeldBytesCount
        {
            get
            {

                var type = this.component as ComparedTypeInfo;
                if (type != null)
                {
                    return type.HeldBytesCount;
                }
                else
                    return (this.component as ComparedFilterInfo)?.HeldBytesCount;
            }
        }

        /// <summary>
        /// Shared context for a set of entries. All its fields are readonly and fixed at
        /// construction. Entries read the view flags on every getter call instead of copying them.
        /// </summary>
        internal class DataProvider
        {
            /// <summary>
            /// Source of the AssociateMemory, ShowPerSec and ShowUtilPercent flags that the getters
            /// test.
            /// </summary>
            internal readonly ProfilerPresenterSettings viewState;
            internal readonly NameProvider nameProvider;
            internal readonly ProfilerSession session;
            internal readonly ProfiledProcess process;
            /// <summary>
            /// Divisor used by every per-second column. It is stored as given, without validation.
            /// </summary>
            internal readonly double timeBetweenSnapShots;
            /// <summary>
            /// Starts empty and is keyed by ManagedType. AnalysisIssue only reads from it.
            /// </summary>
            internal readonly Dictionary<ManagedType, CachedAnalysisIssues> m_cachedTypeIssues = new Dictionary<ManagedType, CachedAnalysisIssues>();
            /// <summary>
            /// When true, the resource delta columns return null.
            /// </summary>
            internal readonly bool m_dualSessions;

            internal DataProvider(ProfilerPresenterSettings settings, NameProvider nameProvider, ProfiledProcess process, double timeBetweenSnapShots, bool dualSessions)
            {
                this.viewState = settings;
                this.nameProvider = nameProvider;
                // Derived rather than passed in, so session and process stay consistent, and a
                // null process gives a null session.
                this.session = process?.Session;
                this.process = process;
                this.timeBetweenSnapShots = timeBetweenSnapShots;
                this.m_dualSessions = dualSessions;
            }
        }
    }
}
