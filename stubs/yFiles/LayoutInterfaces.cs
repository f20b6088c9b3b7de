// Stand-in for yFiles' layout model (yWorks.yFiles.Layout): the geometry of nodes, edges and edge labels, and the graph that carries it.
using System;
using System.Collections.Generic;
using System.Linq;
using yWorks.yFiles.Algorithms;
using yWorks.yFiles.Algorithms.Geometry;

namespace yWorks.yFiles.Layout
{
    public interface IGraphLayout
    {
        INodeLayout GetNodeLayout(object node);
        IEdgeLayout GetEdgeLayout(object edge);
        IEdgeLabelLayout[] GetEdgeLabelLayout(object edge);
        yWorks.yFiles.Util.Geom.Rectangle GetBoundingBox();
    }

    /// <summary>A node's box: X and Y give its upper-left corner.</summary>
    public interface INodeLayout
    {
        double X { get; }
        double Y { get; }
        double Width { get; }
        double Height { get; }
        void SetLocation(double x, double y);
        void SetSize(double width, double height);
    }

    /// <summary>
    /// An edge's path: SourcePoint and TargetPoint are offsets from the end nodes' centres, the
    /// bends in between are absolute.
    /// </summary>
    public interface IEdgeLayout
    {
        int PointCount();
        YPoint GetPoint(int index);
        void SetPoint(int index, double x, double y);
        void AddPoint(double x, double y);
        void ClearPoints();
        YPoint SourcePoint { get; set; }
        YPoint TargetPoint { get; set; }
    }

    public interface IEdgeLabelLayout
    {
        YRectangle Box { get; }
        IEdgeLabelModel LabelModel { get; }
        object ModelParameter { get; }
    }

    public interface IEdgeLabelModel
    {
        object DefaultParameter { get; }
        YOrientedRectangle GetLabelPlacement(YDimension labelSize, IEdgeLayout edgeLayout, INodeLayout sourceLayout, INodeLayout targetLayout, object parameter);
    }

    public enum LabelPlacements
    {
        RightOfEdge
    }

    public enum LayoutOrientation
    {
        TopToBottom,
        BottomToTop
    }

    public static class LayouterKeys
    {
        public static readonly object NodeIdDpKey = "yWorks.yFiles.Layout.LayouterKeys.NodeIdDpKey";
    }

    internal sealed class NodeLayoutImpl : INodeLayout
    {
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }

        public void SetLocation(double x, double y)
        {
            X = x;
            Y = y;
        }

        public void SetSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        internal void CopyFrom(INodeLayout other)
        {
            SetLocation(other.X, other.Y);
            SetSize(other.Width, other.Height);
        }
    }

    internal sealed class EdgeLayoutImpl : IEdgeLayout
    {
        private readonly List<YPoint> points = new List<YPoint>();

        public int PointCount() => points.Count;
        public YPoint GetPoint(int index) => points[index];
        public void SetPoint(int index, double x, double y) => points[index] = new YPoint(x, y);
        public void AddPoint(double x, double y) => points.Add(new YPoint(x, y));
        public void ClearPoints() => points.Clear();
        public YPoint SourcePoint { get; set; }
        public YPoint TargetPoint { get; set; }

        internal void CopyFrom(IEdgeLayout other)
        {
            ClearPoints();
            for (int i = 0; i < other.PointCount(); i++)
                points.Add(other.GetPoint(i));
            SourcePoint = other.SourcePoint;
            TargetPoint = other.TargetPoint;
        }
    }

    /// <summary>Label geometry kept with an edge.</summary>
    public class EdgeLabelLayoutImpl : IEdgeLabelLayout
    {
        public LabelPlacements PreferredPlacement { get; set; }
        public IEdgeLabelModel EdgeLabelModel { get; set; }
        public object ModelParameter { get; set; }
        public YRectangle Box { get; set; }
        IEdgeLabelModel IEdgeLabelLayout.LabelModel => EdgeLabelModel;
    }

    /// <summary>
    /// A label model that puts the label anywhere: its parameter is the offset of the label's
    /// centre from the middle of the edge's path, so the label follows the edge.
    /// </summary>
    public class FreeEdgeLabelLayoutModel : IEdgeLabelModel
    {
        public object DefaultParameter => new YPoint(0, 0);

        public object CreateModelParameter(YOrientedRectangle labelBounds, IEdgeLayout edgeLayout, INodeLayout sourceLayout, INodeLayout targetLayout)
        {
            YRectangle box = labelBounds.BoundingBox;
            YPoint middle = PathMiddle(edgeLayout, sourceLayout, targetLayout);
            return new YPoint(box.X + box.Width / 2 - middle.X, box.Y + box.Height / 2 - middle.Y);
        }

        public YOrientedRectangle GetLabelPlacement(YDimension labelSize, IEdgeLayout edgeLayout, INodeLayout sourceLayout, INodeLayout targetLayout, object parameter)
        {
            YPoint offset = parameter is YPoint p ? p : new YPoint(0, 0);
            YPoint middle = PathMiddle(edgeLayout, sourceLayout, targetLayout);
            double left = middle.X + offset.X - labelSize.Width / 2;
            double bottom = middle.Y + offset.Y + labelSize.Height / 2;
            return new YOrientedRectangle(left, bottom, labelSize.Width, labelSize.Height);
        }

        /// <summary>The point halfway along the polyline from source port over the bends to target port.</summary>
        private static YPoint PathMiddle(IEdgeLayout edge, INodeLayout source, INodeLayout target)
        {
            var path = new List<YPoint>();
            path.Add(new YPoint(source.X + source.Width / 2 + edge.SourcePoint.X, source.Y + source.Height / 2 + edge.SourcePoint.Y));
            for (int i = 0; i < edge.PointCount(); i++)
                path.Add(edge.GetPoint(i));
            path.Add(new YPoint(target.X + target.Width / 2 + edge.TargetPoint.X, target.Y + target.Height / 2 + edge.TargetPoint.Y));
            double total = 0;
            for (int i = 1; i < path.Count; i++)
                total += Distance(path[i - 1], path[i]);
            double remaining = total / 2;
            for (int i = 1; i < path.Count; i++)
            {
                double length = Distance(path[i - 1], path[i]);
                if (length > 0 && remaining <= length)
                {
                    double t = remaining / length;
                    return new YPoint(path[i - 1].X + t * (path[i].X - path[i - 1].X), path[i - 1].Y + t * (path[i].Y - path[i - 1].Y));
                }
                remaining -= length;
            }
            return path[0];
        }

        private static double Distance(YPoint a, YPoint b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
    }
}
