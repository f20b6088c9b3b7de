/*
 * Wraps one yFiles edge together with its owning VisualGraph and its visual source and target
 * nodes. Label bounds and the point path are not held here. They are read and written through
 * LayoutAdapter's static helpers, using the layout returned by D.q(). A flag records whether the
 * path has been placed.
 */
using yWorks.yFiles.Layout;
using GaltaVan.Diagnostics;
using GaltaVan.Collections.Generic;
using GaltaVan.ComponentModel;
using yWorks.yFiles.Algorithms;
using yWorks.yFiles.Util;
using yWorks.yFiles.Algorithms.Geometry;
using yWorks.yFiles.Algorithms.ViewMetrics;
using GaltaVan.UI;
using yWorks.yFiles.Util.Geom;

namespace VisualGraphs
{
	internal sealed partial class VisualEdge : VisualEdgeBase
	{
		internal VisualEdge(
			VisualGraph visualGraph,
			yWorks.yFiles.Algorithms.Edge edge,
			VisualNode visualSource,
			VisualNode visualTarget,
			object data )
			: base( data )
		{
			this.D = visualGraph;
			this.v = edge;
			this.r = visualSource;
			this.n = visualTarget;
		}

		#region Source

		public override VisualElement GetSource()
		{
			return this.r;
		}

		#endregion // Source

		#region Layout

		public override GaltaVan.UI.RectangleD GetBounds()
		{
			return LayoutAdapter.ComputeEdgeLabelBounds(
				this.v, this.D.q() );
		}

		public override void SetBounds(
			GaltaVan.UI.RectangleD value )
		{
			if ( this.f != value )
			{
				this.D.N( this.v, value );
			}
		}

		#endregion // Layout

		#region OutlineSize

		public override GaltaVan.UI.SizeD GetSize()
		{
			return this.f.Size;
		}

		public override void SetSize(
			GaltaVan.UI.SizeD value )
		{
			if ( this.u != value )
			{
				this.D.q( this.v, value );
			}
		}

		#endregion // OutlineSize

		#region Target

		public override VisualElement GetTarget()
		{
			return this.n;
		}

		#endregion // Target

		#region IsModified

		public override bool IsPositioned()
		{
			// The edge counts as positioned once its points were set or a layout was applied.
			// Otherwise it counts only when both end nodes have k set.
			if ( !this.d )
			{
				if ( this.r.k.HasValue )
				{
					return this.n.k.HasValue;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return true;
			}
		}

		#endregion // IsModified

		#region LayoutEdge

		internal yWorks.yFiles.Algorithms.Edge GetEdge()
		{
			return this.v;
		}

		#endregion // LayoutEdge

		#region EdgePoints

		public override GaltaVan.UI.PointD[] GetPoints()
		{
			return LayoutAdapter.ComputeEdgePoints(
				this.v, this.D.q() );
		}

		public override void SetPoints(
			GaltaVan.UI.PointD[] value )
		{
			LayoutAdapter.SetEdgePoints(
				this.v, this.D.q(), value );
			// Setting points explicitly marks the path as placed, so IsPositioned returns true.
			this.d = true;
		}

		#endregion // EdgePoints

		internal void MarkPointsSet()
		{
			this.d = true;
		}
	}
}
