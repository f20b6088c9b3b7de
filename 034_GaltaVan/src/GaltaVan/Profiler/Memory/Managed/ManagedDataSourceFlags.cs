/*
 * Flags for managed metadata kinds, combinable as distinct power-of-two bits.
 */
namespace GaltaVan.Profiler.Memory.Managed{
    [System.FlagsAttribute()]
    internal enum ManagedDataSourceFlags : int {
        Types = 1,

        Methods = 2,

        Fields = 4,

        Modules = 8,

        Assemblies = 16,

        Resources = 32,
    }
}
