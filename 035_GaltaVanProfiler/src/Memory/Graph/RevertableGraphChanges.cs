/*
 * Captures, from a GraphChanges and the collapsed graph it applies to, what is needed to undo
 * those changes. It records each extracted node with its origin and member ids, plus the per-node
 * integer maps for added and removed layers. The constructor does all the work, and the rest only
 * exposes the captured values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GaltaVan.Profiler.Memory.Graph
{
    public class RevertableGraphChanges<T> where T : IEquatable<T>
    {
        private ReadOnlyCollection<RevertableGraphChanges<T>.ExtractedNode> extractedNodes;

        private IDictionary<GraphNodeId, int> primaryNodeValues;

        private IDictionary<GraphNodeId, int> secondaryNodeValues;

        public RevertableGraphChanges(CollapsedRootGraph<T> graph, GraphChanges<T> graphChanges)
        {
            var list = new List<ExtractedNode>();

            foreach (GraphNodeId extractedNode in graphChanges.ExtractedNodes)
            {
                GraphNodeId extractedNodeOrigin = graphChanges.GetExtractedNodeOrigin(extractedNode);

                // An id that does not resolve to a CollapsedGraphNode is stored as a one-element
                // array holding just that id.
                var collapsedGraphNode = graph.GetNode(extractedNode) as CollapsedGraphNode<T>;

                ExtractedNode extracted;
                if (collapsedGraphNode == null)
                {
                    extracted = new ExtractedNode(extractedNodeOrigin, new GraphNodeId[] { extractedNode });
                }
                else
                {
                    // Member ids are read at construction time, so each ExtractedNode carries the
                    // collapsed node's membership as it is now, as a plain array rather than the
                    // node itself.
                    extracted = new ExtractedNode(extractedNodeOrigin, GaltaVan.Collections.ArrayHelper.ToArray<GraphNodeId>(collapsedGraphNode.Nodes));
                }

                list.Add(extracted);
            }

            this.extractedNodes = list.AsReadOnly();
            // Added-layer changes become PrimaryNodeValues and removed-layer changes become
            // SecondaryNodeValues, and both dictionaries are assigned as given.
            this.primaryNodeValues = graphChanges.AddedLayerChanges;
            this.secondaryNodeValues = graphChanges.RemovedLayerChanges;
        }

        internal ReadOnlyCollection<RevertableGraphChanges<T>.ExtractedNode> ExtractedNodes
        {
            get
            {
                return this.extractedNodes;
            }
        }

        internal IDictionary<GraphNodeId, int> PrimaryNodeValues
        {
            get
            {
                return this.primaryNodeValues;
            }
        }

        internal IDictionary<GraphNodeId, int> SecondaryNodeValues
        {
            get
            {
                return this.secondaryNodeValues;
            }
        }

        /// <summary>
        /// Pairs an extracted node's origin with the node ids it stood for: one id for a single
        /// node, or every member id for a collapsed one.
        /// </summary>
        internal struct ExtractedNode
        {
            internal readonly GraphNodeId[] Nodes;

            internal readonly GraphNodeId Origin;

            internal ExtractedNode(GraphNodeId origin, GraphNodeId[] nodes)
            {
                this.Origin = origin;
                this.Nodes = nodes;
            }
        }
    }
}
