/*
 * Sort directions; Descending is 0, so it is the default.
 */
namespace GaltaVan.Profiler.Memory
{
    public enum SortDirection
    {
        Descending, 

        Ascending
    }
}
