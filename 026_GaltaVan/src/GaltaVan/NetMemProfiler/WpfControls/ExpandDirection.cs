/*
 * Direction in which something expands: down or up.
 */
namespace GaltaVan.NetMemProfiler.WpfControls
{
    public enum ExpandDirection
    {
        Down,
        Up
    }
}
