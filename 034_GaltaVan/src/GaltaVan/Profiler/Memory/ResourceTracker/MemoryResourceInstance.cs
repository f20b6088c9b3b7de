using GaltaVan.Metadata.Native;

namespace GaltaVan.Profiler.Memory.ResourceTracker
{
    /// <summary>
    /// An instance of a memory resource (a block of native memory). A block allocated inside
    /// another memory instance (e.g. a heap block in a heap segment) is nested memory: its bytes
    /// are counted already by the instance it is nested in.
    /// </summary>
    public class MemoryResourceInstance : ResourceInstanceBase
    {
        private readonly bool isNestedMemory;

        internal MemoryResourceInstance(ResourceInstanceId instanceId, UnmanagedResource resource, ulong unmanagedInstanceId,
            long size, CallStack callStack, ResourceInstanceId outerInstanceId, bool isNestedMemory)
            : base(instanceId, resource, unmanagedInstanceId, size, callStack, outerInstanceId)
        {
            this.isNestedMemory = isNestedMemory;
        }

        public bool IsNestedMemory
        {
            get { return this.isNestedMemory; }
        }
    }
}
