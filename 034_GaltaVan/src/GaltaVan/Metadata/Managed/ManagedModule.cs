namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// A module of a managed assembly.
    /// </summary>
    public class ManagedModule : ModuleBase
    {
        private readonly ManagedAssembly assembly;

        internal ManagedModule(uint id, string fullyQualifiedName, ManagedAssembly assembly)
            : base(id, fullyQualifiedName)
        {
            // The assembly is kept as given with no null check; Assembly returns this same object.
            this.assembly = assembly;
        }

        public ManagedAssembly Assembly
        {
            get { return assembly; }
        }
    }
}
