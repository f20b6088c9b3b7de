/*
 * Wraps a yFiles group node and its node layout, and keeps the group's child nodes and child edges
 * in two lists. Bounds are optional: a flag decides whether GetBounds reports the layout rectangle
 * or null.
 */
using System;
using System.Collections.Generic;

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
	internal sealed partial class VisualGroup : VisualGroupBase
	{
		internal VisualGroup(
			yWorks.yFiles.Algorithms.Node node,
			INodeLayout nodeLayout,
			object data )
			: base( data )
		{
			this.S = new ChildNodeList();
			this.P = new ChildEdgeList();

			this.l = node;
			this.f = nodeLayout;
		}

		#region Layout

		public override Nullable<GaltaVan.UI.RectangleD> GetBounds()
		{
			// Until bounds are set, this returns null even though the node layout already holds
			// coordinates.
			if ( this.Q )
			{
				return new Nullable<GaltaVan.UI.RectangleD>(
					new GaltaVan.UI.RectangleD(
					this.f.X,
					this.f.Y,
					this.f.Width,
					this.f.Height ) );
			}
			else
			{
				return null;
			}
		}

		public override void SetBounds(
			Nullable<GaltaVan.UI.RectangleD> value )
		{
			if ( value.HasValue )
			{
				this.f.SetLocation( value.Value.X, value.Value.Y );
				this.f.SetSize( value.Value.Width, value.Value.Height );
				this.Q = true;
			}
			else
			{
				// Clearing the bounds only resets the flag. The node layout keeps its last
				// location and size.
				this.Q = false;
			}
		}

		#endregion // Layout

		#region ChildNodes

		public override IList<VisualElement> GetChildNodes()
		{
			// The live list is returned, so callers add and remove children through it directly.
			return this.S;
		}

		#endregion // ChildNodes

		#region ChildEdges

		public override IList<VisualEdgeBase> GetChildEdges()
		{
			return this.P;
		}

		#endregion // ChildEdges

		#region LayoutNode

		internal yWorks.yFiles.Algorithms.Node GetNode()
		{
			return this.l;
		}

		#endregion // LayoutNode

		public override void ClearChildren()
		{
			this.S.Clear();
			this.P.Clear();
		}

		private sealed class ChildNodeList : System.Collections.ObjectModel.Collection<VisualElement>
		{
			public ChildNodeList()
			{
			}
		}

		private sealed class ChildEdgeList : System.Collections.ObjectModel.Collection<VisualEdgeBase>
		{
			public ChildEdgeList()
			{
			}
		}
	}
}
