/*
 * Implements the abstract VisualGraph on top of a single yFiles DefaultLayoutGraph. Creating a
 * node, group or edge also creates the matching layout element and wrapper, and node and group
 * wrappers are recorded in dictionaries keyed by their layout Node. Destroying removes the layout
 * element, and hiding hides it in the layout graph. Before a layout run, SetUpGrouping or
 * SetUpCopiedGrouping registers grouping data providers on the live graph or on a
 * CopiedLayoutGraph so the layouter sees groups, node IDs, insets and parents. Edge labels are
 * kept as at most one free-model label per edge, built by the label helpers and by
 * CreateVisualEdge.
 */
using System;
using System.Collections.Generic;
using GaltaVan;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.NetMemProfiler.Visualization;
using GaltaVan.UI;
using yWorks.yFiles.Algorithms;
using yWorks.yFiles.Algorithms.Geometry;
using yWorks.yFiles.Layout;
using Point = System.Drawing.Point;
using yWorks.yFiles.Layout.Grouping;
using yWorks.yFiles.Layout.Hierarchic;

namespace GaltaVan.Profiler.Internal.Visualization {
    internal sealed class YFilesVisualGraph : VisualGraph {
        /// <summary>
        /// One free label model is shared by every edge label this graph creates.
        /// </summary>
        private readonly FreeEdgeLabelLayoutModel labelModel = new FreeEdgeLabelLayoutModel();
        /// <summary>
        /// Maps each layout node back to its wrapper; GetNodeNeighbours and GroupNodeProvider rely
        /// on these lookups.
        /// </summary>
        private readonly Dictionary<Node, YFilesVisualNode> nodes = new Dictionary<Node, YFilesVisualNode>();
        private readonly Dictionary<Node, YFilesVisualGroup> groups = new Dictionary<Node, YFilesVisualGroup>();
        private readonly DefaultLayoutGraph graph = new DefaultLayoutGraph();

        internal YFilesVisualGraph(object a)
            : base(a) {
        }

        internal DefaultLayoutGraph GetLayoutGraph() {
            return this.graph;
        }

        /// <summary>
        /// Every neighbour must have been created through CreateVisualNode, since a node with no entry in the
        /// nodes dictionary throws here.
        /// </summary>
        public override IEnumerable<VisualNode> GetNodeNeighbours( VisualNode a) {
            foreach (Node neighbor in ((YFilesVisualNode)a).GetLayoutNode().Neighbors) {
                yield return this.nodes[neighbor];
            }
        }

        /// <summary>
        /// Works like SetUpGrouping but for a copy of the graph: group flags go into a node map
        /// keyed by copied nodes, because the copy's nodes are different objects from the
        /// originals. Returns the parent map.
        /// </summary>
        internal INodeMap SetUpCopiedGrouping(CopiedLayoutGraph copiedGraph) {
            INodeMap nM_Group = copiedGraph.CreateNodeMap();
            foreach (Node groupKey in this.groups.Keys) {
                // Only group nodes are set to true; every other copied node keeps the map's
                // default.
                nM_Group.SetBool(copiedGraph.GetCopiedNode(groupKey), true);
            }
            copiedGraph.AddDataProvider(GroupingKeys.GroupDpKey, nM_Group);
            copiedGraph.AddDataProvider(GroupingKeys.NodeIdDpKey, new NodeIdProvider());
            copiedGraph.AddDataProvider(GroupingKeys.GroupNodeInsetsDpKey, new GroupNodeInsetsProvider());
            INodeMap nM_Parent = copiedGraph.CreateNodeMap();
            copiedGraph.AddDataProvider(GroupingKeys.ParentNodeIdDpKey, nM_Parent);
            IEdgeMap edgeMap = copiedGraph.CreateEdgeMap();
            // The critical-edge map is registered with no entries set here.
            copiedGraph.AddDataProvider(IncrementalHierarchicLayouter.CriticalEdgeDpKey, edgeMap);
            // The casts assume every group and member node was made by this graph's Create
            // methods.
            foreach (YFilesVisualGroup groupNode in this.Groups) {
                foreach (YFilesVisualNode item in groupNode.Nodes) {
                    nM_Parent.Set(copiedGraph.GetCopiedNode(item.GetLayoutNode()), copiedGraph.GetCopiedNode(groupNode.GetLayoutNode()));
                }
            }
            return nM_Parent;
        }

        /// <summary>
        /// On the live graph the group test is answered on demand by GroupNodeProvider, node IDs
        /// are the node objects themselves, and the parent map sends each member node to its
        /// group's layout node. A node listed in two groups ends up with whichever group is visited
        /// last.
        /// </summary>
        internal INodeMap SetUpGrouping( Graph a) {
            this.graph.AddDataProvider(GroupingKeys.GroupDpKey, new GroupNodeProvider(this));
            this.graph.AddDataProvider(GroupingKeys.NodeIdDpKey, new NodeIdProvider());
            this.graph.AddDataProvider(GroupingKeys.GroupNodeInsetsDpKey, new GroupNodeInsetsProvider());
            INodeMap nodeMap = this.graph.CreateNodeMap();
            this.graph.AddDataProvider(GroupingKeys.ParentNodeIdDpKey, nodeMap);
            foreach (YFilesVisualGroup groupNode in this.Groups) {
                foreach (YFilesVisualNode item in groupNode.Nodes) {
                    nodeMap.Set(item.GetLayoutNode(), groupNode.GetLayoutNode());
                }
            }
            return nodeMap;
        }

