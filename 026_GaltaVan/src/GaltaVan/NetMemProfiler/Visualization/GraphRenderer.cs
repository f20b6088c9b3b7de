using System;
using System.Collections.Generic;
using System.Linq;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// Draws a VisualGraph on an AnimatedCanvas: groups on the background layer, then edges and
    /// nodes (with their labels and images) on the contents layer. An animated draw moves every
    /// element from where it was last drawn to its new place, fades in the added elements and
    /// fades out the removed ones.
    /// </summary>
    public class GraphRenderer
    {
        private readonly IVisualGraphAppearanceProvider appearanceProvider;
        /// <summary>
        /// Kept in step with graphElements by Add: each graph element maps to all its canvas parts,
        /// and each part maps back for hit testing.
        /// </summary>
        private readonly Dictionary<VisualGraphElement, CanvasElement[]> canvasElements = new Dictionary<VisualGraphElement, CanvasElement[]>();
        private readonly Dictionary<CanvasElement, VisualGraphElement> graphElements = new Dictionary<CanvasElement, VisualGraphElement>();
        /// <summary>
        /// These three are replaced, not cleared, on each draw, because the previous maps serve as
        /// the start positions of the animation.
        /// </summary>
        private Dictionary<VisualNode, RectangleD> nodeBounds = new Dictionary<VisualNode, RectangleD>();
        private Dictionary<VisualEdge, PointD[]> edgePoints = new Dictionary<VisualEdge, PointD[]>();
        private Dictionary<VisualGroup, RectangleD> groupBounds = new Dictionary<VisualGroup, RectangleD>();
        private readonly List<FadePoint> fadePoints = new List<FadePoint>();
        private AnimatedCanvas canvas;
        private PointD fadeInPointsAdjust;
        private PointD fadeOutPointsAdjust;

        public GraphRenderer(IVisualGraphAppearanceProvider appearanceProvider)
        {
            this.appearanceProvider = appearanceProvider;
        }

        /// <summary>
        /// Raised when a draw has placed the elements, so the target bounds of the canvas are
        /// those of the new drawing.
        /// </summary>
        public event EventHandler TargetBoundsUpdated;

        public AnimatedCanvas Canvas
        {
            get { return this.canvas; }
            set
            {
                if (this.canvas != value)
                {
                    // The element maps belong to the old canvas, so they are dropped with it.
                    this.canvas?.Clear();
                    this.canvas = value;
                    this.canvasElements.Clear();
                    this.graphElements.Clear();
                }
            }
        }

        /// <summary>
        /// Added to the start of the points of fading-in elements, e.g. to keep them in place on
        /// screen while the view moves.
        /// </summary>
        public PointD FadeInPointsAdjust
        {
            get { return this.fadeInPointsAdjust; }
            set
            {
                this.fadeInPointsAdjust = value;
                this.AdjustFadePoints();
            }
        }

        /// <summary>
        /// Added to the end of the points of fading-out elements.
        /// </summary>
        public PointD FadeOutPointsAdjust
        {
            get { return this.fadeOutPointsAdjust; }
            set
            {
                this.fadeOutPointsAdjust = value;
                this.AdjustFadePoints();
            }
        }

        public void RenderGraph(VisualGraph graph, GraphDetails details)
        {
            this.AnimateGraph(graph, null, null, details, null);
        }

        /// <summary>
        /// Draws the graph with the layout (or the graph's own positions when null), moving from
        /// the previous drawing over the duration. Elements in the fade-out sets of the changes are
        /// drawn at their previous places and fade out.
        /// </summary>
        public void AnimateGraph(VisualGraph graph, VisualGraphLayout layout, VisualGraphChanges changes, GraphDetails details, TimeSpan? animationDuration)
        {
            if (this.canvas == null)
                return;

            // Without changes there is nothing to animate from, so the drawing is placed at once.
            TimeSpan? duration = changes != null ? animationDuration : null;
            // Taken before new maps are made. Clearing the fields instead would lose the positions
            // every moved or fading-out element starts from.
            Dictionary<VisualNode, RectangleD> oldNodeBounds = this.nodeBounds;
            Dictionary<VisualEdge, PointD[]> oldEdgePoints = this.edgePoints;
            Dictionary<VisualGroup, RectangleD> oldGroupBounds = this.groupBounds;
            this.nodeBounds = new Dictionary<VisualNode, RectangleD>();
            this.edgePoints = new Dictionary<VisualEdge, PointD[]>();
            this.groupBounds = new Dictionary<VisualGroup, RectangleD>();

            this.canvas.Clear();
            this.canvasElements.Clear();
            this.graphElements.Clear();
            this.fadePoints.Clear();
            // Fade points are rebuilt below, so earlier adjusts no longer apply. The fields are
            // set directly to avoid moving points of the cleared drawing.
            this.fadeInPointsAdjust = PointD.Empty;
            this.fadeOutPointsAdjust = PointD.Empty;
            this.canvas.ApplyAnimationDuration(duration);

            // Groups go first, on the background layer, behind edges and nodes.
            foreach (VisualGroup group in graph.Groups)
            {
                RectangleD? bounds = layout != null ? layout.GetGroupBounds(group) : group.Bounds;
                if (bounds != null)
                    this.DrawGroup(group, bounds.Value, oldGroupBounds, changes != null && changes.FadeInGroups.Contains(group) ? ElementAnimation.FadeIn : ElementAnimation.None, details);
            }
            if (changes != null)
            {
                // Removed groups are drawn at their last bounds to fade out there; one never drawn
                // before is skipped.
                foreach (VisualGroup group in changes.FadeOutGroups)
                {
                    RectangleD bounds;
                    if (oldGroupBounds.TryGetValue(group, out bounds))
                        this.DrawGroup(group, bounds, oldGroupBounds, ElementAnimation.FadeOut, details);
                }
            }

            // Layout bounds win; a node the layout has no bounds for keeps its own.
            foreach (VisualNode node in graph.Nodes)
                this.nodeBounds[node] = (layout != null ? layout.GetNodeBounds(node) : null) ?? node.Bounds;

            foreach (VisualEdge edge in graph.Edges)
            {
                PointD[] points = layout != null ? layout.GetEdgePoints(edge) : (edge.HasPoints ? edge.GetPoints() : null);
                // An edge needs at least two points to be drawn.
                if (points != null && points.Length >= 2)
                    this.DrawEdge(edge, points, oldEdgePoints, changes != null && changes.FadeInEdges.Contains(edge) ? ElementAnimation.FadeIn : ElementAnimation.None, details);
            }
            if (changes != null)
            {
                foreach (VisualEdge edge in changes.FadeOutEdges)
                {
                    PointD[] points;
                    if (oldEdgePoints.TryGetValue(edge, out points))
                        this.DrawEdge(edge, points, oldEdgePoints, ElementAnimation.FadeOut, details);
                }
            }

            // Nodes are added after edges on the same layer, so they lie above them.
            foreach (VisualNode node in graph.Nodes)
                this.DrawNode(node, this.nodeBounds[node], oldNodeBounds, changes != null && changes.FadeInNodes.Contains(node) ? ElementAnimation.FadeIn : ElementAnimation.None, details);
            if (changes != null)
            {
                foreach (VisualNode node in changes.FadeOutNodes)
                {
                    RectangleD bounds;
                    if (oldNodeBounds.TryGetValue(node, out bounds))
                        this.DrawNode(node, bounds, oldNodeBounds, ElementAnimation.FadeOut, details);
                }
            }

            this.canvas.AnimatePoints(duration);
            if (duration == null)
                this.canvas.ClearAnimationCaches();
            // Raised only after every element and point is on the canvas.
            this.TargetBoundsUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The bounds the node was last drawn to, or null when it is not drawn.
        /// </summary>
        public RectangleD? GetNodeBounds(VisualNode node)
        {
            RectangleD bounds;
            if (this.nodeBounds.TryGetValue(node, out bounds))
                return bounds;
            return null;
        }

        public void ChangeNodeAppearance(VisualNode node, NodeAppearance appearance, TimeSpan? duration)
        {
            appearance = this.GetNodeAppearance(node, appearance);
            // An element never drawn yields no parts. Only shapes change; labels and images keep
            // their look.
            foreach (CanvasElement element in this.InternalGetCanvasElements(node) ?? new CanvasElement[0])
            {
                if (element is ShapeElement)
                {
                    element.ChangeFillAppearance(appearance?.Fill, duration);
                    element.ChangePenAppearance(appearance?.Outline, duration);
                }
            }
        }

        public void ChangeEdgeAppearance(VisualEdge edge, EdgeAppearance appearance, TimeSpan? duration)
        {
            appearance = this.GetEdgeAppearance(edge, appearance);
            foreach (CanvasElement element in this.InternalGetCanvasElements(edge) ?? new CanvasElement[0])
            {
                ArrowPolylineElement line = element as ArrowPolylineElement;
                // A missing line appearance leaves the line as it is.
                if (line != null && appearance?.Line != null)
                    line.ChangeAppearance(appearance.Line, duration);
            }
        }

        /// <summary>
        /// The graph element drawn topmost at the point, or null.
        /// </summary>
        public VisualGraphElement FindGraphElementAt(PointD position)
        {
            CanvasElement element = this.canvas?.HitTest(position);
            VisualGraphElement graphElement;
            if (element != null && this.graphElements.TryGetValue(element, out graphElement))
                return graphElement;
            return null;
        }

        /// <summary>
        /// Every graph element with a drawn part whose bounds hold the point, topmost first.
        /// </summary>
        public VisualGraphElement[] FindGraphElementsAt(PointD position)
        {
            List<VisualGraphElement> found = new List<VisualGraphElement>();
            // Reversed so the last added part, drawn on top, comes first. A graph element with
            // several parts at the point is listed once.
            foreach (KeyValuePair<CanvasElement, VisualGraphElement> pair in this.graphElements.Reverse())
            {
                if (pair.Key.Bounds.Contains(position) && !found.Contains(pair.Value))
                    found.Add(pair.Value);
            }
            return found.ToArray();
        }

        public CanvasElement[] InternalGetCanvasElements(VisualGraphElement element)
        {
            CanvasElement[] elements;
            // Null when the element has no drawn parts.
            this.canvasElements.TryGetValue(element, out elements);
            return elements;
        }

        private void DrawGroup(VisualGroup group, RectangleD bounds, Dictionary<VisualGroup, RectangleD> oldBounds, ElementAnimation animation, GraphDetails details)
        {
            this.groupBounds[group] = bounds;
            GroupAppearance appearance = this.appearanceProvider.GetGroupAppearance(group);
            RectangleD from;
            // With no earlier bounds the group starts where it ends, so it does not move.
            if (!oldBounds.TryGetValue(group, out from))
                from = bounds;
            int topLeft = this.AddPoint(from.Location, bounds.Location, animation);
            int bottomRight = this.AddPoint(new PointD(from.Right, from.Bottom), new PointD(bounds.Right, bounds.Bottom), animation);
            this.Add(group, CanvasLayer.Background, this.canvas.CreateShapeElementAt(CanvasShapeType.Rectangle, appearance?.Outline, GetFill(appearance?.Fill, details), topLeft, bottomRight, animation));
        }

        private void DrawEdge(VisualEdge edge, PointD[] points, Dictionary<VisualEdge, PointD[]> oldPoints, ElementAnimation animation, GraphDetails details)
        {
            this.edgePoints[edge] = points;
            EdgeAppearance appearance = this.GetEdgeAppearance(edge, this.appearanceProvider.GetEdgeApperance(edge));
            PointD[] from;
            // Earlier points are used only when their count matches. Example: 3 old points and 4
            // new ones make the edge start in its new shape.
            if (!oldPoints.TryGetValue(edge, out from) || from.Length != points.Length)
                from = points;

            int[] ids = new int[points.Length];
            for (int i = 0; i < points.Length; i++)
                ids[i] = this.AddPoint(from[i], points[i], animation);

            LineAppearance line = appearance?.Line ?? new LineAppearance((PenAppearance)null);
            // Built from the stroke alone, the line carries no arrow heads.
            if ((details & GraphDetails.Arrows) == 0)
                line = new LineAppearance(line.Stroke);
            this.Add(edge, CanvasLayer.Contents, this.canvas.CreatePolylineElement(line, ids, animation));

            if ((details & GraphDetails.FullText) != 0)
            {
                string label = this.appearanceProvider.GetEdgeLabel(edge, GraphLabelPlacement.InGraph)?.Text;
                if (!string.IsNullOrEmpty(label))
                {
                    RectangleD labelBounds = edge.LabelBounds;
                    // Without label bounds the label sits on the middle point. Example: 5 points
                    // give index 2, and 4 points also give index 2.
                    PointD center = labelBounds.IsEmpty ? points[points.Length / 2] : labelBounds.CenterPoint;
                    // The label point has the same start and end, so it does not move with the
                    // edge.
                    int centerId = this.AddPoint(center, center, animation);
                    this.Add(edge, CanvasLayer.Contents, this.canvas.CreateTextElement(label, appearance?.TextAppearance, centerId, PointD.Empty, animation));
                }
            }
        }

        private void DrawNode(VisualNode node, RectangleD bounds, Dictionary<VisualNode, RectangleD> oldBounds, ElementAnimation animation, GraphDetails details)
        {
            NodeAppearance appearance = this.GetNodeAppearance(node, this.appearanceProvider.GetNodeApperance(node));
            RectangleD from;
            if (!oldBounds.TryGetValue(node, out from))
                from = bounds;

            int topLeft = this.AddPoint(from.Location, bounds.Location, animation);
            int bottomRight = this.AddPoint(new PointD(from.Right, from.Bottom), new PointD(bounds.Right, bounds.Bottom), animation);
            this.Add(node, CanvasLayer.Contents, this.canvas.CreateShapeElementAt(appearance?.Type ?? CanvasShapeType.RoundedRectangle, appearance?.Outline, GetFill(appearance?.Fill, details), topLeft, bottomRight, animation));

            if ((details & (GraphDetails.FullText | GraphDetails.BoxText)) != 0)
            {
                // The image needs FullText; with BoxText alone only the label is drawn.
                CanvasImage image = (details & GraphDetails.FullText) != 0 ? this.appearanceProvider.GetNodeImage(node) : null;
                if (image != null)
                    this.Add(node, CanvasLayer.Contents, this.canvas.CreateImageElement(image, topLeft, new PointD(2, 2), animation));

                string label = this.appearanceProvider.GetNodeLabel(node, GraphLabelPlacement.InGraph)?.Text;
                if (!string.IsNullOrEmpty(label))
                {
                    // The label moves from the old center to the new one, along with the box.
                    int center = this.AddPoint(from.CenterPoint, bounds.CenterPoint, animation);
                    this.Add(node, CanvasLayer.Contents, this.canvas.CreateTextElement(label, appearance?.TextAppearance, center, PointD.Empty, animation));
                }
            }
        }

        /// <summary>
        /// Without ComplexFill a gradient is drawn in its first color.
        /// </summary>
        private static FillAppearance GetFill(FillAppearance fill, GraphDetails details)
        {
            // The fill is kept when null, when ComplexFill is on, or when it is not a two-color
            // gradient.
            if (fill == null || (details & GraphDetails.ComplexFill) != 0 || fill.FillStart == null || fill.FillEnd == null)
                return fill;
            return new FillAppearance(fill.FillStart);
        }

        private int AddPoint(PointD from, PointD to, ElementAnimation animation)
        {
            int id = this.canvas.AddPoint(from, to);
            // Only fading points are recorded, so later adjusts can move them without touching the
            // rest.
            if (animation != ElementAnimation.None)
                this.fadePoints.Add(new FadePoint(id, from, to, animation));
            return id;
        }

        private void AdjustFadePoints()
        {
            foreach (FadePoint point in this.fadePoints)
            {
                if (point.Animation == ElementAnimation.FadeIn)
                    this.canvas.SetPoint(point.Id, new PointD(point.From.X + this.fadeInPointsAdjust.X, point.From.Y + this.fadeInPointsAdjust.Y), point.To);
                else
                    this.canvas.SetPoint(point.Id, point.From, new PointD(point.To.X + this.fadeOutPointsAdjust.X, point.To.Y + this.fadeOutPointsAdjust.Y));
            }
        }

        private void Add(VisualGraphElement graphElement, CanvasLayer layer, CanvasElement element)
        {
            // A null element is skipped and never enters the maps.
            if (element == null)
                return;
            this.canvas.AddElement(layer, element);
            this.graphElements[element] = graphElement;
            CanvasElement[] elements;
            this.canvasElements.TryGetValue(graphElement, out elements);
            // The array is rebuilt on each add, keeping the parts in drawing order.
            this.canvasElements[graphElement] = (elements ?? new CanvasElement[0]).Concat(new[] { element }).ToArray();
        }

        /// <summary>
        /// The graph interactors on the canvas may change the appearance, in their order.
        /// </summary>
        private NodeAppearance GetNodeAppearance(VisualNode node, NodeAppearance appearance)
        {
            // Each interactor gets the previous one's result, so their order decides the final
            // look.
            foreach (GraphInteractor interactor in this.canvas.GetInteractors().OfType<GraphInteractor>())
                appearance = interactor.GetNodeAppearance(node, appearance);
            return appearance;
        }

        private EdgeAppearance GetEdgeAppearance(VisualEdge edge, EdgeAppearance appearance)
        {
            foreach (GraphInteractor interactor in this.canvas.GetInteractors().OfType<GraphInteractor>())
                appearance = interactor.GetEdgeAppearance(edge, appearance);
            return appearance;
        }

        private struct FadePoint
        {
            internal readonly int Id;
            internal readonly PointD From;
            internal readonly PointD To;
            internal readonly ElementAnimation Animation;

            internal FadePoint(int id, PointD from, PointD to, ElementAnimation animation)
            {
                this.Id = id;
                this.From = from;
                this.To = to;
                this.Animation = animation;
            }
        }
    }
}
