/*
 * Read-only record of one tracked resource instance: whether it is new, its creation call context,
 * its instance id, a wrapped-by count, a 64-bit identifier, its size, and whether it is associated
 * memory. Every value is set once by the internal constructor and is then exposed only through
 * getters, so only code in this assembly can create entries.
 */
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public sealed class ResourceInstanceEntry
    {
        /// <summary>
        /// These fields are not marked readonly, but no member writes to them after construction.
        /// </summary>
        private bool isNew;
        private CallContext creationContext;
        private ResourceInstanceId instanceNo;
        private int wrappedByCount;
        private ulong identifier;
        private long size;
        private bool isAssociatedMemory;

        /// <summary>
        /// The arguments are stored exactly as given, with no validation. Size is a signed long,
        /// and nothing rejects a negative value.
        /// </summary>
        internal ResourceInstanceEntry(bool isNew, CallContext creationContext, ResourceInstanceId instanceNo, int wrappedByCount, ulong identifier, long size, bool isAssociatedMemory)
        {
            this.isNew = isNew;
            this.creationContext = creationContext;
            this.instanceNo = instanceNo;
            this.wrappedByCount = wrappedByCount;
            this.identifier = identifier;
            this.size = size;
            this.isAssociatedMemory = isAssociatedMemory;
        }
        
        public bool IsNew
        {
            get { return isNew; }
        }

        public CallContext CreationContext
        {
            get { return creationContext; }
        }

        public ResourceInstanceId InstanceNo
        {
            get { return instanceNo; }
        }

        public int WrappedByCount
        {
            get { return wrappedByCount; }
        }

        public ulong Identifier
        {
            get { return identifier; }
        }

        public long Size
        {
            get { return size; }
        }

        public bool IsAssociatedMemory
        {
            get { return isAssociatedMemory; }
        }
    }
}
