/*
 * Wraps a yFiles IGraphLayout as a VisualGraphLayout and converts between yFiles geometry and
 * GaltaVan.UI rectangles and points. ApplyLayout writes the wrapped layout into the graph's yFiles
 * layout graph and then flags every node and edge as placed. The per-item queries and
 * SetNodeBounds read and write the same wrapped layout. They answer only for yFiles-backed items
 * whose underlying element still belongs to a graph. The static helpers convert edge paths both
 * ways between absolute end points and the center-relative end offsets that yFiles stores.
 */
using GaltaVan.NetMemProfiler.Visualization;
using GaltaVan.Profiler.Internal.Visualization;

namespace d {
    internal sealed class YFilesGraphLayout : VisualGraphLayout {
        /// <summary>
        /// Shared state for every query and write in this class, so values set through
        /// SetNodeBounds show up in later reads of Bounds and node bounds.
        /// </summary>
        private readonly yWorks.yFiles.Layout.IGraphLayout graphLayout;

        internal YFilesGraphLayout(yWorks.yFiles.Layout.IGraphLayout graphLayout) {
            this.graphLayout = graphLayout;
        }

        /// <summary>
        /// Recomputed from the bounding box on each access rather than cached, so it follows later
        /// node moves.
        /// </summary>
        public override GaltaVan.UI.RectangleD Bounds => GetBounds();

        private GaltaVan.UI.RectangleD GetBounds()
        {
            yWorks.yFiles.Util.Geom.Rectangle yd = graphLayout.GetBoundingBox();
            return new GaltaVan.UI.RectangleD(yd.X, yd.Y, yd.Width, yd.Height);
        }

        public override void ApplyLayout(VisualGraph graph)
        {
            // Only graphs produced alongside this layout expose the yFiles graph through GetLayoutGraph(); any
            // other implementation is rejected.
            YFilesVisualGraph visualGraph = graph as YFilesVisualGraph;
            if(visualGraph == null)
            {
                throw new System.ArgumentException("VisualGraph and VisualGraphLayout must be created by the same IVisualGraphProvider");
            }
            // Coordinates are written into the layout graph before the nodes and edges are
            // flagged. Each element is cast to the yFiles item type, so a foreign node or edge in
            // the collections would throw InvalidCastException.
            yWorks.yFiles.Layout.LayoutTool.ApplyGraphLayout(visualGraph.GetLayoutGraph(), graphLayout);
            foreach(YFilesVisualNode node in visualGraph.Nodes)
            {
                node.SetHasLocation();
            }
            foreach(YFilesVisualEdge edge in visualGraph.Edges)
            {
                edge.SetHasPoints();
            }
        }

        public override GaltaVan.UI.PointD[] GetEdgePoints(VisualEdge edge)
        {
            YFilesVisualEdge visualEdge = edge as YFilesVisualEdge;
            // An edge whose yFiles edge has no Graph is treated like a foreign edge and yields
            // null instead of a point array.
            if(visualEdge != null && visualEdge.GetLayoutEdge().Graph != null)
            {
                return GetEdgePoints(visualEdge.GetLayoutEdge(), this.graphLayout);
            }
            return null;
        }

        public override System.Nullable<GaltaVan.UI.RectangleD> GetGroupBounds(VisualGroup item)
        {
            YFilesVisualGroup visualItem = item as YFilesVisualGroup;
            if(visualItem != null && visualItem.GetLayoutNode().Graph != null)
            {
                yWorks.yFiles.Layout.INodeLayout nodeLayout = this.graphLayout.GetNodeLayout(visualItem.GetLayoutNode());
                if(nodeLayout != null)
                {
                    return new System.Nullable<GaltaVan.UI.RectangleD>(GetNodeBounds(nodeLayout));
                }
            }
            // The result is null in three cases: the group is not yFiles-backed, its node is
            // detached from a graph, or the layout has no node layout for it.
            return default(System.Nullable<GaltaVan.UI.RectangleD>);
        }

        public override System.Nullable<GaltaVan.UI.RectangleD> GetLabelBounds(VisualEdge edge)
        {
            YFilesVisualEdge visualEdge = edge as YFilesVisualEdge;
            if(visualEdge != null && visualEdge.GetLayoutEdge().Graph != null)
            {
                // When the edge has no labels, GetEdgeLabelBounds returns RectangleD.Empty, so
                // callers get a non-null Empty value rather than null.
                return new System.Nullable<GaltaVan.UI.RectangleD>(GetEdgeLabelBounds(visualEdge.GetLayoutEdge(), this.graphLayout));
            }
            return default(System.Nullable<GaltaVan.UI.RectangleD>);
        }

