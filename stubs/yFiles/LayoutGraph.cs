// Stand-in for yFiles' layout graphs (LayoutGraph, DefaultLayoutGraph, CopiedLayoutGraph) and LayoutTool: graphs whose nodes and edges carry their geometry.
using System;
using System.Collections.Generic;
using System.Linq;
using yWorks.yFiles.Algorithms;
using yWorks.yFiles.Algorithms.Geometry;

namespace yWorks.yFiles.Layout
{
    public abstract class LayoutGraph : Graph, IGraphLayout
    {
        public abstract INodeLayout GetNodeLayout(object node);
        public abstract IEdgeLayout GetEdgeLayout(object edge);
        public abstract IEdgeLabelLayout[] GetEdgeLabelLayout(object edge);
        public abstract void SetLabelLayout(Edge edge, IEdgeLabelLayout[] labels);

        /// <summary>The box around the visible nodes and bends (empty at the origin for no nodes).</summary>
        public yWorks.yFiles.Util.Geom.Rectangle GetBoundingBox() => LayoutTool.GetBoundingBox(this, this);
    }

    public class DefaultLayoutGraph : LayoutGraph
    {
        private readonly Dictionary<Node, NodeLayoutImpl> nodeLayouts = new Dictionary<Node, NodeLayoutImpl>();
        private readonly Dictionary<Edge, EdgeLayoutImpl> edgeLayouts = new Dictionary<Edge, EdgeLayoutImpl>();
        private readonly Dictionary<Edge, IEdgeLabelLayout[]> labelLayouts = new Dictionary<Edge, IEdgeLabelLayout[]>();

        protected override void OnNodeCreated(Node node) => nodeLayouts[node] = new NodeLayoutImpl();

        protected override void OnEdgeCreated(Edge edge) => edgeLayouts[edge] = new EdgeLayoutImpl();

        public override INodeLayout GetNodeLayout(object node)
        {
            NodeLayoutImpl layout;
            nodeLayouts.TryGetValue((Node)node, out layout);
            return layout;
        }

        public override IEdgeLayout GetEdgeLayout(object edge)
        {
            EdgeLayoutImpl layout;
            edgeLayouts.TryGetValue((Edge)edge, out layout);
            return layout;
        }

        public override IEdgeLabelLayout[] GetEdgeLabelLayout(object edge)
        {
            IEdgeLabelLayout[] labels;
            labelLayouts.TryGetValue((Edge)edge, out labels);
            return labels ?? new IEdgeLabelLayout[0];
        }

        public override void SetLabelLayout(Edge edge, IEdgeLabelLayout[] labels) => labelLayouts[edge] = labels;
    }

    /// <summary>
    /// A copy of the visible part of another layout graph. Layouts run on the copy leave the
    /// original alone; LayoutForOriginalGraph reads the copy's geometry by the original's nodes
    /// and edges.
    /// </summary>
    public class CopiedLayoutGraph : DefaultLayoutGraph
    {
        private readonly Dictionary<Node, Node> copiedNodes = new Dictionary<Node, Node>();
        private readonly Dictionary<Edge, Edge> copiedEdges = new Dictionary<Edge, Edge>();

        public CopiedLayoutGraph(LayoutGraph original)
        {
            foreach (Node node in original.Nodes)
            {
                Node copy = CreateNode();
                ((NodeLayoutImpl)GetNodeLayout(copy)).CopyFrom(original.GetNodeLayout(node));
                copiedNodes.Add(node, copy);
            }
            foreach (Edge edge in original.Edges)
            {
                Edge copy = CreateEdge(copiedNodes[edge.Source], copiedNodes[edge.Target]);
                ((EdgeLayoutImpl)GetEdgeLayout(copy)).CopyFrom(original.GetEdgeLayout(edge));
                SetLabelLayout(copy, original.GetEdgeLabelLayout(edge));
                copiedEdges.Add(edge, copy);
            }
            LayoutForOriginalGraph = new OriginalGraphLayout(this);
        }

        public IGraphLayout LayoutForOriginalGraph { get; }

        /// <summary>The copy of the original's node, or null when it wasn't copied.</summary>
        public Node GetCopiedNode(Node original)
        {
            Node copy;
            copiedNodes.TryGetValue(original, out copy);
            return copy;
        }

        public Edge GetCopiedEdge(Edge original)
        {
            Edge copy;
            copiedEdges.TryGetValue(original, out copy);
            return copy;
        }

