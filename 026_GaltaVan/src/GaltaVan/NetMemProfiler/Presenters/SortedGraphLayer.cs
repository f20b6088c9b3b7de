using System.Collections;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// The nodes found at one step (layer) of the listed root paths, in the order of the paths
    /// that pass them, so that a path item can navigate to its left and right neighbours.
    /// </summary>
    public class SortedGraphLayer
    {
        internal SortedGraphLayer(IList nodes)
        {
            this.Nodes = nodes;
        }

        public IList Nodes { get; }
    }
}
