/*
 * Drives pan and zoom over a graph drawable while a private fisheye lens is the canvas's active
 * tool. The constructor builds one pan selection and one zoom selection on the presenter's canvas,
 * picks the active one from the canvas mode, and creates the lens. AttachCanvas then installs the
 * selection and the lens and subscribes to command-sink and mouse-crossing events, and Detach
 * removes them again. Mouse down, move and up move, enable and end the active selection, and the
 * wheel zooms the view around the pointer. The lens reads the canvas width and the active
 * selection's view each time it transforms a point.
 */
using System;
using System.ComponentModel;
using GaltaVan.UI;
using G;

namespace MemoryProfilerUi
{
    public class FocusLensTool : GraphToolBase
    {
        public FocusLensTool( GraphPresenterBase presenter, GraphDrawable target) : base( presenter)
        {
            // The canvas is captured here and AttachCanvas rejects any other one, so one tool
            // instance serves exactly one canvas.
            this.target = target;
            canvas = presenter.Canvas;

            panTool = canvas.CreateSelection( ToolMode.Pan);
            zoomTool = canvas.CreateSelection( ToolMode.Zoom);
            panTool.SetTarget( target);
            zoomTool.SetTarget( target);

            mode = canvas.GetToolMode();
            // Pan and Zoom pick their own selection. Any other canvas mode starts with the pan
            // selection.
            switch( mode)
            {
                case ToolMode.Pan:
                    activeTool = panTool;
                    break;
                case ToolMode.Zoom:
                    activeTool = zoomTool;
                    break;
                default:
                    activeTool = panTool;
                    break;
            }

            lens = new FisheyeLens( this);
        }

        #region Overridden from baseclass

        public ToolMode Mode
        {
            get
            {
                return mode;
            }
            set
            {
                // Setting the same mode does nothing. Otherwise the outgoing selection's enabled
                // state is carried over, so a switch made while enabled leaves the new selection
                // enabled. Modes other than Zoom and Pan keep the current selection.
                if( mode == value)
                    return;

                mode = value;
                bool enabled = activeTool.IsEnabled();
                activeTool.SetEnabled( false);
                switch( mode)
                {
                    case ToolMode.Zoom:
                        activeTool = zoomTool;
                        break;
                    case ToolMode.Pan:
                        activeTool = panTool;
                        break;
                }

                activeTool.SetEnabled( enabled);
            }
        }

        protected internal override void Deactivate()
        {
            base.Deactivate();
            activeTool.SetEnabled( false);
        }

        protected internal override void Initialize()
        {
            base.Initialize();
        }

        public override void AttachCanvas( GraphCanvas data)
        {
            // Only the canvas taken in the constructor is accepted, because the pan and zoom
            // selections were created on it.
            if( data != canvas)
                throw new InvalidOperationException( "Wrong canvas");

            base.AttachCanvas( data);

            zoomTool.SetTarget( target);
            panTool.SetTarget( target);

            // The lens becomes the canvas's active tool here, and that is the condition under
            // which OnMouseMove follows the lens focus point.
            canvas.SetSelection( activeTool);
            canvas.SetActiveTool( lens);

            IDetailsPresenter commandSink = Presenter.CommandSink;
            commandSink.Changing += new CancelEventHandler( OnCommandSinkChanging);

            canvas.HookMouseEnter( new EventHandler( OnMouseCrossing));
            canvas.HookMouseLeave( new EventHandler( OnMouseCrossing));
        }

        private void OnMouseCrossing(object sender, System.EventArgs e)
        {
            if( activeTool != null )
            {
                activeTool.UpdateCursor();
            }
        }

        public override void Detach()
        {
            base.Detach();
            IDetailsPresenter commandSink = Presenter.CommandSink;
            // Removing with a fresh delegate works because delegates to the same method on the
            // same instance compare equal.
            commandSink.Changing -= new CancelEventHandler( OnCommandSinkChanging);
            canvas.UnhookMouseEnter( new EventHandler( OnMouseCrossing));
            canvas.UnhookMouseLeave( new EventHandler( OnMouseCrossing));

            activeTool.SetEnabled( false);
            zoomTool.SetTarget( null);
            panTool.SetTarget( null);
            canvas.SetSelection( null);
            canvas.SetActiveTool( null);
        }

        public override void OnMouseDown( PointerEventArgs e)
        {
            activeTool.MoveTo( new PointD( e.GetX(), e.GetY()));
            activeTool.SetEnabled( true);
        }

        public override void OnMouseUp( PointerEventArgs e)
        {
            EndSelection();
        }

        public override void OnMouseMove( PointerEventArgs e)
        {
            base.OnMouseMove( e);
            double x, y;
            // While the lens is active, the selection follows the lens focus point, last set by
            // FisheyeLens.Transform, and not the raw pointer.
            if( canvas.GetActiveTool() == lens)
            {
                x = lens.focusPoint.X;
                y = lens.focusPoint.Y;
            }
            else
            {
                x = e.GetX();
                y = e.GetY();
            }
            activeTool.SetEnabled( true);
            activeTool.MoveTo( new PointD( x, y));
        }

        public override void OnMouseWheel( WheelEventArgs e)
        {
            base.OnMouseWheel( e);

            // A positive delta zooms in by 1.2. Anything else, zero included, zooms out by 1/1.2,
            // so one notch in and one notch out return to the same scale (1.2 × 0.8333… = 1).
            if( e.GetDelta() > 0)
                GetView().Zoom( 1.2, new PointD( e.GetX(), e.GetY()));
            else
                GetView().Zoom( (1.0 / 1.2), new PointD( e.GetX(), e.GetY()));

            e.SetHandled( true);
        }
        #endregion

        #region Private methods

        private void OnCommandSinkChanging( Object sender, CancelEventArgs e)
        {
            EndSelection();
        }

        #endregion

        #region Private members

        private GraphDrawable target;

        private GraphCanvas canvas;

        private ToolMode mode;

        private GraphSelection panTool;

        private GraphSelection zoomTool;

        private GraphSelection activeTool;

        private FisheyeLens lens;

        private double lensRadius = 30.0;
        #endregion

        /// <summary>
        /// Maps screen points through a LensModel built from the owner's lens radius. The model's
        /// strength and scale are refreshed from the current display width before every projection.
        /// </summary>
        private sealed class FisheyeLens : GraphTool
        {
            internal FisheyeLens( FocusLensTool owner)
            {
                this.owner = owner;
                model = new LensModel( owner.lensRadius, 0.5, 0.3);

                UpdateModel();
            }

            public PointD Transform( PointD sp)
            {
                UpdateModel();
                focusPoint = model.Project( sp);

                double dx = sp.X - focusPoint.X;

                double dy = sp.Y - focusPoint.Y;

                // Scale is display pixels per view unit. An 800-pixel display over a 400-unit view
                // gives 2, so a point 10 units right of the focus lands 20 right of it.
                double scale = owner.canvas.GetDisplayWidth() / owner.activeTool.GetView().GetWidth();

                return new PointD( focusPoint.X + dx * scale, focusPoint.Y + dy * scale);
            }

            private void UpdateModel()
            {
                // With the default radius of 30 and a 600-pixel display, zoomFactor is 1/600 and
                // strength is 30/600 = 0.05.
                double zoomFactor = 1.0 / owner.canvas.GetDisplayWidth();

                model.SetStrength( owner.lensRadius * zoomFactor);
                model.SetScale( zoomFactor);
            }

            private FocusLensTool owner;

            private LensModel model;

            internal PointD focusPoint;
        }
    }
}
