/*
 * Which nodes to include: all (0), collapsed (1) or none (2).
 */
namespace GaltaVan.NetMemProfiler.Visualization
{
    internal enum IncludeNodes
    {
        All = 0,
        Collapsed = 1,
        None = 2
    }
}
