// Stand-in for yFiles' incremental hierarchic layouter: hands the layout of the graph (with its layer and sequence constraints) on to Msagl's layered (Sugiyama) layout.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Msagl.Core.Geometry;
using Microsoft.Msagl.Core.Geometry.Curves;
using Microsoft.Msagl.Layout.Layered;
using yWorks.yFiles.Algorithms;
using yWorks.yFiles.Layout.Grouping;
using yWorks.yFiles.Layout.Hierarchic.Incremental;
using MsaglEdge = Microsoft.Msagl.Core.Layout.Edge;
using MsaglGraph = Microsoft.Msagl.Core.Layout.GeometryGraph;
using MsaglNode = Microsoft.Msagl.Core.Layout.Node;

namespace yWorks.yFiles.Layout.Hierarchic
{
    public enum LayoutMode
    {
        FromScratch,
        Incremental
    }

    public class EdgeLayoutDescriptor
    {
        public double MinimumDistance { get; set; }
        public double MinimumSlope { get; set; }
        public double MinimumLength { get; set; }
        public double MinimumFirstSegmentLength { get; set; }
        public double MinimumLastSegmentLength { get; set; }
        /// <summary>
        /// This stub never reads this flag, and the routes come from Msagl's layered layout; yFiles
        /// routes the edges orthogonally when it is set.
        /// </summary>
        public bool OrthogonallyRouted { get; set; }
    }

    public class NodeLayoutDescriptor
    {
        public double MinimumDistance { get; set; }
        public double MinimumLayerHeight { get; set; }
    }

    /// <summary>
    /// Lays the graph out in layers along LayoutOrientation. The nodes that a group data provider
    /// (GroupingKeys.GroupDpKey) marks as groups are not laid out themselves: each gets the box
    /// around its members (ParentNodeIdDpKey) grown by its insets (GroupNodeInsetsDpKey). In
    /// incremental mode the hints are accepted, but the whole graph is laid out again.
    /// </summary>
    public class IncrementalHierarchicLayouter
    {
        public static readonly object IncrementalHintsDpKey = "yWorks.yFiles.Layout.Hierarchic.IncrementalHierarchicLayouter.IncrementalHintsDpKey";
        /// <summary>
        /// This stub never reads this key, while yFiles keeps critical edges as straight as it can.
        /// </summary>
        public static readonly object CriticalEdgeDpKey = "yWorks.yFiles.Layout.Hierarchic.IncrementalHierarchicLayouter.CriticalEdgeDpKey";

        private readonly List<ConstraintFactory> constraintFactories = new List<ConstraintFactory>();

        public LayoutOrientation LayoutOrientation { get; set; } = LayoutOrientation.TopToBottom;
        public bool IntegratedEdgeLabeling { get; set; }
        public bool LabelLayouterEnabled { get; set; }
        public bool RecursiveGroupLayering { get; set; }
        public EdgeLayoutDescriptor EdgeLayoutDescriptor { get; } = new EdgeLayoutDescriptor();
        public NodeLayoutDescriptor NodeLayoutDescriptor { get; } = new NodeLayoutDescriptor();
        public double NodeToNodeDistance { get; set; } = 30;
        /// <summary>
        /// This stub never reads this or EdgeToEdgeDistance; yFiles keeps these gaps between nodes
        /// and edges and between edges.
        /// </summary>
        public double NodeToEdgeDistance { get; set; } = 15;
        public double EdgeToEdgeDistance { get; set; } = 15;
        public LayoutMode LayoutMode { get; set; }

        public IIncrementalHintsFactory CreateIncrementalHintsFactory() => new HintsFactory();

        public ILayerConstraintFactory CreateLayerConstraintFactory(Graph graph) => AddFactory(graph);

        public ISequenceConstraintFactory CreateSequenceConstraintFactory(LayoutGraph graph) => AddFactory(graph);

        /// <summary>Lays out a copy of the graph and returns the result by the graph's own nodes and edges.</summary>
        public IGraphLayout CalcLayout(LayoutGraph graph)
        {
            CopiedLayoutGraph copy = new CopiedLayoutGraph(graph);
            DoLayout(copy, graph, copy.GetCopiedNode);
            return copy.LayoutForOriginalGraph;
        }

        /// <summary>Lays out the graph in place.</summary>
        public void DoLayout(LayoutGraph graph)
        {
            DoLayout(graph, graph, n => n);
        }

