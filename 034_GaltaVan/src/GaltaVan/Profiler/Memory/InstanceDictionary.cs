using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Maps the instances of a comparison to values; created by the comparison, sized for its
    /// instances.
    /// </summary>
    public class InstanceDictionary<TValue> : Dictionary<TypeInstanceId, TValue>
    {
        internal InstanceDictionary()
        {
        }

        internal InstanceDictionary(int capacity)
            : base(capacity)
        {
        }
    }
}
