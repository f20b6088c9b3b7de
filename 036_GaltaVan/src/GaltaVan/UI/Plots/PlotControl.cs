using System;
using PlotCommand = Plots.PlotCommands;
using GaltaVan.Diagnostics;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GaltaVan.Util;
using GaltaVan.WinInterop;
using GaltaVan.Drawing;
using RECT = GaltaVan.WinInterop.Gdi.CRECT;
using User = GaltaVan.WinInterop.User.UnsafeNativeMethods;

namespace GaltaVan.UI.Plots
{
    /// <summary>
    /// PlotControl is the standard user interface part of the plot system.
    /// It is a general container for Plot objects and active PlotInteractors.
    /// The duties of PlotControl are:<br/>
    /// - managing event delegation from Windows Forms system to the plot container helper<br/>
    /// - managing standard horiz and vert scroll bars and resize grip
    /// </summary>
    public class PlotControl : BorderedControl, IDisplayStateListener, IUICommandListener
	{
        [Category("Action"), Description("Invoked when a plot part has been removed from plot.")]
        public event PlotPartEventHandler PlotPartRemoved;
        [Category("Action")]
        public event EventHandler AutoScaleChanged;
		[Category("Action")]
		public event SingleEndScaleChangeEventHandler	SingleEndScaleChange;
        [Category("Action")]
        public event EventHandler InteractorsChanged;
        protected void OnPlotPartRemoved(PlotPartEventArgs e)
        {
            if (PlotPartRemoved != null)
                PlotPartRemoved(this, e);
        }
        private void plot_plotPartRemoved(object source, PlotPartEventArgs e)
        {
            OnPlotPartRemoved(e);
        }
        protected void OnAutoScaleChanged(EventArgs e)
        {
            if (AutoScaleChanged != null)
                AutoScaleChanged(this, e);
        }
        private void helper_AutoScaleChanged(object source, EventArgs e)
        {
            OnAutoScaleChanged(e);
        }
        protected void OnSingleEndScaleChange(SingleEndScaleChangeEventArgs e)
        {
            if (SingleEndScaleChange != null)
                SingleEndScaleChange(this, e);
        }
        private void helper_SingleEndScaleChange(object source, SingleEndScaleChangeEventArgs e)
        {
            OnSingleEndScaleChange(e);
        }
        protected void OnInteractorsChanged(EventArgs e)
        {
            if (InteractorsChanged != null)
                InteractorsChanged(this, e);
        }
        private void helper_InteractorsChanged(object source, EventArgs e)
        {
            OnInteractorsChanged(e);
        }
        // PlotControl fields

        public const int PO_NONE = 0;
        public const int PO_PLOT_PART = 1;
        public const int PO_AXIS = 2;
        public const int PO_AXIS_AND_PLOT_PART = 3;
        public const int PO_ALL = 3;

        // Axis scaling types
        //------------------------------------------------------
        public const int AST_NONE = 0;
        public const int AST_LINEAR = 1;
        public const int AST_LOGARITHMIC = 2;
        public const int AST_RECIPROCAL = 3;

        private bool m_DrawSizeGrip;

        [Category("Appearance"), DefaultValue(false), Description("Draws a size grip in the lower right corner if the plot has two scrollbars")]
        public bool DrawSizeGrip
        {
            get { return m_DrawSizeGrip; }
            set { m_DrawSizeGrip = value; Invalidate(); }
        }

        [Description("Indicates whether indices should be shown by the datareader.")]
        [DefaultValue(false)]
        [Category("Appearance")]
        public bool ShowDataReaderIndices
        {
            get { return helper.ShowDataReaderIndices; }
            set { helper.ShowDataReaderIndices = value; }
        }


        #region ### Basic variables ###

        private double m_EndX = 1;
        private double m_EndY = 1;
        private double m_StartX = -1;
        private double m_StartY = -1;

        private int m_axisLineWidth = 45;

        private bool m_drawTickTexts = true;

        private bool m_drawAxisTexts = true;

        private bool m_drawTicks = true;

        private bool m_allowDrag = false;

        private bool m_drawMajorGridLines = false;

        private bool m_drawMinorGridLines = false;

        private Color m_majorTickColor = Color.White;

        private Color m_minorTickColor = Color.White;

        private Color m_majorGridLineColor = Color.Green;

        private Color m_defaultAxisColor = Color.White;

        private Color m_minorGridLineColor = Color.Green;

        private Color m_tickTextColor = Color.White;

        private GaltaVan.Drawing.GraphicsType graphicsType;

        static readonly System.Drawing.Font DefaultTickFont = new Font("Times New Roman", 12, GraphicsUnit.Point);
        static readonly System.Drawing.Font DefaultAxisTextFont = DefaultTickFont;

        private Font tickFont = DefaultTickFont;
        
        private Font axisTextFont = DefaultAxisTextFont;

        /// <summary>
        /// setting a default resolution of ppi (2,54 cm) instead of default ppi of associated graphics at runtime
        /// </summary>
        protected Point screenRes = new Point(96, 96);

		protected AxisType manualScaleAxis = AxisType.None;

        protected bool fullPaint = true;

        // non-public fields
        ///################
        private RECT workRECT = new RECT();
        private FastRectVector invalidateRects = new FastRectVector();
        private FastRectVector scrollRects = new FastRectVector();



        private sealed class _PlotContainer : PlotContainerHelper.ContainerAdapter {
            internal _PlotContainer(PlotContainerHelper helper, PlotControl control) : base(control, helper) {
            }

            public override DragDropEffects DoDragDrop(
                object _object)
            {
                return control.DoDragDrop(_object, 
                    DragDropEffects.Move);
            }
        }

        private class ScreenIFace : IScreenInterface {
            private PlotControl owner;

            /// <summary>
            /// Every call is ignored until the window handle exists, and the graphics factories
            /// then return null.
            /// </summary>
            public void Invalidate() {
                if (this.isInitialized()) owner.Invalidate();
            }

            public void Invalidate(float left, float top, float width, float height) {
                if (this.isInitialized()) owner.Invalidate(
                    new Rectangle((int)left, (int)top, (int)width, (int)height));
            }

            public void Update() {
                if (this.isInitialized()) owner.Update();
            }

            public void Scroll(int dx, int dy, Rectangle scrollRect, Rectangle clipRect) {
                if (this.isInitialized()) {
                    RECT wrc = new RECT(scrollRect.Left, scrollRect.Top, scrollRect.Right, scrollRect.Bottom);
                    RECT wrct = new RECT(clipRect.Left, clipRect.Top, clipRect.Right, clipRect.Bottom);

                    // SW_INVALIDATE marks the area uncovered by the scroll as invalid, so it is
                    // repainted afterwards.
                    User.ScrollWindowEx(owner.Handle, dx, dy, wrc, wrct, IntPtr.Zero, (RECT)null, (int)GaltaVan.WinInterop.User.SW.INVALIDATE);
                }
            }

