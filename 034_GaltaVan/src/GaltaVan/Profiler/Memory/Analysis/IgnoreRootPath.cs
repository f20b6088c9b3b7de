namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// A root path that an ignore rule matches: its entries, from the instance towards the root,
    /// and the root that ends it, or null when the path is matched whatever its root.
    /// </summary>
    public class IgnoreRootPath
    {
        private readonly IgnoreRootPathEntry[] entries;
        private readonly IgnoreRoot root;

        public IgnoreRootPath(IgnoreRootPathEntry[] entries, IgnoreRoot root)
        {
            this.entries = entries;
            this.root = root;
        }
    }
}