        private sealed class OriginalGraphLayout : IGraphLayout
        {
            private readonly CopiedLayoutGraph copy;

            internal OriginalGraphLayout(CopiedLayoutGraph copy)
            {
                this.copy = copy;
            }

            public INodeLayout GetNodeLayout(object node)
            {
                Node copied = copy.GetCopiedNode((Node)node);
                return copied != null ? copy.GetNodeLayout(copied) : null;
            }

            public IEdgeLayout GetEdgeLayout(object edge)
            {
                Edge copied = copy.GetCopiedEdge((Edge)edge);
                return copied != null ? copy.GetEdgeLayout(copied) : null;
            }

            public IEdgeLabelLayout[] GetEdgeLabelLayout(object edge)
            {
                Edge copied = copy.GetCopiedEdge((Edge)edge);
                return copied != null ? copy.GetEdgeLabelLayout(copied) : null;
            }

            public yWorks.yFiles.Util.Geom.Rectangle GetBoundingBox() => copy.GetBoundingBox();
        }
    }

    public static class LayoutTool
    {
        /// <summary>Copies the layout's node boxes, edge paths and labels into the graph's own geometry.</summary>
        public static void ApplyGraphLayout(LayoutGraph graph, IGraphLayout layout)
        {
            foreach (Node node in graph.Nodes)
            {
                INodeLayout source = layout.GetNodeLayout(node);
                INodeLayout target = graph.GetNodeLayout(node);
                if (source != null && target != null && !ReferenceEquals(source, target))
                {
                    target.SetLocation(source.X, source.Y);
                    target.SetSize(source.Width, source.Height);
                }
            }
            foreach (Edge edge in graph.Edges)
            {
                IEdgeLayout source = layout.GetEdgeLayout(edge);
                IEdgeLayout target = graph.GetEdgeLayout(edge);
                if (source != null && target != null && !ReferenceEquals(source, target))
                {
                    target.ClearPoints();
                    for (int i = 0; i < source.PointCount(); i++)
                        target.AddPoint(source.GetPoint(i).X, source.GetPoint(i).Y);
                    target.SourcePoint = source.SourcePoint;
                    target.TargetPoint = source.TargetPoint;
                }
                IEdgeLabelLayout[] labels = layout.GetEdgeLabelLayout(edge);
                if (labels != null)
                    graph.SetLabelLayout(edge, labels);
            }
        }

        internal static yWorks.yFiles.Util.Geom.Rectangle GetBoundingBox(Graph graph, IGraphLayout layout)
        {
            double left = double.MaxValue, top = double.MaxValue, right = double.MinValue, bottom = double.MinValue;
            foreach (Node node in graph.Nodes)
            {
                INodeLayout n = layout.GetNodeLayout(node);
                left = Math.Min(left, n.X);
                top = Math.Min(top, n.Y);
                right = Math.Max(right, n.X + n.Width);
                bottom = Math.Max(bottom, n.Y + n.Height);
            }
            foreach (Edge edge in graph.Edges)
            {
                IEdgeLayout e = layout.GetEdgeLayout(edge);
                for (int i = 0; i < e.PointCount(); i++)
                {
                    YPoint p = e.GetPoint(i);
                    left = Math.Min(left, p.X);
                    top = Math.Min(top, p.Y);
                    right = Math.Max(right, p.X);
                    bottom = Math.Max(bottom, p.Y);
                }
            }
            if (left > right)
                return new yWorks.yFiles.Util.Geom.Rectangle(0, 0, -1, -1);
            return new yWorks.yFiles.Util.Geom.Rectangle(left, top, right - left, bottom - top);
        }
    }
}

namespace yWorks.yFiles.Layout.Grouping
{
    /// <summary>Keys of the data providers that describe groups to a layouter.</summary>
    public static class GroupingKeys
    {
        public static readonly object GroupDpKey = "yWorks.yFiles.Layout.Grouping.GroupingKeys.GroupDpKey";
        public static readonly object NodeIdDpKey = yWorks.yFiles.Layout.LayouterKeys.NodeIdDpKey;
        public static readonly object ParentNodeIdDpKey = "yWorks.yFiles.Layout.Grouping.GroupingKeys.ParentNodeIdDpKey";
        public static readonly object GroupNodeInsetsDpKey = "yWorks.yFiles.Layout.Grouping.GroupingKeys.GroupNodeInsetsDpKey";
    }
}