        /// <param name="target">the graph that gets the geometry</param>
        /// <param name="described">the graph that the data providers and constraints describe</param>
        /// <param name="toTarget">maps a node of the described graph to the target graph</param>
        private void DoLayout(LayoutGraph target, Graph described, Func<Node, Node> toTarget)
        {
            IDataProvider groupProvider = described.GetDataProvider(GroupingKeys.GroupDpKey);
            var groupNodes = new HashSet<Node>(described.Nodes.Where(n => groupProvider != null && groupProvider.GetBool(n)).Select(toTarget));

            var graph = new MsaglGraph();
            var nodeMap = new Dictionary<Node, MsaglNode>();
            foreach (Node node in target.Nodes)
            {
                if (groupNodes.Contains(node))
                    continue;
                INodeLayout layout = target.GetNodeLayout(node);
                var msaglNode = new MsaglNode(CurveFactory.CreateRectangle(Math.Max(layout.Width, 1), Math.Max(layout.Height, 1), new Point()), node);
                graph.Nodes.Add(msaglNode);
                nodeMap.Add(node, msaglNode);
            }
            var edgeMap = new Dictionary<Edge, MsaglEdge>();
            foreach (Edge edge in target.Edges)
            {
                MsaglNode source, sink;
                // A self-loop gets no route of its own: it stays a point at its node's centre.
                if (edge.Source != edge.Target && nodeMap.TryGetValue(edge.Source, out source) && nodeMap.TryGetValue(edge.Target, out sink))
                {
                    var msaglEdge = new MsaglEdge(source, sink);
                    graph.Edges.Add(msaglEdge);
                    edgeMap.Add(edge, msaglEdge);
                }
            }
            if (nodeMap.Count == 0)
                return;

            var settings = new SugiyamaLayoutSettings
            {
                NodeSeparation = Math.Max(NodeToNodeDistance, NodeLayoutDescriptor.MinimumDistance),
                LayerSeparation = Math.Max(Math.Max(EdgeLayoutDescriptor.MinimumFirstSegmentLength + EdgeLayoutDescriptor.MinimumLastSegmentLength, NodeLayoutDescriptor.MinimumLayerHeight), 10),
            };
            Func<Node, MsaglNode> find = n =>
            {
                MsaglNode m;
                return n != null && nodeMap.TryGetValue(toTarget(n) ?? n, out m) ? m : null;
            };
            foreach (ConstraintFactory factory in constraintFactories.Where(f => f.Graph == described || f.Graph == target))
                factory.ApplyTo(settings, find);

            new LayeredLayout(graph, settings).Run();

            // Msagl draws with y growing upwards and the first layer on top; the orientation maps
            // that onto the screen's axes.
            Func<Point, Point> toScreen;
            // Only BottomToTop differs here: LeftToRight and RightToLeft come out as
            // top-to-bottom, while yFiles lays the layers along x for them.
            switch (LayoutOrientation)
            {
                case LayoutOrientation.BottomToTop: toScreen = p => new Point(p.X, p.Y); break;
                default: toScreen = p => new Point(p.X, -p.Y); break;
            }

            var centers = new Dictionary<Node, Point>();
            foreach (var pair in nodeMap)
            {
                INodeLayout layout = target.GetNodeLayout(pair.Key);
                Point center = toScreen(pair.Value.Center);
                layout.SetLocation(center.X - layout.Width / 2, center.Y - layout.Height / 2);
                centers.Add(pair.Key, center);
            }
            foreach (var pair in edgeMap)
            {
                IEdgeLayout layout = target.GetEdgeLayout(pair.Key);
                // The polyline runs from centre to centre over the bends; the curve is cut at the
                // node borders, so its ends give the ports.
                List<Point> path = pair.Value.UnderlyingPolyline != null
                    ? pair.Value.UnderlyingPolyline.Select(toScreen).ToList()
                    : new List<Point> { toScreen(pair.Value.Source.Center), toScreen(pair.Value.Target.Center) };
                if (pair.Value.Curve != null)
                {
                    path[0] = toScreen(pair.Value.Curve.Start);
                    path[path.Count - 1] = toScreen(pair.Value.Curve.End);
                }
                layout.ClearPoints();
                for (int i = 1; i < path.Count - 1; i++)
                    layout.AddPoint(path[i].X, path[i].Y);
                Point sourceCenter = centers[pair.Key.Source];
                Point targetCenter = centers[pair.Key.Target];
                layout.SourcePoint = new Algorithms.Geometry.YPoint(path[0].X - sourceCenter.X, path[0].Y - sourceCenter.Y);
                layout.TargetPoint = new Algorithms.Geometry.YPoint(path[path.Count - 1].X - targetCenter.X, path[path.Count - 1].Y - targetCenter.Y);
            }
            PlaceGroups(target, described, toTarget, groupNodes);
        }

