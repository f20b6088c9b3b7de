/*
 * Builds two tools from the canvas via SM, one for Svg and one for Png, and keeps as activeTool
 * the one matching Mode. Pointer moves and downs pass a position to it through k and call x(true);
 * leaving the canvas or host cancellation call x(false) unless pinned; wheel events pass a factor
 * to P. ScaledPointMapper is installed on the canvas through nw, and pointer-down reads its last
 * mapped point while it is the canvas's mapper. Attach accepts only the canvas given to the
 * constructor, and Detach clears every registration Attach makes.
 */
using System;
using GaltaVan.UI;

namespace App.Memory.Presenters
{
    public partial class TooltipTool : IStyleOverride
    {
        double BaseSize = 30;
        X.PresenterStyle style;

        public TooltipTool(GraphPresenter tool,  X.PresenterStyle createTemplate) : base(tool)
        {
            this.style = createTemplate;
            this.canvas = tool.Canvas;
            this.edgeTool = canvas.SM(X.CollapseFilterKind.Svg);
            this.nodeTool = canvas.SM(X.CollapseFilterKind.Png);
            edgeTool.L(createTemplate);
            nodeTool.L(createTemplate);

            this.mode = this.canvas.IQ();
            switch (mode)
            {
                case X.CollapseFilterKind.Svg:
                    this.activeTool = this.edgeTool;
                    break;
                case X.CollapseFilterKind.Png:
                    this.activeTool = this.nodeTool;
                    break;
            }

            this.scaleMapper = new ScaledPointMapper(this);
        }

        public X.CollapseFilterKind Mode
        {
            get {
                return this.mode;
            }

            // The outgoing tool's i() value is saved and it gets x(false); the incoming tool then
            // gets the saved value, so the state carries across the switch. Mode values other than
            // Png or Svg leave activeTool unchanged.
            set {
                if (this.mode != value)
                {
                    this.mode = value;

                    bool active = this.activeTool.i();
                    this.activeTool.x(false);

                    switch (mode)
                    {
                        case X.CollapseFilterKind.Png:
                            this.activeTool = this.nodeTool;
                            break;
                        case X.CollapseFilterKind.Svg:
                            this.activeTool = this.edgeTool;
                            break;
                    }

                    this.activeTool.x(active);
                }
            }
        }

        protected internal override void OnSuspend()
        {
            base.OnSuspend();
            this.activeTool.x(false);
        }

        protected internal override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Style is reapplied to both tools here because Detach sets it to null.
        /// </summary>
        public override void Attach(X.GraphCanvas uIContext)
        {
            if (uIContext != this.canvas) {
                throw new InvalidOperationException("Wrong canvas");
            }

            base.Attach(uIContext);
            nodeTool.L(style);
            edgeTool.L(style);

            canvas.nx(activeTool);
            canvas.nw(scaleMapper);

            ControlHost toolSettings = base.F.Owner;
            toolSettings.e += this.OnHostCancelling;

            // The same handler is passed to both canvas calls, and Detach removes it from both.
            canvas.mx(this.OnCanvasUpdated);
            canvas.v(this.OnCanvasUpdated);
        }

        private void OnCanvasUpdated(object d, EventArgs queueEventArgs)
        {
            if (this.activeTool != null)
                this.activeTool.Va();
        }

        public override void Detach()
        {
            base.Detach();

            ControlHost toolSettings = base.F.Owner;
            toolSettings.e -= this.OnHostCancelling;

            canvas.RemoveCanvasChanged(this.OnCanvasUpdated);
            canvas.RemoveTransformChanged(this.OnCanvasUpdated);

            this.activeTool.x(false);

            nodeTool.L((X.PresenterStyle)null);
            edgeTool.L((X.PresenterStyle)null);
            canvas.nx((X.OverlayLayer)null);
            canvas.nw((X.ViewportMapper)null);
        }

        /// <summary>
        /// x(false) is called only when Owner.d and canvas.IS() are both false.
        /// </summary>
        private void HideUnlessPinned()
        {
            ControlHost toolSettings = base.F.Owner;

            if (!toolSettings.d && !this.canvas.IS()) {
                this.activeTool.x(false);
            }
        }

        public override void OnPointerMove(X.PointerArgs arg0)
        {
            this.activeTool.k(new PointD(arg0.n(), arg0.i()));
            this.activeTool.x(true);
        }

        public override void OnPointerLeave(X.PointerArgs arg0)
        {
            HideUnlessPinned();
        }

        private void OnHostCancelling(object obj, System.ComponentModel.CancelEventArgs selectionChangedArgs)
        {
            HideUnlessPinned();
        }

        /// <summary>
        /// When the canvas's uR() is this tool's scaleMapper, the point last produced by MapPoint
        /// is used instead of the raw event coordinates.
        /// </summary>
        public override void OnPointerDown(X.PointerArgs arg0)
        {
            base.OnPointerDown(arg0);
            double x;
            double y;
            if (canvas.uR() == scaleMapper) {
                x = scaleMapper.mappedPoint.X;
                y = scaleMapper.mappedPoint.Y;
            } else {
                x = arg0.n();
                y = arg0.i();
            }

            this.activeTool.x(true);
            this.activeTool.k(new PointD(x, y));
        }

        /// <summary>
        /// A positive w() passes 1.2, and zero or negative passes 1/1.2 ≈ 0.833, so one step each
        /// way multiplies to 1. The event is then marked through L(true).
        /// </summary>
        public override void OnMouseWheel(X.WheelArgs arg1)
        {
            base.OnMouseWheel(arg1);

            if (arg1.w() > 0) {
                base.L().P(1.2, new PointD(arg1.n(), arg1.i()));
            } else {
                base.L().P(1.0/1.2, new PointD(arg1.n(), arg1.i()));
            }

            arg1.L(true);
        }

        private sealed partial class ScaledPointMapper : X.ViewportMapper
        {
            public ScaledPointMapper(TooltipTool tool)
            {
                this.owner = tool;
                this.scaleTransform = new X.ScaleTransform(this.owner.BaseSize, 0.5, 0.3);
                UpdateScale();
            }

            /// <summary>
            /// Refreshes the transform for the current scale, maps arg0 and stores the result in
            /// mappedPoint for OnPointerDown. It returns mappedPoint plus arg0's offset from it
            /// times IR / activeTool.x().n(). Example: arg0 (110,50) mapped to (100,50) with IR 2
            /// and n() 4 gives a factor of 0.5 and a result of (105,50).
            /// </summary>
            public PointD MapPoint(PointD arg0)
            {
                UpdateScale();
                this.mappedPoint = this.scaleTransform.L(arg0);

                double x = arg0.X - this.mappedPoint.X;
                double y = arg0.Y - this.mappedPoint.Y;

                double midMidScaling = this.owner.canvas.IR() / this.owner.activeTool.x().n();
                return new PointD(this.mappedPoint.X + x * midMidScaling, this.mappedPoint.Y + y * midMidScaling);
            }

            /// <summary>
            /// c is the reciprocal of the canvas scale; for example, IR 2 gives c 0.5, so n
            /// receives 15 (BaseSize 30 × 0.5) and i receives 0.5.
            /// </summary>
            private void UpdateScale()
            {
                var c = 1 / this.owner.canvas.IR();
                this.scaleTransform.n(this.owner.BaseSize * c);
                this.scaleTransform.i(c);
            }
        }
    }
}
