/*
 * Groups one layer's nodes with two further lists for nodes above and below it.
 */
using System.Collections.Generic;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public class NodeLayer
    {
        private readonly IList<VisualNode> nodes;
        private readonly List<VisualNode> nodesAbove = new List<VisualNode>();
        private readonly List<VisualNode> nodesBelow = new List<VisualNode>();

        /// <summary>
        /// Keeps the given list itself, not a copy, so the caller's later changes show through
        /// Nodes.
        /// </summary>
        public NodeLayer(IList<VisualNode> nodes)
        {
            this.nodes = nodes;
        }

        public IList<VisualNode> Nodes
        {
            get { return nodes; }
        }

        /// <summary>
        /// Starts empty. The list belongs to this layer and callers fill it through the IList.
        /// </summary>
        public IList<VisualNode> NodesAbove
        {
            get { return nodesAbove; }
        }

        public IList<VisualNode> NodesBelow
        {
            get { return nodesBelow; }
        }
    }
}