        private static void PlaceGroups(LayoutGraph target, Graph described, Func<Node, Node> toTarget, HashSet<Node> groupNodes)
        {
            IDataProvider parents = described.GetDataProvider(GroupingKeys.ParentNodeIdDpKey);
            IDataProvider insetsProvider = described.GetDataProvider(GroupingKeys.GroupNodeInsetsDpKey);
            if (parents == null || groupNodes.Count == 0)
                return;
            foreach (Node group in described.Nodes.Where(n => groupNodes.Contains(toTarget(n))))
            {
                var members = described.Nodes.Where(n => ReferenceEquals(parents.Get(n) is Node p ? toTarget(p) ?? p : null, toTarget(group))
                                                      || ReferenceEquals(parents.Get(n), toTarget(group)))
                                             .Select(n => target.GetNodeLayout(toTarget(n) ?? n)).Where(l => l != null).ToList();
                if (members.Count == 0)
                    continue;
                var insets = insetsProvider?.Get(group) as yWorks.yFiles.Util.Geom.Insets ?? new yWorks.yFiles.Util.Geom.Insets(0, 0, 0, 0);
                double left = members.Min(m => m.X) - insets.Left;
                double top = members.Min(m => m.Y) - insets.Top;
                double right = members.Max(m => m.X + m.Width) + insets.Right;
                double bottom = members.Max(m => m.Y + m.Height) + insets.Bottom;
                INodeLayout layout = target.GetNodeLayout(toTarget(group));
                layout.SetLocation(left, top);
                layout.SetSize(right - left, bottom - top);
            }
        }

        private ConstraintFactory AddFactory(Graph graph)
        {
            var factory = new ConstraintFactory(graph, this);
            constraintFactories.Add(factory);
            return factory;
        }

        /// <summary>Keeps the layer and sequence constraints of one graph until disposed.</summary>
        private sealed class ConstraintFactory : ILayerConstraintFactory, ISequenceConstraintFactory
        {
            private readonly IncrementalHierarchicLayouter owner;
            private readonly List<Action<SugiyamaLayoutSettings, Func<Node, MsaglNode>>> constraints = new List<Action<SugiyamaLayoutSettings, Func<Node, MsaglNode>>>();

            internal ConstraintFactory(Graph graph, IncrementalHierarchicLayouter owner)
            {
                Graph = graph;
                this.owner = owner;
            }

            internal Graph Graph { get; }

            public void AddPlaceNodeAboveConstraint(Node reference, Node above) => Add(above, reference, (s, a, b) => s.AddUpDownConstraint(a, b));

            public void AddPlaceNodeBelowConstraint(Node reference, Node below) => Add(reference, below, (s, a, b) => s.AddUpDownConstraint(a, b));

            public void AddPlaceNodeInSameLayerConstraint(Node reference, Node sameLayer) => Add(reference, sameLayer, (s, a, b) => s.PinNodesToSameLayer(a, b));

            public void AddPlaceNodeAfterConstraint(Node reference, Node after) => Add(reference, after, (s, a, b) => s.AddLeftRightConstraint(a, b));

            private void Add(Node first, Node second, Action<SugiyamaLayoutSettings, MsaglNode, MsaglNode> apply)
            {
                constraints.Add((settings, find) =>
                {
                    MsaglNode a = find(first), b = find(second);
                    if (a != null && b != null && a != b)
                        apply(settings, a, b);
                });
            }

            internal void ApplyTo(SugiyamaLayoutSettings settings, Func<Node, MsaglNode> find)
            {
                foreach (var constraint in constraints)
                    constraint(settings, find);
            }

            public void Dispose()
            {
                constraints.Clear();
                owner.constraintFactories.Remove(this);
            }
        }

        private sealed class HintsFactory : IIncrementalHintsFactory
        {
            public object CreateLayerIncrementallyHint(object node) => node;

            public object CreateSequenceIncrementallyHint(object edge) => edge;
        }
    }
}

namespace yWorks.yFiles.Layout.Hierarchic.Incremental
{
    using yWorks.yFiles.Algorithms;

    /// <summary>Layer constraints: in the layout's direction, "above" comes first.</summary>
    public interface ILayerConstraintFactory : IDisposable
    {
        void AddPlaceNodeAboveConstraint(Node reference, Node above);
        void AddPlaceNodeBelowConstraint(Node reference, Node below);
        void AddPlaceNodeInSameLayerConstraint(Node reference, Node sameLayer);
    }

    /// <summary>Sequence constraints: the order of nodes within their layer.</summary>
    public interface ISequenceConstraintFactory : IDisposable
    {
        void AddPlaceNodeAfterConstraint(Node reference, Node after);
    }

    public interface IIncrementalHintsFactory
    {
        object CreateLayerIncrementallyHint(object node);
        object CreateSequenceIncrementallyHint(object edge);
    }
}
