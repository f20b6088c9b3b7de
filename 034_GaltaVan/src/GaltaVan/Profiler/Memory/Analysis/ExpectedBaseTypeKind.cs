/*
 * Whether an expected base type is a class or interface, generic or not.
 */
namespace GaltaVan.Profiler.Memory.Analysis
{
    internal enum ExpectedBaseTypeKind : int {
        Class = 0,
        
        Interface = 1,

        GenericClass = 2,

        GenericInterface = 3,
    }
}
