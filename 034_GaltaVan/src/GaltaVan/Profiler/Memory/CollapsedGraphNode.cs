using System;
using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory
{
  public abstract class CollapsedGraphNode<T> : CombinedGraphNode<T>
        where T : IEquatable<T>
    {
        private NodeCollection<SingleGraphNode<T>> fNodes;
        private bool fMinMaxValid;
        private CollapseDirection? fDirection;

        // Used to avoid creating a copy of the collection just to hide the node in the graph.
        private bool fShareNodesCollection;

        internal abstract CollapsedGraphNode<T> Copy(bool shareNodes);

        private int fMinShortestDistance = int.MaxValue;
        private int fMaxShortestDistance = int.MinValue;

        internal CollapsedGraphNode(
            )
            : base(GraphElementType.None)
        {
        }

        /// <summary>
        /// When clone is true the new node shares the source's collection and both are flagged, so
        /// whichever changes first copies it; otherwise the nodes are copied at once.
        /// </summary>
        internal CollapsedGraphNode(
            CollapsedGraphNode<T> c,
            bool clone)
            : base(c.NodeType, c.NonShortestRootPathLevel)
        {
            fMinShortestDistance = c.fMinShortestDistance;
            fMaxShortestDistance = c.fMaxShortestDistance;
            fMinMaxValid = c.fMinMaxValid;
            fDirection = c.fDirection;
            if (clone && c.fNodes != null)
            {
                fNodes = c.fNodes;
                fShareNodesCollection = true;
                // The source is flagged too, or its own later add or remove would show through in
                // the copy.
                c.fShareNodesCollection = true;
            }
            else if (c.fNodes != null)
            {
                fNodes = new NodeCollection<SingleGraphNode<T>>();
                fNodes.AddRange(c.fNodes);
            }
        }

        public ICollection<SingleGraphNode<T>> Nodes
        {
            get
            {
                // With no collection an empty array is returned, so callers never get null. That
                // array is fixed-size and can't be added to.
                if (fNodes == null)
                    return GaltaVan.Internal.Collections.ArrayUtilities<SingleGraphNode<T>>.Empty;
                return fNodes;
            }
        }

        public override int NodesCount
        {
            get
            {
                return this.Nodes.Count;
            }
        }

        public override CollapseDirection CollapseDirection
        {
            get
            {
                if (!fDirection.HasValue)
                {
                    CalculateMinMax();
                    // hitmap holds one slot per distance in the range, for example min 2 and max 5
                    // give 4 slots. A distance seen twice adds Horizontal to Vertical.
                    if (fMinShortestDistance != fMaxShortestDistance)
                    {
                        fDirection = CollapseDirection.Vertical;
                        // First determine if the collapsed nodes are vertically or horizontally collapsed.
                        // A non-collapsed node never has several hops with the same shortest distance.
                        // Therefore, if the collapsed nodes contain a shortest distance more than once
                        // this is a candidate for horizontal collapsing.
                        bool[] hitmap = new bool[fMaxShortestDistance - fMinShortestDistance + 1];
                        if (fNodes != null)
                        {
                            int idx;
                            foreach (SingleGraphNode<T> node in fNodes)
                            {
                                idx = node.ShortestDistance - fMinShortestDistance;
                                if (hitmap[idx] == true)
                                {
                                    fDirection |= CollapseDirection.Horizontal;
                                    break;
                                }
                                else
                                {
                                    hitmap[idx] = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Equal min and max means Horizontal when there is more than one node and
                        // None otherwise. This also covers a node off the root path.
                        fDirection = (fNodes != null && fNodes.Count > 1) ? CollapseDirection.Horizontal : CollapseDirection.None;
                    }
                }

                return fDirection.Value;
            }
        }

        internal override bool AddInternal(SingleGraphNode<T> node)
        {
            this.CloneNodesIfRequired();
            if (fNodes == null)
                fNodes = new NodeCollection<SingleGraphNode<T>>();

            // A duplicate add returns false and changes nothing.
            if (fNodes.Add(node))
            {
                // The range is only widened when it is already valid and not collapsed by a node off
                // the root path; a node off the root path collapses it, as in CalculateMinMax.
                // Otherwise the next read recomputes it from all nodes.
                if (fMinMaxValid && fMinShortestDistance != int.MaxValue)
                {
                    if (node.IsRootPathNode || node.IsRootNode)
                    {
                        fMinShortestDistance = Math.Min(node.ShortestDistance, fMinShortestDistance);
                        fMaxShortestDistance = Math.Max(node.MaxShortestDistance, fMaxShortestDistance);
                    }
                    else
                        fMinShortestDistance = fMaxShortestDistance = int.MaxValue;
                }

                fDirection = null; // Reset direction to ensure that is is recalculated
                this.SetNodeType(node.NodeType, node.NonShortestRootPathLevel);
                this.OnNodeAdded(node);
                return true;
            }

            return false;
        }

        internal override bool RemoveInternal(SingleGraphNode<T> node)
        {
            this.CloneNodesIfRequired();
            // A removed node may have set the min or max, so the range can't be narrowed here and
            // must be recomputed.
            fMinMaxValid = false;
            fDirection = null; // Reset direction to ensure that is is recalculated
            if (fNodes != null && fNodes.Remove(node))
            {
                // We don't need to invalidate the CollapsedNodeType or root path level flags even if the
                // node being removed contributes to the settings.
                this.OnNodeRemoved(node);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Callback from AddInternal so that derived classes may add additional processing.
        /// </summary>
        /// <param name="node"></param>
        protected virtual void OnNodeAdded(SingleGraphNode<T> node)
        {
        }

        /// <summary>
        /// Callback from RemoveInternal so that derived classes may add additional processing.
        /// </summary>
        protected virtual void OnNodeRemoved(SingleGraphNode<T> node)
        {
        }

        internal override void DisconnectGraph()
        {
            base.DisconnectGraph();
            // The sharing flag is cleared because no collection is left to protect. Another sharer
            // keeps its own flag.
            this.fNodes = null;
            this.fMinMaxValid = false;
            this.fShareNodesCollection = false;
        }

        /// <summary>
        /// Copy-on-write: every add or remove calls this before touching fNodes. Only this node's
        /// flag is cleared, so the other sharer still copies before its own next change.
        /// </summary>
        private void CloneNodesIfRequired()
        {
            if (this.fShareNodesCollection)
            {
                var newNodes = new NodeCollection<SingleGraphNode<T>>();

                if (fNodes != null)
                    newNodes.AddRange(fNodes);

                fNodes = newNodes;
                this.fShareNodesCollection = false;
            }
        }

        public override int ShortestDistance
        {
            get
            {
                CalculateMinMax();
                return fMinShortestDistance;
            }
        }

        public override int MaxShortestDistance
        {
            get
            {
                CalculateMinMax();
                return fMaxShortestDistance;
            }
        }

        private void CalculateMinMax()
        {
            if (!this.fMinMaxValid)
            {
                if (fNodes != null && fNodes.Count > 0)
                {
                    fMinShortestDistance = int.MaxValue;
                    fMaxShortestDistance = int.MinValue;
                    foreach (SingleGraphNode<T> node in fNodes)
                    {
                        if (node.IsRootPathNode || node.IsRootNode)
                        {
                            fMinShortestDistance = Math.Min(node.ShortestDistance, fMinShortestDistance);
                            fMaxShortestDistance = Math.Max(node.MaxShortestDistance, fMaxShortestDistance);
                        }
                        else
                        {
                            // Node is not part of the root path so it does not matter if the
                            // node is shown at distance 0 or max path lenghth.
                            fMinShortestDistance = fMaxShortestDistance = int.MaxValue; // All nodes must have a min value and one node is not part of root path will make the difference 0.
                            break;
                        }
                    }

                    this.fMinMaxValid = true;
                }
                else
                {
                    // With no nodes the range is 0..0, and the values are not marked valid, so
                    // every read recomputes them.
                    fMinShortestDistance = fMaxShortestDistance = 0;
                }
            }
        }

        #region Additional methods

        public override SingleGraphNode<T> LookupSingleNode(T itemId)
        {
            foreach (SingleGraphNode<T> node in this.Nodes)
            {
                // Only ItemGraphNode members can match. Other members are skipped, and the result
                // is null when nothing matches.
                ItemGraphNode<T> itemNode = node as ItemGraphNode<T>;
                if (itemNode != null)
                {
                    if (itemNode.NodeId.Equals(itemId))
                        return itemNode;
                }
            }

            return null;
        }

        public override string ToString()
        {
            return this.Nodes.Count + " collapsed nodes";
        }
        #endregion
    }
}
