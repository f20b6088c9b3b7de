/*
 * Computes layered layouts for visual graphs with the yFiles incremental hierarchic layouter. A
 * full layout runs on a CopiedLayoutGraph of the graph's layout graph, either synchronously
 * (PerformLayout) or on a background worker (BeginLayout, which PerformLayoutAsync wraps as a
 * Task). An incremental layout runs directly on the layout graph, with hints for the changed nodes
 * and edges. Both paths turn the NodeLayer lists into layer constraints, and optionally into
 * left-to-right sequence constraints, before the layouter runs. Afterwards the result is shifted
 * so an anchor node keeps its position, nodes without a location are put next to positioned
 * neighbours, and missing group bounds are computed from their members.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Internal.Visualization;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Threading;
using GaltaVan.UI;
using yWorks.yFiles.Algorithms;
using yWorks.yFiles.Algorithms.Util;
using yWorks.yFiles.Layout;
using yWorks.yFiles.Layout.Grouping;
using yWorks.yFiles.Layout.Hierarchic;
using yWorks.yFiles.Layout.Hierarchic.Incremental;
using d;

namespace GaltaVan.NetMemProfiler.Visualization {
    public class YFilesGraphProvider : IVisualGraphProvider {
        public enum BWP { P, Q, i, J, D, Y, H }

        public YFilesGraphProvider() {
        }

        VisualGraph IVisualGraphProvider.CreateVisualGraph(object data) {
            return CreateVisualGraph(data);
        }

        /// <summary>
        /// Forwards to BeginLayout, with fixedLayers acting as the per-layer sequence flags, and
        /// turns the AsyncOp into a Task: the continuation runs synchronously on whichever thread
        /// completes the operation and either unwraps the layout or throws.
        /// </summary>
        public System.Threading.Tasks.Task<VisualGraphLayout> PerformLayoutAsync(VisualGraph visualGraph, NodeLayer[] nodeLayers, VisualNode stableNode, ICollection<GraphNodeId[]> nodeOrders, bool[] fixedLayers, OpInfoToken opInfo) {
            // An error or cancellation of the layout operation is rethrown by the returned task.
            return BeginLayout(visualGraph, nodeLayers, stableNode, nodeOrders, fixedLayers).GetResultAsync().ContinueWith(t => t.Result.HasResult ? t.Result.Result : throw t.Result.Error, System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// The incremental layout runs on the calling thread and the task is already completed when
        /// returned, so an exception from PerformIncrementalLayout propagates from this call
        /// instead of through the task.
        /// </summary>
        public System.Threading.Tasks.Task<VisualGraphLayout> PerformIncrementalLayoutAsync(VisualGraph visualGraph, NodeLayer[] nodeLayers, VisualNode stableNode, VisualGraphChanges graphChanges, OpInfoToken opInfo) {
            return System.Threading.Tasks.Task.FromResult(PerformIncrementalLayout(visualGraph, nodeLayers, stableNode, graphChanges));
        }

        public VisualGraph CreateVisualGraph(object source) {
            return new YFilesVisualGraph(source);
        }

        public VisualGraphLayout PerformIncrementalLayout(VisualGraph visualGraph, NodeLayer[] layers, VisualNode anchorNode, VisualGraphChanges changes) {
            if (!(visualGraph is YFilesVisualGraph)) {
                // Only graphs created by CreateVisualGraph are accepted, because the layout works on the yFiles
                // graph that YFilesVisualGraph wraps.
                throw new ArgumentException("The VisualGraph must be created using YFilesGraphProvider");
            }
            YFilesVisualGraph graph = (YFilesVisualGraph)visualGraph;
            // Unlike the full layout, this path works on the graph's own layout graph, not on a
            // copy, so every data provider and node map added here must be removed in the finally
            // block below.
            DefaultLayoutGraph layoutGraph = graph.GetLayoutGraph();
            IncrementalHierarchicLayouter layouter = CreateHierarchicLayouter();
            INodeMap nodeIdMap = graph.SetUpGrouping(layoutGraph);
            IGraphLayout layout;
            Dictionary<VisualNode, NodeLayer> nodeLayers = new Dictionary<VisualNode, NodeLayer>();
            HashSet<VisualNode> incrementalNodes = new HashSet<VisualNode>();
            // The set is later extended by CreateLayerConstraints, so it is copied from the
            // changes rather than used directly.
            incrementalNodes.UnionWith(changes.AffectedNodes);
            ILayerConstraintFactory layerConstraints = CreateLayerConstraints(graph, layouter, layoutGraph, layers, incrementalNodes, nodeLayers);
            IIncrementalHintsFactory hintsFactory = layouter.CreateIncrementalHintsFactory();
            IDataMap hints = Maps.CreateHashedDataMap();
            // Nodes in the set get a hint to be given a layer again, while every other node keeps
            // its current layer; affected edges get a hint to be sequenced again below.
            foreach (YFilesVisualNode node in incrementalNodes) {
                hints.Set(node.GetLayoutNode(), hintsFactory.CreateLayerIncrementallyHint(node.GetLayoutNode()));
            }
            Edge edge;
            foreach (YFilesVisualEdge visualEdge in changes.AffectedEdges) {
                edge = visualEdge.GetLayoutEdge();
                hints.Set(edge, hintsFactory.CreateSequenceIncrementallyHint(edge));
            }
            try {
                layouter.LayoutMode = LayoutMode.Incremental;
                layoutGraph.AddDataProvider(IncrementalHierarchicLayouter.IncrementalHintsDpKey, hints);
                // If the incremental run fails with a non-fatal exception, the layout is
                // recomputed from scratch without the hints, so the caller still receives a
                // layout; fatal exceptions propagate unchanged.
                try {
                    layout = layouter.CalcLayout(layoutGraph);
                } catch (Exception ex) {
                    if (ExceptionManager.IsFatalException(ex)) {
                        throw;
                    }
                    layouter.LayoutMode = LayoutMode.FromScratch;
                    layoutGraph.RemoveDataProvider(IncrementalHierarchicLayouter.IncrementalHintsDpKey);
                    layout = layouter.CalcLayout(layoutGraph);
                }
            } finally {
                // Runs on both the success and the failure path, leaving the layout graph without
                // the hints provider and the node id map that SetUpGrouping added.
                layerConstraints.Dispose();
                layoutGraph.RemoveDataProvider(IncrementalHierarchicLayouter.IncrementalHintsDpKey);
                layoutGraph.DisposeNodeMap(nodeIdMap);
            }
            VisualGraphLayout result = new YFilesGraphLayout(layout);
            // Translates the whole drawing so the anchor keeps the position it had before this
            // layout. For example, anchor bounds X = 100 and a computed X = 40 give dx = 60, and
            // every node and bend point moves 60 to the right.
            if (anchorNode != null) {
                RectangleD anchorBounds = anchorNode.Bounds;
                INodeLayout anchorLayout = layout.GetNodeLayout(((YFilesVisualNode)anchorNode).GetLayoutNode());
                double dx = anchorBounds.X - anchorLayout.X;
                double dy = anchorBounds.Y - anchorLayout.Y;
                ShiftContents(layoutGraph, layout, dx, dy);
            }
            // Runs after the shift, because placement derives new positions from neighbours' final
            // bounds.
            PlaceUnpositionedNodes(graph, result);
            foreach (VisualGroup group in visualGraph.Groups) {
                ComputeGroupBounds(group, result);
            }
            return result;
        }

        /// <summary>
        /// Synchronous full layout; constrainSequence, when given, needs at least one flag per
        /// entry of layers. The copied graph, constraint factories and node map are released only
        /// after CreateResult has read the layout.
        /// </summary>
        public VisualGraphLayout PerformLayout(VisualGraph visualGraph, NodeLayer[] layers, VisualNode anchorNode, bool[] constrainSequence) {
            if (!(visualGraph is YFilesVisualGraph)) {
                throw new ArgumentException("The VisualGraph must be created using YFilesGraphProvider");
            }
            YFilesVisualGraph graph = (YFilesVisualGraph)visualGraph;
            LayoutState state = CreateLayoutState(graph, layers, anchorNode, null, constrainSequence);
            state.Layouter.LayoutMode = LayoutMode.FromScratch;
            state.Layouter.DoLayout(state.CopiedGraph);
            VisualGraphLayout result = CreateResult(graph, state);
            state.Release();
            return result;
        }

        /// <summary>
        /// This is the same as PerformLayout, but the layout runs on a background worker. The returned
        /// operation reports progress and can be cancelled. The state is released in
        /// OnLayoutCompleted.
        /// </summary>
        public AsyncOp<VisualGraphLayout> BeginLayout(VisualGraph visualGraph, NodeLayer[] layers, VisualNode anchorNode, ICollection<GraphNodeId[]> nodeOrder, bool[] constrainSequence) {
            // The operation object carries the graph, state and worker to the background method
            // and the completion callback, which are instance methods of it.
            LayoutOperation operation = new LayoutOperation();
            operation.Owner = this;
            if (!(visualGraph is YFilesVisualGraph)) {
                throw new ArgumentException("The VisualGraph must be created using YFilesGraphProvider");
            }
            operation.VisualGraph = (YFilesVisualGraph)visualGraph;
            // All constraints are built here on the calling thread; only the layouter run happens
            // on the worker.
            operation.State = CreateLayoutState(operation.VisualGraph, layers, anchorNode, nodeOrder, constrainSequence);
            operation.Worker = new LayoutWorker();
            operation.Worker.ProgressTracker.StartWork("Calculating graph layout", ProgressType.Unknown, false);
            // DoLayout runs on the worker; OnLayoutCompleted builds the result, completes the
            // returned operation and releases the state.
            AsyncWorkerBase.ExecuteAsync(new AsyncWorkerMethodInvoker(operation.DoLayout), new GaltaVan.Threading.AsyncCallback(operation.OnLayoutCompleted));
            return operation.Worker.ActiveOperation;
        }

        /// <summary>
        /// Adds (dx, dy) to every node location and to every bend point of every edge, so the
        /// drawing moves as one piece and the relative geometry stays unchanged.
        /// </summary>
        private static void ShiftContents(Graph graph, IGraphLayout layout, double dx, double dy) {
            foreach (Node node in graph.Nodes) {
                INodeLayout nodeLayout = layout.GetNodeLayout(node);
                nodeLayout.SetLocation(nodeLayout.X + dx, nodeLayout.Y + dy);
            }
            foreach (Edge edge in graph.Edges) {
                IEdgeLayout edgeLayout = layout.GetEdgeLayout(edge);
                for (int k = 0; k < edgeLayout.PointCount(); k++) {
                    var point = edgeLayout.GetPoint(k);
                    edgeLayout.SetPoint(k, point.X + dx, point.Y + dy);
                }
            }
        }

        /// <summary>
        /// The layouter ran on the copy, so the layout is read through LayoutForOriginalGraph,
        /// keyed by the original graph's nodes, which is what GetLayoutNode returns.
        /// </summary>
        private VisualGraphLayout CreateResult(YFilesVisualGraph graph, LayoutState state) {
            IGraphLayout layout = state.CopiedGraph.LayoutForOriginalGraph;
            // AnchorBounds was captured in CreateLayoutState before the layout ran, so the shift
            // restores the anchor's pre-layout position; the copy itself serves as the layout
            // being shifted.
            if (state.AnchorNode != null) {
                INodeLayout anchorLayout = layout.GetNodeLayout(((YFilesVisualNode)state.AnchorNode).GetLayoutNode());
                double dx = state.AnchorBounds.X - anchorLayout.X;
                double dy = state.AnchorBounds.Y - anchorLayout.Y;
                ShiftContents(state.CopiedGraph, state.CopiedGraph, dx, dy);
            }
            VisualGraphLayout result = new YFilesGraphLayout(layout);
            PlaceUnpositionedNodes(graph, result);
            foreach (VisualGroup group in graph.Groups) {
                ComputeGroupBounds(group, result);
            }
            return result;
        }

        /// <summary>
        /// Preserves the current left-to-right order inside each layer whose flag is set. For
        /// example, nodes with Left = 30, 10 and 20 are sorted to 10, 20, 30 and chained as "20
        /// after 10" and "30 after 20". Layers with a single node need no constraint.
        /// </summary>
        private void ConstrainSequence(YFilesVisualGraph graph, LayoutState state, NodeLayer[] layers, YFilesVisualNode anchorNode, bool[] constrainSequence) {
            CopiedLayoutGraph layoutGraph = state.CopiedGraph;
            ISequenceConstraintFactory sequenceConstraints = state.Layouter.CreateSequenceConstraintFactory(state.CopiedGraph);
            state.SequenceConstraints = sequenceConstraints;
            for (int index = 0; index < layers.Length; index++) {
                NodeLayer layer = layers[index];
                if (layer.Nodes.Count > 1 && constrainSequence[index]) {
                    VisualNode[] nodes = System.Linq.Enumerable.ToArray(layer.Nodes);
                    System.Array.Sort(nodes, (x, y) => x.Bounds.Left.CompareTo(y.Bounds.Left));
                    for (int r = 1; r < layer.Nodes.Count; r++) {
                        sequenceConstraints.AddPlaceNodeAfterConstraint(((YFilesVisualNode)nodes[r - 1]).GetLayoutNode(), ((YFilesVisualNode)nodes[r]).GetLayoutNode());
                    }
                }
            }
            // No explicit node order is passed here, so this call only attaches the isolated nodes
            // after anchorNode.
            AddSequenceConstraints(graph, layoutGraph, anchorNode, sequenceConstraints, null);
        }

        /// <summary>
        /// Each non-empty layer is represented by its first node: the other nodes are tied to it
        /// with same-layer constraints, and constraints between layers are expressed only through
        /// these representatives. nodeLayers, when given, maps each node to its layer;
        /// Dictionary.Add throws if a node is recorded twice.
        /// </summary>
        private ILayerConstraintFactory CreateLayerConstraints(YFilesVisualGraph graph, IncrementalHierarchicLayouter layouter, Graph layoutGraph, NodeLayer[] layers, ICollection<VisualNode> incrementalNodes, Dictionary<VisualNode, NodeLayer> nodeLayers) {
            ILayerConstraintFactory layerConstraints = layouter.CreateLayerConstraintFactory(layoutGraph);
            NodeLayer previousLayer = null;
            foreach (NodeLayer layer in layers) {
                if (layer.Nodes.Count > 0) {
                    YFilesVisualNode firstNode = (YFilesVisualNode)layer.Nodes[0];
                    bool addLayer = false;
                    foreach (YFilesVisualNode node in layer.Nodes) {
                        // Incremental mode only: if any node of the layer is not yet marked as
                        // changed, the whole layer is marked, so all of its nodes are given layers
                        // again together with their representative.
                        if (incrementalNodes != null && !incrementalNodes.Contains(node)) {
                            addLayer = true;
                            break;
                        }
                    }
                    if (addLayer) {
                        incrementalNodes.Add(firstNode);
                    }
                    Node firstLayoutNode = firstNode.GetLayoutNode();
                    if (nodeLayers != null) {
                        nodeLayers.Add(firstNode, layer);
                    }
                    if (layer.Nodes.Count > 1) {
                        for (int index = 1; index < layer.Nodes.Count; index++) {
                            YFilesVisualNode node = (YFilesVisualNode)layer.Nodes[index];
                            Node layoutNode = node.GetLayoutNode();
                            if (addLayer) {
                                incrementalNodes.Add(node);
                            }
                            layerConstraints.AddPlaceNodeInSameLayerConstraint(firstLayoutNode, layoutNode);
                            if (nodeLayers != null) {
                                nodeLayers.Add(node, layer);
                            }
                        }
                    }
                    // Chains successive non-empty layers: the previous layer's representative goes
                    // above this one, which fixes the order of the layers as given in the array.
                    if (previousLayer != null) {
                        Node previousLayoutNode = ((YFilesVisualNode)previousLayer.Nodes[0]).GetLayoutNode();
                        layerConstraints.AddPlaceNodeAboveConstraint(previousLayoutNode, firstLayoutNode);
                    }
                    foreach (VisualNode below in layer.NodesBelow) {
                        Node belowNode = ((YFilesVisualNode)below).GetLayoutNode();
                        // Nodes without edges are left out of the below/above constraints here;
                        // isolated nodes are handled separately after this loop.
                        if (belowNode.Degree > 0) {
                            layerConstraints.AddPlaceNodeBelowConstraint(belowNode, firstLayoutNode);
                        }
                    }
                    foreach (VisualNode above in layer.NodesAbove) {
                        Node aboveNode = ((YFilesVisualNode)above).GetLayoutNode();
                        if (aboveNode.Degree > 0) {
                            layerConstraints.AddPlaceNodeAboveConstraint(aboveNode, firstLayoutNode);
                        }
                    }
                    previousLayer = layer;
                }
            }
            // Puts every node with no edges into the first layer by tying it to a reference node
            // of layers[0], chosen as the first node there that is not marked as changed.
            if (layers.Length > 0 && layers[0].Nodes.Count > 0) {
                YFilesVisualNode reference = null;
                foreach (YFilesVisualNode node in layers[0].Nodes) {
                    if (incrementalNodes == null || !incrementalNodes.Contains(node)) {
                        reference = node;
                        break;
                    }
                }
                if (reference != null) {
                    foreach (YFilesVisualNode isolated in graph.Nodes) {
                        if (isolated.GetLayoutNode().Degree == 0) {
                            if (nodeLayers != null) {
                                nodeLayers.Add(isolated, layers[0]);
                            }
                            layerConstraints.AddPlaceNodeInSameLayerConstraint(reference.GetLayoutNode(), isolated.GetLayoutNode());
                            if (incrementalNodes != null) {
                                // When either side of a same-layer pair is marked as changed, both
                                // are marked, so the pair is laid out incrementally together.
                                if (incrementalNodes.Contains(reference) || incrementalNodes.Contains(isolated)) {
                                    incrementalNodes.Add(reference);
                                    incrementalNodes.Add(isolated);
                                }
                            }
                        }
                    }
                }
            }
            return layerConstraints;
        }

        /// <summary>
        /// firstNode, the first node of the first layer, becomes the node that isolated nodes are
        /// sequenced after; it is not the caller's anchor, which only drives the final shift.
        /// </summary>
        private LayoutState CreateLayoutState(YFilesVisualGraph graph, NodeLayer[] layers, VisualNode anchorNode, ICollection<GraphNodeId[]> nodeOrder, bool[] constrainSequence) {
            LayoutState state = new LayoutState();
            if (anchorNode != null) {
                state.AnchorNode = anchorNode;
                state.AnchorBounds = anchorNode.Bounds;
            }
            YFilesVisualNode firstNode = null;
            if (layers.Length > 0 && layers[0].Nodes.Count > 0) {
                firstNode = (YFilesVisualNode)layers[0].Nodes[0];
            }
            state.Layouter = CreateHierarchicLayouter();
            // The layouter runs on a copy of the layout graph, and the grouping and node id data
            // are set up on that copy, so the original graph is never laid out by the full-layout
            // path.
            state.CopiedGraph = new CopiedLayoutGraph(graph.GetLayoutGraph());
            state.NodeIdMap = graph.SetUpCopiedGrouping(state.CopiedGraph);
            state.LayerConstraints = CreateLayerConstraints(graph, state.Layouter, state.CopiedGraph, layers, null, null);
            // Per-layer flags and an explicit node order are alternatives: when flags are given,
            // nodeOrder is ignored.
            if (constrainSequence != null) {
                ConstrainSequence(graph, state, layers, firstNode, constrainSequence);
            } else {
                CreateSequenceConstraints(graph, state, firstNode, nodeOrder);
            }
            return state;
        }

        private IncrementalHierarchicLayouter CreateHierarchicLayouter() {
            // Set up the hierarchical layout algorithm with appropriate settings
            IncrementalHierarchicLayouter layouter = new IncrementalHierarchicLayouter();
            // Bottom-to-top orientation with 5-unit spacing between nodes and edges; group
            // layering is not applied recursively.
            layouter.LayoutOrientation = LayoutOrientation.BottomToTop;
            layouter.IntegratedEdgeLabeling = true;
            layouter.LabelLayouterEnabled = true;
            layouter.RecursiveGroupLayering = false;

            EdgeLayoutDescriptor edgeLayout = layouter.EdgeLayoutDescriptor;
            edgeLayout.MinimumDistance = 5;
            edgeLayout.MinimumSlope = 0.1;
            edgeLayout.MinimumLength = 0;
            edgeLayout.MinimumFirstSegmentLength = 4;
            edgeLayout.MinimumLastSegmentLength = 9;
            edgeLayout.OrthogonallyRouted = false;

            NodeLayoutDescriptor nodeLayout = layouter.NodeLayoutDescriptor;
            nodeLayout.MinimumDistance = 5;
            nodeLayout.MinimumLayerHeight = 0;
            layouter.NodeToNodeDistance = 5;
            layouter.NodeToEdgeDistance = 5;
            layouter.EdgeToEdgeDistance = 5;
            return layouter;
        }

        /// <summary>
        /// Without a first node (layers empty, or the first layer empty) no sequence factory is
        /// created, so nodeOrder is ignored and no sequence constraints apply.
        /// </summary>
        private void CreateSequenceConstraints(YFilesVisualGraph graph, LayoutState state, YFilesVisualNode anchorNode, ICollection<GraphNodeId[]> nodeOrder) {
            if (anchorNode != null) {
                ISequenceConstraintFactory sequenceConstraints = state.Layouter.CreateSequenceConstraintFactory(state.CopiedGraph);
                state.SequenceConstraints = sequenceConstraints;
                AddSequenceConstraints(graph, state.CopiedGraph, anchorNode, sequenceConstraints, nodeOrder);
            }
        }

        /// <summary>
        /// Each group of ids in nodeOrder is sorted by its current Left coordinate and chained with
        /// place-after constraints, keeping the on-screen order of that group. Ids from different
        /// groups get no constraints between them.
        /// </summary>
        private void AddSequenceConstraints(YFilesVisualGraph graph, CopiedLayoutGraph layoutGraph, YFilesVisualNode anchorNode, ISequenceConstraintFactory sequenceConstraints, ICollection<GraphNodeId[]> nodeOrder) {
            if (nodeOrder != null) {
                foreach (GraphNodeId[] ids in nodeOrder) {
                    YFilesVisualNode[] nodes = System.Array.ConvertAll(ids, id => (YFilesVisualNode)graph.GetVisualNode(id));
                    System.Array.Sort(nodes, (x, y) => x.Bounds.Left.CompareTo(y.Bounds.Left));
                    for (int index = 1; index < nodes.Length; index++) {
                        sequenceConstraints.AddPlaceNodeAfterConstraint(nodes[index - 1].GetLayoutNode(), nodes[index].GetLayoutNode());
                    }
                }
            }
            // Isolated nodes are sequenced after the anchor, which keeps them next to it in the
            // first layer.
            if (anchorNode != null) {
                foreach (YFilesVisualNode node in graph.Nodes) {
                    if (node.GetLayoutNode().Degree == 0) {
                        sequenceConstraints.AddPlaceNodeAfterConstraint(anchorNode.GetLayoutNode(), node.GetLayoutNode());
                    }
                }
            }
        }

        /// <summary>
        /// Repeatedly places nodes that have no location next to neighbours that already have one,
        /// so a node placed in one pass can serve as a neighbour in the next. The loop stops once
        /// every node is placed (All), or when a pass places nothing new.
        /// </summary>
        private void PlaceUnpositionedNodes(YFilesVisualGraph graph, VisualGraphLayout layout) {
            List<VisualNode> pending = new List<VisualNode>(graph.Nodes);
            List<VisualNode> unplaced = new List<VisualNode>();
            int total = pending.Count;
            layout.AssignedStartPositions = LayoutStartPositions.All;
            while (pending.Count > 0) {
                foreach (VisualNode node in pending) {
                    if (!TryPlaceNode(graph, node, layout)) {
                        unplaced.Add(node);
                    }
                }
                // No progress in this pass. If even the first pass failed for every node, no node
                // had a usable position, so the result is None; otherwise some nodes stay unplaced
                // and the result is Partial.
                if (unplaced.Count == pending.Count) {
                    if (unplaced.Count == total) {
                        layout.AssignedStartPositions = LayoutStartPositions.None;
                        return;
                    }
                    layout.AssignedStartPositions = LayoutStartPositions.Partial;
                    return;
                }
                // Swaps the two lists: the failures become the next pass's input and the old input
                // list is reused, emptied, to collect new failures.
                List<VisualNode> swap = unplaced;
                unplaced = pending;
                pending = swap;
                unplaced.Clear();
            }
        }

        /// <summary>
        /// Returns true for a node that already has a location. Otherwise it takes the centroid of
        /// the positioned neighbours' layout bounds, picks the neighbour whose center lies nearest
        /// that centroid, and centers the node on that neighbour; it returns false if no neighbour
        /// is positioned.
        /// </summary>
        private bool TryPlaceNode(YFilesVisualGraph graph, VisualNode node, VisualGraphLayout layout) {
            if (node.Location.HasValue) {
                return true;
            }
            IEnumerable<VisualNode> neighbours = graph.GetNodeNeighbours(node);
            int count = 0;
            double sumX = 0;
            double sumY = 0;
            foreach (VisualNode neighbour in neighbours) {
                if (neighbour.Location.HasValue) {
                    RectangleD? bounds = layout.GetNodeBounds(neighbour);
                    if (bounds.HasValue) {
                        PointD center = bounds.Value.CenterPoint;
                        sumX += center.X;
                        sumY += center.Y;
                        count++;
                    }
                }
            }
            if (count > 0) {
                PointD centroid = new PointD(sumX / count, sumY / count);
                double bestDistance = double.MaxValue;
                PointD bestCenter = PointD.Empty;
                // Squared distance is enough for comparing. With neighbour centers (0,0) and
                // (10,0), the centroid is (5,0) and both distances are 25; the strict less-than
                // keeps the first one found, (0,0).
                foreach (VisualNode neighbour in neighbours) {
                    if (neighbour.Location.HasValue) {
                        RectangleD bounds = neighbour.Bounds;
                        PointD center = bounds.CenterPoint;
                        double dx = center.X - centroid.X;
                        double dy = center.Y - centroid.Y;
                        double distance = (dx * dx) + (dy * dy);
                        if (distance < bestDistance) {
                            bestCenter = center;
                            bestDistance = distance;
                        }
                    }
                }
                SizeD size = node.Size;
                // Centers the node on the chosen neighbour's center; a 4x2 node at (0,0) gets
                // bounds (-2, -1, 4, 2).
                RectangleD placement = new RectangleD(bestCenter.X - (size.Width / 2.0), bestCenter.Y - (size.Height / 2.0), size.Width, size.Height);
                node.Bounds = placement;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Groups that already have bounds are left alone, and empty groups are skipped because the
        /// min/max start values would otherwise become the bounds. For example, members spanning
        /// (0,0)-(10,5) and (20,2)-(30,8) give a group bounds of LTRB (0, 0, 30, 8).
        /// </summary>
        private void ComputeGroupBounds(VisualGroup group, VisualGraphLayout layout) {
            if (group.Bounds.HasValue || group.Nodes.Count == 0) {
                return;
            }
            double left = double.MaxValue;
            double top = double.MaxValue;
            double right = double.MinValue;
            double bottom = double.MinValue;
            foreach (VisualNode node in group.Nodes) {
                RectangleD bounds = node.Bounds;
                left = Math.Min(bounds.Left, left);
                top = Math.Min(bounds.Top, top);
                right = Math.Max(bounds.Right, right);
                bottom = Math.Max(bounds.Bottom, bottom);
            }
            group.Bounds = new RectangleD?(RectangleD.FromLTRB(left, top, right, bottom));
        }

        /// <summary>
        /// Holds everything one full layout creates on the copied graph, so the data providers,
        /// node map and constraint factories can be released together once the result has been
        /// built.
        /// </summary>
        private sealed class LayoutState {
            internal ILayerConstraintFactory LayerConstraints;
            internal CopiedLayoutGraph CopiedGraph;
            internal INodeMap NodeIdMap;
            internal IncrementalHierarchicLayouter Layouter;
            internal ISequenceConstraintFactory SequenceConstraints;
            internal RectangleD AnchorBounds;
            internal VisualNode AnchorNode;

            /// <summary>
            /// Removes the grouping and node id data providers from the copy and disposes the node
            /// map and both constraint factories; this must come after CreateResult, since the
            /// result reads the layout from the copy.
            /// </summary>
            internal void Release() {
                CopiedGraph.RemoveDataProvider(GroupingKeys.GroupDpKey);
                CopiedGraph.RemoveDataProvider(LayouterKeys.NodeIdDpKey);
                CopiedGraph.RemoveDataProvider(GroupingKeys.ParentNodeIdDpKey);
                CopiedGraph.RemoveDataProvider(GroupingKeys.GroupNodeInsetsDpKey);
                CopiedGraph.DisposeNodeMap(NodeIdMap);
                if (LayerConstraints != null) {
                    LayerConstraints.Dispose();
                }
                if (SequenceConstraints != null) {
                    SequenceConstraints.Dispose();
                }
            }
        }

        /// <summary>
        /// Worker whose ActiveOperation is the operation returned to callers; LayoutTask is the
        /// background task that actually runs the layouter.
        /// </summary>
        private sealed class LayoutWorker : ManualAsyncWorker<VisualGraphLayout> {
            internal AsyncWorkerBase LayoutTask;

            /// <summary>
            /// Passes a cancel request on to the running layout task. The field is read into a
            /// local once, because DoLayout sets it from the worker thread; before DoLayout starts
            /// it is null and only the base handling runs.
            /// </summary>
            protected override void OnCancelRequested() {
                base.OnCancelRequested();
                AsyncWorkerBase layoutTask = LayoutTask;
                if (layoutTask != null) {
                    layoutTask.ActiveOperation.Cancel();
                }
            }
        }

        private sealed class LayoutOperation {
            public YFilesVisualGraph VisualGraph;
            public LayoutState State;
            public LayoutWorker Worker;
            public YFilesGraphProvider Owner;

            public void DoLayout(AsyncWorkerBase task) {
                Worker.LayoutTask = task;
                // With AbortOnCancel set, a cancel forwarded by LayoutWorker stops the running
                // layout; CheckCancelled returns early if the task was already cancelled before
                // the layouter starts.
                task.AbortOnCancel = true;
                task.CheckCancelled();
                State.Layouter.LayoutMode = LayoutMode.FromScratch;
                State.Layouter.DoLayout(State.CopiedGraph);
            }

            /// <summary>
            /// Three outcomes: a result only when the task finished and the worker was not
            /// cancelled, the task's error if there is one, and otherwise an
            /// OperationCanceledException. The state is released in every case, after the result
            /// has been built.
            /// </summary>
            public void OnLayoutCompleted(AsyncOp operation) {
                if (operation.HasResult && !Worker.ActiveOperation.IsCancelled) {
                    VisualGraphLayout result = Owner.CreateResult(VisualGraph, State);
                    Worker.NotifyFinished(new AsyncResult<VisualGraphLayout>(result));
                } else if (operation.Error != null) {
                    Worker.NotifyFinished(new AsyncResult<VisualGraphLayout>(operation.Error));
                } else {
                    Worker.NotifyFinished(new AsyncResult<VisualGraphLayout>(new OperationCanceledException()));
                }
                State.Release();
            }
        }
    }
}
