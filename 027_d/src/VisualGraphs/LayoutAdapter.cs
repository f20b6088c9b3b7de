/*
 * Bridges the GaltaVan visual-graph types and the yFiles graph layout kept in S. It reads node,
 * group, edge and label geometry out of that layout as GaltaVan rectangles and points, and writes
 * node bounds and edge paths back into it. ApplyLayout copies the layout onto a VisualGraph and
 * then flags every node and edge as placed. VisualEdge also uses the static helpers. Edge end
 * points are stored in the layout as offsets from node centres but exposed as absolute
 * coordinates, so ComputeEdgePoints and SetEdgePoints must stay inverse to each other.
 */
using System;

using yWorks.yFiles.Layout;
using GaltaVan.Diagnostics;
using GaltaVan.Collections.Generic;
using yWorks.yFiles.Algorithms;
using yWorks.yFiles.Algorithms.Geometry;
using yWorks.yFiles.Util.Geom;
using GaltaVan.UI;

namespace VisualGraphs
{
	internal sealed partial class LayoutAdapter : LayoutAdapterBase
	{
		internal LayoutAdapter(
			yWorks.yFiles.Layout.IGraphLayout graphLayout )
		{
			// Every query and update below reads or writes this layout.
			S = graphLayout;
		}

		#region BoundingBox

		public override GaltaVan.UI.RectangleD GetBounds()
		{
            // The box of the whole layout is converted field by field into a GaltaVan rectangle.
            yWorks.yFiles.Util.Geom.Rectangle bounds = S.GetBoundingBox();

            return new GaltaVan.UI.RectangleD(
                bounds.X,
                bounds.Y,
                bounds.Width,
                bounds.Height );
        }

		#endregion // BoundingBox

		#region CalculateLayout

		public override void ApplyLayout(
			IVisualGraph visualGraph )
		{
			// Only a VisualGraph from this provider can take the layout. Any other IVisualGraph,
			// or null, makes the cast yield null and raises ArgumentException.
			VisualGraph visualLayout = visualGraph as VisualGraph;

			if ( visualLayout == null )
			{
				throw new ArgumentException( 
					"VisualGraph and VisualGraphLayout must be created by the same IVisualGraphProvider"  );
			}

            // Apply the layout to the visual graph
            LayoutTool.ApplyGraphLayout(visualLayout.q(), S);

			// Once the layout is applied, each node and edge is marked as set. After that,
			// VisualNode.GetLocation returns a location and VisualEdge.IsPositioned returns true,
			// instead of treating them as unplaced.
			foreach ( VisualNode visualNode in visualLayout.B )
			{
				visualNode.MarkLocationSet();
			}

			foreach ( VisualEdge visualEdge in visualLayout.J )
			{
				visualEdge.MarkPointsSet();
			}
		}

		#endregion // CalculateLayout

		public override GaltaVan.UI.PointD[] GetEdgePoints(
			VisualEdgeBase visualEdge )
		{
			VisualEdge edge = visualEdge as VisualEdge;
            // An edge whose Graph is null is no longer in a graph, so its layout is not queried
            // and null is returned. Edges of another type also give null.
            if ((edge != null) && (edge.GetEdge().Graph != null))
            {
                return ComputeEdgePoints(edge.GetEdge(), S);
            }
            else
            {
                return null;
            }
		}

		#region GetPosition

		public override GaltaVan.UI.RectangleD? GetGroupBounds(
			VisualGroupBase visualNode )
		{
			VisualGroup node = visualNode as VisualGroup;
			// The result is null when the element is not a VisualGroup, when its node has left the
			// graph, or when the layout has no entry for it.
			if ( (node != null) && (node.GetNode().Graph != null) )
			{
				INodeLayout nodeLayout = S.GetNodeLayout( node.GetNode() );
				if ( nodeLayout != null )
				{
					return GetLayoutBounds( nodeLayout );
				}
			}

			return null;
		}

