/*
 * Wraps a yFiles node and its node layout. Size and bounds are always read straight from the
 * layout. The location is reported only once the node counts as placed.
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
	internal sealed partial class VisualNode : VisualElement
	{
		internal VisualNode(
			yWorks.yFiles.Algorithms.Node node,
			INodeLayout nodeLayout,
			bool toplevel,
			object data )
			: base( data )
		{
			this.dh = node;
			this.e = nodeLayout;
			// Top-level nodes start out placed. Other nodes have no location until one is set or a
			// layout is applied.
			this.c = toplevel;
		}

		#region Layout

		public override GaltaVan.UI.RectangleD GetBounds()
		{
			return new GaltaVan.UI.RectangleD(
				this.e.X,
				this.e.Y,
				this.e.Width,
				this.e.Height );
		}

		public override void SetBounds(
			GaltaVan.UI.RectangleD value )
		{
			this.e.SetLocation( value.X, value.Y );
			this.e.SetSize( value.Width, value.Height );
			this.c = true;
		}

		#endregion // Layout

		public override GaltaVan.UI.PointD? GetLocation()
		{
			if ( !this.c )
			{
				// A node that is not placed yet returns null, even though the layout holds
				// coordinates.
				return null;
			}

			return new GaltaVan.UI.PointD(
				this.e.X,
				this.e.Y );
		}

		public override void SetLocation(
			GaltaVan.UI.PointD? value )
		{
			if ( value.HasValue )
			{
				this.e.SetLocation(
					value.Value.X,
					value.Value.Y );
				this.c = true;
			}
			else
			{
				// Passing null marks the node unplaced but leaves its coordinates in the layout.
				this.c = false;
			}
		}

		#region OutlineSize

		public override GaltaVan.UI.SizeD GetSize()
		{
			return new GaltaVan.UI.SizeD(
				this.e.Width,
				this.e.Height );
		}

		public override void SetSize(
			GaltaVan.UI.SizeD value )
		{
			// Unlike SetBounds, resizing does not change whether the node counts as placed.
			this.e.SetSize( value.Width, value.Height );
		}

		#endregion // OutlineSize

		#region LayoutNode

		internal yWorks.yFiles.Algorithms.Node GetNode()
		{
			return this.dh;
		}

		#endregion // LayoutNode

		#region Modified

		internal void MarkLocationSet()
		{
			this.c = true;
		}

		#endregion // Modified
	}
}
