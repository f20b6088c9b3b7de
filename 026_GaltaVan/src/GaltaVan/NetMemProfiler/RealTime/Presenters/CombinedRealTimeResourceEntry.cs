/*
 * Presents one unmanaged resource as a combined instance set entry. It marks itself as a resource
 * and shows the resource's system name and resource name in the namespace and type name
 * properties.
 */
using System.Linq;

using GaltaVan.Metadata;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    /// <summary>
    /// A collection of real-time resources from mulitple sessions.
    /// </summary>
    internal sealed class CombinedRealTimeResourceEntry : CombinedRealTimeInstanceSetEntry
    {
        private UnmanagedResource m_resource;

        internal CombinedRealTimeResourceEntry(UnmanagedResource resource,
            bool isCollected)
            : base(isCollected)
        {
            m_resource = resource;
            this.IsResource = true;
            NamespaceOrSystem = m_resource.SystemName;
            TypeOrResourceName = m_resource.ResourceName;
        }

        public UnmanagedResource Resource
        {
            get { return m_resource; }
        }

        /// <summary>
        /// Reads both names again from the same resource object, refreshing them after construction
        /// without needing a name provider.
        /// </summary>
        internal void UpdateName()
        {
            NamespaceOrSystem = m_resource.SystemName;
            TypeOrResourceName = m_resource.ResourceName;
        }
    }
}
