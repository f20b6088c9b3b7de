/*
 * Holds three collapse options as plain read-write properties with no validation. A new instance
 * starts with CollapseRootNodes false and both limits at zero until the caller sets them.
 */
namespace GaltaVan.Profiler.Memory.Graph
{
    public class CollapseSettings
    {
        bool m_CollapseRootNodes;
        int m_MaxLayerWidth;
        int m_MaxShortestRootPathHeight;

        public CollapseSettings()
        {
        }

        public bool CollapseRootNodes
        {
            get { return m_CollapseRootNodes; }
            set { m_CollapseRootNodes = value; }
        }

        public int MaxLayerWidth
        {
            get { return m_MaxLayerWidth; }
            set { m_MaxLayerWidth = value; }
        }

        public int MaxShortestRootPathHeight
        {
            get { return m_MaxShortestRootPathHeight; }
            set { m_MaxShortestRootPathHeight = value; }
        }
    }
}