        internal void SetEdgeLabelBounds(Edge edge, RectangleD bounds) {
            // Empty bounds remove every label on the edge rather than storing a zero-size one.
            if (bounds.IsEmpty) {
                this.graph.SetLabelLayout(edge, ArrayUtilities<IEdgeLabelLayout>.Empty);
            }
            else {
                INodeLayout sourceLayout = this.graph.GetNodeLayout(edge.Source);
                INodeLayout targetLayout = this.graph.GetNodeLayout(edge.Target);
                IEdgeLayout edgeLayout = this.graph.GetEdgeLayout(edge);
                // Passes Y + Height as the oriented rectangle's anchor y, e.g. bounds at (10, 20)
                // sized 30 by 5 give anchor (10, 25), while Box below keeps (10, 20).
                object modelParameter = this.labelModel.CreateModelParameter(new YOrientedRectangle(bounds.X, bounds.Y + bounds.Height, bounds.Width, bounds.Height), edgeLayout, sourceLayout, targetLayout);
                EdgeLabelLayoutImpl edgeLabelLayoutImpl = new EdgeLabelLayoutImpl {
                    PreferredPlacement = LabelPlacements.RightOfEdge,
                    EdgeLabelModel = this.labelModel,
                    ModelParameter = modelParameter,
                    Box = new YRectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height)
                };
                this.graph.SetLabelLayout(edge, new IEdgeLabelLayout[] {
                    edgeLabelLayoutImpl
                });
            }
        }

        /// <summary>
        /// Resizes the edge's single label while keeping its box origin; a zero width or height, or
        /// an empty size, removes all labels instead.
        /// </summary>
        internal void SetEdgeLabelSize(Edge edge, SizeD size) {
            if (size.Width == 0.0 || size.Height == 0.0 || size.IsEmpty) {
                this.graph.SetLabelLayout(edge, ArrayUtilities<IEdgeLabelLayout>.Empty);
                return;
            }
            IEdgeLabelLayout[] edgeLabelLayout = this.graph.GetEdgeLabelLayout(edge);
            EdgeLabelLayoutImpl edgeLabelLayoutImpl;
            // A missing label list, or one with zero or several labels, is replaced by one new
            // label with the model's default parameter; its box then starts at origin (0, 0).
            if (edgeLabelLayout == null || (edgeLabelLayout.Length != 1)) {
                edgeLabelLayoutImpl = new EdgeLabelLayoutImpl {
                    PreferredPlacement = LabelPlacements.RightOfEdge,
                    EdgeLabelModel = this.labelModel,
                    ModelParameter = this.labelModel.DefaultParameter
                };
            }
            else {
                // The cast assumes the single existing label is an EdgeLabelLayoutImpl, as every
                // label this class sets is.
                edgeLabelLayoutImpl = (EdgeLabelLayoutImpl)edgeLabelLayout[0];
            }
            YRectangle box = edgeLabelLayoutImpl.Box;
            // A label with no box yet is placed at (0, 0) with the requested size.
            double x = box != (YRectangle)null ? box.X : 0.0;
            double y = box != (YRectangle)null ? box.Y : 0.0;
            edgeLabelLayoutImpl.Box = new YRectangle(x, y, size.Width, size.Height);
            this.graph.SetLabelLayout(edge, new IEdgeLabelLayout[] {
                edgeLabelLayoutImpl
            });
        }

        protected override VisualEdge CreateVisualEdge(VisualNode a, VisualNode b, object c, SizeD e) {
            Edge edge = this.graph.CreateEdge(((YFilesVisualNode)a).GetLayoutNode(), ((YFilesVisualNode)b).GetLayoutNode());
            // Only a size different from SizeD.Empty gets a label, boxed at the origin; otherwise
            // an explicit empty label array is set.
            if (e != SizeD.Empty) {
                EdgeLabelLayoutImpl edgeLabelLayoutImpl = new EdgeLabelLayoutImpl {
                    Box = new YRectangle(0.0, 0.0, e.Width, e.Height),
                    PreferredPlacement = LabelPlacements.RightOfEdge,
                    EdgeLabelModel = this.labelModel,
                    ModelParameter = this.labelModel.DefaultParameter
                };
                this.graph.SetLabelLayout(edge, new IEdgeLabelLayout[] {
                    edgeLabelLayoutImpl
                });
            }
            else {
                this.graph.SetLabelLayout(edge, ArrayUtilities<IEdgeLabelLayout>.Empty);
            }
            return new YFilesVisualEdge(this, edge, (YFilesVisualNode)a, (YFilesVisualNode)b, c);
        }

