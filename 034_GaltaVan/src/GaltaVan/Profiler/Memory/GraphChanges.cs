/*
 * Records two kinds of graph edits. The first is nodes extracted out of combined nodes, each
 * mapped to the combined node it came from, which may be null. The second is nodes collapsed into
 * a combined node, kept as a per-parent list in call order. RevertableGraphChanges reads the
 * extraction map once, in its constructor, and turns it into change records. Each record pairs an
 * origin with the single nodes that belong back in it, so later edits to the GraphChanges do not
 * alter an existing snapshot.
 */
using GaltaVan.Internal.Collections;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace GaltaVan.Profiler.Memory
{
    public class GraphChanges<T>
        where T : IEquatable<T>
    {
        private Dictionary<GraphNode<T>, CombinedGraphNode<T>?> extractedNodes = new Dictionary<GraphNode<T>, CombinedGraphNode<T>?>();

        private Dictionary<CombinedGraphNode<T>, List<GraphNode<T>>> nodeCollapses = new Dictionary<CombinedGraphNode<T>, List<GraphNode<T>>>();

        /// <summary>
        /// Only the first call for a node is kept: a repeated extraction of the same node leaves
        /// its first origin in place.
        /// </summary>
        internal void rJ(GraphNode<T> extractNode, CombinedGraphNode<T>? origin)
        {
            if (!this.extractedNodes.TryGetValue(extractNode, out var prevExtract))
            {
                this.extractedNodes.Add(extractNode, origin);
            }
        }

        /// <summary>
        /// The list for a parent is created on first use; adding the same node twice stores it
        /// twice.
        /// </summary>
        internal void rr(CombinedGraphNode<T> parent, GraphNode<T> node)
        {
            if (!this.nodeCollapses.TryGetValue(parent, out var collapsedNodes))
            {
                collapsedNodes = new List<GraphNode<T>>();
                this.nodeCollapses.Add(parent, collapsedNodes);
            }

            collapsedNodes.Add(node);
        }

        /// <summary>
        /// Drops the extraction record so the node no longer appears in ExtractedNodes; removing an
        /// unrecorded node does nothing.
        /// </summary>
        internal void CU(GraphNode<T> extractNode)
        {
            this.extractedNodes.Remove(extractNode);
        }

        public ICollection<GraphNode<T>> ExtractedNodes => this.extractedNodes.Keys;

        /// <summary>
        /// Returns null both for a node that was never extracted and for one recorded with a null
        /// origin, so callers cannot tell these cases apart.
        /// </summary>
        public CombinedGraphNode<T>? GetExtractedNodeOrigin(GraphNode<T> node)
        {
            this.extractedNodes.TryGetValue(node, out var result);
            return result;
        }

        public ReadOnlyCollection<GraphNode<T>> GetCollapsedNodeOrigins(CombinedGraphNode<T> node)
        {
            if (this.nodeCollapses.TryGetValue(node, out var result))
                return result.AsReadOnly();

            // Parents with no recorded collapses get the shared empty collection rather than a new
            // list.
            return ArrayUtilities<GraphNode<T>>.EmptyCollection;
        }
    }

    public class RevertableGraphChanges<T>
        where T : IEquatable<T>
    {
        private readonly ReadOnlyCollection<RevertableNodeChange> changes;

        public RevertableGraphChanges(GraphChanges<T> graphChanges)
        {
            var l = new List<RevertableNodeChange>();
            foreach (var node in graphChanges.ExtractedNodes)
            {
                // The constructor expects every extracted node to carry a non-null origin.
                var origin = graphChanges.GetExtractedNodeOrigin(node)!;
                RevertableNodeChange change;
                // A collapsed node is expanded into its member single nodes; any other node must
                // be a SingleGraphNode, or the cast throws InvalidCastException.
                if (node is CollapsedGraphNode<T> cn)
                {
                    change = new RevertableNodeChange(origin, Enumerable.ToArray(cn.Nodes));
                }
                else
                {
                    change = new RevertableNodeChange(origin, new SingleGraphNode<T>[] { (SingleGraphNode<T>)node });
                }

                l.Add(change);
            }

            this.changes = l.AsReadOnly();
        }

        internal ReadOnlyCollection<RevertableNodeChange> F => this.changes;

        /// <summary>
        /// One revert step: t is the combined node and x the single nodes that belong back in it.
        /// </summary>
        internal struct RevertableNodeChange
        {
            internal readonly CombinedGraphNode<T> t;
            internal readonly SingleGraphNode<T>[] x;

            internal RevertableNodeChange(CombinedGraphNode<T> origin, SingleGraphNode<T>[] nodes)
            {
                this.t = origin;
                this.x = nodes;
            }
        }
    }
}
