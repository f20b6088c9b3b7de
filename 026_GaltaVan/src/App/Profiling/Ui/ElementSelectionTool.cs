/*
 * Tracks the graph element under the pointer and, once a hover timer fires, makes that element the
 * selection and shows it in an ElementPanel placed by the layout strategy. Pointer moves go
 * through HandlePointerMove, which records the hovered element and then calls UpdateHover.
 * UpdateHover drops the selection when the pointer leaves it, restarts the timer when the element
 * changes or the pointer drifts, and repositions the panel. State is shared across three slots: y
 * holds the hovered element, E the pending element, and C the selected one. The region H also
 * counts as inside the selection, so the pointer can rest there without losing it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using GaltaVan.UI;

namespace App.Profiling.Ui
{
	internal partial class ElementSelectionTool : ToolBase, System.IDisposable
	{
		internal ElementSelectionTool(DiagramHost host, IGraphPresenter presenter, LayoutStrategy layout) : base(host)
		{
			this.w = new ElementPanel(host, presenter);
			this.x = layout;
		}
		public ElementPanel Panel
		{
			get
			{
				return this.w;
			}
		}
		public GraphElement HoveredElement
		{
			get
			{
				return this.y;
			}
		}
		public GraphElement SelectedElement
		{
			get
			{
				return this.C;
			}
		}
		/// <summary>
		/// Y must be stored first because UpdatePanelPlacement computes the canvas point from Y,
		/// not from its argument.
		/// </summary>
		private void SetPointerPosition(GaltaVan.UI.PointD point)
		{
			this.Y = point;
			this.UpdatePanelPlacement(point);
		}
		private void RefreshPanel()
		{
			// Only re-sends the selection and placement while w.o.f holds; presenter and view
			// change events both come through here.
			if (this.w.o.f)
			{
				this.w.p(this.C, this.S, this.X);
			}
		}
		private void ClosePanel()
		{
			if (this.w.o.f)
			{
				// W is raised around the close so OnPanelClosed, if it fires during w.pR(), does
				// not call ClearSelection again, which would re-enter this method.
				this.W = true;
				this.w.pR();
				this.W = false;
			}
		}
		private void UpdatePanelPlacement(GaltaVan.UI.PointD point)
		{
			// Does nothing without a selection, or when canvas.to(Y) yields no value.
			if (this.C != null)
			{
				GaltaVan.UI.RectangleD elementBounds = this.R.vJ(this.C);
				Canvas canvas = this.R.X;
				System.Nullable<GaltaVan.UI.PointD> canvasPoint = canvas.to(this.Y);
				if (canvasPoint.HasValue)
				{
					GaltaVan.UI.PointD anchor = canvas.AA(canvasPoint.Value);
					this.S = this.x.E(elementBounds, anchor);
					this.H = base.Sw().AQ(this.S);
					// Widening H to the pointer lets IsWithinSelection accept every point on the
					// way from the element to the panel.
					this.H = this.InflateToPoint(this.H, canvasPoint.Value);
					// The panel is only refreshed when the point lies inside A, the port bounds
					// taken when the element was selected.
					if (this.A.Contains(point))
					{
						this.w.p(this.C, this.S, this.X);
					}
				}
			}
		}
		/// <summary>
		/// Worked example: bounds (10,10)-(50,30), margin 4x4 and point (60,20) give left 10, right
		/// 64, top 10 and bottom 30. The rectangle grows to the right only.
		/// </summary>
		private GaltaVan.UI.RectangleD InflateToPoint(GaltaVan.UI.RectangleD bounds, GaltaVan.UI.PointD point)
		{
			GaltaVan.UI.SizeD margin = base.Sw().Sw();
			double left = System.Math.Min(bounds.Left, point.X - margin.Width);
			double right = System.Math.Max(bounds.Right, point.X + margin.Width);
			double top = System.Math.Min(bounds.Top, point.Y - margin.Height);
			double bottom = System.Math.Max(bounds.Bottom, point.Y + margin.Height);
			return GaltaVan.UI.RectangleD.FromLTRB(left, top, right, bottom);
		}
		private void ClearSelection()
		{
			// The panel closes while C is still set, before the layout is reset and the selection
			// cleared.
			this.ClosePanel();
			this.x.Q();
			this.SetSelectedElement(null);
		}
		private RefreshTimer HoverTimer
		{
			get
			{
				// The timer is created on first use only, with SN() and the tick handler, and then
				// reused.
				if (this.L == null)
				{
					this.L = base.Sw().y(base.Sw().SN(), new System.EventHandler(this.OnHoverTimerTick));
				}
				return this.L;
			}
		}
		private void OnHoverTimerTick(object sender, System.EventArgs e)
		{
			// Stopping first makes each pending element fire at most once.
			this.L.ON();
			if (base.Sw() == null)
			{
				return;
			}
			// Promotion is skipped when the pending element is already selected, when w.o.H holds,
			// or when x.O() is true.
			if (this.C != this.E && !this.w.o.H && !this.x.O())
			{
				this.SetSelectedElement(this.E);
				this.E = null;
				this.SetPointerPosition(base.Sw().Oy());
			}
		}
		protected internal override void Deactivate()
		{
			this.SetPendingElement(null, GaltaVan.UI.PointD.Empty);
			this.ClearSelection();
		}
		private void UpdateHover(GraphElement element, GaltaVan.UI.PointD point)
		{
			this.ClearSelectionIfOutside(element, point);
			this.RestartHoverIfMoved(element, point);
			this.UpdatePanelPlacement(point);
		}
		private void RestartHoverIfMoved(GraphElement element, GaltaVan.UI.PointD point)
		{
			GaltaVan.UI.SizeD tolerance = base.Sw().Sw();
			// The tolerance box is centred on k: k=(100,100) with tolerance 8x6 gives a box from
			// (96,97), 8 wide and 6 high. Moving inside it over the same element keeps the timer
			// running.
			GaltaVan.UI.RectangleD rectangle = new GaltaVan.UI.RectangleD(this.k.X - tolerance.Width / 2.0, this.k.Y - tolerance.Height / 2.0, tolerance.Width, tolerance.Height);
			if (element != this.E || !rectangle.Contains(point))
			{
				this.SetPendingElement(element, point);
			}
		}
		private void ClearSelectionIfOutside(GraphElement element, GaltaVan.UI.PointD point)
		{
			if (this.C != null && this.w.o.f && !this.IsWithinSelection(element, point))
			{
				this.ClearSelection();
			}
		}
		private void HandlePointerMove(GaltaVan.UI.PointD point)
		{
			GraphElement element = null;
			// No element is looked up while x.O() is true, and w.Ag can reject one that was found.
			if (!this.x.O())
			{
				element = this.PV(point);
			}
			if (element != null && !this.w.Ag(element))
			{
				element = null;
			}
			this.SetHoveredElement(element);
			this.UpdateHover(element, point);
		}
		private bool IsWithinSelection(GraphElement element, GaltaVan.UI.PointD point)
		{
			return element == this.C || this.H.Contains(point);
		}
		public override void OnPointerReleased(PointerArgs args)
		{
			base.OnPointerReleased(args);
			// A release is treated as leaving for PointD.Empty: the pending hover is cancelled,
			// and the selection is cleared unless H contains that point.
			this.UpdateHover(null, GaltaVan.UI.PointD.Empty);
			this.SetHoveredElement(null);
		}
		private void SetPendingElement(GraphElement element, GaltaVan.UI.PointD point)
		{
			this.E = element;
			if (this.E != null)
			{
				// k becomes the reference for the drift tolerance each time a new pending element
				// starts the timer.
				this.HoverTimer.OG();
				this.k = point;
				return;
			}
			this.HoverTimer.ON();
		}
		private void SetHoveredElement(GraphElement element)
		{
			if (this.y != element)
			{
				GraphElement previous = this.y;
				this.y = element;
				// Both the old and the new element are invalidated so each redraws with its
				// changed state.
				if (previous != null)
				{
					this.InvalidateElement(previous);
				}
				if (element != null)
				{
					this.InvalidateElement(element);
				}
			}
		}
		private void SetSelectedElement(GraphElement element)
		{
			if (this.C != element)
			{
				GraphElement previous = this.C;
				this.C = element;
				if (element != null)
				{
					// A is recomputed only for a non-null element.
					this.A = this.GetPortBounds(element);
				}
				if (previous != null)
				{
					this.InvalidateElement(previous);
				}
				if (element != null)
				{
					this.InvalidateElement(element);
				}
			}
		}
		/// <summary>
		/// Returns the bounds of the first PortItem among a node's children, with the origin mapped
		/// through tu plus the port offset. It returns Empty for a non-node, for null children, or
		/// when there is no port.
		/// </summary>
		private GaltaVan.UI.RectangleD GetPortBounds(GraphElement element)
		{
			NodeElement node = element as NodeElement;
			if (node != null)
			{
				ChildItem[] children = this.R.J.bY(node);
				if (children != null)
				{
					foreach (ChildItem child in children)
					{
						PortItem port = child as PortItem;
						if (port != null)
						{
							GaltaVan.UI.PointD origin = base.Sw().tu(port.z());
							GaltaVan.UI.PointD offset = port.o();
							GaltaVan.UI.SizeD size = port.OD();
							return new GaltaVan.UI.RectangleD(origin.X + offset.X, origin.Y + offset.Y, size.Width, size.Height);
						}
					}
				}
			}
			return GaltaVan.UI.RectangleD.Empty;
		}
		private void InvalidateElement(GraphElement element)
		{
			this.R.oC(element, base.Sw().SP());
		}
		private void OnPanelClosed(object sender, System.EventArgs e)
		{
			// The selection is cleared only for closes that ClosePanel did not start.
			if (!this.W)
			{
				this.ClearSelection();
			}
		}
		private void OnPanelClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			GaltaVan.UI.PointD point = base.Sw().Oy();
			GraphElement element = this.PV(point);
			// Closing is cancelled while the freshly read pointer is over the selected element or
			// inside H.
			if (this.IsWithinSelection(element, point))
			{
				e.Cancel = true;
			}
		}
		private void OnPresenterChanged(object sender, System.EventArgs e)
		{
			this.RefreshPanel();
		}
		private void OnViewChanged(object sender, System.EventArgs e)
		{
			this.RefreshPanel();
		}
		private void OnSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
		}
		public void Dispose()
		{
			// A second call finds w null and does nothing.
			if (this.w != null)
			{
				this.w.Dispose();
			}
			this.w = null;
		}
	}
}