            internal ScreenIFace(PlotControl owner) {
                this.owner = owner;
            }

            public GaltaVan.Drawing.HybridGraphics CreateGraphics() {
                if (this.isInitialized()) {
                    return new GaltaVan.Drawing.HybridGraphics(owner.CreateGraphics(), owner.graphicsType, true);
                }
                return null;
            }

            public GaltaVan.Drawing.HybridGraphics CreateMetricsGraphics()
            {
                if (this.isInitialized()) {
                    return new GaltaVan.Drawing.HybridGraphics(owner.CreateGraphics(), owner.graphicsType, true);
                }
                return null;
            }

            public bool isInitialized() {
                return owner.IsHandleCreated;
            }

        }

        #endregion

        /// <summary>
        /// Private helper class that initializes the plot container
        /// </summary>
        private PlotControl.ScreenIFace screenInterface;

        protected Plot plot;

        protected PlotContainerHelper helper;

        private _PlotContainer plotContainer;

        protected ScalarAxis defaultXAxis;

        protected ScalarAxis defaultYAxis;

        protected MenuItem autoscaleAllItem;
        protected MenuItem autoscaleXItem;
        protected MenuItem autoscaleYItem;

        protected System.Windows.Forms.Timer updateTimer;

        private System.ComponentModel.Container components = null;

        public PlotControl() // constructor
        {
            // The screen interface is created before the plot and helper because the helper is
            // built around it; the container adapter needs the helper, so these four lines must
            // stay in this order.
            this.screenInterface = new ScreenIFace(this);
			this.plot = new Plot();
            this.helper = new PlotContainerHelper(plot, screenInterface);
            this.plotContainer = new _PlotContainer(helper, this);
			DrawBoundingRect = true;
			
			BoundingRectColor = Color.White;
			DefaultXAxisType = ScaleType.LINEAR;
			DefaultYAxisType = ScaleType.LINEAR;

			// Put PlotControl in tab order
			TabStop = true;

            // needed to get a clipping rectangle
			SetStyle(ControlStyles.ResizeRedraw, true);

			// needed to force a full repaint of the control area?
			SetStyle(ControlStyles.Opaque, true);

			SetStyle(ControlStyles.UserPaint, true);

            // Set double buffering on
            this.DoubleBuffered = true;

			// When PlotControl is instantiated the default mouse mode is
			// rubber band zooming
			EnableManualZoom = true;

			updateTimer = new System.Windows.Forms.Timer();
			updateTimer.Interval = 500;
			updateTimer.Tick += new System.EventHandler(this.updateTimer_timer);
			
			this.BackColor = Color.Black;

            // event management
            plot.PlotPartRemoved += new PlotPartEventHandler(plot_plotPartRemoved);
            helper.AutoScaleChanged += new EventHandler(helper_AutoScaleChanged);
            helper.SingleEndScaleChange += new SingleEndScaleChangeEventHandler(helper_SingleEndScaleChange);
            helper.InteractorsChanged += new EventHandler(helper_InteractorsChanged);
        }

        #region ### IUICommandListener (PlotControl level)###
    public bool ProcessCommand(UICommand cmd, CommandState cmdState) {
      return this.helper.processCommand(cmd, cmdState);
    }
    public bool UpdateCommand(UICommand cmd, CommandUpdater cu) {
      return this.helper.updateCommand(cmd, cu);
    }
    #endregion

        #region ### GetSet other properties ###

		//##	GetSet-X
        [Category("Appearance"), DefaultValue(1.0), Description("Ending x-value (right side of axis)")]
		public double EndX
		{
			get
			{
				ScalarAxis ax = getDefaultXAxis();
				if (ax != null)
				{
					return ax.AxisRange.To;
				}
				return m_EndX;
			}
			set
			{
				ScalarAxis ax = getDefaultXAxis();

				if (ax != null)
				{
					Range range = ax.AxisRange;
					// The axis may adjust the requested range, so the cached end is read back from
					// the axis instead of taking the given value; without an axis only the cache
					// is set and returned by the getter.
					ax.setRange(new Range(range.From, value));
					
					m_EndX = ax.AxisRange.To;
					this.Invalidate();
				}
				else
				{
					m_EndX = value;
				}
			}
		}

		//##	GetSet-Y
        [Category("Appearance"), DefaultValue(1.0), Description("Ending y-value (top of axis)")]
		public double EndY
		{
			get
			{
				ScalarAxis ax = getDefaultYAxis();
				if (ax != null)
				{
					return ax.AxisRange.To;
				}
				return m_EndY;
			}
			set
			{
				ScalarAxis ax = getDefaultYAxis();

				if (ax != null)
				{
					Range range = ax.AxisRange;
					ax.setRange(new Range(range.From, value));

					m_EndY = ax.AxisRange.To;
					this.Invalidate();
				}
				else
				{
					m_EndY = value;
				}
			}
		}

		//##	GetSet-X
        [Description("Starting x-value (left side of axis)")]
        [Category("Appearance"), DefaultValue(-1.0)]
		public double StartX
		{
			get
			{
				ScalarAxis ax = getDefaultXAxis();
				if (ax != null)
				{
					return ax.AxisRange.From;
				}
				return m_StartX;
			}
			set
			{
				ScalarAxis ax = getDefaultXAxis();

				if (ax != null)
				{
					Range range = ax.AxisRange;
					ax.setRange(new Range(value, range.To));
					
					m_StartX = ax.AxisRange.From;
					this.Invalidate();
				}
				else
				{
					m_StartX = value;
				}
			}
		}

		//##	GetSet-Y
        [Description("Starting y-value (bottom of axis)")]
        [Category("Appearance"), DefaultValue(-1.00)]
		public double StartY
		{
			get
			{
				ScalarAxis ax = getDefaultYAxis();
				if (ax != null)
				{
					return ax.AxisRange.From;
				}
				return m_StartY;
			}
			set
			{
				ScalarAxis ax = getDefaultYAxis();

				if (ax != null)
				{
					Range range = ax.AxisRange;
					ax.setRange(new Range(value, range.To));

					m_StartY = ax.AxisRange.From;
					this.Invalidate();
				}
				else
				{
					m_StartY = value;
				}
			}
		}

