/*
 * Holds running counts for one unmanaged resource, tied to a resource id and an app-domain thread
 * id, with separate totals for all instances and for associated instances. The Add methods only
 * increment. The overloads without a size raise a count but not its byte total, so TotalSize and
 * AssociatedSize can cover fewer instances than their counts.
 */
using System;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory;


namespace GaltaVan.Profiler.Memory.ResourceTracker
{
    internal class OldResourceInfo
    {
        private readonly UnmanagedResource m_resource;
        private readonly uint resourceId;
        private readonly uint m_appDomainThreadId;

        /// <summary>
        /// These counters change only through the Add methods below, and nothing in this class
        /// decrements them.
        /// </summary>
        int nInstances;
        int nAssociatedInstances;
        long totalSize;
        long associatedSize;
        
        internal OldResourceInfo(uint resourceId, UnmanagedResource resource, uint appDomainThreadId)
        {
            this.m_resource = resource;
            this.resourceId = resourceId;
            this.m_appDomainThreadId = appDomainThreadId;
        }
        #region Public Properties

        internal UnmanagedResource Resource
        {
            get
            {
                return this.m_resource;
            }
        }

        public uint ResourceId
        {
            get
            {
                return this.resourceId;
            }
        }

        internal uint AppDomainThreadId
        {
            get
            {
                return this.m_appDomainThreadId;
            }
        }

        public int InstancesCount
        {
            get
            {
                return this.nInstances;
            }
        }

        public long TotalSize
        {
            get
            {
                return this.totalSize;
            }
        }


        public int AssociatedLiveInstancesCount
        {
            get
            {
                return this.nAssociatedInstances;
            }
        }

        public long AssociatedSize
        {
            get
            {
                return this.associatedSize;
            }
        }

        #endregion Public Properties

        /// <summary>
        /// Counts one instance without a size, leaving totalSize unchanged.
        /// </summary>
        internal void AddInstance()
        {
            this.nInstances++;
        }

        internal void AddInstance(long size)
        {
            this.nInstances++;
            this.totalSize += size;
        }

        /// <summary>
        /// Counts one associated instance without a size, leaving associatedSize unchanged.
        /// </summary>
        internal void AddAssociatedInstance()
        {
            this.nAssociatedInstances++;
        }


        internal void AddAssociatedInstance(long size)
        {
            this.nAssociatedInstances++;
            this.associatedSize += size;
        }


    }
}
