/*
 * Flags marking base class issues as direct, indirect or both combined.
 */
namespace GaltaVan.Profiler.Memory.Analysis
{
    [System.FlagsAttribute]
    internal enum BaseClassIssueFlags : int {
        None = 0,
        Direct = 1,
        Indirect = 2,
    }
}
