/*
 * Zooms the canvas through one of two behaviours that the canvas supplies for modes AA and AG,
 * with the active one held in S. Pressing and dragging feed the pointer into S and activate it.
 * Release or a presenter cancel deactivates it unless chart.R or Q.Ob() holds. The wheel zooms by
 * a fixed factor about the pointer. Attach and Detach wire and unwire the overlay, S and the view
 * handlers, and SmoothZoomBehavior damps pointer positions with a spring smoother.
 */
using System;
using System.ComponentModel;
using GaltaVan.UI;

namespace App.Profiling.Ui
{
	public partial class ZoomTool : ToolBase
	{
		public ZoomTool(DiagramHost host, Overlay overlay) : base(host)
		{
            // w must be set before SmoothZoomBehavior is built, since its constructor reads it.
            this.w = 30.0;
			this.D = overlay;
			this.Q = host.X;
			this.C = this.Q.Oi(ToolMode.AA);
			this.G = this.Q.Oi(ToolMode.AG);
			this.C.Bt(overlay);
			this.G.Bt(overlay);
			this.x = this.Q.Os();
			// S stays null if Os() returns a mode other than AA or AG.
			switch (this.x)
			{
				case ToolMode.AA:
					this.S = this.C;
					break;
				case ToolMode.AG:
					this.S = this.G;
					break;
			}
			this.A = new ZoomTool.SmoothZoomBehavior(this);
		}
		public ToolMode Mode
		{
			get
			{
				return this.x;
			}
			set
			{
				if (this.x != value)
				{
					this.x = value;
					// Captures whether the old behaviour was active so the new one resumes in the
					// same state after the swap.
					bool wasActive = this.S.AX();
					this.S.BB(false);
					switch (this.x)
					{
						case ToolMode.AG:
							this.S = this.G;
							break;
						case ToolMode.AA:
							this.S = this.C;
							break;
					}
					this.S.BB(wasActive);
				}
			}
		}
		protected internal override void Deactivate()
		{
			base.Deactivate();
			this.S.BB(false);
		}
		protected internal override void Activate()
		{
			base.Activate();
		}
		public override void Attach(Canvas canvas)
		{
			// Only the canvas taken at construction is accepted; any other throws.
			if (canvas != this.Q)
			{
				throw new System.InvalidOperationException("Wrong canvas");
			}
			base.Attach(canvas);
			this.G.Bt(this.D);
			this.C.Bt(this.D);
			this.Q.RA(this.S);
			IGraphPresenter chart = this.R.x;
			chart.I += this.OnPresenterCancel;
			this.Q.RL(new System.EventHandler(this.OnCanvasViewChanged));
			this.Q.RE(new System.EventHandler(this.OnCanvasViewChanged));
		}
		private void OnCanvasViewChanged(object sender, System.EventArgs e)
		{
			if (this.S != null)
			{
				this.S.AQ();
			}
		}
		public override void Detach()
		{
			// Reverses Attach: the handlers are removed, S is deactivated, the overlays are
			// cleared, and the canvas references are reset.
			base.Detach();
			IGraphPresenter chart = this.R.x;
			chart.I -= this.OnPresenterCancel;
			this.Q.RemoveCanvasChanged(new System.EventHandler(this.OnCanvasViewChanged));
			this.Q.RemoveTransformChanged(new System.EventHandler(this.OnCanvasViewChanged));
			this.S.BB(false);
			this.G.Bt(null);
			this.C.Bt(null);
			this.Q.RA(null);
			this.Q.RX(null);
		}
		private void StopZoomIfIdle()
		{
			IGraphPresenter chart = this.R.x;
			if (!chart.R && !this.Q.Ob())
			{
				this.S.BB(false);
			}
		}
		public override void OnPointerPressed(PointerArgs args)
		{
			this.S.o(new GaltaVan.UI.PointD(args.z(), args.Nv()));
			this.S.BB(true);
		}
		public override void OnPointerReleased(PointerArgs args)
		{
			this.StopZoomIfIdle();
		}
		private void OnPresenterCancel(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.StopZoomIfIdle();
		}
		public override void OnPointerDragged(PointerArgs args)
		{
			base.OnPointerDragged(args);
			double x;
			double y;
			// While the canvas's Sx() is the smoothing behaviour, the last smoothed point R is
			// used instead of the raw pointer coordinates.
			if (this.Q.Sx() == this.A)
			{
				x = this.A.R.X;
				y = this.A.R.Y;
			}
			else
			{
				x = args.z();
				y = args.Nv();
			}
			this.S.BB(true);
			this.S.o(new GaltaVan.UI.PointD(x, y));
		}
		public override void OnMouseWheel(WheelArgs args)
		{
			base.OnMouseWheel(args);
			PointerArgs pointer = args;
			// A positive delta zooms by 1.2; otherwise it zooms by 1/1.2, so one step in and one
			// out multiply to 1.0. A zero delta counts as zooming out.
			if (args.H() > 0.0)
			{
				base.Sw().iq(1.2, new GaltaVan.UI.PointD(pointer.z(), pointer.Nv()));
			}
			else
			{
				base.Sw().iq(0.8333333333333334, new GaltaVan.UI.PointD(pointer.z(), pointer.Nv()));
			}
			pointer.z(true);
		}
		private sealed partial class SmoothZoomBehavior : InputBehavior
		{
			internal SmoothZoomBehavior(ZoomTool owner)
			{
				this.V = owner;
				this.X = new SpringSmoother(this.V.w, 0.5, 0.3);
				this.UpdateSmoother();
			}
			public GaltaVan.UI.PointD TransformPoint(GaltaVan.UI.PointD point)
			{
				// The smoother is updated on every call so its parameters follow the current
				// Q.OC().
				this.UpdateSmoother();
				GaltaVan.UI.PointD smoothed = this.X.bs(point);
				this.R = smoothed;
				double dx = point.X - smoothed.X;
				double dy = point.Y - this.R.Y;
				// Example: point (100,0) smoothed to (90,0) gives dx 10. With scale 2 the result
				// is (110,0), pushing past the smoothed point by the scaled lag.
				double scale = this.V.Q.OC() / this.V.S.H().H();
				return new GaltaVan.UI.PointD(this.R.X + dx * scale, this.R.Y + dy * scale);
			}
			private void UpdateSmoother()
			{
				// With w=30 and Q.OC()=2, the smoother receives o(15) and bQ(0.5).
				double inverseScale = 1.0 / this.V.Q.OC();
				this.X.o(this.V.w * inverseScale);
				this.X.bQ(inverseScale);
			}
		}
	}
}
