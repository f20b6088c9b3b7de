/*
 * Holds three values for one expand request, all fixed at construction and exposed through
 * read-only properties: an opaque collapse key, a node count and the ExpandAsCollapsed flag.
 */
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    internal class ExpandNodeCommand : UICommand
    {
        /// <summary>
        /// Typed as object, so the constructor accepts any key, null included, and stores it
        /// without checking.
        /// </summary>
        private object m_collapseKey;
        private int m_nNodes;
        private bool m_expandAsCollapsed;

        internal ExpandNodeCommand(object collapseKey, int nNodes, bool expandAsCollapsed)
        {
            m_collapseKey = collapseKey;
            // The count is stored as given, with no range check; zero or negative values pass
            // through unchanged.
            m_nNodes = nNodes;
            m_expandAsCollapsed = expandAsCollapsed;
        }

        internal object CollapseKey
        {
            get { return m_collapseKey; }
        }

        internal int NodesCount
        {
            get { return m_nNodes; }
        }

        internal bool ExpandAsCollapsed
        {
            get { return m_expandAsCollapsed; }
        }
    }
}
