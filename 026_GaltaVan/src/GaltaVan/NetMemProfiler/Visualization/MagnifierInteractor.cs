/*
 * Lets the user zoom into the graph canvas through a magnifier that follows the mouse. Start
 * creates a balloon magnifier and a glass magnifier from the canvas, picks the active one from the
 * style, gives both the same settings and installs a mouse filter. Stop undoes each step and drops
 * the magnifiers. BeginModifyGraph and Stop use m_activeMagnifier without a null check, so they
 * expect Start to have run. The filter drags a rubbery cursor toward the mouse and rescales the
 * pointer's offset from that cursor's centre, and MouseMove places the lens at the same centre.
 */
using GaltaVan.NetMemProfiler.Visualization.Magnifier;
using GaltaVan.UI;
using System.ComponentModel;

namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// Proxy interactor which allows the user to zoom in on the graph 
    /// with a rubbery cursor.
    /// </summary>
    public class MagnifierInteractor : GraphInteractor
    {
        /// <summary>
        /// While a magnifier is active, changing this swaps which of the two is shown.
        /// </summary>
        private MagnifierStyle m_style;

        // Is true after m_style has been initialized for the first time. 
        private bool styleInitialized = false;

        private MagnifierSettings m_settings;
        /// <summary>
        /// Radius in screen pixels; UpdateCursorRadius divides it by the canvas zoom factor to get
        /// canvas units.
        /// </summary>
        private double m_baseCursorRadius = 30;

        private CanvasMagnifier m_balloonMagnifier;
        private CanvasMagnifier m_glassMagnifier;

        /// <summary>
        /// Null outside Start and Stop; otherwise it points at one of the two magnifiers.
        /// </summary>
        private CanvasMagnifier m_activeMagnifier;
        private MouseFilter m_mouseFilter;

        public MagnifierInteractor(
            GraphPresenterBase presenter,
            MagnifierSettings settings)
            : base(presenter)
        {
            m_settings = settings;

            m_mouseFilter = new MouseFilter(this);
        }

        public MagnifierStyle MagnifierStyle
        {
            get { return m_style; }
            set
            {
                // Before the first Start only the field changes and styleInitialized stays false,
                // so Start then replaces this value with the canvas preference.
                if (m_style != value)
                {
                    m_style = value;
                    if (m_activeMagnifier != null)
                    {
                        // Visibility carries over from the old lens to the new one, so switching
                        // style neither shows nor hides the lens.
                        bool v = m_activeMagnifier.Visible;

                        m_activeMagnifier.Visible = false;

                        switch (m_style)
                        {
                            case MagnifierStyle.MagnifyingGlass:
                                m_activeMagnifier = m_glassMagnifier;
                                break;
                            case MagnifierStyle.Balloon:
                                m_activeMagnifier = m_balloonMagnifier;
                                break;
                        }

                        m_activeMagnifier.Visible = v;
                    }
                }
            }
        }

        protected internal override void BeginModifyGraph()
        {
            base.BeginModifyGraph();

            // The lens stays hidden after the change ends; the next mouse enter or move shows it
            // again.
            m_activeMagnifier.Visible = false;
        }
        
        protected internal override void EndModifyGraph()
        {
            base.EndModifyGraph();
        }

        public override void Start(AnimatedCanvas canvas)
        {
            base.Start(canvas);

            m_balloonMagnifier = Canvas.CreateMagnifier(MagnifierStyle.Balloon);
            m_glassMagnifier = Canvas.CreateMagnifier(MagnifierStyle.MagnifyingGlass);

            // Only the first Start reads the canvas preference; later Starts keep whatever style
            // has been set since.
            if (!styleInitialized)
            {
                m_style = Canvas.PreferredMagnifier;
                styleInitialized = true;
            }

            switch (m_style)
            {
                case MagnifierStyle.MagnifyingGlass:
                    m_activeMagnifier = m_glassMagnifier;
                    break;
                case MagnifierStyle.Balloon:
                    m_activeMagnifier = m_balloonMagnifier;
                    break;
            }

            // Both magnifiers share one settings object, and FilterMousePosition reads its
            // ZoomFactor through whichever one is active.
            m_glassMagnifier.Settings = m_settings;
            m_balloonMagnifier.Settings = m_settings;

            Canvas.ActiveMagnifier = m_activeMagnifier;
            Canvas.MouseFilter = m_mouseFilter;

            this.Presenter.ElementPanel.PropertyChanged += panelView_PropertyChanged;
            Canvas.CanvasChanged += canvas_CanvasChanged;  // Update magnifier on canvas change.
            Canvas.TransformChanged += canvas_CanvasChanged;  // Update magnifier on canvas panning and zooming.
        }

        void panelView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsMouseOver changes matter here. Leaving the panel hides the lens if the mouse
            // is off the canvas too.
            if (e.PropertyName == "IsMouseOver")
                CheckMouseLeave();
        }

        void canvas_CanvasChanged(object sender, System.EventArgs e)
        {
            if (m_activeMagnifier != null)
                m_activeMagnifier.UpdateMagnifier();
        }

        public override void Stop()
        {
            // Removes the three handlers Start added, then reverses the rest of Start.
            this.Presenter.ElementPanel.PropertyChanged -= panelView_PropertyChanged;
            Canvas.CanvasChanged -= canvas_CanvasChanged;
            Canvas.TransformChanged -= canvas_CanvasChanged;

            m_activeMagnifier.Visible = false;
            m_glassMagnifier.Settings = null;
            m_balloonMagnifier.Settings = null;
            Canvas.ActiveMagnifier = null;

            Canvas.MouseFilter = null;

            m_activeMagnifier = null;
            m_balloonMagnifier = null;
            m_glassMagnifier = null;

            base.Stop();
        }

        private void CheckMouseLeave()
        {
            // The lens is hidden only when the mouse is over neither the element panel nor the
            // canvas, so moving from the canvas onto the panel keeps it visible.
            if (!this.Presenter.ElementPanel.MouseEntered &&
                !Canvas.IsMouseOver &&
                m_activeMagnifier != null)
            {
                m_activeMagnifier.Visible = false;
            }
        }

        public override void MouseEnter(CanvasMouseEventArgs e)
        {
            if (m_activeMagnifier != null)
            {
                m_activeMagnifier.CenterPoint = new PointD(e.X, e.Y);
                m_activeMagnifier.Visible = true;
            }
        }

        public override void MouseLeave(CanvasMouseEventArgs e)
        {
            CheckMouseLeave();
        }

        private void panelView_MouseLeave(object sender, System.ComponentModel.CancelEventArgs e)
        {
            CheckMouseLeave();
        }

        public override void MouseMove(CanvasMouseEventArgs e)
        {
            base.MouseMove(e);

            if (m_activeMagnifier != null)
            {
                double x;
                double y;

                // While this filter is installed, the lens centres on the rubbery cursor's centre
                // from the last filtered position instead of on the raw mouse point.
                if (Canvas.MouseFilter == m_mouseFilter)
                {
                    x = m_mouseFilter.m_currentZoomCenter.X;
                    y = m_mouseFilter.m_currentZoomCenter.Y;
                }
                else
                {
                    x = e.X;
                    y = e.Y;
                }
                m_activeMagnifier.Visible = true;  // Allow visibility even if graph isn't in focus.
                m_activeMagnifier.CenterPoint = new PointD(x, y);
            }
        }

        public override void MouseWheel(CanvasMouseWheelEventArgs e)
        {
            base.MouseWheel(e);

            // Each event zooms by 1.2 around the mouse: in for a positive delta and out by 1/1.2
            // otherwise, so a zero delta zooms out. Two steps in give 1.44.
            if (e.Delta > 0)
                Canvas.Zoom(1.2, new PointD(e.X, e.Y));
            else
                Canvas.Zoom(1 / 1.2, new PointD(e.X, e.Y));

            e.Handled = true;
        }

        /// <summary>
        /// Maps the real mouse position to the position the canvas acts on. For example, with
        /// canvas zoom 1 and lens zoom 2, a mouse 10 units right of the cursor centre yields a
        /// point 5 units right of it.
        /// </summary>
        private class MouseFilter : ICanvasMouseFilter
        {
            private MagnifierInteractor m_owner;
            private RubberyCursor m_cursor;
            /// <summary>
            /// Set on each filtered move and read by MouseMove to place the lens.
            /// </summary>
            internal PointD m_currentZoomCenter;

            internal MouseFilter(MagnifierInteractor owner)
            {
                m_owner = owner;
                m_cursor = new RubberyCursor(m_owner.m_baseCursorRadius, 0.5, 0.30);
            }

            public PointD FilterMousePosition(PointD pt)
            {
                // The radius is updated first, so the drag uses the current zoom.
                UpdateCursorRadius();

                m_currentZoomCenter = m_cursor.DragTo(pt);

                double xOff = pt.X - m_currentZoomCenter.X;
                double yOff = pt.Y - m_currentZoomCenter.Y;
                // Ratio of canvas zoom to lens zoom; the offset from the centre is multiplied by
                // it.
                double relScale = m_owner.Canvas.ZoomFactor / m_owner.m_activeMagnifier.Settings.ZoomFactor;

                return new PointD(
                    m_currentZoomCenter.X + xOff * relScale,
                    m_currentZoomCenter.Y + yOff * relScale);
            }

            private void UpdateCursorRadius()
            {
                // Size of one screen pixel in canvas units. At zoom 2 this is 0.5, so the 30-pixel
                // base radius becomes 15.
                double realPixelSize = 1 / m_owner.Canvas.ZoomFactor;

                m_cursor.Radius = m_owner.m_baseCursorRadius * realPixelSize;
                m_cursor.PixelSize = realPixelSize;
            }
        }
    }
}
