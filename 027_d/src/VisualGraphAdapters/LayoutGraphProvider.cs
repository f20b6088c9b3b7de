/*
 * Adapts a LayoutGraph to the VisualGraphProviderBase interface by looking up each shape wrapper's
 * layout node or edge in the graph and answering bounds and route queries from it. Group and node
 * queries accept only VisualContainerShape and VisualNodeShape, and edge queries accept only
 * VisualEdgeShape. The static helpers convert between layout objects and RectangleD or PointD
 * values. VisualEdgeShape calls them too, so reading and writing a route share one convention:
 * each end point is stored as an offset from its node's center.
 */
using System;

using O;
using GaltaVan.UI;

namespace VisualGraphAdapters
{
    internal sealed class LayoutGraphProvider : VisualGraphProviderBase
    {
        internal LayoutGraphProvider(LayoutGraph graph)
        {
            this.graph = graph;
        }

        /// <summary>
        /// Returns null for a shape that is not a container, and also when graph.DO finds no node
        /// for the container's element.
        /// </summary>
        public override RectangleD? GetGroupBounds(GraphShapeBase shape)
        {
            VisualContainerShape container = shape as VisualContainerShape;
            if (container != null)
            {
                LayoutNode node = graph.DO(container.GetLayoutElement());
                if (node != null)
                    return ToRectangle(node);
            }

            return null;
        }

        public override RectangleD? GetNodeBounds(NodeShapeBase shape)
        {
            VisualNodeShape nodeShape = shape as VisualNodeShape;
            if (nodeShape != null)
            {
                LayoutNode node = graph.DO(nodeShape.GetElement());
                if (node != null)
                    return ToRectangle(node);
            }

            return null;
        }

        /// <summary>
        /// Any other shape type yields null instead of an exception.
        /// </summary>
        public override PointD[] GetEdgeRoute(EdgeShapeBase shape)
        {
            VisualEdgeShape edgeShape = shape as VisualEdgeShape;
            if (edgeShape != null)
                return ComputeEdgeRoute(edgeShape.GetLayoutEdge(), graph);

            return null;
        }

        public override RectangleD? GetEdgeBounds(EdgeShapeBase shape)
        {
            VisualEdgeShape edgeShape = shape as VisualEdgeShape;
            if (edgeShape != null)
                return ComputeEdgeBounds(edgeShape.GetLayoutEdge(), graph);

            return null;
        }

        /// <summary>
        /// Only a VisualGraphLayout is accepted; any other request type raises ArgumentException
        /// before anything is applied.
        /// </summary>
        public override void ApplyLayout(LayoutApplyRequest request)
        {
            VisualGraphLayout layout = request as VisualGraphLayout;
            if (layout == null)
                throw new ArgumentException("VisualGraph and VisualGraphLayout must be created by the same IVisualGraphProvider");

            LayoutApplier.jS((LayoutPlan)layout.k(), graph);
        }

        public override RectangleD GetLayoutBounds()
        {
            LayoutRectangle bounds = graph.DJ();
            return new RectangleD(bounds.X(), bounds.O(), bounds.b(), bounds.F());
        }

        internal static RectangleD ToRectangle(LayoutNode node)
        {
            return new RectangleD(node.Dl(), node.DR(), node.Du(), node.DC());
        }

        /// <summary>
        /// The array holds the source end, then every bend in route order, then the target end, so
        /// a route with two bends gives four points. Each end is the node's center (Dl plus half of
        /// Du, DR plus half of DC) shifted by the route's stored offset. For example, Dl 40 and Du
        /// 20 give a center of 50, and an offset of 10 puts that end at 60.
        /// </summary>
        internal static PointD[] ComputeEdgeRoute(LayoutEdge edge, LayoutGraph graph)
        {
            LayoutEdgeRoute route = graph.Db(edge);
            PointD[] points = new PointD[route.DS() + 2];
            int index = 0;

            LayoutNode sourceNode = graph.DO(edge.j());
            LayoutPoint sourceOffset = route.DQ();
            double sourceCenterX = sourceNode.Dl() + sourceNode.Du() / 2.0;
            double sourceCenterY = sourceNode.DR() + sourceNode.DC() / 2.0;
            points[index++] = new PointD(sourceCenterX + sourceOffset.I(), sourceCenterY + sourceOffset.C());

            int bendCount = route.DS();
            for (int i = 0; i < bendCount; i++)
            {
                LayoutPoint bend = route.DG(i);
                points[index++] = new PointD(bend.I(), bend.C());
            }

            LayoutNode targetNode = graph.DO(edge.i());
            LayoutPoint targetOffset = route.DX();
            double targetCenterX = targetNode.Dl() + targetNode.Du() / 2.0;
            double targetCenterY = targetNode.DR() + targetNode.DC() / 2.0;
            points[index++] = new PointD(targetCenterX + targetOffset.I(), targetCenterY + targetOffset.C());

            return points;
        }

        /// <summary>
        /// Inverse of ComputeEdgeRoute: the first and last points become offsets from the source
        /// and target centers, and every point between them is passed in order to route.K. With
        /// points (60,30), (80,30), (100,50) and a source center of (50,30), the stored source
        /// offset is (10,0).
        /// </summary>
        internal static void ApplyEdgeRoute(LayoutEdge edge, LayoutGraph graph, PointD[] points)
        {
            LayoutEdgeRoute route = graph.Db(edge);

            LayoutNode sourceNode = graph.DO(edge.j());
            double sourceCenterX = sourceNode.Dl() + sourceNode.Du() / 2.0;
            double sourceCenterY = sourceNode.DR() + sourceNode.DC() / 2.0;
            // Subtracting the center here is what lets ComputeEdgeRoute add it back and return the
            // same end point.
            LayoutPoint sourceOffset = new LayoutPoint(points[0].X - sourceCenterX, points[0].Y - sourceCenterY);
            route.DK(sourceOffset);

            route.DN();
            for (int i = 1; i < points.Length - 1; i++)
            {
                route.K(points[i].X, points[i].Y);
            }

            LayoutNode targetNode = graph.DO(edge.i());
            double targetCenterX = targetNode.Dl() + targetNode.Du() / 2.0;
            double targetCenterY = targetNode.DR() + targetNode.DC() / 2.0;
            PointD lastPoint = points[points.Length - 1];
            LayoutPoint targetOffset = new LayoutPoint(lastPoint.X - targetCenterX, lastPoint.Y - targetCenterY);
            route.Dz(targetOffset);
        }

        /// <summary>
        /// Only the first label counts; a null or empty label array yields RectangleD.Empty. The
        /// label's own size is kept, and label.TN().T derives its location from that size, the edge
        /// route, both end nodes and the label's TC value.
        /// </summary>
        internal static RectangleD ComputeEdgeBounds(LayoutEdge edge, LayoutGraph graph)
        {
            LayoutEdgeLabel[] labels = graph.Dp(edge);
            if (labels != null && labels.Length > 0)
            {
                LayoutEdgeLabel label = labels[0];
                LayoutEdgeRoute route = graph.Db(edge);
                LayoutNode sourceNode = graph.DO(edge.j());
                LayoutNode targetNode = graph.DO(edge.i());

                LayoutObject labelObject = label;
                LayoutDimensions size = labelObject.Tu();
                LayoutPoint location = label.TN().T(new LayoutDimensions(size.e(), size.H()), route,
                                                    sourceNode, targetNode, labelObject.TC());

                return new RectangleD(location.I(), location.C(), size.e(), size.H());
            }

            return RectangleD.Empty;
        }

        private readonly LayoutGraph graph;
    }
}