        public override System.Nullable<GaltaVan.UI.RectangleD> GetNodeBounds(VisualNode node)
        {
            YFilesVisualNode visualNode = node as YFilesVisualNode;
            if(visualNode != null && visualNode.GetLayoutNode().Graph != null)
            {
                yWorks.yFiles.Layout.INodeLayout nodeLayout = this.graphLayout.GetNodeLayout(visualNode.GetLayoutNode());
                if(nodeLayout != null)
                {
                    return new System.Nullable<GaltaVan.UI.RectangleD>(GetNodeBounds(nodeLayout));
                }
            }
            return default(System.Nullable<GaltaVan.UI.RectangleD>);
        }

        /// <summary>
        /// Nodes that are not yFiles-backed, detached, or without a node layout are silently left
        /// unchanged.
        /// </summary>
        public override void SetNodeBounds(VisualNode node, GaltaVan.UI.RectangleD bounds)
        {
            YFilesVisualNode visualNode = node as YFilesVisualNode;
            if(visualNode != null && visualNode.GetLayoutNode().Graph != null)
            {
                yWorks.yFiles.Layout.INodeLayout nodeLayout = this.graphLayout.GetNodeLayout(visualNode.GetLayoutNode());
                if(nodeLayout != null)
                {
                    // The bounds X and Y are used as the top-left corner passed to SetLocation,
                    // then width and height are applied separately.
                    nodeLayout.SetLocation(bounds.X, bounds.Y);
                    nodeLayout.SetSize(bounds.Width, bounds.Height);
                }
            }
        }

        internal static GaltaVan.UI.PointD[] GetEdgePoints(yWorks.yFiles.Algorithms.Edge edge, yWorks.yFiles.Layout.IGraphLayout graphLayout)
        {
            yWorks.yFiles.Layout.IEdgeLayout edgeLayout = graphLayout.GetEdgeLayout(edge);
            // One slot per bend plus the two end points. For example, 3 bends give 5 points:
            // source end, bends 0 to 2, target end.
            GaltaVan.UI.PointD[] points = new GaltaVan.UI.PointD[edgeLayout.PointCount() + 2];
            int index = 0;
            yWorks.yFiles.Layout.INodeLayout sourceLayout = graphLayout.GetNodeLayout(edge.Source);
            yWorks.yFiles.Algorithms.Geometry.YPoint sourcePoint = edgeLayout.SourcePoint;
            double sourceCenterX = sourceLayout.X + sourceLayout.Width / 2.0;
            double sourceCenterY = sourceLayout.Y + sourceLayout.Height / 2.0;
            // SourcePoint is an offset from the source node's center. For a node at (10,20) sized
            // 40x30, the center is (30,35), and an offset of (20,0) gives the absolute point
            // (50,35).
            points[index++] = new GaltaVan.UI.PointD(sourceCenterX + sourcePoint.X, sourceCenterY + sourcePoint.Y);
            int pointCount = edgeLayout.PointCount();
            for(int i = 0; i < pointCount; i++)
            {
                yWorks.yFiles.Algorithms.Geometry.YPoint point = edgeLayout.GetPoint(i);
                // Bend points are already absolute and are copied as they are.
                points[index++] = new GaltaVan.UI.PointD(point.X, point.Y);
            }
            yWorks.yFiles.Layout.INodeLayout targetLayout = graphLayout.GetNodeLayout(edge.Target);
            yWorks.yFiles.Algorithms.Geometry.YPoint targetPoint = edgeLayout.TargetPoint;
            double targetCenterX = targetLayout.X + targetLayout.Width / 2.0;
            double targetCenterY = targetLayout.Y + targetLayout.Height / 2.0;
            points[index] = new GaltaVan.UI.PointD(targetCenterX + targetPoint.X, targetCenterY + targetPoint.Y);
            return points;
        }

