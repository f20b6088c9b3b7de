/*
 * Adds graph-specific mouse actions and highlight styling on top of the hover and focus tracking
 * in HoverSelectionTool. A left double-click expands the element under the pointer, and a middle
 * single-click opens its details at the clicked world point. Vertices and edges that are the
 * current hover or focus element are drawn in light blue, and edges on the shortest root path are
 * drawn thicker.
 */
using System;
using System.Drawing;

using GaltaVan.UI;
using GaltaVan.Profiler.Memory.Graph;
using G;

namespace MemoryProfilerUi
{
    internal sealed class RootPathHighlightTool<NodeIdType> : HoverSelectionTool
    where NodeIdType : IEquatable<NodeIdType>
    {
        internal RootPathHighlightTool( GraphPresenterBase presenter, IDetailsPresenter detailsPresenter, LayoutStrategy placementPolicy)
            : base( presenter, detailsPresenter, placementPolicy)
        {
        }

        public TypedGraphWrapper<NodeIdType> TypedGraph
        {
            get
            {
                // Casting through object lets the presenter be converted to the generic wrapper
                // type. The cast throws InvalidCastException when the presenter is not a
                // TypedGraphWrapper<NodeIdType>.
                return (TypedGraphWrapper<NodeIdType>)(object)Presenter;
            }
        }

        public override void OnMouseButton( ClickEventArgs e)
        {
            base.OnMouseButton( e);

            if( e.GetKind() == ClickKind.Left && e.GetClickCount() == 2)
            {
                GraphElement element = HitTest( new PointD( e.GetX(), e.GetY()));
                if( element != null)
                {
                    Layout.ExpandElement( element);
                    e.SetHandled( true);
                }
            }

            // The two click checks run independently, and each does its own hit test.
            if( e.GetKind() == ClickKind.Middle && e.GetClickCount() == 1)
            {
                GraphElement element = HitTest( new PointD( e.GetX(), e.GetY()));
                if( element != null)
                {
                    ShowDetails( element, new PointD( e.GetX(), e.GetY()));
                    e.SetHandled( true);
                }
            }
        }

        private void ShowDetails( GraphElement element, PointD screenPoint)
        {
            PointD worldPoint = GetView().ToWorld( screenPoint);
            Layout.OpenDetails( element, worldPoint);
        }

        protected internal override NodeStyle ApplyHighlightStyle( IGraphVertex vertex, NodeStyle style)
        {
            if( vertex == FocusElement || vertex == HoverElement)
            {
                // A shared style is copied before its stroke changes, so other vertices using it
                // keep their look. An unshared style is changed in place.
                NodeStyle newStyle = style.IsShared() ? new NodeStyle( style) : style;
                newStyle.SetStroke( new StrokeStyle( Color.LightBlue, 3.0));
                return newStyle;
            }
            return style;
        }

        protected internal override EdgeStyle ApplyEdgeStyle( GraphObject obj, EdgeStyle style)
        {
            if( obj == FocusElement || obj == HoverElement)
            {
                GraphEdgeData<NodeIdType> dataEdge = ((GraphElement)obj).GetData() as GraphEdgeData<NodeIdType>;

                Color color = Color.LightBlue;
                double thickness;

                // Shortest root path edges get 3.0 and other edges 2.0. Both are divided by 3
                // below, giving strokes of 1.0 and about 0.67.
                if( dataEdge != null && dataEdge.IsShortestRootPathEdge)
                    thickness = 3.0;
                else
                    thickness = 2.0;

                StrokeStyle edgePen = new StrokeStyle();
                edgePen.SetColor( color);
                edgePen.SetThickness( thickness / 3);

                // The end renderer is cloned before its outline is replaced, which leaves the
                // original style's renderer untouched.
                EdgeRenderer spanEndPen = (EdgeRenderer)((ElementStyle)style.GetShape().GetEndRenderer()).Clone();
                spanEndPen.SetOutline( new StrokeStyle());

                EdgeLabel newAppearance = new EdgeLabel( edgePen, style.GetShape().GetSpan(), spanEndPen);

                newAppearance.SetThickness( thickness / 3);
                return new EdgeStyle( newAppearance);
            }
            return style;
        }
    }
}