        /// <summary>
        /// <p>Allows to specify presence of a horiz scroll bar. If set to true, a horiz scroll bar
        /// will be added to the "south" of this control. Similarly if set to false,
        /// the horizontal scroll bar will be removed. If the property is re-set as for its current
        /// value, the new value is ignored.</p>
        /// </summary>
        //##	GetSet-HasHorizontalScroller
        [Category("Appearance"), DefaultValue(false)]
        public bool HasHorizontalScroller
        {
            get { return helper.HorizontalScroller != null; }
            set
            {
                // Setting the current value again is ignored, so the scroll bar is never added to
                // the Controls collection twice.
                if (value != HasHorizontalScroller)
                {
                    if (value == true)
                    {
                        // The helper creates the scroller when enabled, so it must be switched on
                        // before the scroller is added; on removal the scroller is taken out of
                        // Controls first, while the helper still holds it.
                        helper.HasHorizontalScroller = true;
                        Controls.Add(helper.HorizontalScroller);
                    }
                    else
                    {
                        Controls.Remove(helper.HorizontalScroller);
                        helper.HasHorizontalScroller = false;
                    }

                    // The plot area shrinks or grows by the scroll bar height, so the bars are
                    // repositioned and the plot updated after every change.
                    positionScaleScrollers();
                    updatePlot();
                }
            }
        }

        //##	GetSet-ModeTracker
        public ModeTracker ModeTracker {
            get {
                return this.helper.getModeTracker();
            }
        }

        public IPlotInteractor[] SetInteractor(IPlotInteractor interactor) {
            return helper.SetInteractor(interactor);
        }

        public IPlotInteractor[] SetInteractors(IPlotInteractor[] interactors) {
            return helper.SetInteractors(interactors);
        }

        public void AddInteractor(IPlotInteractor interactor, bool first) {
            this.helper.AddInteractor(interactor, first);
        }

        public void AddInteractors(IPlotInteractor[] interactors) {
            this.helper.AddInteractors(interactors);
        }

        public void RemoveInteractor(IPlotInteractor interactor) {
            this.helper.RemoveInteractor(interactor);
        }

        public bool HasInteractor(IPlotInteractor interactor) {
            return this.helper.HasInteractor(interactor);
        }

        public StandardPlotMode PlotMode
        {
            get
            {
                if (this.helper.getModeTracker().getCurrentMode() == helper.ZoomMode) {
                    return StandardPlotMode.Zoom;
                } else if (this.helper.getModeTracker().getCurrentMode() == helper.SelectionMode) {
                    return StandardPlotMode.Selection;
                } else if (this.helper.getModeTracker().getCurrentMode() == helper.DataReaderMode){
                    return StandardPlotMode.DataReader;
                }

                return StandardPlotMode.None;
            }
            set
            {
                switch (value)
                {
                    case StandardPlotMode.Selection:
                        this.plotContainer.enterMode(helper.SelectionMode);
                        break;
                    case StandardPlotMode.Zoom:
                        this.plotContainer.enterMode(helper.ZoomMode);
                        break;
                    case StandardPlotMode.DataReader:
                        this.plotContainer.enterMode(helper.DataReaderMode);
                        break;
                    default:
                        // Any value other than the three listed modes leaves the current mode.
                        this.plotContainer.leaveMode();
                        break;
                }
            }
        }
        /// <summary>
        /// <p>Access properties of the horiz scroll bar that belongs to this PlotControl.
        /// Only ter visibility of a scroll bar can be modified through public properties.</p>
        /// </summary>
        //##	GetSet-HorizontalScroller
        public ScaleScroller HorizontalScroller {
            get { return this.helper.HorizontalScroller; }
        }
        /// <summary>
        /// <p>Allows to specify presence of a vert scroll bar. If set to true, a vert scroll bar
        /// will be added to the "east" of this control. Similarly if set to false, the vertical
        /// scroll bar will be removed. If the property is re-set as for its current value, the
        /// new value is ignored.</p>
        /// </summary>
        //##	GetSet-HasVerticalScroller
        [Category("Appearance"), DefaultValue(false)]
		public bool HasVerticalScroller
		{
			get { return (helper.VerticalScroller != null); }
			set
			{
				if (value != HasVerticalScroller)
				{
					if (value == true)
					{
						helper.HasVerticalScroller = true;
						Controls.Add(helper.VerticalScroller);
					}
					else
					{
						Controls.Remove(helper.VerticalScroller);
						helper.HasVerticalScroller = false;
					}

					positionScaleScrollers();
					updatePlot();
				}
			}
		}

        /// <summary>
        /// <p>Access properties of the vert scroll bar that belongs to this PlotControl.
        /// Only ter visibility of a scroll bar can be modified through public properties.</p>
        /// </summary>
        //##	GetSet-VerticalScroller
		public ScaleScroller VerticalScroller
		{
			get { return (helper.VerticalScroller); }
		}

