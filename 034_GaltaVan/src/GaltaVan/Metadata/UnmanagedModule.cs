using Microsoft.DiaSymReader;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Metadata
{
    /// <summary>
    /// A native module of the profiled process; only this assembly can construct it.
    /// </summary>
    public class UnmanagedModule : ModuleBase
    {
        internal UnmanagedModule(uint id, string fullyQualifiedName) : base(id, fullyQualifiedName)
        {
        }
    }
}
