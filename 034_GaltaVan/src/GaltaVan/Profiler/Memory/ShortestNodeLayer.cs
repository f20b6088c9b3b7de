/*
 * Groups graph nodes into one layer of a chain, keeping root nodes and non-root item nodes in
 * separate hash sets, counting roots that lack the Weak flag, and tracking a range of shortest
 * root-path distances. Layers are linked both ways through PreviousLayer and NextLayer. Read-only
 * views of the two sets are built lazily and dropped on every add or remove. The distance range
 * can be set directly through the constructor, InitMinMax, InitMinMaxExcluding and CopyMinMax, but
 * the first read of MinShortestRootPathDistance or MaxShortestRootPathDistance replaces it with
 * values scanned from the nodes, after which AddNode keeps it current and RemoveNode forces a new
 * scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace GaltaVan.Profiler.Memory
{
    public class ShortestNodeLayer<T> where T : IEquatable<T>
    {
        HashSet<GraphNode<T>> itemNodes = new HashSet<GraphNode<T>>();
        HashSet<GraphNode<T>> rootNodes = new HashSet<GraphNode<T>>();

        ReadOnlyCollection<GraphNode<T>> readOnlyItemNodes;
        ReadOnlyCollection<GraphNode<T>> readOnlyRootNodes;

        /// <summary>
        /// Changed only by AddNode and RemoveNode, so it matches the roots currently held whose
        /// NodeType has no Weak flag.
        /// </summary>
        int strongRootNodesCount;

        int minShortestRootPathDistance;
        int maxShortestRootPathDistance;

        /// <summary>
        /// Stays false until a Min/Max property is read; until then the range fields hold whatever
        /// the constructor or the Init/Copy methods stored, and that first read discards them.
        /// </summary>
        bool minMaxInitialized;

        /// <summary>
        /// The range starts as a single distance, e.g. dist 3 gives 3..3.
        /// </summary>
        internal ShortestNodeLayer(int dist)
        {
            minShortestRootPathDistance = dist;
            maxShortestRootPathDistance = dist;
        }

        ShortestNodeLayer<T> previousLayer;
        ShortestNodeLayer<T> nextLayer;

        internal ShortestNodeLayer<T> PreviousLayer
        {
            get { return previousLayer; }
            set { previousLayer = value; }
        }

        internal ShortestNodeLayer<T> NextLayer
        {
            get { return nextLayer; }
            set { nextLayer = value; }
        }

        /// <summary>
        /// Item nodes come first, then roots; a collapsed node is expanded into its member nodes,
        /// and any other node is cast directly to SingleGraphNode.
        /// </summary>
        public IEnumerable<SingleGraphNode<T>> AllSingleNodes
        {
            get
            {
                foreach (GraphNode<T> node in itemNodes)
                {
                    CollapsedGraphNode<T> collapsedNode = node as CollapsedGraphNode<T>;
                    if (collapsedNode != null)
                    {
                        foreach (SingleGraphNode<T> singleNode in collapsedNode.Nodes)
                        {
                            yield return singleNode;
                        }
                    }
                    else
                        yield return (SingleGraphNode<T>)node;
                }
                
                foreach (GraphNode<T> node in rootNodes)
                {
                    CollapsedGraphNode<T> collapsedNode = node as CollapsedGraphNode<T>;
                    if (collapsedNode != null)
                    {
                        foreach (SingleGraphNode<T> singleNode in collapsedNode.Nodes)
                        {
                            yield return singleNode;
                        }
                    }
                    else
                        yield return (SingleGraphNode<T>)node;
                }                       
            }
        }

        public IEnumerable<GraphNode<T>> AllNodes
        {
            get
            {
                foreach (GraphNode<T> node in itemNodes)
                {
                    yield return node;
                }

                foreach (GraphNode<T> node in rootNodes)
                {
                    yield return node;
                }
            }
        }

        public ReadOnlyCollection<GraphNode<T>> ItemNodes
        {
            get 
            {
                // Cached until AddNode or RemoveNode clears it, so the next read rebuilds the view
                // from the changed set.
                if (readOnlyItemNodes == null)
                {
                    readOnlyItemNodes = itemNodes.GetReadOnly();
                }
                return readOnlyItemNodes;
            }
        }

        public ReadOnlyCollection<GraphNode<T>> RootNodes
        {
            get 
            {
                if (readOnlyRootNodes == null)
                {
                    readOnlyRootNodes = rootNodes.GetReadOnly();
                }
                return readOnlyRootNodes;
            }
        }

        public int StrongRootNodesCount
        {
            get { return strongRootNodesCount; }
        }

        public int MinShortestRootPathDistance
        {
            get 
            { 
                // On first read this rescans all nodes; later reads return the tracked value.
                InitializeMinMax();
                return minShortestRootPathDistance;
            }
        }

        public int MaxShortestRootPathDistance
        {
            get 
            { 
                InitializeMinMax();
                return maxShortestRootPathDistance;
            }
        }

        void InitializeMinMax()
        {
            if (!minMaxInitialized)
            {
                // Seeding with the extremes lets the first node's distances win both comparisons;
                // with no nodes the min stays int.MaxValue and the max int.MinValue.
                minShortestRootPathDistance = int.MaxValue;
                maxShortestRootPathDistance = int.MinValue;

                foreach (GraphNode<T> node in rootNodes)
                {
                    EnsureMinMax(node);
                }

                foreach (GraphNode<T> node in itemNodes)
                {
                    EnsureMinMax(node);
                }

                minMaxInitialized = true;
            } 
        }

        internal void AddNode(GraphNode<T> node)
        {
            if (node.IsRootNode)
            {
                readOnlyRootNodes = null;

                // A root counts as strong when the Weak bit is clear in its NodeType.
                if (!((node.NodeType & GraphElementType.Weak) != 0))
                    strongRootNodesCount++;

                rootNodes.Add(node);
            }
            else
            {
                readOnlyItemNodes = null;                
                itemNodes.Add(node);
            }

            // Adding can only widen the range, so it is updated in place once tracked; before that
            // the later full scan will include this node.
            if (minMaxInitialized)
                EnsureMinMax(node);
        }

        internal bool RemoveNode(GraphNode<T> node)
        {
            // Removing may shrink the range, which cannot be undone from the node alone, so the
            // flag is cleared to force a full rescan, even if the node turns out to be absent.
            minMaxInitialized = false;
            if (node.IsRootNode)
            {
                readOnlyRootNodes = null;
                // The strong count drops only when the node was actually present, so removing the
                // same root twice does not skew it.
                if (rootNodes.Remove(node))
                {
                    if (!((node.NodeType & GraphElementType.Weak) != 0))
                        strongRootNodesCount--;

                    return true;
                }
                else
                    return false;
            }
            else
            {
                readOnlyItemNodes = null;
                return itemNodes.Remove(node);
            }
        }

        private void EnsureMinMax(GraphNode<T> node)
        {
            // A node widens the low end with its ShortestDistance and the high end with its
            // MaxShortestDistance.
            int minDist = node.ShortestDistance;
            int maxDist= node.MaxShortestDistance;

            this.minShortestRootPathDistance = Math.Min(minDist, this.minShortestRootPathDistance);
            this.maxShortestRootPathDistance = Math.Max(maxDist, this.maxShortestRootPathDistance);
        }

        internal bool ContainsNode(GraphNode<T> node)
        {
            // A null node is looked up among the item nodes.
            if (node != null && node.IsRootNode)
            {
                return rootNodes.Contains(node);
            }
            else
            {
                return itemNodes.Contains(node);
            }
        }

        /// <summary>
        /// Only widens this layer's range, reading the other layer's raw fields without a rescan;
        /// e.g. 4..5 merged with 2..6 gives 2..6.
        /// </summary>
        internal void CopyMinMax(ShortestNodeLayer<T> fromShortestNodeLayer)
        {
            if (fromShortestNodeLayer.minShortestRootPathDistance < minShortestRootPathDistance)
                minShortestRootPathDistance = fromShortestNodeLayer.minShortestRootPathDistance;

            if (fromShortestNodeLayer.maxShortestRootPathDistance > maxShortestRootPathDistance)
                maxShortestRootPathDistance = fromShortestNodeLayer.maxShortestRootPathDistance;
        }

        /// <summary>
        /// Cuts the range at the given distance: with range 2..6, distance 4 is above the min, so
        /// the max becomes 3 (2..3); distance 2 is not above it, so the min becomes 3 (3..6).
        /// </summary>
        internal void InitMinMaxExcluding(int distance)
        {
            if (distance > minShortestRootPathDistance)
            {
                maxShortestRootPathDistance = distance - 1;
            }
            else
            {
                minShortestRootPathDistance = distance + 1;
            }
        }

        internal void InitMinMax(int distance)
        {
            // Collapses the range to one distance without touching minMaxInitialized.
            minShortestRootPathDistance = maxShortestRootPathDistance = distance;
        }
    }
}
