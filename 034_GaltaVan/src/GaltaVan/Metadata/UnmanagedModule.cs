using Microsoft.DiaSymReader;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Metadata
{
    /// <summary>
    /// Public wrapper over the Managed-namespace UnmanagedModule of the same name; only this
    /// assembly can construct it.
    /// </summary>
    public class UnmanagedModule : ModuleBase
    {
        internal UnmanagedModule(GaltaVan.Metadata.Managed.UnmanagedModule module) : base(module)
        {
        }
    }
}