        internal static GaltaVan.UI.RectangleD GetEdgeLabelBounds(yWorks.yFiles.Algorithms.Edge edge, yWorks.yFiles.Layout.IGraphLayout graphLayout)
        {
            yWorks.yFiles.Layout.IEdgeLabelLayout[] edgeLabelLayouts = graphLayout.GetEdgeLabelLayout(edge);
            if(edgeLabelLayouts != null && edgeLabelLayouts.Length > 0)
            {
                // Only the first label is measured; any further labels on the edge do not affect
                // the result.
                yWorks.yFiles.Layout.IEdgeLabelLayout edgeLabelLayout = edgeLabelLayouts[0];
                yWorks.yFiles.Layout.IEdgeLayout edgeLayout = graphLayout.GetEdgeLayout(edge);
                yWorks.yFiles.Layout.INodeLayout sourceLayout = graphLayout.GetNodeLayout(edge.Source);
                yWorks.yFiles.Layout.INodeLayout targetLayout = graphLayout.GetNodeLayout(edge.Target);
                yWorks.yFiles.Algorithms.Geometry.YRectangle box = edgeLabelLayout.Box;
                // The label model computes the placement from the label box size, the edge and
                // end-node layouts, and the label's model parameter. The bounding box of that
                // placement is what gets returned.
                yWorks.yFiles.Algorithms.Geometry.YRectangle boundingBox = edgeLabelLayout.LabelModel.GetLabelPlacement(new yWorks.yFiles.Algorithms.Geometry.YDimension(box.Width, box.Height), edgeLayout, sourceLayout, targetLayout, edgeLabelLayout.ModelParameter).BoundingBox;
                return new GaltaVan.UI.RectangleD(boundingBox.X, boundingBox.Y, boundingBox.Width, boundingBox.Height);
            }
            return GaltaVan.UI.RectangleD.Empty;
        }

        internal static GaltaVan.UI.RectangleD GetNodeBounds(yWorks.yFiles.Layout.INodeLayout nodeLayout)
        {
            return new GaltaVan.UI.RectangleD(nodeLayout.X, nodeLayout.Y, nodeLayout.Width, nodeLayout.Height);
        }

        /// <summary>
        /// Inverse of GetEdgePoints: points[0] and the last element are the absolute ends and
        /// everything between them becomes a bend. An empty array throws on points[0]. With two
        /// elements the edge is left with no bends.
        /// </summary>
        internal static void SetEdgePoints(yWorks.yFiles.Algorithms.Edge edge, yWorks.yFiles.Layout.IGraphLayout graphLayout, GaltaVan.UI.PointD[] points)
        {
            yWorks.yFiles.Layout.IEdgeLayout edgeLayout = graphLayout.GetEdgeLayout(edge);
            yWorks.yFiles.Layout.INodeLayout sourceLayout = graphLayout.GetNodeLayout(edge.Source);
            double sourceCenterX = sourceLayout.X + sourceLayout.Width / 2.0;
            double sourceCenterY = sourceLayout.Y + sourceLayout.Height / 2.0;
            // Converts the absolute start into a center-relative offset. With the center at
            // (30,35), the point (50,35) is stored as (20,0).
            yWorks.yFiles.Algorithms.Geometry.YPoint sourcePoint = new yWorks.yFiles.Algorithms.Geometry.YPoint(points[0].X - sourceCenterX, points[0].Y - sourceCenterY);
            edgeLayout.SourcePoint = sourcePoint;
            // Existing bends are cleared first, so the new interior points replace them instead of
            // being appended.
            edgeLayout.ClearPoints();
            for(int i = 1; i < points.Length - 1; i++)
            {
                edgeLayout.AddPoint(points[i].X, points[i].Y);
            }
            yWorks.yFiles.Layout.INodeLayout targetLayout = graphLayout.GetNodeLayout(edge.Target);
            double targetCenterX = targetLayout.X + targetLayout.Width / 2.0;
            double targetCenterY = targetLayout.Y + targetLayout.Height / 2.0;
            GaltaVan.UI.PointD lastPoint = points[points.Length - 1];
            // Stored relative to the target node's center, mirroring the source end, so
            // GetEdgePoints reproduces lastPoint exactly.
            yWorks.yFiles.Algorithms.Geometry.YPoint targetPoint = new yWorks.yFiles.Algorithms.Geometry.YPoint(lastPoint.X - targetCenterX, lastPoint.Y - targetCenterY);
            edgeLayout.TargetPoint = targetPoint;
        }
    }
}