        /// <summary>
        /// <p>Property [Enable Selection] will evaluate as PLOT_PART if and only if the
        /// current mode of the plot container is the selection mode.</p>
        /// </summary>
        //##	GetSet-EnableSelection
        [DefaultValue(PlotSelection.NONE), Category("Behavior"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public PlotSelection EnableSelection
		{
			get {
                // Only selection mode maps to PLOT_PART; any other mode reads back as NONE.
                if (this.plotContainer.getCurrentMode() != helper.SelectionMode) {
                    return PlotSelection.NONE;
                } else {
                    return PlotSelection.PLOT_PART;
                }
            }
			set {
                if (value == PlotSelection.NONE) {
                    // Selecting NONE clears the current mode entirely, so it also leaves zoom
                    // mode, not only selection mode.
                    this.plotContainer.enterMode(null);
                } else {
                    this.plotContainer.enterMode(helper.SelectionMode);
                }
            }
		}

        /// <summary>
        /// <p>Allows to specify whether on the event of a dubbel-click-drag gesture, the plot will offer 
        /// [DoDragDrop]-operation (if such an operation is possible).</p>
        /// </summary>
        //##	GetSet-AllowDrag
        [Category("Behavior"), DefaultValue(false)]
		public bool AllowDrag
		{
			get { return m_allowDrag; }
			set 
			{
				m_allowDrag = value;
			}
		}

		
		/// <summary>
		/// Allows Plot Control instance owner to obtain / wear out a colored rubber band
		/// for zooming operations 
		/// </summary>
        [Category("Appearance")]
        public Color ZoomRectColor
		{
			get { return helper.ZoomMode.getZoomRectColor(); }
			set { helper.ZoomMode.setZoomRectColor(value); }
		}

		/// <summary>
		/// Allows to specify if only horiz, only vert or independent
		/// horiz and vert axis can be zoomed.
		/// </summary>
        [Category("Behaviour")]
        public ZoomDirection ZoomDirection
		{
			get { return helper.ZoomMode.getZoomDirection(); }
			set { helper.ZoomMode.setZoomDirection(value); }
		}

        /// <summary>
        /// <p>Simple property for obtaining and resetting of true / false value of the option
        /// for zooming by dragging a rubber band "box" or rubber lines.</p>
        /// </summary>
        //##	GetSet-EnableManualZoom
        [Category("Behavior"), DefaultValue(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool EnableManualZoom {
            get { return this.plotContainer.getCurrentMode() == helper.ZoomMode; }
            set {
                if (value == true) {
                    this.plotContainer.enterMode(helper.ZoomMode);
                } else {
                    this.plotContainer.enterMode(null);
                }
            }
        }

        /// <summary>
        /// <p>Enables drawing of a "frame" around the "plot part" of a plot control, ie, of the region
        /// where the plot is actually being shown (as opposed eg to the area where the axes are being
        /// drawn).</p>
        /// </summary>
        //##	GetSet-DrawBoundingRect
        [Category("Appearance"), DefaultValue(true)]
        public bool DrawBoundingRect
        {
            get { return this.plot.drawPlotPartRect; }
            set { plot.drawPlotPartRect = value; Invalidate(); }
        }

        /// <summary>
        /// <p>Defines the color of the frame around the "plot part" of a plot control,
        /// if such a frame has been declared to be drawn (cf [DrawBoundingRect]).</p>
        /// <p>OBS "white" is default.</p>
        /// </summary>
        //##	GetSet-BoundingRectColor
        [Category("Appearance")]
        public Color BoundingRectColor
        {
            get { return this.plot.plotPartRectPen.Color; }
            set { plot.plotPartRectPen.Color = value; }
        }

        //##	GetSet-AxisLineWidth
        [Category("Appearance"), DefaultValue(45)]
        public int AxisLineWidth
        {
            get { return this.m_axisLineWidth; }
            // The line width is only stored; the per-axis setter does nothing to the axis.
            set { setAxisLineWidth(value, getDefaultXAxis()); setAxisLineWidth(value, getDefaultYAxis()); this.m_axisLineWidth = value; }
        }

        public void setAxisLineWidth(int value, ScalarAxis axis)
        {
        }

        //##	GetSet-DrawTickTexts
        [Category("Appearance"), DefaultValue(true)]
        public bool DrawTickTexts
        {
            get { return this.m_drawTickTexts; }
            set { setDrawTickTexts(value, getDefaultXAxis()); setDrawTickTexts(value, getDefaultYAxis()); this.m_drawTickTexts = value; Invalidate(); }
        }

        public void setDrawTickTexts(bool value, ScalarAxis axis)
        {
            if (axis != null)
            {
                switch (axis.AxisType)
                {
                    case AxisType.X:
						// X axes use their bottom axis line and every other axis type its left
						// line, for tick texts and the offset text alike.
						axis.axisLines[(int)AxisLineType.BOTTOM].wantTickTexts = value;
						axis.axisLines[(int)AxisLineType.BOTTOM].wantOffsetText = value;
                        break;
                    default:
						axis.axisLines[(int)AxisLineType.LEFT].wantTickTexts = value;
						axis.axisLines[(int)AxisLineType.LEFT].wantOffsetText = value;
						break;
                }
            }
        }

        //##	GetSet-DrawAxisTexts
        [Category("Appearance"), DefaultValue(true)]
        public bool DrawAxisTexts
        {
            get { return this.m_drawAxisTexts; }
            set { setDrawAxisTexts(value, getDefaultXAxis()); setDrawAxisTexts(value, getDefaultYAxis()); this.m_drawAxisTexts = value; Invalidate(); }
        }

        public void setDrawAxisTexts(bool value, ScalarAxis axis)
        {
            if (axis != null)
            {
                switch (axis.AxisType)
                {
                    case AxisType.X:
                        axis.axisLines[(int)AxisLineType.BOTTOM].wantAxisText = value;
                        break;
                    default:
						axis.axisLines[(int)AxisLineType.LEFT].wantAxisText = value;
						break;
                }
            }
        }
        /// <summary>
        /// <p>Enables drawing of axis tick marks</p>
        /// </summary>
        //##	GetSet-DrawTicks
        [Category("Appearance"), DefaultValue(true)]
        public bool DrawTicks
        {
            get { return this.m_drawTicks; }
            set { setDrawTicks(value, getDefaultXAxis()); setDrawTicks(value, getDefaultYAxis()); this.m_drawTicks = value; Invalidate(); }
        }

        public void setDrawTicks(bool value, ScalarAxis axis)
        {
            if (axis != null)
            {
                switch (axis.AxisType)
                {
                    case AxisType.X:
                        // Bottom
						axis.axisLines[(int)AxisLineType.BOTTOM].wantTicksIn = value;
                        break;
                    default:
                        // Left
						axis.axisLines[(int)AxisLineType.LEFT].wantTicksIn = value;
						break;
                }
            }
        }

        /// <summary>
        /// <p>OBS major ticks drawn on the x and y axes can be have distinct colors
        /// OBS "White" is default</p>
        /// </summary>
        //##	GetSet-MajorTickColor
        [Category("Appearance")]
        public Color MajorTickColor
        {
            get { return this.m_majorTickColor; }
            set { setMajorTickColor(value, getDefaultXAxis()); setMajorTickColor(value, getDefaultYAxis()); this.m_majorTickColor = value; Invalidate(); }
        }

        public void setMajorTickColor(Color value, ScalarAxis axis)
        {
            if (axis != null)
            {
                axis.majorTicks.TickInPen.Color = value;
                axis.majorTicks.TickOutPen.Color = value;
            }
        }

        /// <summary>
        /// <p>OBS minor ticks drawn on the x and y axes can be have distinct colors
        /// OBS "White" is default</p>
        /// </summary>
        //##	GetSet-MinorTickColor
        [Category("Appearance")]
        public Color MinorTickColor
        {
            get { return this.m_minorTickColor; }
            set { setMinorTickColor(value, getDefaultXAxis()); setMinorTickColor(value, getDefaultYAxis()); this.m_minorTickColor = value; Invalidate(); }
        }

        public void setMinorTickColor(Color value, ScalarAxis axis)
        {
            if (axis != null)
            {
                axis.minorTicks.TickInPen.Color = value;
                axis.minorTicks.TickOutPen.Color = value;
            }
        }


        /// <summary>
        /// <p>OBS individual settins are allowed for x and y axes</p>
        /// </summary>
        //##	GetSet-DrawMajorGridLines
        [Category("Appearance"), DefaultValue(false)]
        public bool DrawMajorGridLines
        {
            get { return this.m_drawMajorGridLines; }
            set { setDrawMajorGridLines(value, getDefaultXAxis()); setDrawMajorGridLines(value, getDefaultYAxis()); this.m_drawMajorGridLines = value; Invalidate(); }
        }

        public void setDrawMajorGridLines(bool value, ScalarAxis axis)
        {
            if (axis != null)
            {
                axis.majorTicks.LinesInPlotPartArea = value;
            }
        }

        /// <summary>
        /// <p>OBS individual settins are allowed for x and y axes</p>
        /// </summary>
        //##	GetSet-DrawMinorGridLines
        [Category("Appearance"), DefaultValue(false)]
        public bool DrawMinorGridLines
        {
            get { return this.m_drawMinorGridLines; }
            set { setDrawMinorGridLines(value, getDefaultXAxis()); setDrawMinorGridLines(value, getDefaultYAxis()); this.m_drawMinorGridLines = value; Invalidate(); }
        }

        public void setDrawMinorGridLines(bool value, ScalarAxis axis)
        {
            if (axis != null)
            {
                axis.minorTicks.LinesInPlotPartArea = value;
            }
        }


        /// <summary>
        /// <p>OBS major grid lines can be drawn by x and y axes, resp, in distinct colors</p>
        /// <p>OBS "Green" is default</p>
        /// </summary>
        //##	GetSet-MajorGridLineColor
        [Category("Appearance")]
        public Color MajorGridLineColor
        {
            get { return this.m_majorGridLineColor; }
            set { setMajorGridLineColor(value, getDefaultXAxis()); setMajorGridLineColor(value, getDefaultYAxis()); this.m_majorGridLineColor = value; Invalidate(); }
        }

        public void setMajorGridLineColor(Color value, ScalarAxis axis)
        {
            if (axis != null)
            {
                axis.majorTicks.PlotPartAreaPen.Color = value;
            }
        }


        /// <summary>
        /// <p>OBS Default colors of x and y axes in an initialized state of this control.</p>
        /// <p>OBS "White" is default</p>
        /// </summary>
        //##	GetSet-DefaultAxisColor
        [Category("Appearance")]
        public Color DefaultAxisColor
        {
            get { return this.m_defaultAxisColor; }
            set 
            {
                setDefaultAxisColor(value, getDefaultXAxis()); 
                setDefaultAxisColor(value, getDefaultYAxis()); 
                this.m_defaultAxisColor = value; 
                Invalidate(); 
            }
        }

        /// <summary>
        /// Determines whether the DefaultAxisColor property should be persisted.
        /// </summary>
        /// <returns>True if the color should be persisted, otherwise false</returns>
        public bool ShouldSerializeDefaultAxisColor() {
            // Only non-white colours are persisted, matching ResetDefaultAxisColor.
            return this.m_defaultAxisColor != Color.White;
        }

        /// <summary>
        /// Resets the DefaultAxisColor property.
        /// </summary>
        public void ResetDefaultAxisColor() {
            this.DefaultAxisColor = Color.White;
        }
        public void setDefaultAxisColor(Color value, ScalarAxis axis)
        {
            if (axis != null)
            {
                axis.axisLinePen.Color = value;
            }
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            this.plot.setBkColor(this.BackColor);
        }

        /// <summary>
        /// <p>OBS Default color of "plot region" of this plot control.</p>
        /// </summary>
        //##	GetSet-PlotPartBackColor
        [Category("Appearance")]
        public Color PlotPartBackColor
        {
            get { return this.plot.getPlotPartBkColor(); }
            set { this.plot.setPlotPartBkColor(value); Invalidate(); }
        }

        /// <summary>
        /// Determines whether the PlotPartBackColor property should be persisted.
        /// </summary>
        /// <returns>True if the color should be persisted, otherwise false</returns>
        public bool ShouldSerializePlotPartBackColor() {
            // The default plot area colour is navy blue (0, 0, 128); only other colours are
            // persisted and reset restores this value.
            return this.PlotPartBackColor != Color.FromArgb(0, 0, 128);
        }

        /// <summary>
        /// Resets the PlotPartBackColor property.
        /// </summary>
        public void ResetPlotPartBackColor() {
            this.PlotPartBackColor = Color.FromArgb(0, 0, 128);
        }

        /// <summary>
        /// <p>OBS Color of tick tests on x and y axes. Both these axes will use the same color.</p>
        /// </summary>
        //##	GetSet-TickTextColor
        public void setTickTextColor(Color color, ScalarAxis axis)
        {
            if (axis != null)
            {
                axis.TickTextColor = color;
            }
        }
        /// <summary>
        /// <p>OBS Color of tick tests on x and y axes. Both these axes will use the same color.</p>
        /// <p>OBS "White" is default</p>
        /// </summary>
        //##	GetSet-TickTextColor
        [Category("Appearance")]
        public Color TickTextColor
        {
            get { return this.m_tickTextColor; }
            set { setTickTextColor(value, getDefaultXAxis()); setTickTextColor(value, getDefaultYAxis()); this.m_tickTextColor = value; Invalidate(); }
        }

        private void SetTickFont(FontDescr font, ScalarAxis axis)
        {
            if (axis != null)
            {
                axis.tickFont = font;
				axis.typeNUnitFont = font;
            }
        }
        /// <summary>
        /// <p>OBS Font used for tick marking on x and y axes, resp</p>
        /// <p>OBS "Times New Roman" at "12 points" is default</p>
        /// </summary>
        //##	GetSet-TickFont
        public Font TickFont
        {
            get { return tickFont; }
            set
            {
                // Only an actually different font is passed on, as a new font description, to the
                // default axes.
                if (tickFont != value)
                {
                    tickFont = value;

                    FontDescr f = new FontDescr(tickFont);
                    SetTickFont(f, getDefaultXAxis());
                    SetTickFont(f, getDefaultYAxis());
                }
            }
        }

        public bool ShouldSerializeTickFont() {
            // Only a font differing from the shared default is written by the designer.
            return !this.tickFont.Equals(DefaultTickFont);
        }

        public void ResetTickFont() {
            this.TickFont = DefaultTickFont;
        }

        private void SetAxisTextFont(FontDescr font, ScalarAxis axis)
        {
            if (axis != null)
            {
                axis.axisTextFont = font;
            }
        }
        /// <summary>
        /// <p>OBS Font used for axis annotation on x and y axes, resp</p>
        /// <p>OBS "Times New Roman" at "12 points" is default</p>
        /// </summary>
        //##	GetSet-AxisTextFont
        public Font AxisTextFont
        {
            get { return axisTextFont; }
            set
            {
                // Unlike TickFont, this setter rejects null, because a font description is built
                // from the value.
                if (value == null) {
                    throw new ArgumentNullException("Cannot set a null font.");
                }

                if (axisTextFont != value)
                {
                    axisTextFont = value;

                    FontDescr f = new FontDescr(axisTextFont);
                    SetAxisTextFont(f, getDefaultXAxis());
                    SetAxisTextFont(f, getDefaultYAxis());
                }
            }
        }

        public bool ShouldSerializeAxisTextFont() {
            return !this.axisTextFont.Equals(DefaultAxisTextFont);
        }

        public void ResetAxisTextFont() {
            this.AxisTextFont = DefaultAxisTextFont;
        }
        /// <summary>
        /// <p>If this property is true (default), then scaling of the y axis range will automatically
        /// be updated when the plot is updated.</p>
        /// </summary>
        //##	GetSet-AutoScaleY
        [Category("Behavior"), DefaultValue(true)]
        public bool AutoScaleY
        {
            get { return helper.getAutoscaleY(); }
            set {
                // The plot is updated only when the autoscale flag actually changes.
                if (helper.getAutoscaleY() != value) {
                helper.setAutoscaleY(value);
                updatePlot();
                }
            }
        }

        public void setStandardAutoscaleY(StandardAutoscale stdAutoscale)
        {
            this.helper.setStandardAutoscaleY(stdAutoscale);
        }

        /// <summary>
        /// <p>If this property is true (default), then scaling of the x axis range will automatically
        /// be updated when the plot is updated.</p>
        /// </summary>
        //##	GetSet-AutoScaleX
        [Category("Behavior"), DefaultValue(true)]
        public bool AutoScaleX
        {
            get { 
                return this.helper.getAutoscaleX();
            }
            set {
                if (helper.getAutoscaleX() != value) {
                    helper.setAutoscaleX(value);
                    updatePlot();
                }
            }
        }

        public StandardAutoscale getStandardAutoscaleX() {
            return this.helper.getStandardAutoscaleX();
        }

        public StandardAutoscale getStandardAutoscaleY() {
            return this.helper.getStandardAutoscaleY();
        }

        public void setStandardAutoscaleX(StandardAutoscale stdAutoscale)
        {
            this.helper.setStandardAutoscaleX(stdAutoscale);
        }

        /// <summary>
        /// <p>updateAutoscale(): Allows to explicitly initiate an update-operation that respects the current
        /// options of autoscaling.</p>
        /// </summary>
        //##	updateAutoscale
        public void updateAutoscale() {
            this.helper.updateAutoscale();
        }
        [Category("Appearance"), DefaultValue(ScaleType.LINEAR)]
        public ScaleType DefaultYAxisType {
            get { return (ScaleType) getDefaultAxisType(AxisType.Y); }
            set {
                setDefaultAxisType(AxisType.Y, (int) value);
            }
        }

        [Category("Appearance"), DefaultValue(ScaleType.LINEAR)]
        public ScaleType DefaultXAxisType {
            get { return (ScaleType) getDefaultAxisType(AxisType.X); }
            set {
                setDefaultAxisType(AxisType.X, (int) value);
            }
        }

        /// <summary>
        /// <p>OBS minor grid lines can be drawn by x and y axes, resp, in distinct colors</p>
        /// <p>OBS "Green" is default</p>
        /// </summary>
        //##	GetSet-MinorGridLineColor
        [Category("Appearance")]
        public Color MinorGridLineColor
        {
            get { return this.m_minorGridLineColor; }
            set { setMinorGridLineColor(value, getDefaultXAxis()); setMinorGridLineColor(value, getDefaultYAxis()); this.m_minorGridLineColor = value; Invalidate(); }
        }

        public void setMinorGridLineColor(Color value, ScalarAxis axis)
        {
            if (axis != null)
            {
                axis.minorTicks.PlotPartAreaPen.Color = value;
            }
        }

		protected RectangleF getPlotRect()
		{
			Rectangle cRect =  base.ClientRectangle;
			// Working in floating point lets the scroll bar sizes be subtracted from the width and
			// height directly.
			RectangleF plotRect = RectangleF.FromLTRB(cRect.X, cRect.Y, cRect.Right, cRect.Bottom);
			
			// The plot area leaves room for each visible scroll bar, e.g. a 400x300 client area
			// with both bars and 17-pixel system bar sizes gives a 383x283 plot area.
			if (helper.HorizontalScroller != null)
                plotRect.Height -= SystemInformation.HorizontalScrollBarHeight;

			if (helper.VerticalScroller != null)
                plotRect.Width -= SystemInformation.VerticalScrollBarWidth;

			return plotRect;
		}

		/// <summary>
		/// <p>getPlot(): Allows to access the contained Plot object.</p>
		/// </summary>
		/// 
		//##	getPlot
		public Plot getPlot()
		{
			return plot;
		}

        public IPlotContainer getPlotContainer() {
            return plotContainer;
        }

		protected void initializePlot(bool invalidate)
		{
			updatePlot(invalidate);
		}
		/// <summary>
		/// <p>scaleToShowAll(): According to "x-axis" or "y-axis", the modified axis records edge values
		/// such as to encompass the complete value intervals of the (contained) specs of the plot.</p>
        /// <p>The EndX, EndY, StartX, StartY properties will reflect the (new) values of the edge values</p>
		/// </summary>
		/// 
		//##	scaleToShowAll
		public void scaleToShowAll(AxisType axisType)
		{
			helper.scaleToShowAll(axisType);
		}

		public void scaleToShowAll()
		{
			scaleToShowAll(AxisType.X);
			scaleToShowAll(AxisType.Y);
		}
		
		public void addAxis(Axis pAxis)
		{
            plot.addAxis(pAxis);
			initializePlot(true);
		}

        public void removeAxis(Axis axis)
        {
            plot.removeAxis(axis);
            initializePlot(true);
        }
        
        public void addPlotPart(PlotPart plotPart)
		{
            plot.addPlotPart(plotPart);
			initializePlot(true);
		}
				
        public void removePlotPart(PlotPart plotPart)
        {
            plot.removePlotPart(plotPart);
            initializePlot(true);
        }

        public void removeAllPlotParts()
        {
            plot.removeAllPlotParts();
            initializePlot(true);
        }
        /// <summary>
        /// <p>Access the axes hosted by the Plot.</p>
        /// </summary>
        public Axis[] getAxes()
        {
            return plot.getAxes();
        }

        public void removeDefaultXAxis()
        {
            // The field is cleared and the plot reinitialised, so all property setters that act on
            // the default axis then touch only their cached values.
            plot.removeAxis(defaultXAxis);
            defaultXAxis = null;
            initializePlot(true);
        }

        public void removeDefaultYAxis()
        {
            plot.removeAxis(defaultYAxis);
            defaultYAxis = null;
            initializePlot(true);
        }

        public void removeAllAxes(AxisType axisType)
        {
            // Unlike the other axis removal methods, this does not reinitialise the plot.
            plot.removeAllAxes(axisType);
        }

		public ScalarAxis getDefaultXAxis()
		{
			return defaultXAxis;
		}

		public ScalarAxis getDefaultYAxis()
		{
			return defaultYAxis;
		}

        /// <summary>
        /// Copies every stored appearance setting onto the given axis; used when a default axis is
        /// recreated so it looks like the previous one.
        /// </summary>
        public void setAxisProperties (ScalarAxis axis) 
        {
            setMinorGridLineColor(m_minorGridLineColor, axis);
            setMajorGridLineColor(m_majorGridLineColor, axis);
            setDrawMinorGridLines(m_drawMinorGridLines, axis);
            setDrawMajorGridLines(m_drawMajorGridLines, axis);
            setMajorTickColor(m_majorTickColor, axis);
            setMinorTickColor(m_minorTickColor, axis);
            setDrawTicks(m_drawTicks, axis);
            setDrawTickTexts(m_drawTickTexts, axis);
            setDrawAxisTexts(m_drawAxisTexts, axis);
            setAxisLineWidth(m_axisLineWidth, axis);
            setDefaultAxisColor(m_defaultAxisColor, axis);
            setTickTextColor(m_tickTextColor, axis);
            SetTickFont(new FontDescr(tickFont), axis);
            SetAxisTextFont(new FontDescr(axisTextFont), axis);
        }

		protected void setAxisProperties()
		{
			setAxisProperties(getDefaultXAxis());
			setAxisProperties(getDefaultYAxis());
            // These assignments go through the properties, so with a default axis present the
            // cached value is replaced by whatever range the axis actually accepted.
            StartX = m_StartX;
            EndX = m_EndX;
            StartY = m_StartY;
            EndY = m_EndY;
		}

        protected int getDefaultAxisType(AxisType axisType)
        {
            ScalarAxis axis;
            if (axisType == AxisType.X)
                axis = getDefaultXAxis();
            else
				axis = getDefaultYAxis();

            // A missing default axis reports AST_NONE, which matches no case when passed back into
            // setDefaultAxisType.
            if (axis == null)
                return AST_NONE;

            switch (axis.ScalingType) {
                case ScalingType.Linear:
                    return AST_LINEAR;
                case ScalingType.Logarithmic:
                    return AST_LOGARITHMIC;
                case ScalingType.Reciprocal:
                    return AST_RECIPROCAL;
            }
            return AST_NONE;
        }

		protected void setDefaultAxisType(AxisType axisType, int axisScaleType)
		{
			// Setting the type the axis already has is a no-op, so the axis and its range are not
			// rebuilt needlessly.
			if (axisScaleType == getDefaultAxisType(axisType))
				return;

            // The old default axis is removed and dropped before the new one is built, so for a
            // scale type with no matching case the default axis of that direction ends up null.
            if (axisType == AxisType.X)
                removeDefaultXAxis();
            else
                removeDefaultYAxis();

			ScalarAxis newAxis = null;
			switch (axisScaleType) 
			{
				case PlotControl.AST_LINEAR:
					newAxis = new LinearAxis(axisType);
					break;
				case PlotControl.AST_LOGARITHMIC:
					newAxis = new LogAxis(axisType);
					break;
				case PlotControl.AST_RECIPROCAL:
					newAxis = new ReciprocalAxis(axisType);
					break;
			}

			if (newAxis != null)
			{
				if (axisType == AxisType.X) 
				{
                    plot.addAxis(newAxis);
					defaultXAxis = newAxis;
				} 
				else 
				{
                    plot.addAxis(newAxis);
					defaultYAxis = newAxis;
				} 
			}
            else
            {
                if (axisType == AxisType.X)
                    defaultXAxis = null;
                else
                    defaultYAxis = null;
            }
			// Reapplying the stored appearance settings to the new axis and then writing the
			// cached start and end values back through the properties restores the range the old
			// axis had, as far as the new axis accepts it.
			setAxisProperties();
			initializePlot(true);
		}

		public void updatePlot(bool invalidateAll) 
		{
			// Before the window handle exists no update is attempted at all; OnHandleCreated
			// repeats the update once the handle is there.
			if (base.IsHandleCreated)
			{
                // While the helper is in a delayed-update state no graphics object is created and
                // null is passed, so the helper gets no surface to draw on; otherwise a temporary
                // graphics object is made and disposed right after the update.
                HybridGraphics g = helper.isUpdating() ? null : new HybridGraphics(CreateGraphics(), graphicsType, true);

			    helper.updatePlot(g, invalidateAll, getPlotRect());

                if (g != null)
					g.Dispose();
			}
		}

		public void updatePlot()
		{
			updatePlot(false);
		}

        /// <summary>
        /// Notifies this Plot and its assoc plot parts and axes that the plot
        /// is entering a delayed update state (update done via EndUpdate).
        /// In that state, no rendering will be done, but all properties 
        /// (eg size) will be updated.
        /// </summary>
        public void beginUpdate() {
            this.helper.beginUpdate();
        }

        /// <summary>
        /// Notifies this Plot and its assoc plot parts and axes that the plot
        /// is leaving a delayed update state (update initated via BeginUpdate).
        /// </summary>
        public void endUpdate() {
            this.helper.endUpdate();
        }

        /// <summary>
        /// Scrolls the plot continuously in the horiz (xSpeed) and vert
        /// dimensions (ySpeed)
        /// </summary>
        public void continuousScroll(int xSpeed, int ySpeed)
        {
            this.helper.continuousScroll(xSpeed, ySpeed);
        }

        protected void positionScaleScrollers()
        {
            int hScrollBarHeight = SystemInformation.HorizontalScrollBarHeight;
            int vScrollBarWidth = SystemInformation.VerticalScrollBarWidth;

            ScaleScroller xScroller = helper.HorizontalScroller;
            ScaleScroller yScroller = helper.VerticalScroller;

            Rectangle cRect = base.ClientRectangle;

            if (xScroller != null)
            {
                if (yScroller != null)
                {
                    // With both bars, each one stops short of the other by the other's thickness,
                    // leaving the bottom-right square free for the size grip.
                    xScroller.SetBounds(0, cRect.Height
                        - hScrollBarHeight, cRect.Width
                        - vScrollBarWidth, hScrollBarHeight);

                    yScroller.SetBounds(cRect.Width
                        - vScrollBarWidth, 0,
                        vScrollBarWidth,
                        cRect.Height - hScrollBarHeight);
                }
                else
                {
                    xScroller.SetBounds(0, cRect.Height
                        - hScrollBarHeight, cRect.Width, hScrollBarHeight);
                }
            }
            else
            {
                if (yScroller != null)
                {
                    yScroller.SetBounds(
                        cRect.Width - vScrollBarWidth, 0,
                        vScrollBarWidth, cRect.Height);
                }
            }
        }

        #endregion
        #region ### Public methods for "automatic drawing option" of the user mode state machine
        /// <summary>
        /// AutoscaleAll: Toggles autoscaling of both axes of the plot. If both axes are
        /// autoscaled, autoscaling is turned off; otherwise it is turned on for both axes
        /// and the plot is updated.
        /// </summary>
        public void autoscaleAll() {
            // When both axes are already autoscaled this turns both off without a redraw;
            // otherwise both are turned on and the plot is updated.
            if (helper.getAutoscaleX() && helper.getAutoscaleY()) {
                helper.setAutoscaleX(false);
                helper.setAutoscaleY(false);
            } 
            else {
                helper.setAutoscaleX(true);
                helper.setAutoscaleY(true);
                updatePlot();
            }
        }

        /// <summary>
        /// AutoscaleX: Toggles autoscaling of the x-axis of the plot. If both axes are
        /// autoscaled, only the x-axis remains autoscaled.
        /// </summary>
        public void autoscaleX() {
            // From the state where both axes autoscale, the toggle leaves x on and turns y off
            // instead of flipping x.
            if (helper.getAutoscaleX() && helper.getAutoscaleY()) {
                helper.setAutoscaleX(true);
                helper.setAutoscaleY(false);
            }
            else {
                helper.setAutoscaleX(!helper.getAutoscaleX());
            }
            updatePlot();
        }

        /// <summary>
        /// AutoscaleY: Toggles autoscaling of the y-axis of the plot. If both axes are
        /// autoscaled, only the y-axis remains autoscaled.
        /// </summary>
        public void autoscaleY() {
            // From the state where both axes autoscale, the toggle leaves y on and turns x off
            // instead of flipping y.
            if (helper.getAutoscaleX() && helper.getAutoscaleY()) {
                helper.setAutoscaleX(false);
                helper.setAutoscaleY(true);
            }
            else {
                helper.setAutoscaleY(!helper.getAutoscaleY());
            }
            updatePlot();
        }

        /// <summary>
        /// <p>redraw(): This method might be called to force a complete re-drawing of the plot
        /// control contents.</p>
        /// </summary>
        //##	redraw

        public void redraw()
        {
            updatePlot(true);
        }
        #endregion

        #region ### Event overrides ###
        //***************************************************************
        // overriden methods
        //***************************************************************
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
        }
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            positionScaleScrollers();
            updatePlot();
        }

        /// <summary>
        /// Exceptions from the periodic redraw are passed to the exception manager instead of
        /// escaping the timer tick.
        /// </summary>
        private void updateTimer_timer(object Sender, EventArgs e) {
            try {
                updatePlot();
            }
            catch (Exception ex) {
                ExceptionManager.UnexpectedException(ex);
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            updatePlot();
        }

        #region Dragging gestures and events
        protected override void OnGiveFeedback(GiveFeedbackEventArgs e)
        {
            base.OnGiveFeedback (e);
        }
#endregion
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            System.Drawing.Point loc = new System.Drawing.Point(e.X, e.Y);
            // The wheel event already carries client coordinates, so they are handed on as they
            // are.

            this.helper.OnMouseWheel(new MouseEventArgs(e.Button, e.Clicks, loc.X, loc.Y, e.Delta), ModifierKeys); 
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            helper.OnMouseMove(e, ModifierKeys);
            // The cursor is asked for after the helper has handled the event, so it reflects the
            // mode state the event just produced.
            Cursor = helper.getCursor(e.X, e.Y);
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Taking focus on mouse down lets the control receive keyboard and focus events while
            // the user interacts with it.
            Focus();

            helper.OnMouseDown(e, ModifierKeys);
            Cursor = helper.getCursor(e.X, e.Y);
        }


        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            helper.OnMouseUp(e, ModifierKeys);
            Cursor = helper.getCursor(e.X, e.Y);
        }

        protected override void OnMouseLeave(System.EventArgs e) {
            base.OnMouseLeave(e);
            helper.OnMouseLeave();
        }

        protected override void OnMouseEnter(System.EventArgs e) {
            base.OnMouseEnter(e);
            helper.OnMouseEnter();
        }

        protected override void OnKeyDown(KeyEventArgs ke)
        {
            base.OnKeyDown(ke);
        }

        protected override void OnKeyUp(KeyEventArgs ke)
        {
            base.OnKeyUp(ke);
        }

        protected override void OnKeyPress(KeyPressEventArgs kpe)
        {
            base.OnKeyPress(kpe);
        }

        // Keyboard access events

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e); 
            helper.OnLostFocus();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            helper.OnGotFocus();
        }

