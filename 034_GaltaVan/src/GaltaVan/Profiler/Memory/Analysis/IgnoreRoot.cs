namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// The root that ends an ignored root path: its kind, flags and the name of its type, with
    /// the generic arguments left out when all instantiations are included.
    /// </summary>
    public class IgnoreRoot
    {
        private readonly RootType rootType;
        private readonly RootFlags flags;
        private readonly string typeName;

        public IgnoreRoot(RootReferrer root, bool includeAllInstantiations)
        {
            this.rootType = root.RootType;
            this.flags = root.RootFlags;
            this.typeName = root.Type != null ? TypesIssueCriteria.GetTypeName(root.Type.TypeName, includeAllInstantiations) : null;
        }
    }
}