        public override GaltaVan.UI.RectangleD? GetEdgeBounds(
            VisualEdgeBase visualEdge )
        {
			VisualEdge edge = visualEdge as VisualEdge;
			if ( (edge != null) && ( edge.GetEdge().Graph != null ) )
			{
				// When the edge has no labels this gives RectangleD.Empty, not null. Null here
				// only means the edge cannot be used.
				return ComputeEdgeLabelBounds(
					edge.GetEdge(),
					S );
			}
			else
			{
				return null;
			}
        }

		public override GaltaVan.UI.RectangleD? GetNodeBounds(
			VisualElement visualEdge )
		{
			VisualNode edge = visualEdge as VisualNode;
			if ( ( edge != null ) && ( edge.GetNode().Graph != null ) )
			{
				INodeLayout nodeLayout = S.GetNodeLayout( edge.GetNode() );
				if ( nodeLayout != null )
				{
					return GetLayoutBounds( nodeLayout );
				}
			}

			return null;
		}

		#endregion // GetPosition

		#region SetPosition

		public override void SetNodeBounds(
			VisualElement visualEdge,
			GaltaVan.UI.RectangleD value )
		{
			VisualNode edge = visualEdge as VisualNode;

			// If the element is not a usable VisualNode, or the layout has no entry for its node,
			// nothing changes.
			if ( ( edge != null ) && ( edge.GetNode().Graph != null ) )
			{
				INodeLayout nodeLayout = S.GetNodeLayout( edge.GetNode() );
				if ( nodeLayout != null )
				{
					nodeLayout.SetLocation( value.X, value.Y );
					nodeLayout.SetSize( value.Width, value.Height );
				}
			}
		}

		#endregion // SetPosition

		#region Private helpers

		#region GetEdgeLabelRectangle

		/// <summary>
		/// Only the first label counts. Its placement is recomputed from the label model using the
		/// label's current width and height, the edge layout, both end-node layouts and the stored
		/// model parameter. The axis-aligned bounding box of that placement is returned.
		/// </summary>
		internal static GaltaVan.UI.RectangleD ComputeEdgeLabelBounds(
			yWorks.yFiles.Algorithms.Edge layoutEdge,
			yWorks.yFiles.Layout.IGraphLayout graphLayout )
		{
			IEdgeLabelLayout[] labelLayouts = graphLayout.GetEdgeLabelLayout( layoutEdge );
			if ( ( labelLayouts != null ) && ( labelLayouts.Length > 0 ) )
			{
				// Get the first label
				IEdgeLabelLayout labelLayout = labelLayouts[0];

				IEdgeLayout edgeLayout = graphLayout.GetEdgeLayout( layoutEdge );
				INodeLayout sourceNodeLayout = graphLayout.GetNodeLayout( layoutEdge.Source );
				INodeLayout targetNodeLayout = graphLayout.GetNodeLayout( layoutEdge.Target );

				YRectangle layoutLabelBox = labelLayout.Box;
				YRectangle labelBox = labelLayout.LabelModel.GetLabelPlacement(
					new YDimension(
					layoutLabelBox.Width,
					layoutLabelBox.Height ),
					edgeLayout,
					sourceNodeLayout,
					targetNodeLayout,
					labelLayout.ModelParameter ).BoundingBox;

				return new GaltaVan.UI.RectangleD(
					labelBox.X,
					labelBox.Y,
					labelBox.Width,
					labelBox.Height );
			}
			else
			{
				return GaltaVan.UI.RectangleD.Empty;
			}
		}

		#endregion // GetEdgeLabelRectangle

		#region GetEdgeGeometry

