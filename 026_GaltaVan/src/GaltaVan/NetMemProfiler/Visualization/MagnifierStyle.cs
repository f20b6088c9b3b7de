/*
 * Visual style of the magnifier: magnifying glass or balloon.
 */
namespace GaltaVan.NetMemProfiler.Visualization
{
    public enum MagnifierStyle
    {
        MagnifyingGlass,
        Balloon,
    }
}
