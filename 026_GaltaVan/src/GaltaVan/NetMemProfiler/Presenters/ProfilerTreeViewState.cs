/*
 * Plain holder for two object-array keys and a Hashtable, with no logic of its own.
 */
using System.Collections;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public class ProfilerTreeViewState
    {
        internal object[] m_topNodeKey;
        internal object[] m_selectedNodeKey;
        /// <summary>
        /// Created empty for each instance, while both key arrays start out null.
        /// </summary>
        internal Hashtable m_expandedNodes = new Hashtable();

        public ProfilerTreeViewState()
        {
        }
    }
}
