/*
 * Presents one managed type as a combined instance set entry. Its namespace and nested type name
 * come from a NameProvider, computed in the constructor and again whenever UpdateName is called
 * with a provider.
 */
using System;
using System.Linq;

using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.RealTime.Memory;

namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    /// <summary>
    /// A collection of real-time types from mulitple sessions.
    /// </summary>
    internal sealed class CombinedRealTimeTypeEntry : CombinedRealTimeInstanceSetEntry
    {
        private ManagedType m_type;

        internal CombinedRealTimeTypeEntry(ManagedType type, bool isCollected, bool hasFullInstanceTracking,
            int row, NameProvider nameProvider)
            : base(isCollected)
        {
            m_type = type;

            UpdateName(nameProvider);
        }

        /// <summary>
        /// Both names depend on the provider passed in, so calling this with a different provider
        /// can change how the same type is displayed.
        /// </summary>
        protected internal override void UpdateName(NameProvider nameProvider)
        {
            NamespaceOrSystem = nameProvider.GetNamespace(m_type);
            TypeOrResourceName = nameProvider.GetNestedName(m_type);
        }


        public ManagedType Type
        {
            get { return m_type; }
        }



    }
}
