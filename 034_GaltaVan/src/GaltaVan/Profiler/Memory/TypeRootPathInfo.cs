using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// A type root path and the counts of the instances whose shortest root path it is.
    /// </summary>
    public sealed class TypeRootPathInfo
    {
        private readonly TypeRootPath rootPath;
        private readonly HashSet<TypeInstanceId> instances = new HashSet<TypeInstanceId>();

        internal TypeRootPathInfo(TypeRootPath rootPath)
        {
            this.rootPath = rootPath;
        }

        public TypeRootPath RootPath
        {
            get { return this.rootPath; }
        }

        public int LiveInstancesCount { get; private set; }

        public long LiveBytesCount { get; private set; }

        public int NewLiveInstancesCount { get; private set; }

        public long NewLiveBytesCount { get; private set; }

        public int DisposedInstancesCount { get; private set; }

        public int MemoryLeakInstancesCount { get; private set; }

        public bool Contains(TypeInstanceId instanceId)
        {
            return this.instances.Contains(instanceId);
        }

        /// <summary>
        /// The instances whose shortest root path this is.
        /// </summary>
        public TypeInstanceId[] GetInstances()
        {
            var result = new TypeInstanceId[this.instances.Count];
            // Order is the hash set's.
            this.instances.CopyTo(result);
            return result;
        }

        /// <summary>
        /// Counts an instance whose shortest root path this is.
        /// </summary>
        internal void AddInstance(TypeInstanceAccessor instance, bool isNew)
        {
            // An instance already counted is ignored, so the totals never count it twice.
            if (!this.instances.Add(instance.InstanceId))
            {
                return;
            }

            this.LiveInstancesCount++;
            this.LiveBytesCount += instance.Size;
            // New instances are counted in the live totals as well.
            if (isNew)
            {
                this.NewLiveInstancesCount++;
                this.NewLiveBytesCount += instance.Size;
            }
            if (instance.IsDisposed)
            {
                this.DisposedInstancesCount++;
            }
            // MemoryLeak is a flag tested within the state bits.
            if ((instance.State & InstanceState.MemoryLeak) != 0)
            {
                this.MemoryLeakInstancesCount++;
            }
        }
    }
}
