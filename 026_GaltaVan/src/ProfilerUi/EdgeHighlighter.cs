/*
 * Extends the element picker to draw selection and hover marks on a memory graph view and to act
 * on edges under the mouse. Mouse events go to the base picker first. A double-click of button 2
 * on an edge asks the panel to navigate to that edge's target. A button-1 press on an edge asks
 * the panel to route that edge toward the clicked point, converted to world coordinates. The two
 * style hooks return the given node shape or edge label unchanged unless the element is the
 * selected or hovered one, in which case they return a light-blue marked version.
 */
using System;
using System.Drawing;

using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.UI;

namespace ProfilerUi
{
	/// <summary>
	/// Highlights the selected and hovered graph elements and handles edge navigation with the mouse.
	/// </summary>
    internal sealed class EdgeHighlighter<TNodeID> : ElementPicker
        where TNodeID : IEquatable<TNodeID>
    {
        internal EdgeHighlighter(ChartHost host, ElementSource source, HitTester hitTester)
            : base(host, source, hitTester){
        }

        public GraphViewBase<TNodeID> GraphView
        {
            get
            {
                // The cast throws InvalidCastException if the base view is not a GraphViewBase
                // with the same node ID type.
                return (GraphViewBase<TNodeID>)View;
            }
        }

        public override void ProcessMouseEvent(InputEvent command)
        {
            // Base handling runs first, so selection and hover state are updated before the edge
            // checks. Each check marks the event handled only when an edge lies under the pointer,
            // which leaves other clicks to later handlers.
            base.ProcessMouseEvent(command);
            
            if (command.GetEventType() == MouseCommandType.ButtonDoubleClick && command.GetButton() == 2)
            {
                PointerArgs pointer = (PointerArgs)command;
                GraphElement edgeView = GetEdgeAtWindow(new PointD(pointer.GetWindowX(), pointer.GetWindowY()));
                if (edgeView != null)
                {
                    Panel.NavigateToEdgeTarget(edgeView);
                    pointer.SetHandled(true);
                }
            }

            if (command.GetEventType() == MouseCommandType.ButtonDown && command.GetButton() == 1)
            {
                PointerArgs pointer = (PointerArgs)command;
                GraphElement edgeView = GetEdgeAtWindow(new PointD(pointer.GetWindowX(), pointer.GetWindowY()));
                if (edgeView != null)
                {
                    markTarget(edgeView, new PointD(pointer.GetWindowX(), pointer.GetWindowY()));
                    pointer.SetHandled(true);
                }
            }
        }

        private void markTarget(GraphElement v, PointD point)
        {
            // The panel routes in world coordinates, so the window point is mapped through the
            // default view before routing.
            PointD pos = base.GetDefaultView().WindowToWorld(point);
            Panel.RouteEdge(v, pos);
        }

        protected internal override GraphNodeShape ApplyNodeStyle(ElementGroup n, GraphNodeShape shape)
        {
            if (n == SelectedElement || n == HoverElement)
            {
                // A read-only shape is copied before its outline is set so the shared original
                // stays unchanged, while a writable one is modified in place and returned.
                GraphNodeShape newShape = shape.IsReadOnly() ? new GraphNodeShape(shape) : shape;
                newShape.SetOutsideLine(new GraphStyle(Color.LightBlue, 3d));
                return newShape;
            }
            else
            {
                return shape;
            }
        }

        protected internal override EdgeItemRef ApplyEdgeStyle(GraphEdge ie, EdgeItemRef label)
        {
            
            if (ie == SelectedElement || ie == HoverElement)
            {
                GraphEdgeData<TNodeID> data = ie.GetUserData() as GraphEdgeData<TNodeID>;
                Color markColor = Color.LightBlue;
                double width = 2;
                if (data != null)
                {
                    if (data.IsShortestRootPathEdge)
                        width = 3;
                }
                GraphStyle line = new GraphStyle();
                line.SetColor(markColor);
                // A shortest-root-path edge gets width 3, so both the line width and the label
                // inflation are 1.0, while other edges get 2/3.
                line.SetWidth(width/3);
                // The label text is cloned and its outline cleared, so the marked label does not
                // alter the original text shape.
                GraphTextShape text = (GraphTextShape)label.GetShape().GetText().Clone();
                text.SetOutsideLine(new GraphStyle());

                GraphEdgeItem newLabel = new GraphEdgeItem(line, label.GetShape().GetSource(), text);
                newLabel.Inflate(width/3);
                return new EdgeItemRef(newLabel);
            }
            else
            {
                return label;
            }
        }
    }
}
