/*
 * Chooses a short or full text form for type names.
 */
namespace GaltaVan.Profiler.Memory
{
    internal enum TypeTextFormat : int {
        Short = 0,
        Full = 1,
    }
}