		internal static GaltaVan.UI.PointD[] ComputeEdgePoints(
			yWorks.yFiles.Algorithms.Edge layoutEdge,
			yWorks.yFiles.Layout.IGraphLayout graphLayout )
		{
			IEdgeLayout layoutEdgeLayout = graphLayout.GetEdgeLayout( layoutEdge );
			// The array holds the source end, then each bend in order, then the target end, so its
			// length is the bend count plus two. For example, three bends give five entries.
			GaltaVan.UI.PointD[] points = new GaltaVan.UI.PointD[layoutEdgeLayout.PointCount() + 2];

			// The first one is the source port
			int pointIndex = 0;
			INodeLayout sourceNodeLayout = graphLayout.GetNodeLayout( layoutEdge.Source );
			YPoint sourcePoint = layoutEdgeLayout.SourcePoint;
			double centerX = sourceNodeLayout.X + (sourceNodeLayout.Width / 2.0);
			double centerY = sourceNodeLayout.Y + (sourceNodeLayout.Height / 2.0);

			// The layout stores the source point as an offset from the node centre. For example, a
			// node at (10, 20) sized 40×30 has centre (30, 35), so an offset of (5, -3) gives the
			// absolute point (35, 32).
			points[pointIndex++] = new GaltaVan.UI.PointD(
                centerX + sourcePoint.X,
				centerY + sourcePoint.Y );

			// Then the edge points
			for ( int index = 0, edgePointCount = layoutEdgeLayout.PointCount();
				  index < edgePointCount; ++index )
			{
				YPoint point = layoutEdgeLayout.GetPoint( index );
				// Bend points are already absolute and are copied unchanged.
				points[pointIndex++] = new GaltaVan.UI.PointD( point.X, point.Y );
			}

			// Then the target port
			INodeLayout targetNodeLayout = graphLayout.GetNodeLayout( layoutEdge.Target );
			YPoint targetPoint = layoutEdgeLayout.TargetPoint;
			centerX = targetNodeLayout.X + (targetNodeLayout.Width / 2.0);
			centerY = targetNodeLayout.Y + (targetNodeLayout.Height / 2.0);
			// The target end follows the same centre-plus-offset rule, using the target node's
			// layout.
			points[pointIndex] = new GaltaVan.UI.PointD(
                centerX + targetPoint.X,
				centerY + targetPoint.Y );

			return points;
		}

		#endregion // GetEdgeGeometry

        #region GetRectangle

        internal static GaltaVan.UI.RectangleD GetLayoutBounds(
            yWorks.yFiles.Layout.INodeLayout layout )
        {
            return new GaltaVan.UI.RectangleD(
                layout.X,
                layout.Y,
                layout.Width,
                layout.Height );
        }

        #endregion // GetRectangle

        #region SetEdgeGeometry

        /// <summary>
        /// This is the inverse of ComputeEdgePoints: value[0] becomes the source offset, the last
        /// entry becomes the target offset, and everything between replaces the bends. value must
        /// hold at least one point; with exactly one, both ends come from it and no bends remain.
        /// </summary>
        internal static void SetEdgePoints(
			yWorks.yFiles.Algorithms.Edge layoutEdge,
			yWorks.yFiles.Layout.IGraphLayout layout,
			GaltaVan.UI.PointD[] value )
		{
			IEdgeLayout edgeLayout = layout.GetEdgeLayout( layoutEdge );

			// Compare this to ComputeEdgePoints
			INodeLayout sourceLayout = layout.GetNodeLayout( layoutEdge.Source );
			double centerX = sourceLayout.X + (sourceLayout.Width / 2.0);
			double centerY = sourceLayout.Y + (sourceLayout.Height / 2.0);

			// Subtracting the centre turns the absolute point back into an offset. With centre
			// (30, 35), the point (35, 32) is stored as (5, -3).
			var sourcePoint = new YPoint( 
				value[0].X - centerX, 
				value[0].Y - centerY);

			edgeLayout.SourcePoint = sourcePoint;
			// Old bends are cleared first; otherwise the new bends would be appended to the
			// previous path.
			edgeLayout.ClearPoints();
			
			for ( int index = 1; index < (value.Length-1); ++index )
			{
				var point = value[index];
				edgeLayout.AddPoint( point.X, point.Y );
			}

			// Compare this to ComputeEdgePoints
			var targetLayout = layout.GetNodeLayout( layoutEdge.Target );
			centerX = targetLayout.X + (targetLayout.Width / 2.0);
			centerY = targetLayout.Y + (targetLayout.Height / 2.0);

			GaltaVan.UI.PointD targetPoint = value[value.Length-1];

			var yTargetPoint = new YPoint( 
				targetPoint.X - centerX, 
				targetPoint.Y - centerY);

			edgeLayout.TargetPoint = yTargetPoint;
		}

        #endregion // SetEdgeGeometry

        #endregion // Private helpers

    }
}
