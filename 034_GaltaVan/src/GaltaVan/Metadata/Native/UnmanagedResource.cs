using System;

namespace GaltaVan.Metadata.Native
{
    /// <summary>
    /// An unmanaged resource kind tracked by the resource tracker, such as a file handle or a
    /// block of native memory; it is identified by its guid across sessions.
    /// </summary>
    public class UnmanagedResource
    {
        private readonly Guid resourceGuid;
        private readonly string systemName;
        private readonly string resourceName;
        private readonly bool isMemoryResource;

        internal UnmanagedResource(Guid resourceGuid, string systemName, string resourceName, bool isMemoryResource)
        {
            this.resourceGuid = resourceGuid;
            this.systemName = systemName;
            this.resourceName = resourceName;
            this.isMemoryResource = isMemoryResource;
        }

        /// <summary>
        /// A resource known only by the id the profiled process gives it, before its names are read.
        /// </summary>
        internal UnmanagedResource(uint id)
            : this(Guid.Empty, null, null, false)
        {
            this.ResourceId = id;
        }

        /// <summary>The id of the resource in its profiled process.</summary>
        public uint ResourceId { get; }

        public Guid ResourceGuid
        {
            get { return this.resourceGuid; }
        }

        public string SystemName
        {
            get { return this.systemName; }
        }

        public string ResourceName
        {
            get { return this.resourceName; }
        }

        /// <summary>
        /// Whether the instances of this resource have a size in bytes.
        /// </summary>
        public bool IsMemoryResource
        {
            get { return this.isMemoryResource; }
        }

        public string FullName
        {
            get { return this.systemName + "-" + this.resourceName; }
        }

        public override string ToString()
        {
            return this.FullName;
        }
    }
}
