/*
 * Kinds of base type mismatch: unexpected or missing class or interface.
 */
namespace GaltaVan.Profiler.Memory.Analysis
{
    internal enum BaseTypeIssueKind : int {
        None = 0,
        UnexpectedBaseType = 1,
        MissingBaseType = 2,
        UnexpectedInterface = 3,
        MissingInterface = 4,
    }
}
