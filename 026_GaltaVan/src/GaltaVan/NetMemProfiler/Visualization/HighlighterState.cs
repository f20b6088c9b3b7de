/*
 * Declares an empty public class with no state or behavior.
 */
namespace GaltaVan.NetMemProfiler.Visualization
{
    public class HighlighterState
    {
    }
}
