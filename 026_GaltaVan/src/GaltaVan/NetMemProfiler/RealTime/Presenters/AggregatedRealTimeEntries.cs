/*
 * Wraps either a managed type or an unmanaged resource as an aggregated real-time entry, and fills
 * the two display strings that the shared base class holds, NamespaceOrSystem and
 * TypeOrResourceName. The type entry gets both strings from a NameProvider. Its constructor calls
 * UpdateName, and the same override can run again later with a different provider. The resource
 * entry copies both strings from the resource itself and marks itself with IsResource.
 */
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using System;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    internal class AggregatedRealTimeTypeEntry : AggregatedRealTimeInstanceSetEntry
    {
        ManagedType m_type;

        internal AggregatedRealTimeTypeEntry(ManagedType type, bool isCollected, bool hasFullInstanceTracking, int row, NameProvider nameProvider) :
            base(isCollected)
        {
            // Must be assigned before UpdateName runs, because UpdateName reads m_type to build
            // both names.
            m_type = type;
            UpdateName(nameProvider);
        }

        protected internal override void UpdateName(NameProvider nameProvider)
        {
            this.NamespaceOrSystem = nameProvider.GetNamespace(m_type);
            this.TypeOrResourceName = nameProvider.GetNestedName(m_type);
        }

        public ManagedType Type
        {
            get
            {
                return m_type;
            }
        }
    }

    internal class AggregatedRealTimeResourceEntry : AggregatedRealTimeInstanceSetEntry
    {
        UnmanagedResource m_resource;

        internal AggregatedRealTimeResourceEntry(UnmanagedResource resource, bool isCollected) :
            base(isCollected)
        {
            m_resource = resource;

            this.IsResource = true;
            this.NamespaceOrSystem = m_resource.SystemName;
            this.TypeOrResourceName = m_resource.ResourceName;
        }

        public UnmanagedResource Resource
        {
            get { return m_resource; }
        }

        /// <summary>
        /// Repeats the constructor's copy of both names from the resource, so later changes to the
        /// resource's names can be picked up.
        /// </summary>
        internal void UpdateName()
        {
            this.NamespaceOrSystem = m_resource.SystemName;
            this.TypeOrResourceName = m_resource.ResourceName;
        }
    }
}
