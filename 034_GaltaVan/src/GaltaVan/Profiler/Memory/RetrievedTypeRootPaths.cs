using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The type root paths found for a set of instances, and how many of the instances they hold.
    /// </summary>
    public sealed class RetrievedTypeRootPaths
    {
        private readonly TypeRootPathInfo[] rootPaths;
        private readonly int instanceCount;

        internal RetrievedTypeRootPaths(TypeRootPathInfo[] rootPaths, int instanceCount, int newInstanceCount, bool isComplete)
        {
            this.rootPaths = rootPaths;
            this.instanceCount = instanceCount;
        }

        public int InstanceCount
        {
            get { return this.instanceCount; }
        }

        public IList<TypeRootPathInfo> GetTypeRootPaths()
        {
            return this.rootPaths;
        }
    }
}
