/*
 * Holds one expand request for a root: the root type, whether the root is weak, a node count and
 * the ExpandAsCollapsed flag. All four are fixed at construction and read through properties with
 * no setters.
 */
using GaltaVan.Profiler.Memory;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    internal class ExpandRootCommand : UICommand
    {
        private RootType m_rootType;
        private bool m_isWeak;
        private int m_nNodes;
        private bool m_expandAsCollapsed;

        internal ExpandRootCommand(RootType rootType, bool isWeak, int nNodes, bool expandAsCollapsed)
        {
            m_rootType = rootType;
            m_isWeak = isWeak;
            // Stored without validation, so a zero or negative count reaches readers as it was
            // passed.
            m_nNodes = nNodes;
            m_expandAsCollapsed = expandAsCollapsed;
        }

        internal RootType RootType
        {
            get { return m_rootType; }
        }

        internal bool IsWeak
        {
            get { return m_isWeak; }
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
