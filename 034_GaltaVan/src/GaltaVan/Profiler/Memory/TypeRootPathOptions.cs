/*
 * Option bits for type root paths; both together give 0x03.
 */
namespace GaltaVan.Profiler.Memory
{
    public enum TypeRootPathOptions
    {
        IncludeGcHandleId = 0x01,
        
        IncludeArrayIndexes = 0x02
    }
}
