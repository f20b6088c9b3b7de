/*
 * Declares an empty internal class that has no members or behavior.
 */
namespace GaltaVan.NetMemProfiler.Visualization
{
    class GraphElementCommandProvider
    {
    }
}
