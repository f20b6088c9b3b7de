/*
 * Tracks which sub-graph is highlighted and feeds it into building and painting the diagram.
 * SetImmediate and SetDeferred record the highlighted sub-graph and set graphMgr's start node.
 * ExtendModel or ApplyHighlight then put that sub-graph's plotted nodes and edges into a model
 * group keyed by one shared static object. Finish must run after ExtendModel, because it takes the
 * pending model and resolves the highlighted nodes and edges into the collapsed items list. The
 * paint-data callbacks and Active read that list, and state is shared through this manager's
 * fields and graphMgr's nodes, extraNodeIDs and extended-model lock.
 */
using System;
using System.Collections.Generic;

using GaltaVan.NetMemProfiler.Visualization;
using GaltaVan.Profiler.Memory.Graph;

namespace GaltaVan.NetMemProfiler {
    public partial class HighlightGraphManager<TID>
        : IBaseGraphNodePaintData
        where TID : IEquatable<TID> {

        /// <summary>
        /// Identity key for the highlight group: GetGroup and CreateGroup are passed this object,
        /// and ApplyHighlight finds a reused group by comparing its UserData to it by reference.
        /// </summary>
        static readonly object HighlightGroup = new object();

        /// <summary>
        /// Highlight group read back from the working model in FinishHighlight; when non-null,
        /// SetImmediate rebuilds the diagram and Active reports true.
        /// </summary>
        ItemGroup extendedDisplayData;

        internal HighlightGraphManager(GraphVisManager<TID> graphMgr) {
            this.graphMgr = graphMgr;
        }

        /// <summary>
        /// Rebuilds the diagram only when a highlight group is known; otherwise it just updates the
        /// start node when node is non-null. ResetModel calls this with a null graph and node.
        /// </summary>
        public void SetImmediate(SubRootGraph<TID> subGraph, GraphNode<TID> node, bool highlight) {
            highlightGraph = subGraph;
            inHighlight = highlight;

            SetHighlightNode(subGraph);

            if (extendedDisplayData != null) {
                graphMgr.workingModel.RemoveGroup(extendedDisplayData);

                // Stays null when highlight is false, so no previous group is offered for reuse
                // and its layout is not carried over.
                ExtendedDisplayData extDispData = null;
                if (highlight) {
                    extDispData = new ExtendedDisplayData();
                    extDispData.ReusedGroups.Add(extendedDisplayData);
                }


                // Cleared here; FinishHighlight reads the group again from the working model after
                // the rebuild.
                this.extendedDisplayData = null;

                // Falls back to a fresh highlight node when the node has no collapsed counterpart,
                // so RecreateDiagram always gets a start node.
                CollapsedGraphNode start = graphMgr.GetCollapsedGraphNodeOrRoot(node, true);
                if (start == null) {
                    start = graphMgr.CreateHighlightGraphNode(graphMgr.workingModel, null, graphMgr.viewSettings);
                }

                // The finally block releases the extended model's lock even if RecreateDiagram
                // throws.
                graphMgr.extendedModel.Lock();
                try {
                    SetStartNode(node);
                    graphMgr.RecreateDiagram(highlight ? DiagramCreationType.Highlight : DiagramCreationType.Normal, start, extDispData, null);
                } finally {
                    graphMgr.extendedModel.Unlock(null);
                }
            } else if (node != null)
                SetStartNode(node);
        }

        /// <summary>
        /// Records the highlight without rebuilding the diagram; the flags are only passed on to
        /// UpdateHighlightState.
        /// </summary>
        public void SetDeferred(SubRootGraph<TID> subGraph, GraphNode<TID> node, bool[] flags) {
            highlightGraph = subGraph;
            // Always set to true here, so a later ApplyHighlight adds the group.
            inHighlight = true;

            graphMgr.extendedModel.Lock();
            try {
                SetHighlightNode(subGraph);
                SetStartNode(node);
                UpdateHighlightState(subGraph, node, flags);
            } finally {
                graphMgr.extendedModel.Unlock(null);
            }
        }

        /// <summary>
        /// Replaces graphMgr.nodes with a one-element array holding node, or with null, and clears
        /// extraNodeIDs in both cases.
        /// </summary>
        void SetStartNode(GraphNode<TID> node) {
            graphMgr.extendedModel.Lock();
            try {
                if (node != null) {
                    graphMgr.nodes = new GraphNode<TID>[1] { node };
                    graphMgr.extraNodeIDs = null;
                } else {
                    graphMgr.nodes = null;
                    graphMgr.extraNodeIDs = null;
                }
            } finally {
                graphMgr.extendedModel.Unlock(null);
            }
        }

        /// <summary>
        /// Adds the highlight group to the passed model
        /// </summary>
        /// <param name="model"></param>
        /// <param name="displayData"></param>
        /// <param name="collapsedGraph"></param>
        /// <param name="highlightedSubGraph"></param>
        internal void ExtendModel(GraphModel model, ExtendedDisplayData displayData,
            CollapsedRootGraph<TID> collapsedGraph, SubRootGraph<TID> highlightedSubGraph) {
            // A null or empty sub-graph still records the model as pending but with no highlight
            // graph, so FinishHighlight then clears highlightGraph if the model is the working
            // one.
            if (highlightedSubGraph != null && highlightedSubGraph.Nodes.Count > 0) {
                this.pendingModel = model;
                this.pendingHighlightGraph = highlightedSubGraph;

                if (highlightedSubGraph != null && highlightedSubGraph.Nodes.Count > 0) {
                    List<CollapsedGraphNode> highlightHighlightedNodes = new List<CollapsedGraphNode>();
                    List<CollapsedGraphEdge> highlightHighlightedEdges = new List<CollapsedGraphEdge>();

                    // Each highlighted node is mapped to its collapsed node and looked up by id in
                    // this model; nodes the model does not plot are skipped.
                    foreach (GraphNode<TID> node in highlightedSubGraph.Nodes) {
                        GraphNode<TID> collNode = collapsedGraph.GetCollapsedGraphNode(node);
                        CollapsedGraphNode plotNode = model.GetNodeById(collNode.Id);
                        if (plotNode != null)
                            highlightHighlightedNodes.Add(plotNode);
                    }

                    // Edges are looked up by their endpoints, and those missing from the model are
                    // skipped.
                    foreach (GraphEdgeKey<TID> edge in highlightedSubGraph.Edges) {
                        CollapsedGraphEdge collEdge = model.GetEdge(edge.FromNode, edge.ToNode);
                        if (collEdge != null)
                            highlightHighlightedEdges.Add(collEdge);
                    }

                    // A group is only made or refilled when at least one node is plotted, so
                    // matching edges alone add nothing. An existing group is emptied and reused
                    // rather than replaced.
                    if (highlightHighlightedNodes.Count > 0) {
                        ItemGroup highlightGroup = model.GetGroup(HighlightGroup);
                        if (highlightGroup == null) {
                            highlightGroup = model.CreateGroup(HighlightGroup);
                        } else
                            highlightGroup.Clear();

                        displayData.DisplayGroups.Add(highlightGroup);
                        foreach (CollapsedGraphNode plotNode in highlightHighlightedNodes) {
                            highlightGroup.Nodes.Add(plotNode);
                        }
                        foreach (CollapsedGraphEdge plotEdge in highlightHighlightedEdges) {
                            highlightGroup.Edges.Add(plotEdge);
                        }
                    }
                }
            } else {
                this.pendingModel = model;
                this.pendingHighlightGraph = null;
            }
        }

        /// <summary>
        /// Rebuilds highlightHighlightedNodes from highlightGraph, mixing collapsed nodes and
        /// collapsed edges, for the paint callbacks and Active.
        /// </summary>
        void FinishHighlight() {
            this.extendedDisplayData = graphMgr.workingModel.GetGroup(HighlightGroup);
            // The pending sub-graph is adopted only when ExtendModel targeted the current working
            // model; otherwise the previous highlightGraph is kept.
            if (pendingModel == graphMgr.workingModel) {
                highlightGraph = this.pendingHighlightGraph;
                inHighlight = true;
            }

            this.pendingModel = null;
            this.pendingHighlightGraph = null;

            highlightHighlightedNodes.Clear();

            if (highlightGraph != null) {
                foreach (GraphNode<TID> node in highlightGraph.Nodes) {
                    CollapsedGraphNode plotNode = graphMgr.GetCollapsedGraphNodeOrRoot(node, true);
                    if (plotNode != null) {
                        highlightHighlightedNodes.Add(plotNode);
                    }
                }
                foreach (GraphEdgeKey<TID> edge in highlightGraph.Edges) {
                    // An edge is highlighted only when both ends resolve to a collapsed node or
                    // parent and a collapsed edge joins them.
                    CollapsedGraphNode fromNode = graphMgr.GetCollapsedGraphNodeOrParent(edge.FromNode, true);
                    CollapsedGraphNode toNode = graphMgr.GetCollapsedGraphNodeOrParent(edge.ToNode, true);
                    if (fromNode != null && toNode != null) {
                        CollapsedGraphEdge plotEdge = graphMgr.GetCollapsedGraphEdge(fromNode, toNode);
                        if (plotEdge != null) {
                            highlightHighlightedNodes.Add(plotEdge);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only when the edge exists both in the full graph and in the highlighted sub-graph.
        /// </summary>
        public bool ContainsCollapsedGraphEdge(GraphNode<TID> fromNode, GraphNode<TID> toNode) {
            if (highlightGraph != null) {
                GraphEdgeKey<TID> sgEdge = new GraphEdgeKey<TID>(fromNode, toNode);
                if (graphMgr.graph.ContainsEdge(sgEdge))
                    return highlightGraph.Edges.Contains(sgEdge);
            }

            return false;
        }

        /// <summary>
        /// Checks membership by the uncollapsed node, so it does not depend on Finish having run.
        /// </summary>
        public bool ContainsGraphNode(SingleGraphNode<TID> node) {
            return (highlightGraph != null
                && highlightGraph.Nodes.Contains(node));
        }

        public SubRootGraph<TID> HighlightGraph {
            get { return highlightGraph; }
        }

        CollapsedGraphNodePaintData IBaseGraphNodePaintData.GetPaintData(
            CollapsedGraphNode collapsedNode, CollapsedGraphNodePaintData data) {
            // A highlighted node that has a shape gets a copied paint data with a new shape
            // keeping the colour scheme and doubling the pen width, e.g. 1.5 becomes 3.0. An unset
            // width stays unset, and the passed data is left as is.
            if (highlightHighlightedNodes.Contains(collapsedNode) && data.Shape != null) {
                double? penWidth = data.Shape.PenWidth;
                if (penWidth.HasValue)
                    penWidth = penWidth.Value * 2.0;

                CollapsedGraphNodePaintData newData = new CollapsedGraphNodePaintData(data);
                NodeShape newShape = new NodeShape();
                newShape.ColorScheme = data.Shape.ColorScheme;
                newShape.PenWidth = penWidth;
                newData.Shape = newShape;

                return newData;
            }

            return data;
        }

        CollapsedGraphEdgePaintData IBaseGraphNodePaintData.GetLinkPaintData(CollapsedGraphEdge edge, 
        CollapsedGraphEdgePaintData diagramLink) {
            // A highlighted edge is redrawn through CreateLink using its edge type only when it
            // has a colour scheme and GraphEdgeData user data; otherwise the link is returned
            // unchanged.
            if (highlightHighlightedNodes.Contains(edge)) {
                EdgeColorScheme colorScheme = diagramLink.ColorScheme;
                if (colorScheme != null) {
                    GraphEdgeData<TID> edgeData = edge.UserData as GraphEdgeData<TID>;
                    if (edgeData != null)
                        return GraphEdgeLinkBase.CreateLink(edge, diagramLink, colorScheme, edgeData.EdgeType);
                }
            }

            return diagramLink;

        }

        /// <summary>
        /// Highlighting adds no relative memory figure for any item.
        /// </summary>
        RelativeMemory? IBaseGraphNodePaintData.GetRelativeUnreleasedMemory(Item item) {
            return null;
        }

        /// <summary>
        /// Returns true, if this manager is active
        /// </summary>
        public bool Active {
            get {
                // Stays true after Reset as long as the highlighted-items list holds entries.
                return highlightHighlightedNodes.Count > 0
                    || extendedDisplayData != null;
            }
        }

        /// <summary>
        /// Clears the highlight graph, the captured group and the item list, but leaves
        /// inHighlight, the pending fields and any group already in a model untouched.
        /// </summary>
        public void Reset() {
            if (extendedDisplayData != null) {
                extendedDisplayData = null;
            }

            highlightHighlightedNodes.Clear();
            highlightGraph = null;
        }

        /// <summary>
        /// Resets the model
        /// </summary>
        public void ResetModel() {
            SetImmediate(null, null, true);
        }

        /// <summary>
        /// Finalizes the extension of the model
        /// </summary>
        public void Finish() {
            FinishHighlight();
        }

        /// <summary>
        /// Adds a highlight group only when a highlight graph exists and inHighlight is set. If
        /// ReusedGroups holds a group tagged with HighlightGroup, its layout is copied into the new
        /// group and it is taken out of ReusedGroups; otherwise the new group goes into
        /// DisplayGroups.
        /// </summary>
        public void ApplyHighlight(GraphModel model, ExtendedDisplayData displayData) {
            CollapsedRootGraph<TID> collapsedGraph = model.Graph as CollapsedRootGraph<TID>;
            bool applyHighlight = inHighlight;
            SubRootGraph<TID> subGraph = highlightGraph;
            if (subGraph != null) {
                if (applyHighlight) {
                    ItemGroup group = model.CreateGroup(HighlightGroup);
                    ItemGroup previousGroup = null;
                    foreach (ItemGroup reusedGroup in displayData.ReusedGroups) {
                        if (reusedGroup.UserData == HighlightGroup) {
                            previousGroup = reusedGroup;
                            break;
                        }
                    }

                    if (previousGroup != null) {
                        group.CopyLayout(previousGroup.Layout);
                        displayData.ReusedGroups.Remove(previousGroup);
                    } else
                        displayData.DisplayGroups.Add(group);

                    foreach (GraphNode<TID> node in subGraph.Nodes) {
                        GraphNode<TID> collNode = collapsedGraph.GetCollapsedGraphNode(node);
                        CollapsedGraphNode plotNode = model.GetNodeById(collNode.Id);
                        // Plotted nodes and edges are added both to the group and to the display
                        // lists, so they are drawn even when the group came from reuse.
                        if (plotNode != null) {
                            group.Nodes.Add(plotNode);
                            displayData.DisplayNodes.Add(plotNode);
                        }
                    }

                    foreach (GraphEdgeKey<TID> edge in highlightGraph.Edges) {
                        CollapsedGraphEdge plotEdge = model.GetEdge(edge.FromNode, edge.ToNode);
                        if (plotEdge != null) {
                            group.Edges.Add(plotEdge);
                            displayData.DisplayEdges.Add(plotEdge);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sub-graph currently highlighted, set directly by the Set methods or adopted from the
        /// pending fields in FinishHighlight.
        /// </summary>
        SubRootGraph<TID> highlightGraph;
        /// <summary>
        /// Model and sub-graph recorded by ExtendModel and consumed, then cleared, by
        /// FinishHighlight.
        /// </summary>
        GraphModel pendingModel;
        SubRootGraph<TID> pendingHighlightGraph;

        /// <summary>
        /// Stays false until SetImmediate, SetDeferred or FinishHighlight sets it, and
        /// ApplyHighlight adds nothing while it is false.
        /// </summary>
        bool inHighlight = false;

        /// <summary>
        /// Holds both collapsed nodes and collapsed edges, which are both Items, so one list serves
        /// the node and edge paint callbacks.
        /// </summary>
        List<Item> highlightHighlightedNodes = new List<Item>();
    }
}
