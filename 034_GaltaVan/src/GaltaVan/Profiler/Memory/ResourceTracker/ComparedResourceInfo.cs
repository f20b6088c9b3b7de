/*
 * Accumulates, for one unmanaged resource, the counts and optional byte sizes of its associated
 * instances across two snapshots. These cover live totals, new and removed instances, their net
 * delta, minimum and maximum size, and allocations. AddInstance and AddResourceInstances raise the
 * counts, while RemoveResourceInstances records removals and lowers the delta. The base class
 * keeps its own resource totals through the calls forwarded to it. The size getters return null
 * unless the resource has sizes and the info flags include the matching bit.
 */
using System;

using GaltaVan.Metadata.Native;

namespace GaltaVan.Profiler.Memory.ResourceTracker
{
    /// <summary>
    /// Contains information about two snapshots of the same resource.
    /// </summary>
    public class ComparedResourceInfo : ComparedInstanceSetInfo
    {
        private readonly UnmanagedResource m_resource;

        /// <summary>
        /// Starts from the resource's IsMemoryResource value. It becomes true once a sized instance
        /// or a positive allocation size is added, and nothing here sets it back to false.
        /// </summary>
        private bool m_hasSize;

        private int nAssociatedInstances;

        private long associatedSize;
        private long associatedNewLiveSize;
        private long associatedRemovedLiveSize;
        private long associatedMaxSize;
        private long associatedMinSize;
        private int allocatedInstances;
        private int deltaAssociatedInstances;
        private long allocatedSize;
        private long associatedDeltaSize;
        private int deltaAssociatedNewInstances;
        private int deltaAssociatedRemovedInstances;

        internal ComparedResourceInfo(UnmanagedResource resource, ComparedDataFlag flags)
            : base(resource.SystemName + "-" + resource.ResourceName, flags)
        {
            this.m_resource = resource;
            this.m_hasSize = resource.IsMemoryResource;
        }

        #region Public Properties

        public UnmanagedResource Resource
        {
            get
            {
                return this.m_resource;
            }
        }

        public int AssociatedLiveInstancesCount
        {
            get
            {
                return this.nAssociatedInstances;
            }
        }

        public Int32 AssociatedNewLiveInstancesCount
        {
            get
            {
                return this.deltaAssociatedNewInstances;
            }
        }

        public Int32 AssociatedRemovedLiveInstancesCount
        {
            get
            {
                return this.deltaAssociatedRemovedInstances;
            }
        }

        /// <summary>
        /// Net change in instances: each new instance adds one, and RemoveResourceInstances
        /// subtracts the removed count. For example, 3 new and 1 removed gives 2.
        /// </summary>
        public Int32 AssociatedDeltaLiveInstancesCount
        {
            get
            {
                return this.deltaAssociatedInstances;
            }
        }

        /// <summary>
        /// Returns null rather than zero when sizes are unavailable, so a missing total can be told
        /// apart from an empty one.
        /// </summary>
        public Nullable<Int64> AssociatedLiveBytesCount
        {
            get
            {
                if (!this.m_hasSize || (InfoFlags & ComparedDataFlag.LiveBytes) == 0)
                    return null;
                return this.associatedSize;
            }
        }

        public Nullable<Int64> AssociatedNewLiveBytesCount
        {
            get
            {
                if (!this.m_hasSize || (InfoFlags & ComparedDataFlag.NewLiveBytes) == 0)
                    return null;
                return this.associatedNewLiveSize;
            }
        }

        public Nullable<Int64> AssociatedRemovedLiveBytesCount
        {
            get
            {
                if (!this.m_hasSize || (InfoFlags & ComparedDataFlag.RemovedLiveBytes) == 0)
                    return null;
                return this.associatedRemovedLiveSize;
            }
        }

