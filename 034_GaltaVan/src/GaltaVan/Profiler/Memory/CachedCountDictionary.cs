using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The sizes (instances and bytes) calculated so far for single instances of a comparison, e.g.
    /// their held or reachable sizes. Shared by the views of the comparison, so it is locked.
    /// </summary>
    public class CachedCountDictionary
    {
        private readonly Dictionary<TypeInstanceId, ExtendedSize> sizes = new Dictionary<TypeInstanceId, ExtendedSize>();

        public ExtendedSize this[TypeInstanceId instanceId]
        {
            get { lock (this.sizes) return this.sizes[instanceId]; }
            internal set { lock (this.sizes) this.sizes[instanceId] = value; }
        }

        public bool ContainsKey(TypeInstanceId instanceId)
        {
            lock (this.sizes)
                return this.sizes.ContainsKey(instanceId);
        }

        public bool TryGetValue(TypeInstanceId instanceId, out ExtendedSize size)
        {
            lock (this.sizes)
                return this.sizes.TryGetValue(instanceId, out size);
        }
    }
}