        protected override void WndProc(ref Message m)
        {
          // Both branches pass the message on unchanged, so paint messages get no special handling
          // here.
          if (m.Msg == (int)GaltaVan.WinInterop.User.WM.PAINT) {
            base.WndProc(ref m);
            return;
          } else {
            base.WndProc(ref m);
            return;
          }
        }
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
        }

        #endregion
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            using (HybridGraphics g = new HybridGraphics(e.Graphics, this.graphicsType)) {
              helper.draw(g, new RectangleF(e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle.Width, e.ClipRectangle.Height));
            }
            // The corner where both scroll bars meet is covered by neither bar, so it is filled
            // here, either with a size grip or a plain control-coloured square.
            if ((this.VerticalScroller != null) && (this.HorizontalScroller != null)) {
              System.Drawing.Rectangle cRect = this.ClientRectangle;
              int hScrollBarHeight = SystemInformation.HorizontalScrollBarHeight;
              int vScrollBarWidth = SystemInformation.VerticalScrollBarWidth;

              if (DrawSizeGrip) {
                // A size grip is only drawn while both scroll bars exist, as the outer check
                // already requires.
                if (this.VerticalScroller != null && this.HorizontalScroller != null) {
                  ControlPaint.DrawSizeGrip(e.Graphics, SystemColors.Control, cRect.Width - vScrollBarWidth, cRect.Height - hScrollBarHeight, vScrollBarWidth, hScrollBarHeight);
                  return;
                }
              }
              else {
                e.Graphics.FillRectangle(SystemBrushes.Control, cRect.Width - vScrollBarWidth, cRect.Height - hScrollBarHeight, vScrollBarWidth, hScrollBarHeight);
              }

            }
        }

		#region IDisplayStateListener Members

		/// <summary>
		/// The redraw timer runs only while the control is shown; hiding stops it and marks the
		/// helper inactive.
		/// </summary>
		void IDisplayStateListener.OnShow() {
            helper.Active = true;

			updatePlot(true);

			this.updateTimer.Enabled = true;
		}

		void IDisplayStateListener.OnHide() {
			this.updateTimer.Enabled = false;
            helper.Active = false;
		}

		#endregion

		protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                // The context menu is detached before being disposed so the control no longer
                // refers to a disposed menu.
                ContextMenu oldMenu = this.ContextMenu;
                this.ContextMenu = null;

                if (oldMenu != null)
                    oldMenu.Dispose();

				// The timer is stopped before the plot is disposed, so no tick can try to update a
				// disposed plot.
				this.updateTimer.Enabled = false;
                helper.Active = false;
				plot.Dispose();

				if (components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

		[System.ComponentModel.Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override string Text {
			get {
				return base.Text;
			}
			set {
				base.Text = value;
			}
		}
	}
}