        /// <summary>
        /// Group nodes start at one by one; their real bounds come from the layout or from SetBounds of the group.
        /// </summary>
        protected override  VisualGroup CreateVisualGroup(object a) {
            Node node = this.graph.CreateNode();
            INodeLayout nodeLayout = this.graph.GetNodeLayout(node);
            nodeLayout.SetSize(1.0, 1.0);
            YFilesVisualGroup visualGroup = new YFilesVisualGroup(node, nodeLayout, a);
            this.groups.Add(node, visualGroup);
            return visualGroup;
        }

        /// <summary>
        /// The location is written only when given; otherwise the layout keeps its default position
        /// and the wrapper reports no location.
        /// </summary>
        protected override VisualNode CreateVisualNode(object a, PointD? b, SizeD c) {
            Node node = this.graph.CreateNode();
            INodeLayout nodeLayout = this.graph.GetNodeLayout(node);
            nodeLayout.SetSize(c.Width, c.Height);
            if (b.HasValue) {
                nodeLayout.SetLocation(b.Value.X, b.Value.Y);
            }
            YFilesVisualNode visualNode = new YFilesVisualNode(node, nodeLayout, b.HasValue, a);
            this.nodes.Add(node, visualNode);
            return visualNode;
        }

        protected override void DestroyVisualEdge(VisualEdge a) {
            YFilesVisualEdge visualEdge = (YFilesVisualEdge)a;
            // An edge whose layout edge is no longer in the graph is skipped, so destroying it
            // again does not fail.
            if (this.graph.Contains(visualEdge.GetLayoutEdge())) {
                this.graph.RemoveEdge(visualEdge.GetLayoutEdge());
            }
        }

        protected override void DestroyVisualGroup( VisualGroup a) {
            YFilesVisualGroup visualGroup = (YFilesVisualGroup)a;
            // The layout node is removed only if the group was still registered, so a second
            // destroy does nothing.
            if (this.groups.Remove(visualGroup.GetLayoutNode())) {
                this.graph.RemoveNode(visualGroup.GetLayoutNode());
            }
        }

        protected override void DestroyVisualNode( VisualNode a) {
            YFilesVisualNode visualNode = (YFilesVisualNode)a;
            this.nodes.Remove(visualNode.GetLayoutNode());
            // Unhiding first puts a node hidden by HideVisualNode back into the graph so
            // RemoveNode can find it.
            this.graph.Unhide(visualNode.GetLayoutNode());
            this.graph.RemoveNode(visualNode.GetLayoutNode());
        }

        protected override void HideVisualEdge( VisualEdge a) {
            YFilesVisualEdge visualEdge = (YFilesVisualEdge)a;
            // Hiding keeps the edge object but takes it out of the graph, so layouts run without
            // it.
            this.graph.Hide(visualEdge.GetLayoutEdge());
        }

        protected override void HideVisualNode( VisualNode a) {
            YFilesVisualNode visualNode = (YFilesVisualNode)a;
            this.graph.Hide(visualNode.GetLayoutNode());
        }

        /// <summary>
        /// Returns the same 10-unit insets on all sides for every key, so all groups get equal
        /// padding.
        /// </summary>
        private sealed class GroupNodeInsetsProvider : IDataProvider {
            private readonly yWorks.yFiles.Util.Geom.Insets insets = new yWorks.yFiles.Util.Geom.Insets(10.0, 10.0, 10.0, 10.0);

            internal GroupNodeInsetsProvider() {
            }

            public object Get(object dpKey) {
                return this.insets;
            }

            public bool GetBool(object dpKey) {
                return false;
            }

            public double GetDouble(object dpKey) {
                return 0.0;
            }

            public int GetInt(object dpKey) {
                return 0;
            }
        }

        /// <summary>
        /// Answers the group test by looking up the groups dictionary at query time, so groups
        /// created after registration are still recognised.
        /// </summary>
        private sealed class GroupNodeProvider : IDataProvider {
            private readonly YFilesVisualGraph owner;

            internal GroupNodeProvider(YFilesVisualGraph owner) {
                this.owner = owner;
            }

            public object Get(object dpKey) {
                return false;
            }

            public bool GetBool(object dpKey) {
                return this.owner.groups.ContainsKey((Node)dpKey);
            }

            public double GetDouble(object dpKey) {
                return 0.0;
            }

            public int GetInt(object dpKey) {
                return 0;
            }
        }

        /// <summary>
        /// Returns each key as its own ID, which matches the parent maps whose values are layout
        /// nodes.
        /// </summary>
        private sealed class NodeIdProvider : IDataProvider {
            public object Get(object dpKey) {
                return dpKey;
            }

            public bool GetBool(object dpKey) {
                return false;
            }

            public double GetDouble(object dpKey) {
                return 0.0;
            }

            public int GetInt(object dpKey) {
                return 0;
            }
        }
    }
}
