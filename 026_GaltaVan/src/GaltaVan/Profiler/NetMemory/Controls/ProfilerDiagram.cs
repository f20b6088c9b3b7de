/*
 * Tracks the highlighted subgraph of a ProfilerDiagram and serves as the diagram's entity
 * formatter for highlighted nodes and edges. Highlight records a subgraph, marks it as changed and
 * reformats the affected entities. SyncWithRootGraph parks a subgraph against a specific root
 * graph, and ResolveHighlighted adopts it only if that root is still the model's graph.
 * FlushModelUpdates then rebuilds a dedicated subtree in the root graph and diagram view, and
 * consumes the change flag that Highlight and Resolve set. FormatNodeData and FormatEdgeData check
 * membership in highlightedEntities, so that set must be rebuilt whenever the graph's node objects
 * change.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Profiler.Memory.Graph;
using D = GaltaVan.Profiler.Memory.Diagram;
using M = GaltaVan.Profiler.Memory.Diagram.Model;
using U = GaltaVan.Profiler.Memory.UI;
using System.Windows.Forms;
using System.Drawing;

namespace GaltaVan.Profiler.NetMemory.Controls
{
    /// <summary>
    /// Keeps track of a highlighted subgraph and formats its nodes and edges in the diagram.
    /// </summary>
    /// <typeparam name="TNodeId">The type of the each node's identifier.</typeparam>
    public partial class ProfilerDiagram<TNodeId> : IGraphEntityFormatter where TNodeId : IEquatable<TNodeId>
    {
        /// <summary>
        /// Diagram nodes and edges that the formatter methods draw as highlighted. The collection
        /// is replaced or cleared, never merged, each time the highlight is recomputed.
        /// </summary>
        private M.CtrlObjectCollection<D.CtrlObject> highlightedEntities;
        /// <summary>
        /// The highlighted subgraph in the profiler's own node and edge keys. It is mapped to
        /// diagram objects on each rebuild.
        /// </summary>
        private SubRootGraph<TNodeId> highlightedSubRootGraph;
        /// <summary>
        /// Subtree with the sentinel id found in model.Graph during resolve. HasHighlighted counts
        /// it even when no entities are listed.
        /// </summary>
        private M.ICtrlSubTree highlightedSubTree;
        /// <summary>
        /// Set by Highlight and by a successful resolve. FlushModelUpdates reads and clears it, so
        /// a subtree rebuild happens once per change.
        /// </summary>
        private bool highlightedEntitiesUpdated;
        /// <summary>
        /// Root graph and subgraph recorded by SyncWithRootGraph. They wait until
        /// ResolveHighlightedEntitiesTarget checks that this root is still current.
        /// </summary>
        private M.ICtrlGraph pendingRootGraph;
        private SubRootGraph<TNodeId> pendingSubRootGraph;

        internal ProfilerDiagram(ProfilerModel<TNodeId> model)
        {
            highlightedEntities = new M.CtrlObjectCollection<D.CtrlObject>();
            this.model = model;
        }

        /// <summary>
        /// Highlights the nodes and edges of the specified subgraph.
        /// </summary>
        /// <param name="subGraph">The subgraph. Can be null, in which case no entities are highlighted.</param>
        /// <param name="highlightedNode">The node to highlight. Can be null, in which case no node is highlighted.</param>
        /// <param name="highlightedEdges">Collection of edges to highlight, if the specified edge pre-reqs are met.</param>
        public void Highlight(SubRootGraph<TNodeId> subGraph, GraphNode<TNodeId> highlightedNode, bool[] highlightedEdges)
        {
            // Set before taking the lock, so a later FlushModelUpdates rebuilds the subtree for
            // this subgraph even though the mapping below may find no matching diagram objects.
            this.highlightedSubRootGraph = subGraph;
            this.highlightedEntitiesUpdated = true;

            this.model.SyncRoot.Enter();
            try
            {
                // The steps run under one SyncRoot hold. Entity lookups, selection changes and
                // edge highlighting therefore see the same model state.
                HighlightHighlightedEntities(subGraph);
                HighlightSelectedEntity(highlightedNode);
                HighlightEdges(subGraph, highlightedNode, highlightedEdges);
            }
            finally
            {
                this.model.SyncRoot.Exit(null);
            }
        }

        private void HighlightSelectedEntity(GraphNode<TNodeId> selection)
        {
            this.model.SyncRoot.Enter();
            try
            {
                if (selection != null)
                {
                    // A non-null selection becomes a one-element selection list. SelectedEntity is
                    // cleared in both cases, so only SelectedEntities carries the selection.
                    this.model.SelectedEntities = new GraphNode<TNodeId>[] { selection };
                    this.model.SelectedEntity = null;
                }
                else
                {
                    this.model.SelectedEntities = null;
                    this.model.SelectedEntity = null;
                }
            }
            finally
            {
                this.model.SyncRoot.Exit(null);
            }
        }

        internal void SyncWithRootGraph(M.ICtrlGraph rootGraph, U.DiagramViewer diagramView, CollapsedRootGraph<TNodeId> collapsedGraph, SubRootGraph<TNodeId> subGraph)
        {
            // A null or empty subgraph only records the root graph with no pending subgraph. A
            // later resolve against that same root then clears highlightedSubRootGraph.
            if (subGraph != null && subGraph.Nodes.Count > 0)
            {
                this.pendingRootGraph = rootGraph;
                this.pendingSubRootGraph = subGraph;

                if (subGraph != null && subGraph.Nodes.Count > 0)
                {
                    List<M.ICtrlGraphNode> graphNodes = new List<M.ICtrlGraphNode>();
                    List<M.ICtrlGraphEdge> graphEdges = new List<M.ICtrlGraphEdge>();

                    foreach (GraphNode<TNodeId> sgNode in subGraph.Nodes)
                    {
                        // Subgraph nodes are first mapped to their collapsed-graph nodes, because
                        // the root graph holds collapsed node ids. Nodes with no diagram node are
                        // skipped.
                        GraphNode<TNodeId> collGraphNode = collapsedGraph.GetCollapsedGraphNode(sgNode);
                        M.ICtrlGraphNode graphNode = rootGraph.FindNodeById(collGraphNode.Id);
                        if (graphNode != null)
                        {
                            graphNodes.Add(graphNode);
                        }
                    }

                    foreach (GraphEdgeKey<TNodeId> sgEdge in subGraph.Edges)
                    {
                        // Edges resolve to the highest-level edge between the two endpoints, which
                        // may be an edge between collapsed groups. Missing edges are skipped.
                        M.ICtrlGraphEdge edge = rootGraph.FindHighestLevelEdge(sgEdge.FromNode, sgEdge.ToNode);
                        if (edge != null)
                        {
                            graphEdges.Add(edge);
                        }
                    }

                    // The subtree is created or refilled only if at least one node was found.
                    // Edges alone never create it.
                    if (graphNodes.Count > 0)
                    {
                        // An existing highlight subtree is reused and emptied, so the root graph
                        // never holds two subtrees with the sentinel id.
                        M.ICtrlSubTree newNode = rootGraph.FindSubGraphById(graphHighlightSubGroupId);
                        if (newNode == null)
                        {
                            // A previously highlighted subgraph is not active. Create new one.
                            newNode = rootGraph.AddSubGraph(graphHighlightSubGroupId);
                        }
                        else
                        {
                            // Clears any previously highlighted subgraph
                            newNode.ResetContents();
                        }

                        diagramView.AddedSubGraphs.Add(newNode);

                        foreach (M.ICtrlGraphNode gn in graphNodes)
                        {
                            newNode.Nodes.Add(gn);
                        }

                        foreach (M.ICtrlGraphEdge ge in graphEdges)
                        {
                            newNode.Edges.Add(ge);
                        }
                    }
                }
            }
            else
            {
                this.pendingRootGraph = rootGraph;
                this.pendingSubRootGraph = null;
            }
        }

        /// <summary>
        /// Rebuilds highlightedEntities from the subgraph and reformats the union of the old and
        /// new entities. Previously highlighted objects are redrawn without emphasis, and new ones
        /// with it. For example, if old is {A, B} and new is {B, C}, then A, B and C are all
        /// reformatted.
        /// </summary>
        private void HighlightHighlightedEntities(SubRootGraph<TNodeId> subGraph)
        {
            M.CtrlObjectCollection<D.CtrlObject> newEntities = new M.CtrlObjectCollection<D.CtrlObject>();
            foreach (D.CtrlObject entity in this.highlightedEntities)
            {
                newEntities.Add(entity);
            }

            // A fresh collection replaces the old one rather than clearing it, because newEntities
            // already holds copies of the old members for reformatting.
            this.highlightedEntities = new M.CtrlObjectCollection<D.CtrlObject>();

            if (subGraph != null)
            {
                foreach (GraphNode<TNodeId> sgNode in subGraph.Nodes)
                {
                    // Lookups pass true as their second argument. Any node or edge that cannot be
                    // found on either endpoint is left out of the highlight.
                    M.ICtrlGraphNode graphNode = this.model.FindGraphNode(sgNode, true);
                    if (graphNode != null)
                    {
                        this.highlightedEntities.Add(graphNode);
                        newEntities.Add(graphNode);
                    }
                }

                foreach (GraphEdgeKey<TNodeId> sgEdge in subGraph.Edges)
                {

                    M.ICtrlGraphNode fromNode = this.model.FindGraphNodeById(sgEdge.FromNode, true);
                    M.ICtrlGraphNode toNode = this.model.FindGraphNodeById(sgEdge.ToNode, true);

                    if (fromNode != null && toNode != null)
                    {
                        M.ICtrlGraphEdge edge = this.model.FindGraphEdge(fromNode, toNode);
                        if (edge != null)
                        {
                            this.highlightedEntities.Add(edge);
                            newEntities.Add(edge);
                        }
                    }
                }
            }

            // Explicitly trigger "format class" to update the highlighted entities
            this.model.FormatClasses(newEntities, this.model.Formatting);
        }

        private void ResolveHighlightedEntitiesTarget()
        {
            // Re-reads the highlight subtree from the current model graph, since an earlier
            // reference may belong to a replaced graph.
            this.highlightedSubTree = this.model.Graph.FindSubGraphById(graphHighlightSubGroupId);
            // Pending data from SyncWithRootGraph is adopted only when its recorded root graph is
            // the model's current graph, compared by reference. Otherwise the existing highlight
            // stays as it is.
            if (this.pendingRootGraph == this.model.Graph)
            {
                this.highlightedSubRootGraph = this.pendingSubRootGraph;
                this.highlightedEntitiesUpdated = true;
            }

            // Pending values are always cleared, so a sync against an outdated root graph cannot
            // be applied by a later resolve.
            this.pendingRootGraph = null;
            this.pendingSubRootGraph = null;

            // With no highlighted subgraph, highlightedEntities keeps its previous contents.
            // ResetHighlighting is what empties it.
            if (this.highlightedSubRootGraph != null)
            {
                this.highlightedEntities.Clear();
                foreach (GraphNode<TNodeId> sgNode in highlightedSubRootGraph.Nodes)
                {
                    M.ICtrlGraphNode graphNode = this.model.FindGraphNode(sgNode, true);
                    if (graphNode != null)
                    {
                        this.highlightedEntities.Add(graphNode);
                    }
                }

                foreach (GraphEdgeKey<TNodeId> sgEdge in highlightedSubRootGraph.Edges)
                {
                    M.ICtrlGraphNode fromNode = this.model.FindGraphNodeById(sgEdge.FromNode, true);
                    M.ICtrlGraphNode toNode = this.model.FindGraphNodeById(sgEdge.ToNode, true);

                    if (fromNode != null && toNode != null)
                    {
                        M.ICtrlGraphEdge edge = this.model.FindGraphEdge(fromNode, toNode);
                        if (edge != null)
                        {
                            this.highlightedEntities.Add(edge);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets whether the specified node belongs to the highlighted subgraph.
        /// </summary>
        public bool IsNodeHighlighted(SingleGraphNode<TNodeId> node)
        {
            // Membership is tested against the profiler-level subgraph, not the diagram entity
            // set. The answer therefore does not depend on whether the node exists in the current
            // diagram.
            return this.highlightedSubRootGraph != null && this.highlightedSubRootGraph.Nodes.Contains(node);
        }

        /// <summary>
        /// Gets the subgraph that is currently higlighted, or null if none is highlighted. 
        /// </summary>
        public SubRootGraph<TNodeId> Highlighted
        {
            get { return this.highlightedSubRootGraph; }
        }

        #region IGraphEntityFormatter Members

        D.ModelData IGraphEntityFormatter.FormatNodeData(M.ICtrlGraphNode node, D.ModelData graphNodeData)
        {
            // Only highlighted nodes that already have line properties are changed. Their border
            // width is doubled, for example 1.5 to 3, while a null width stays null and the color
            // is kept. A copy is returned, so the caller's data is left untouched.
            if (this.highlightedEntities.Contains(node) && graphNodeData.LineProperties != null)
            {
                double? borderWidth = graphNodeData.LineProperties.Width;
                if (borderWidth != null)
                {
                    borderWidth = borderWidth * 2;
                }

                D.ModelData highlightedData = new D.ModelData(graphNodeData);
                D.ModelLineProperties lineProperties = new D.ModelLineProperties();
                lineProperties.Color = graphNodeData.LineProperties.Color;
                lineProperties.Width = borderWidth;
                highlightedData.LineProperties = lineProperties;

                return highlightedData;
            }

            return graphNodeData;
        }

        D.ModelEdgeData IGraphEntityFormatter.FormatEdgeData(M.ICtrlGraphEdge edge, D.ModelEdgeData graphEdgeData)
        {
            // An edge is restyled only if it is highlighted, has a connection and carries
            // GraphEdgeData of this node type. The edge type is needed to choose emphasized or
            // normal styling. Any other edge returns its data unchanged.
            if (this.highlightedEntities.Contains(edge))
            {
                D.ModelConnection connection = graphEdgeData.Connection;
                if (connection != null)
                {
                    GraphEdgeData<TNodeId> graphEdge = edge.Data as GraphEdgeData<TNodeId>;
                    if (graphEdge != null)
                    {
                        return HighlightedEdgeFormatter.FormatHighlightedGraphEdge(
                            edge, graphEdgeData, connection, graphEdge.EdgeType);
                    }
                }
            }
            return graphEdgeData;
        }

        D.ModelFillProperties? IGraphEntityFormatter.FormatEntityFill(D.CtrlObject entity)
        {
            // Returning null leaves every entity's fill as it is. Highlighting changes only
            // borders and edges.
            return null;
        }

        #endregion

        /// <summary>
        /// Gets whether there currently are any highlighted entities.
        /// </summary>
        public bool HasHighlighted
        {
            get { return this.highlightedEntities.Count > 0 || this.highlightedSubTree != null; }
        }

        /// <summary>
        /// Resets the highlighting by releasing the highlighted subgraph and clearing any highlighted entities.
        /// </summary>
        public void ResetHighlighting()
        {
            // Only the reference to the subtree is dropped. The subtree itself stays in its graph,
            // and the pending fields and change flag are left untouched.
            if (this.highlightedSubTree != null)
            {
                this.highlightedSubTree = null;
            }
            this.highlightedEntities.Clear();
            this.highlightedSubRootGraph = null;
        }

        /// <summary>
        /// Clears the highlighted entities, resetting also the subgraph.
        /// </summary>
        public void ClearHighlighted()
        {
            Highlight(null, null, true);
        }

        /// <summary>
        /// Resolves the highlighted entities against the current graph. 
        /// </summary>
        public void ResolveHighlighted()
        {
            ResolveHighlightedEntitiesTarget();
        }

        public void FlushModelUpdates(M.ICtrlGraph rootGraph, U.DiagramViewer diagramView)
        {
            // The root graph's source is expected to be a CollapsedRootGraph whenever a
            // highlighted subgraph is flushed, because node ids are mapped through it below.
            CollapsedRootGraph<TNodeId> collGraph = rootGraph.SourceGraph as CollapsedRootGraph<TNodeId>;
            bool updated = highlightedEntitiesUpdated;
            highlightedEntitiesUpdated = false;
            SubRootGraph<TNodeId> subGraph = highlightedSubRootGraph;

            M.ICtrlSubTree existingTree = null;
            // The sentinel object identifies the highlight subtree among the view's subgraphs.
            // Matching is by reference on Data.
            foreach (M.ICtrlSubTree subTree in diagramView.SubGraphs)
            {
                if (subTree.Data == graphHighlightSubGroupId)
                {
                    existingTree = subTree;
                    break;
                }
            }

            // A rebuild happens only when a subgraph is highlighted and has changed since the last
            // flush. An existing subtree is replaced, and its Expanded state is copied so the
            // user's expand or collapse choice survives.
            if (subGraph != null && updated)
            {
                M.ICtrlSubTree newNode = rootGraph.AddSubGraph(graphHighlightSubGroupId);
                if (existingTree != null)
                {
                    // We want to preserve the user's expand/collapse settings
                    newNode.Expanded = existingTree.Expanded;
                    diagramView.SubGraphs.Remove(existingTree);
                }
                else
                {
                    // A first-time subtree is registered as added and the layout is invalidated,
                    // so the view lays it out.
                    diagramView.AddedSubGraphs.Add(newNode);
                    diagramView.InvalidateLayout(false);
                }
                foreach (GraphNode<TNodeId> sgNode in subGraph.Nodes)
                {
                    // Nodes and edges are mapped the same way as in SyncWithRootGraph. Each object
                    // found is added both to the subtree and to the view's added lists.
                    GraphNode<TNodeId> graphNode = collGraph.GetCollapsedGraphNode(sgNode);
                    M.ICtrlGraphNode gn = rootGraph.FindNodeById(graphNode.Id);
                    if (gn != null)
                    {
                        newNode.Nodes.Add(gn);
                        diagramView.AddedGraphNodes.Add(gn);
                    }
                }

                foreach (GraphEdgeKey<TNodeId> sgEdge in subGraph.Edges)
                {
                    M.ICtrlGraphEdge ge = rootGraph.FindHighestLevelEdge(sgEdge.FromNode, sgEdge.ToNode);
                    if (ge != null)
                    {
                        newNode.Edges.Add(ge);
                        diagramView.AddedGraphEdges.Add(ge);
                    }
                }
            }
            else if (existingTree != null)
            {
                diagramView.InvalidateLayout(false);
            }
        }

        /// <summary>
        /// Identity key for the highlight subtree. Because it is a static field of a generic class,
        /// each TNodeId instantiation gets its own object.
        /// </summary>
        private static readonly object graphHighlightSubGroupId = new object();
    }
}