        public Nullable<Int64> AssociatedMaxSize
        {
            get
            {
                if (!this.m_hasSize || (InfoFlags & ComparedDataFlag.MaxSize) == 0)
                    return null;
                return this.associatedMaxSize;
            }
        }

        public Nullable<Int64> AssociatedMinSize
        {
            get
            {
                if (!this.m_hasSize || (InfoFlags & ComparedDataFlag.MinSize) == 0)
                    return null;
                return this.associatedMinSize;
            }
        }

        public Nullable<Int64> AssociatedDeltaLiveBytesCount
        {
            get
            {
                if (!this.m_hasSize || (InfoFlags & ComparedDataFlag.DeltaLiveBytes) == 0)
                    return null;
                return this.associatedDeltaSize;
            }
        }

        /// <summary>
        /// Gets the number of instances allocated between the two snapshots.
        /// </summary>
        public Int32 AssociatedAllocatedInstancesCount
        {
            get
            {
                return this.allocatedInstances;
            }
        }

        /// <summary>
        /// Gets the total size of the instances allocated between the two snapshots.
        /// </summary>
        public Int64 AssociatedAllocatedBytesCount
        {
            get
            {
                return this.allocatedSize;
            }
        }

        public bool HasAssociatedSize
        {
            get
            {
                return this.m_hasSize;
            }
        }

        #endregion Public Properties

        /// <summary>
        /// Forwards the resource counts and allocations to the base class and keeps its own copy of
        /// the allocation totals for the getters above. A positive allocatedSize turns sizes on
        /// even for a resource that is not a memory resource.
        /// </summary>
        internal void AddResourceInstances(int nInstances, long instancesSize, int nAllocatedInstances, long allocatedSize)
        {
            this.AddResourceInstances(nInstances, instancesSize);
            this.AddAllocatedInstances(nAllocatedInstances, allocatedSize);
            this.allocatedInstances += nAllocatedInstances;
            this.allocatedSize += allocatedSize;

            if (allocatedSize > 0)
                this.m_hasSize = true;
        }

        internal void AddInstance(bool isNew, long size)
        {
            this.nAssociatedInstances++;
            this.associatedSize += size;

            // Minimum and maximum both start at zero, so the first instance seeds the minimum. For
            // example, sizes 100, 40 and 70 end with a maximum of 100 and a minimum of 40.
            if (size > this.associatedMaxSize)
                this.associatedMaxSize = size;
            if (this.nAssociatedInstances == 1 || size < this.associatedMinSize)
                this.associatedMinSize = size;

            // A new instance counts in both the new totals and the net delta; an instance that is
            // not new adds only to the live totals.
            if (isNew)
            {
                this.deltaAssociatedNewInstances++;
                this.associatedNewLiveSize += size;

                this.deltaAssociatedInstances++;
                this.associatedDeltaSize += size;
            }

            this.m_hasSize = true;

            this.ValidateFlags();
        }


        /// <summary>
        /// This sizeless overload changes counts only: no size, minimum, maximum or m_hasSize value
        /// moves. Sized totals therefore cover just the instances added with a size.
        /// </summary>
        internal void AddInstance(bool isNew)
        {
            this.nAssociatedInstances++;

            if (isNew)
            {
                this.deltaAssociatedNewInstances++;
                this.deltaAssociatedInstances++;
            }
            this.ValidateFlags();
        }

        /// <summary>
        /// Removed counts and bytes are kept separately, and nAssociatedInstances and
        /// associatedSize are not lowered here.
        /// </summary>
        internal void RemoveResourceInstances(int nInstances, long instancesSize, int nRemovedInstances, long removedSize)
        {
            this.RemoveResourceInstances(nInstances, instancesSize);
            this.deltaAssociatedRemovedInstances += nRemovedInstances;
            this.associatedRemovedLiveSize += removedSize;

            // Decrease to full value of removed instances.
            this.deltaAssociatedInstances -= nRemovedInstances;
            this.associatedDeltaSize -= removedSize;
        }
    }
}
