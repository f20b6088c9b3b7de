/*
 * Turns one compared call-stack entry into display values for a details row. Each property reads
 * the wrapped call stack and reshapes the value according to the shared view settings. The entry
 * is treated as either a type call stack or a resource call stack. Statistics that only type call
 * stacks carry return null for resources. Byte counts for non-memory resources are hidden unless
 * memory association is on. Allocation figures appear as raw counts or as rates over the snapshot
 * interval, and generation counts can instead appear as a fraction of all allocations.
 */
#region Using Directives

using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Presenters;
using GaltaVan.Profiler.Memory.ResourceTracker;

#endregion

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class CallStackDetailsItem
    {
        /// <summary>
        /// Nothing is cached. Every getter reads the current settings, so toggling rate, percentage
        /// or memory-association display changes the results on the next read.
        /// </summary>
        private MethodsViewItemSettings settings;

        private ComparedInstanceSetCallStack item;

        internal CallStackDetailsItem( ComparedInstanceSetCallStack item, MethodsViewItemSettings settings)
        {
            this.item = item;
            this.settings = settings;


        }

        public ComparedInstanceSetCallStack CallStack
        {
            get { return this.item; }
        }

        public bool IsResource
        {
            get { return this.item is ComparedResourceCallStack; }
        }

        public string NamespaceOrSystem
        {
            get
            {
                // Any item that is not a type call stack is cast to a resource call stack, and the
                // cast throws for any other kind. TypeOrResourceName relies on the same
                // assumption.
                if (this.item is ComparedTypeCallStack typeCallStack)
                {
                    return this.settings.NameProvider.GetNamespace(typeCallStack.Type);
                }
                else
                {
                    return ((ComparedResourceCallStack)this.item).Resource.SystemName;
                }
            }
        }

        public string TypeOrResourceName
        {
            get
            {
                if (this.item is ComparedTypeCallStack typeCallStack)
                {
                    return this.settings.NameProvider.GetNestedName(typeCallStack.Type);
                }
                else
                {
                    return ((ComparedResourceCallStack)this.item).Resource.ResourceName;
                }
            }
        }

        public int? LiveInstancesCount => this.item.LiveInstancesCount;

        public int? NewLiveInstancesCount => this.item.NewLiveInstancesCount;

        /// <summary>
        /// Bytes are returned for type call stacks, for memory resources, or when AssociateMemory
        /// is on. A non-memory resource with AssociateMemory off yields null even when its
        /// underlying count is set. NewLiveBytesCount below applies the same test.
        /// </summary>
        public long? LiveBytesCount =>
            (!(item is ComparedResourceCallStack resourceCallStack) || resourceCallStack.Resource.IsMemoryResource || settings.AssociateMemory)
                ? this.item.LiveBytesCount
                : (long?)null;

        public long? NewLiveBytesCount =>
            (!(item is ComparedResourceCallStack resourceCallStack) || resourceCallStack.Resource.IsMemoryResource || settings.AssociateMemory)
                ? this.item.NewLiveBytesCount
                : (long?) null;

        public double? AllocatedInstancesCount
        {
            get
            {
                double? count = this.item.AllocatedInstancesCount;
                if (this.settings.ShowPerSec)
                {
                    // The lifted division keeps null as null. For example, 500 allocations with an
                    // interval of 10 gives 50.
                    count = count / this.settings.TimeBetweenSnapshots;
                }

                return count;
            }
        }

        public double? AllocatedBytesCount
        {
            get
            {
                double? count = null;
                // The byte test runs before the rate division, so a hidden value stays null
                // instead of being divided.
                if(!(item is ComparedResourceCallStack resourceCallStack) || resourceCallStack.Resource.IsMemoryResource || settings.AssociateMemory)
                    count = this.item.AllocatedBytesCount;
                if (this.settings.ShowPerSec)
                {
                    count = count / this.settings.TimeBetweenSnapshots;
                }

                return count;
            }
        }

        /// <summary>
        /// Disposal, leak, unreachable, peak and collected statistics exist only on type call
        /// stacks, so resource items get null.
        /// </summary>
        public int? DisposedInstancesCount
        {
            get
            {
                if (!(this.item is ComparedTypeCallStack typeCallStack))
                    return null;

                return typeCallStack.DisposedInstancesCount;
            }
        }

        public int? DeltaUndisposedInstancesCount
        {
            get
            {
                if (!(this.item is ComparedTypeCallStack typeCallStack))
                    return null;

                return typeCallStack.DeltaUndisposedInstancesCount;
            }
        }


        public int? MemoryLeakInstancesCount
        {
            get
            {
                if (!(this.item is ComparedTypeCallStack typeCallStack))
                    return null;

                return typeCallStack.MemoryLeakInstancesCount;
            }
        }

        /// <summary>
        /// Generation and large-object counts are read only from type call stacks. Each is then
        /// shaped by GetGenAllocsCount.
        /// </summary>
        public double? Gen0AllocsCount => this.item is ComparedTypeCallStack cci ? this.GetGenAllocsCount( cci, cci.Gen0AllocsCount ) : (double?) null;

        public double? Gen1AllocsCount => this.item is ComparedTypeCallStack cci ? this.GetGenAllocsCount(cci, cci.Gen1AllocsCount) : (double?)null;

        public double? Gen2AllocsCount => this.item is ComparedTypeCallStack cci ? this.GetGenAllocsCount(cci, cci.Gen2AllocsCount) : (double?)null;

        public double? LargeAllocsCount => this.item is ComparedTypeCallStack cci ? this.GetGenAllocsCount(cci, cci.LargeAllocsCount) : (double?)null;


        public int? UnreachableInstancesCount
        {
            get
            {
                if (!(this.item is ComparedTypeCallStack typeCallStack))
                    return null;

                return typeCallStack.UnreachableInstancesCount;
            }
        }

        public long? UnreachableBytesCount
        {
            get
            {
                if (!(this.item is ComparedTypeCallStack typeCallStack))
                    return null;

                return typeCallStack.UnreachableBytesCount;
            }
        }

        public int? PeakInstancesCount
        {
            get
            {
                if (!(this.item is ComparedTypeCallStack typeCallStack))
                    return null;

                return typeCallStack.PeakInstancesCount;
            }
        }

        public long? PeakBytesCount
        {
            get
            {
                if (!(this.item is ComparedTypeCallStack typeCallStack))
                    return null;

                return typeCallStack.PeakBytesCount;
            }
        }

        public int? CollectedInstancesCount
        {
            get
            {
                if (!(this.item is ComparedTypeCallStack typeCallStack))
                    return null;

                return typeCallStack.CollectedInstancesCount;
            }
        }

        public long? CollectedBytesCount
        {
            get
            {
                if (!(this.item is ComparedTypeCallStack typeCallStack))
                    return null;

                return typeCallStack.CollectedBytesCount;
            }
        }

        private double? GetGenAllocsCount( ComparedTypeCallStack cci, int? count)
        {
            // Percentage mode takes precedence over rate mode when both settings are on.
            if (this.settings.ShowUtilPercent)
            {
                // A null total compares unequal to zero, so it enters this branch and yields null.
                // A total of exactly zero skips the branch and falls through to the raw count. For
                // example, 30 of 120 allocations gives 0.25, a fraction not scaled by 100.
                if (cci.AllocatedInstancesCount != 0)
                {
                    if (count == null || cci.AllocatedInstancesCount == null)
                        return null;
                    else
                        return (double) count.Value / cci.AllocatedInstancesCount;
                }
            }
            else if (this.settings.ShowPerSec)
            {
                double? value = count == null ? (double?)null : count.Value;
                double timespan = this.settings.TimeBetweenSnapshots;

                // For example, 200 allocations over an interval of 4 gives 50.
                if (value == null)
                    return null;
                else
                    return value.Value / timespan;
            }

            // Reached in plain mode, and in percentage mode when the total allocation count is
            // zero.
            if (count == null)
                return null;
            else
                return (double) count.Value;
        }
    }
}
