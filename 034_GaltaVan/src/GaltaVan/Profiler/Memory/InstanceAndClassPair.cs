using System;

using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// An instance and its type, e.g. an instance named by a failed memory leak assertion.
    /// </summary>
    public struct InstanceAndClassPair
    {
        public InstanceAndClassPair(TypeInstanceId instanceId, ManagedType type)
        {
            this.InstanceId = instanceId;
            this.Type = type;
        }

        public TypeInstanceId InstanceId { get; }

        public ManagedType Type { get; }
    }
}
