/*
 * Hosts a two-axis plot in a Windows Forms control, built from a PlotControl canvas that holds
 * elements, overlays and axis objects, and a PlotController that renders it and handles input,
 * zoom, tools and scrollers. Most public members simply forward to one of these two. Appearance
 * and range settings are cached in fields and pushed onto whichever axes exist, so that when
 * SetAxisType replaces an axis it can re-apply all of them. Mouse, focus and paint events flow
 * from the control into the controller, and the controller reaches back through a private
 * PlotScreenInterface for invalidation, scrolling and graphics, each of which does nothing or
 * returns null until the window handle exists. Controller and canvas events are re-raised as this
 * control's events, and a 500 ms timer refreshes the plot between OnShow and OnHide.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Runtime.CompilerServices;

using GaltaVan.Diagnostics;
using GaltaVan.UI;

namespace Plots
{
    public class PlotControl2 : GaltaVan.UI.BorderedControl, GaltaVan.UI.IDisplayStateListener, 
        GaltaVan.UI.IUICommandListener 
    {
        /// <summary>
        /// The mode values run from 0 to 3, and ModeBoth equals ModeHorizontal plus ModeVertical (1
        /// + 2). ModeFull has the same value 3 as ModeBoth, so the two cannot be told apart at run
        /// time.
        /// </summary>
        public const int ModeNone = 0;
        public const int ModeHorizontal = 1;
        public const int ModeVertical = 2;
        public const int ModeBoth = 3;
        public const int ModeFull = 3;
        /// <summary>
        /// The zoom constants use the same bit layout, so ZoomBoth equals ZoomX | ZoomY, which is 1
        /// | 2 = 3.
        /// </summary>
        public const int ZoomNone = 0;
        public const int ZoomX = 1;
        public const int ZoomY = 2;
        public const int ZoomBoth = 3;

        /// <summary>
        /// Created once per process at 12 points in the system message-box font family. Every
        /// instance starts with this same Font object, not a copy of it.
        /// </summary>
        private static readonly Font DefaultTickFont = new Font(SystemFonts.MessageBoxFont.Name, 12, 
                                                  System.Drawing.GraphicsUnit.Point);

        /// <summary>
        /// This is the same instance as the tick font. Until LabelFont is set, tick and label fonts
        /// are one object, and HasCustomTickFont and HasCustomLabelFont compare against that one
        /// font.
        /// </summary>
        private static readonly Font DefaultLabelFont = DefaultTickFont;

        #region Log

        /// <summary>
        /// In the code shown it is used only for the constructor's log scope.
        /// </summary>
        private static readonly GaltaVan.Diagnostics.ILogger Log =
            GaltaVan.Diagnostics.LoggerManager.GetLogger("GaltaVan.UI.Plots.PlotControl");

        #endregion

        /// <summary>
        /// These fields cache appearance and range settings separately from the axis objects. Each
        /// property setter applies the value to any existing axis and then stores it here, and
        /// ApplyAxisStyle and ApplyStyleAndRanges copy the stored values onto axes that SetAxisType
        /// creates later.
        /// </summary>
        private bool showSizeGrip;
	/// <summary>
	/// These are range caches. While an axis exists, the XStart, XEnd, YStart and YEnd setters
	/// overwrite them with the range the axis actually holds after the change, which may differ
	/// from the value that was assigned.
	/// </summary>
	private double xEnd;
	private double yEnd;
	private double xStart;
	private double yStart;
	private bool snapToGrid;
	private int labelRotation;
	private bool showTicks;
	private bool showGrid;
	private bool showFrame;

	private Color xAxisColor;
	private Color yAxisColor;
	private bool xGridVisible;
	private bool yGridVisible;
	private Color xTitleColor;
	private Color titleColor;
        private Color yTitleColor;
        private Color plotAreaColor;
        private Font tickFont;
        private Font labelFont;

	/// <summary>
	/// Passed to every DrawContext created in this file: in OnPaint, in Redraw and in the screen
	/// interface's graphics methods.
	/// </summary>
	private PlotCore.RenderSettings renderSettings;

        #region Event listeners
        /// <summary>
        /// All four events use custom accessors over private delegate fields, so subscribing and
        /// unsubscribing never needs a lock.
        /// </summary>
        [Description("Invoked when a plot part has been removed from plot."), Category("Action")]
        public event PlotPartEventHandler PartRemoved
        {
            add
            {
                // Adding without a lock: read the current list, combine it with the new handler,
                // then publish with CompareExchange only if the field still holds the list that
                // was read. If another thread changed the field in the meantime, CompareExchange
                // returns the newer list and the loop retries from it, so concurrent subscriptions
                // are not lost. Combining with a null field yields just the new handler.
                PlotPartEventHandler current = this.partRemoved;
                PlotPartEventHandler previous;
                do
                {
                    previous = current;
                    System.Delegate combined = 
                        System.Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.
                        CompareExchange<PlotPartEventHandler>(ref this.partRemoved, (PlotPartEventHandler)combined, previous);
                }
                while ((object)current != (object)previous);
            }

            remove
            {
                // Removal uses the same retry loop. Delegate.Remove returns the list unchanged
                // when the handler is not in it, so removing an unknown handler changes nothing,
                // and removing the last handler leaves the field null.
                PlotPartEventHandler current = this.partRemoved;
                PlotPartEventHandler previous;

                do
                {
                    previous = current;
                    System.Delegate combined = System.Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.
                        CompareExchange<PlotPartEventHandler>(ref this.partRemoved, (PlotPartEventHandler)combined, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Uses the same compare-and-swap subscription loop as PartRemoved and is raised when the
        /// controller reports a view change.
        /// </summary>
        [Category("Action")]
        public event System.EventHandler ViewChanged
        {
            add
            {
                System.EventHandler current = this.viewChanged;
                System.EventHandler previous;
                do
                {
                    previous = current;
                    System.Delegate combined = 
                        System.Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.
                        CompareExchange<System.EventHandler>(ref this.viewChanged, (System.EventHandler)combined, previous);
                }
                while ((object)current != (object)previous);
            }

            remove
            {
                System.EventHandler current = this.viewChanged;
                System.EventHandler previous;

                do
                {
                    previous = current;
                    System.Delegate combined = System.Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.
                        CompareExchange<System.EventHandler>(ref this.viewChanged, (System.EventHandler)combined, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Same accessor pattern; the controller's PlotViewEventArgs reach subscribers unchanged.
        /// </summary>
        [Category("Action")]
        public event PlotViewEventHandler ItemSelected
        {
            add
            {
                PlotViewEventHandler current = this.itemSelected;
                PlotViewEventHandler previous;
                do
                {
                    previous = current;
                    System.Delegate combined = 
                        System.Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.
                        CompareExchange<PlotViewEventHandler>(ref this.itemSelected, (PlotViewEventHandler)combined, previous);
                }
                while ((object)current != (object)previous);
            }

            remove
            {
                PlotViewEventHandler current = this.itemSelected;
                PlotViewEventHandler previous;

                do
                {
                    previous = current;
                    System.Delegate combined = System.Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.
                        CompareExchange<PlotViewEventHandler>(ref this.itemSelected, (PlotViewEventHandler)combined, previous);
                }
                while ((object)current != (object)previous);
            }
        }
        /// <summary>
        /// Same accessor pattern; re-raised from the controller's Refreshed event.
        /// </summary>
        [Category("Action")]
        public event System.EventHandler Refreshed
        {
            add
            {
                System.EventHandler current = this.refreshed;
                System.EventHandler previous;
                do
                {
                    previous = current;
                    System.Delegate combined = 
                        System.Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.
                        CompareExchange<System.EventHandler>(ref this.refreshed, (System.EventHandler)combined, previous);
                }
                while ((object)current != (object)previous);
            }

            remove
            {
                System.EventHandler current = this.refreshed;
                System.EventHandler previous;

                do
                {
                    previous = current;
                    System.Delegate combined = System.Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.
                        CompareExchange<System.EventHandler>(ref this.refreshed, (System.EventHandler)combined, previous);
                }
                while ((object)current != (object)previous);
            }

        }
        /// <summary>
        /// Invokes the PartRemoved subscribers with this control as sender; if there are none,
        /// nothing happens.
        /// </summary>
        protected void RaisePartRemoved(ItemEventArgs e)
        {
            if (this.partRemoved != null)
            {
                partRemoved(this, e);
            }
        }
        /// <summary>
        /// Wired to the canvas ItemsChanged event in the constructor, so every item change the
        /// canvas reports is published as PartRemoved.
        /// </summary>
        private void OnCanvasItemsChanged(object sender, ItemEventArgs e)
        {
            this.RaisePartRemoved(e);
        }

        protected void RaiseViewChanged(System.EventArgs e)
        {
            if (this.viewChanged != null)
            {
                viewChanged(this, e);
            }
        }
        /// <summary>
        /// These controller handlers replace the sender, so subscribers see this control as the
        /// source, not the controller.
        /// </summary>
        private void OnControllerViewChanged(object sender, System.EventArgs e)
        {
            this.RaiseViewChanged(e);
        }

        protected void RaiseItemSelected(PlotViewEventArgs e)
        {
            if (this.itemSelected != null)
            {
                itemSelected(this, e);
            }
        }
        private void OnControllerItemSelected(object sender, PlotViewEventArgs e)
        {
            this.RaiseItemSelected(e);
        }

        protected void RaiseRefreshed(System.EventArgs e)
        {
            if (this.refreshed != null)
            {
                refreshed(this, e);
            }
        }
        private void OnControllerRefreshed(object sender, System.EventArgs e)
        {
            this.RaiseRefreshed(e);
        }
        #endregion

        /// <summary>
        /// Backing delegates for the custom event accessors. They are written only through
        /// CompareExchange in the add and remove accessors.
        /// </summary>
        private PlotPartEventHandler partRemoved;
        private System.EventHandler viewChanged;
        private PlotViewEventHandler itemSelected;
        private System.EventHandler refreshed;
        /// <summary>
        /// Created in the constructor before Controller, which receives it and uses it to
        /// invalidate, scroll and obtain graphics for this control.
        /// </summary>
        private PlotControl2.PlotScreenInterface screenInterface;
        /// <summary>
        /// Canvas holds the elements, overlays and axis objects added through this control.
        /// Controller is built over it and does the rendering and the input handling.
        /// </summary>
        protected PlotControl Canvas;
        protected PlotController Controller;
        /// <summary>
        /// Holds the drag mode (region, range, pan or none) that a mouse drag starts.
        /// SelectionMode, SelectionModeActive and the InteractionMode setter all write this same
        /// mode, so whichever was set last wins.
        /// </summary>
        private PlotControl2.DragStarter dragStarter;
        /// <summary>
        /// Declared with new as a field, so it hides the inherited DefaultSize only for code that
        /// sees this type. The constructor sets it to 96 by 96.
        /// </summary>
        protected new System.Drawing.Point DefaultSize;
        /// <summary>
        /// PrimaryAxis holds the horizontal axis and SecondaryAxis the vertical one, as SetAxisType
        /// assigns them. Either may be null, and every Apply method skips a null axis.
        /// </summary>
        protected ScalarAxisBase PrimaryAxis;
        protected ScalarAxisBase SecondaryAxis;
        protected AxisOrientation AxisSlotDefault;
        protected bool AutoLayout;
        protected System.Windows.Forms.MenuItem ZoomInMenuItem;
        protected System.Windows.Forms.MenuItem ZoomOutMenuItem;
        protected System.Windows.Forms.MenuItem ResetMenuItem;
        /// <summary>
        /// Ticks every 500 ms to refresh the plot. It is enabled only while the plot is shown, from
        /// OnShow to OnHide.
        /// </summary>
        protected System.Windows.Forms.Timer RefreshTimer;
        private System.ComponentModel.Container components;

        /// <summary>
        /// Matters only when both scrollers exist. OnPaint then draws either a size grip or a plain
        /// filled square in the bottom-right corner they leave free.
        /// </summary>
        [Description("Draws a size grip in the lower right corner if the plot has two scrollbars"), Category("Appearance"), DefaultValue(false)]
        public bool ShowSizeGrip
        {
            get
            {
                return this.showSizeGrip;
            }

            set
            {
                this.showSizeGrip = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Has no local field; the value lives on the controller.
        /// </summary>
        [Category("Appearance"), DefaultValue(false), Description("Indicates whether indices should be shown by the datareader.")]
        public bool ShowIndices
        {
            get
            {
                return Controller.ShowIndices;
            }

            set
            {
                Controller.ShowIndices = value;
            }
        }

        /// <summary>
        /// Field defaults are assigned before the setup scope because the PrimaryScale and
        /// SecondaryScale assignments below go through SetAxisType. That can create axes and copy
        /// these cached fields onto them through ApplyStyleAndRanges.
        /// </summary>
        public PlotControl2()
        {
            this.xEnd = 1;
            this.yEnd = 1;
            this.xStart = -1;
            this.yStart = -1;
            this.labelRotation = 45;
            this.showTicks = true;
            this.showGrid = true;
            this.showFrame = true;
            this.xAxisColor = Color.White;
            this.yAxisColor = Color.White;
            this.xTitleColor = Color.Green;
            this.titleColor = Color.White;
            this.yTitleColor = Color.Green;
            this.plotAreaColor = Color.White;
            this.tickFont = DefaultTickFont;
            this.labelFont = DefaultLabelFont;
            this.DefaultSize = new System.Drawing.Point(96, 96);
            this.AxisSlotDefault = AxisOrientation.Default;
            this.AutoLayout = true;
            using (GaltaVan.Diagnostics.Logger.ActiveLogScope scope = GaltaVan.Diagnostics.Logger.LogScope(PlotControl2.Log, ".ctor"))
            {
                // Construction order matters. The controller takes both the screen interface and
                // the canvas, and the drag starter takes the controller, so each must exist before
                // the next one is built.
                screenInterface = new PlotScreenInterface(this);
                this.Canvas = new PlotControl();
                this.Controller = new PlotController(this.Canvas, this.screenInterface);
                this.dragStarter = new DragStarter(this.Controller, this);

                // Antialias and CanvasColor write straight into Canvas, so they can only run once
                // it exists.
                this.Antialias = true;
                this.CanvasColor = Color.White;
                // Each assignment goes through SetAxisType. It does nothing when the scale cast to
                // int equals GetAxisType's code for the current axis (0 while none exists);
                // otherwise it replaces the axis and re-applies the cached style and ranges.
                this.PrimaryScale = AxisScale3.Linear;
                this.SecondaryScale = AxisScale3.Linear;

                // With Opaque and UserPaint set, Windows Forms does not erase the background
                // itself, so every pixel comes from OnPaint and the controller. ResizeRedraw
                // repaints the whole control whenever it is resized.
                base.TabStop = true;
                base.SetStyle(System.Windows.Forms.ControlStyles.ResizeRedraw, true);
                base.SetStyle(System.Windows.Forms.ControlStyles.Opaque, true);
                base.SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);
                this.DoubleBuffered = true;
                // The control starts with the region drag mode selected on the drag starter.
                this.SelectionModeActive = true;

                // The timer is created disabled; only OnShow enables it.
                this.RefreshTimer = new System.Windows.Forms.Timer();
                this.RefreshTimer.Interval = 500;
                this.RefreshTimer.Tick += new System.EventHandler(this.OnRefreshTimerTick);

                // When the colour changes, OnBackColorChanged copies it to the canvas background,
                // which is why Canvas has to exist before this line.
                this.BackColor = Color.Black;

                // Subscribed last, once every object is built. These handlers re-raise the events
                // with this control as sender.
                this.Canvas.ItemsChanged += OnCanvasItemsChanged;
                this.Controller.ViewChanged += OnControllerViewChanged;
                this.Controller.ItemSelected += OnControllerItemSelected;
                this.Controller.Refreshed += OnControllerRefreshed;
            }
        }

        #region IUICommandListener Members

        /// <summary>
        /// Command handling and command state updates are left entirely to the controller, and its
        /// boolean result is returned as is.
        /// </summary>
        public bool ProcessCommand(UICommand command, GaltaVan.UI.CommandState state)
        {
            return this.Controller.ProcessCommand(command, state);
        }

        public bool UpdateCommand(UICommand command, GaltaVan.UI.CommandUpdater updater)
        {
            return this.Controller.UpdateCommand(command, updater);
        }
 
        #endregion

        #region Coordinates

        /// <summary>
        /// Like XStart, YStart and YEnd, this uses a cached field only while the matching axis is
        /// missing.
        /// </summary>
        [Description("Ending x-value (right side of axis)"), Category("Appearance"), DefaultValue(1d)]
        public double XEnd
        {
            // While a primary axis exists, its range is authoritative and the field is ignored.
            get
            {
                ScalarAxisBase axis = this.GetPrimaryAxis();
                if (axis != null)
                {
                    return axis.RangeValue.GetEnd();
                }
                else
                {
                    return this.xEnd;
                }
            }
            set 
            {
                // Keeps the current start and replaces only the end; for example, a range of (-1,
                // 1) and a value of 5 give AxisRange(-1, 5). The field then takes the end the axis
                // reports, and only this path invalidates. Without an axis, the value waits in
                // xEnd until ApplyStyleAndRanges pushes it onto a new axis.
                ScalarAxisBase axis = this.GetPrimaryAxis();
                if (axis != null)
                {
                    PlotCore.AxisRange range = axis.RangeValue;
                    axis.SetRangeNoFixup(new PlotCore.AxisRange(range.GetStart(), value));
                    this.xEnd = axis.RangeValue.GetEnd();
                    this.Invalidate();
                }
                else
                {
                    this.xEnd = value;
                }
            }
        }

        /// <summary>
        /// Same pattern as XEnd, but against the vertical SecondaryAxis.
        /// </summary>
        [Category("Appearance"), DefaultValue(1d), Description("Ending y-value (top of axis)")]
        public double YEnd
        {
            get
            {
                ScalarAxisBase axis = this.GetSecondaryAxis();
                if (axis != null)
                {
                    return axis.RangeValue.GetEnd();
                }
                else
                {
                    return this.yEnd;
                }
            }
            set
            {
                ScalarAxisBase axis = this.GetSecondaryAxis();
                if (axis != null)
                {
                    PlotCore.AxisRange range = axis.RangeValue;
                    axis.SetRangeNoFixup(new PlotCore.AxisRange(range.GetStart(), value));
                    this.yEnd = axis.RangeValue.GetEnd();
                    this.Invalidate();
                }
                else
                {
                    this.yEnd = value;
                }
            }
        }

        /// <summary>
        /// Mirrors XEnd: it replaces the start and keeps the axis's current end.
        /// </summary>
        [Description("Starting x-value (left side of axis)"), Category("Appearance"), DefaultValue(-1d)]
        public double XStart
        {
            get
            {
                ScalarAxisBase axis = this.GetPrimaryAxis();
                if (axis != null)
                {
                    return axis.RangeValue.GetStart();
                }
                else
                {
                    return this.xStart;
                }
            }

            set
            {
                ScalarAxisBase axis = this.GetPrimaryAxis();
                if (axis != null)
                {
                    PlotCore.AxisRange range = axis.RangeValue;
                    axis.SetRangeNoFixup(new PlotCore.AxisRange(value, range.GetEnd()));
                    this.xStart = axis.RangeValue.GetStart();
                    this.Invalidate();
                }
                else
                {
                    this.xStart = value;
                }
            }
        }

        /// <summary>
        /// Mirrors YEnd on the vertical axis, replacing the start and keeping the end.
        /// </summary>
        [Description("Starting y-value (bottom of axis)"), Category("Appearance"), DefaultValue(-1d)]
        public double YStart
        {
            get
            {
                ScalarAxisBase axis = this.GetSecondaryAxis();
                if (axis != null)
                {
                    return axis.RangeValue.GetStart();
                }
                else
                {
                    return this.yStart;
                }
            }
            set
            {
                ScalarAxisBase axis = this.GetSecondaryAxis();
                if (axis != null)
                {
                    PlotCore.AxisRange range = axis.RangeValue;
                    axis.SetRangeNoFixup(new PlotCore.AxisRange(value, range.GetEnd()));
                    this.yStart = axis.RangeValue.GetStart();
                    this.Invalidate();
                }
                else
                {
                    this.yStart = value;
                }
            }
        }
        #endregion
 
        #region Mode Switching

        /// <summary>
        /// Visibility depends on whether the controller currently exposes a horizontal scroller;
        /// there is no local field.
        /// </summary>
        [Category("Appearance"), DefaultValue(false)]
        public bool HorizontalScrollBarVisible
        {
            get
            {
                return (this.Controller.HorizontalScroller != null);
            }
            set
            {
                // Assigning the current value does nothing. To show the scroller, the controller
                // is enabled first so that HorizontalScroller can then be added as a child; to
                // hide it, the child is removed while the controller still exposes it and only
                // then disabled. Both paths re-lay out the scrollers and redraw, because
                // GetPlotBounds shrinks for each scroller present.
                if (value != this.HorizontalScrollBarVisible)
                {
                    if (value)
                    {
                        this.Controller.HorizontalScrollerEnabled = true;
                        this.Controls.Add(this.Controller.HorizontalScroller);
                    }
                    else
                    {
                        this.Controls.Remove(this.Controller.HorizontalScroller);
                        this.Controller.HorizontalScrollerEnabled = false;
                    }
                    this.LayoutScrollBars();
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// This mode tracker is what the InteractionMode getter reads.
        /// </summary>
        public GaltaVan.UI.ModeTracker Modes
        {
            get
            {
                return this.Controller.GetModeTracker();
            }
        }

        /// <summary>
        /// These item queries and removals go directly to the controller; none of them redraws
        /// here.
        /// </summary>
        public InteractionBase[] GetItemsFor(InteractionBase item)
        {
            return this.Controller.GetItemsFor(item);
        }

        public InteractionBase[] GetItemsAt(InteractionBase[] items)
        {
            return this.Controller.GetItemsAt(items);
        }

        public void SetItemVisible(InteractionBase item, bool visible)
        {
            this.Controller.SetItemVisible(item, visible);
        }

        public void RemoveItems(InteractionBase[] items)
        {
            this.Controller.RemoveItems(items);
        }

        public void RemoveItem(InteractionBase item)
        {
            this.Controller.RemoveItem(item);
        }

        public bool ContainsItem(InteractionBase item)
        {
            return this.Controller.ContainsItem(item);
        }
        #endregion

        #region Mode

        /// <summary>
        /// The getter compares the tracker's current mode by reference against the controller's
        /// region, range and pan modes, in that order; anything else, including no mode, reads as
        /// None. The setter does not touch the tracker: it sets the drag starter's mode, and None
        /// or any unlisted value clears it.
        /// </summary>
        public InteractionMode InteractionMode
        {
            get
            {
                if(this.Controller.GetModeTracker().getCurrentMode() == this.Controller.RegionMode)
                {
                    return InteractionMode.Region;
                }
                else if(this.Controller.GetModeTracker().getCurrentMode() == this.Controller.RangeMode)
                {
                    return InteractionMode.Range;
                }
                else if(this.Controller.GetModeTracker().getCurrentMode() == this.Controller.PanMode)
                {
                    return InteractionMode.Pan;
                }
                else
                {
                    return InteractionMode.None;
                }
            }
            set
            {
                InteractionMode mode = value; 
                switch (mode)
                {
                case InteractionMode.Range:
                    {
                        this.dragStarter.SetMode(this.Controller.RangeMode);
                        break;
                    }
                case InteractionMode.Region:
                    {
                        this.dragStarter.SetMode(this.Controller.RegionMode);
                        break;
                    }
                case InteractionMode.Pan:
                    {
                        this.dragStarter.SetMode(this.Controller.PanMode);
                        break;
                    }
                default:
                    {
                        this.dragStarter.ClearMode();
                        break;
                    }
                }

            }
        }

        #endregion

        #region Scroll bars

        public ScrollerControl HorizontalScrollBar
        {
            get
            {
                return this.Controller.HorizontalScroller;
            }
        }

        /// <summary>
        /// Uses the same show and hide sequence as HorizontalScrollBarVisible, applied to the
        /// vertical scroller.
        /// </summary>
        [Category("Appearance"), DefaultValue(false)]
        public bool VerticalScrollBarVisible
        {
            get
            {
                return (this.Controller.VerticalScroller != null);
            }
            set
            {
                if (value != this.VerticalScrollBarVisible)
                {
                    if (value == true)
                    {
                        this.Controller.VerticalScrollerEnabled = true;
                        this.Controls.Add(this.Controller.VerticalScroller);
                    }
                    else
                    {
                        this.Controls.Remove(this.Controller.VerticalScroller);
                        this.Controller.VerticalScrollerEnabled = false;
                    }
                    this.LayoutScrollBars();
                    this.Refresh();
                }
            }
        }

       public ScrollerControl VerticalScrollBar
        {
            get
            {
                return this.Controller.VerticalScroller;
            }
        }
        #endregion
 
        #region Selection

        /// <summary>
        /// Reads On only while the drag starter's mode is exactly the controller's range mode.
        /// Setting any value other than Off selects range mode; Off clears the mode to null, which
        /// also turns SelectionModeActive off. It is hidden from designer serialization.
        /// </summary>
        [DefaultValue(SelectionMode.Off), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), Category("Behavior")]
        public SelectionMode SelectionMode
        {
            get
            {
                System.Object mode = this.dragStarter.GetMode();
                if (mode != this.Controller.RangeMode)
                {
                    return SelectionMode.Off;
                }
                else
                {
                    return SelectionMode.On;
                }
            }
            set
            {
                if (value != SelectionMode.Off)
                {
                    this.dragStarter.SetMode(this.Controller.RangeMode);
                }
                else
                {
                    this.dragStarter.SetMode(null);
                }
            }
        }
        #endregion

        #region Snapping

	[DefaultValue(false), Category("Behavior")]
	public bool SnapToGrid
	{
		get
		{
			return this.snapToGrid;
		}
		set
		{
			this.snapToGrid = value;
		}
	}

        /// <summary>
        /// Reads and writes the region mode's fill colour, so the value is held by the controller's
        /// region mode, not by this control.
        /// </summary>
        [Category("Appearance")]
        public Color PlotBackColor
        {
            get
            {
                return this.Controller.RegionMode.GetFillColor();
            }
            set
            {
                this.Controller.RegionMode.SetFillColor(value);
            }
        }

        /// <summary>
        /// Delegates to the region mode's fill area, like PlotBackColor.
        /// </summary>
        [Category("Behaviour")]
        public LayoutArea LineStyle
        {
            get
            {
                return this.Controller.RegionMode.GetFillArea();
            }
            set
            {
                this.Controller.RegionMode.SetFillArea(value);
            }
        }
        #endregion

        #region Axes
        
        /// <summary>
        /// True only while the drag starter's mode is the region mode; the constructor sets it to
        /// true. Setting false clears the mode to null whatever mode was active, so it also ends
        /// range or pan dragging.
        /// </summary>
        [DefaultValue(true), Category("Behavior"), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public bool SelectionModeActive
        {
            get
            {
                return (this.dragStarter.GetMode() == this.Controller.RegionMode);
            }
            set
            {
                if (value)
                {
                    this.dragStarter.SetMode(this.Controller.RegionMode);
                }
                else
                {
                    this.dragStarter.SetMode(null);
                }
            }
        }
        #endregion

        /// <summary>
        /// Backed by the canvas ShowGrid flag, so there is no separate field, and the constructor's
        /// assignment writes that flag.
        /// </summary>
        [Category("Appearance"), DefaultValue(true)]
        public bool Antialias
        {
            get
            {
                return this.Canvas.ShowGrid;
            }
            set
            {
                this.Canvas.ShowGrid = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Backed by the colour of the canvas grid pen. This setter does not invalidate, so the
        /// change appears at the next redraw.
        /// </summary>
        [Category("Appearance")]
        public Color CanvasColor
        {
            get
            {
                return this.Canvas.GridPen.Color;
            }
            set
            {
                this.Canvas.GridPen.Color = value;
            }
        }

        #region Ticks

        /// <summary>
        /// The rotation is passed to ApplyLabelRotation for both axes and cached for axes created
        /// later; no invalidation follows.
        /// </summary>
        [DefaultValue(45), Category("Appearance")]
        public int LabelRotation
        {
            get
            {
                return this.labelRotation;
            }
            set
            {
                this.ApplyLabelRotation(value, this.GetPrimaryAxis());
                this.ApplyLabelRotation(value, this.GetSecondaryAxis());
                this.labelRotation = value;
            }
        }

        public void ApplyLabelRotation(int rotation, ScalarAxisBase axis)
        {
        }

        /// <summary>
        /// ShowTicks and the display, colour and font properties below share one pattern: apply the
        /// value to both axes (either may be null), cache it, and usually invalidate so the change
        /// is drawn.
        /// </summary>
        [DefaultValue(true), Category("Appearance")]
        public bool ShowTicks
        {
            get
            {
                return this.showTicks;
            }
            set
            {
                this.ApplyTicks(value, this.GetPrimaryAxis());
                this.ApplyTicks(value, this.GetSecondaryAxis());
                this.showTicks = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Chooses the tick side by orientation: a horizontal axis uses TickSides[2] and every
        /// other orientation TickSides[0]. Ticks and their labels are switched together.
        /// </summary>
        public void ApplyTicks(bool show, ScalarAxisBase axis)
        {
            if (axis != null)
            {
                if (axis.Kind == AxisOrientation.Horizontal)
                {
                    axis.TickSides[2].ShowTicks = show;
                    axis.TickSides[2].ShowTickLabels = show;
                }
                else
                {
                    axis.TickSides[0].ShowTicks = show;
                    axis.TickSides[0].ShowTickLabels = show;
                }
            }
        }

        [DefaultValue(true), Category("Appearance")]
        public bool ShowGrid
        {
            get
            {
                return this.showGrid;
            }
            set
            {
                this.ApplyGrid(value, this.GetPrimaryAxis());
                this.ApplyGrid(value, this.GetSecondaryAxis());
                this.showGrid = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Uses the same side selection as ApplyTicks but switches only the grid on that side.
        /// </summary>
        public void ApplyGrid(bool show, ScalarAxisBase axis)
        {
            if (axis != null)
            {
                if (axis.Kind == AxisOrientation.Horizontal)
                {
                    axis.TickSides[2].ShowGrid = show;
                }
                else
                {
                    axis.TickSides[0].ShowGrid = show;
                }
            }
        }

        [Category("Appearance"), DefaultValue(true)]
        public bool ShowFrame
        {
            get
            {
                return this.showFrame;
            }
            set
            {
                this.ApplyFrame(value, this.GetPrimaryAxis());
                this.ApplyFrame(value, this.GetSecondaryAxis());
                this.showFrame = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Uses the same side selection; the frame is the axis line drawn on that side.
        /// </summary>
        public void ApplyFrame(bool show, ScalarAxisBase axis)
        {
            if (axis != null)
            {
                if (axis.Kind == AxisOrientation.Horizontal)
                {
                    axis.TickSides[2].ShowLine = show;
                }
                else
                {
                    axis.TickSides[0].ShowLine = show;
                }
            }
        }

        /// <summary>
        /// Although named for x, the colour is applied to the primary style of both axes, not only
        /// to the horizontal one.
        /// </summary>
        [Category("Appearance")]
        public Color XAxisColor
        {
            get
            {
                return this.xAxisColor;
            }
            set
            {
                this.ApplyXAxisColor(value, this.GetPrimaryAxis());
                this.ApplyXAxisColor(value, this.GetSecondaryAxis());
                this.xAxisColor = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Colours the axis line and the tick marks of the primary style together.
        /// </summary>
        public void ApplyXAxisColor(System.Drawing.Color color, ScalarAxisBase axis)
        {
            if (axis != null)
            {
                axis.PrimaryStyle.AxisLine.Color = color;
                axis.PrimaryStyle.TickLine.Color = color;
            }
        }

        /// <summary>
        /// Counterpart of XAxisColor that writes the secondary style of both axes.
        /// </summary>
        [Category("Appearance")]
        public Color YAxisColor
        {
            get
            {
                return this.yAxisColor;
            }
            set
            {
                this.ApplyYAxisColor(value, this.GetPrimaryAxis());
                this.ApplyYAxisColor(value, this.GetSecondaryAxis());
                this.yAxisColor = value;
                this.Invalidate();
            }
        }

        public void ApplyYAxisColor(System.Drawing.Color color, ScalarAxisBase axis)
        {
            if (axis != null)
            {
                axis.SecondaryStyle.AxisLine.Color = color;
                axis.SecondaryStyle.TickLine.Color = color;
            }
        }

        /// <summary>
        /// Separate from ShowGrid: this flag sets the primary style's GridVisible, while ShowGrid
        /// sets the per-side grid on TickSides. Their defaults also differ, false here and true
        /// there.
        /// </summary>
        [DefaultValue(false), Category("Appearance")]
        public bool XGridVisible
        {
            get
            {
                return this.xGridVisible;
            }
            set
            {
                this.ApplyXGrid(value, this.GetPrimaryAxis());
                this.ApplyXGrid(value, this.GetSecondaryAxis());
                this.xGridVisible = value;
                this.Invalidate();
            }
        }

        public void ApplyXGrid(bool visible, ScalarAxisBase axis)
        {
            if (axis != null)
            {
                axis.PrimaryStyle.GridVisible = visible;
            }
        }

        /// <summary>
        /// Sets GridVisible on the secondary style of both axes, as XGridVisible does for the
        /// primary style.
        /// </summary>
        [DefaultValue(false), Category("Appearance")]
        public bool YGridVisible
        {
            get
            {
                return this.yGridVisible;
            }
            set
            {
                this.ApplyYGrid(value, this.GetPrimaryAxis());
                this.ApplyYGrid(value, this.GetSecondaryAxis());
                this.yGridVisible = value;
                this.Invalidate();
            }
        }

        public void ApplyYGrid(bool visible, ScalarAxisBase axis)
        {
            if (axis != null)
            {
                axis.SecondaryStyle.GridVisible = visible;
            }
        }

        /// <summary>
        /// Sets the title colour of the primary style on both axes.
        /// </summary>
        [Category("Appearance")]
        public Color XTitleColor
        {
            get
            {
                return this.xTitleColor;
            }
            set
            {
                this.ApplyXTitleColor(value, this.GetPrimaryAxis());
                this.ApplyXTitleColor(value, this.GetSecondaryAxis());
                this.xTitleColor = value;
                this.Invalidate();
            }
        }

        public void ApplyXTitleColor(System.Drawing.Color color, ScalarAxisBase axis)
        {
            if (axis != null)
            {
                axis.PrimaryStyle.TitleStyle.Color = color;
            }
        }

        /// <summary>
        /// Applied to each axis's MajorStyleLine colour.
        /// </summary>
        [Category("Appearance")]
        public Color TitleColor
        {
            get
            {
                return this.titleColor;
            }
            set
            {
                this.ApplyTitleColor(value, this.GetPrimaryAxis());
                this.ApplyTitleColor(value, this.GetSecondaryAxis());
                this.titleColor = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Compares against white, the value the constructor assigns, so it returns true only after
        /// another colour is set. ResetTitleColor restores white through the property, so the axes
        /// are updated too.
        /// </summary>
        public bool HasCustomTitleColor()
        {
            return (this.titleColor != Color.White);
        }

        public void ResetTitleColor()
        {
            this.TitleColor = Color.White;
        }

        public void ApplyTitleColor(System.Drawing.Color color, ScalarAxisBase axis)
        {
            if (axis != null)
            {
                axis.MajorStyleLine.Color = color;
            }
        }
        #endregion

        /// <summary>
        /// Keeps the canvas background in step with BackColor, including the constructor's
        /// assignment of black.
        /// </summary>
        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            this.Canvas.SetBackground(this.BackColor);
        }

        /// <summary>
        /// Stored as the canvas foreground; there is no local field.
        /// </summary>
        [Category("Appearance")]
        public Color BorderColor
        {
            get
            { 
                return this.Canvas.GetForeground();
            }
            set
            {
                this.Canvas.SetForeground(value);
                this.Invalidate();
            }
        }

        /// <summary>
        /// The reference value is RGB 0, 0, 128, and ResetBorderColor writes that same value
        /// through the property, so right after a reset this returns false.
        /// </summary>
        public bool HasCustomBorderColor()
        {
            return (this.BorderColor != Color.FromArgb(0, 0, 128));
        }

        public void ResetBorderColor()
        {
            this.BorderColor = Color.FromArgb(0, 0, 128);
        }

        /// <summary>
        /// Sets each axis's LineColor; PlotAreaColor calls it for both axes.
        /// </summary>
        public void ApplyPlotAreaColor(Color color, ScalarAxisBase axis)
        {
		if (axis != null)
		{
			axis.LineColor = color;
		}
        }

        [Category("Appearance")]
        public Color PlotAreaColor
        {
            get
            {
                return this.plotAreaColor;
            }
            set
            {
                this.ApplyPlotAreaColor(value, this.GetPrimaryAxis());
                this.ApplyPlotAreaColor(value, this.GetSecondaryAxis());
                this.plotAreaColor = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// The tick font becomes both the axis default font and its start-label font.
        /// </summary>
        private void ApplyTickFont(GaltaVan.UI.FontDescr font, ScalarAxisBase axis)
        {
		if (axis != null)
		{
			axis.DefaultFont = font;
			axis.StartLabelFont = font;
		}
        }

        /// <summary>
        /// The change check compares references, because Font does not overload ==, so assigning a
        /// different but equal Font still re-applies it. HasCustomTickFont uses Equals, which
        /// compares font properties. Each new value is wrapped in one FontDescr shared by both
        /// axes, and no invalidation follows.
        /// </summary>
        public Font TickFont
        {
            get
            {
                return this.tickFont;
            }
            set
            {
                if (this.tickFont != value)
                {
                    this.tickFont = value;
                    GaltaVan.UI.FontDescr font = new GaltaVan.UI.FontDescr(this.tickFont);
                    this.ApplyTickFont(font, this.GetPrimaryAxis());
                    this.ApplyTickFont(font, this.GetSecondaryAxis());
                }
            }
        }

        public bool HasCustomTickFont()
        {
            return (!this.tickFont.Equals(PlotControl2.DefaultTickFont));
        }

        public void ResetTickFont()
        {
            this.TickFont = PlotControl2.DefaultTickFont;
        }

        /// <summary>
        /// The label font sets only the axis end-label font.
        /// </summary>
        private void ApplyLabelFont(GaltaVan.UI.FontDescr font, ScalarAxisBase axis)
        {
		if (axis != null)
		{
			axis.EndLabelFont = font;
		}
        }

        /// <summary>
        /// Unlike TickFont, null is rejected with an exception before the change check. Otherwise
        /// it uses the same reference check and one shared FontDescr.
        /// </summary>
        public Font LabelFont
        {
            get
            {
                return this.labelFont;
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("Cannot set a null font.");
                }
                if (this.labelFont != value)
                {
                    this.labelFont = value;
                    GaltaVan.UI.FontDescr font = new GaltaVan.UI.FontDescr(this.labelFont);
                    this.ApplyLabelFont(font, this.GetPrimaryAxis());
                    this.ApplyLabelFont(font, this.GetSecondaryAxis());
                }
            }
        }

        /// <summary>
        /// DefaultLabelFont is the same instance as DefaultTickFont, so both checks compare against
        /// one font.
        /// </summary>
        public bool HasCustomLabelFont()
        {
            return (!this.labelFont.Equals(PlotControl2.DefaultLabelFont));
        }

        public void ResetLabelFont()
        {
            this.LabelFont = PlotControl2.DefaultLabelFont;
        }

        #region Zoom
        /// <summary>
        /// Stored on the controller. The setter redraws only when the flag actually changes.
        /// </summary>
        [DefaultValue(true), Category("Behavior")]
        public bool ZoomXEnabled
        {
            get
            {
                return (this.Controller.IsZoomXEnabled());
            }
            set
            {
                if (this.Controller.IsZoomXEnabled() != value)
                {
                    this.Controller.SetZoomXEnabled(value);
                    this.Refresh();
                }
            }
        }

        public void UseTool(PlotTool tool)
        {
            this.Controller.UseTool(tool);
        }

        [DefaultValue(true), Category("Behavior")]
        public bool ZoomYEnabled
        {
            get
            {
                return (this.Controller.IsZoomYEnabled());
            }
            set
            {
                if (this.Controller.IsZoomYEnabled() != value)
                {
                    this.Controller.SetZoomYEnabled(value);
                    this.Refresh();
                }
            }
        }

        public PlotTool CurrentTool()
        {
            return (this.Controller.GetCurrentTool());
        }

        public PlotTool DefaultTool()
        {
            return this.Controller.GetDefaultTool();
        }

        public void SetDefaultTool(PlotTool tool)
        {
            this.Controller.SetDefaultTool(tool);
        }
        #endregion

        public void ResetTools()
        {
            this.Controller.ResetTools();
        }

        #region X/Y Axis
        /// <summary>
        /// Maps to the Horizontal orientation, whose axis SetAxisType stores in PrimaryAxis.
        /// PrimaryScale below maps to Vertical and so to SecondaryAxis. The getter casts
        /// GetAxisType's code, 0 to 3, directly to AxisScale3.
        /// </summary>
        [DefaultValue(AxisScale3.Linear), Category("Appearance")]
        public AxisScale3 SecondaryScale
        {
            get
            {
                return (AxisScale3)this.GetAxisType(AxisOrientation.Horizontal);
            }
            set
            {
                this.SetAxisType(AxisOrientation.Horizontal, (int)value);
            }
        }

        [Category("Appearance"), DefaultValue(AxisScale3.Linear)]
        public AxisScale3 PrimaryScale
        {
            get
            {
                return (AxisScale3)this.GetAxisType(AxisOrientation.Vertical);
            }
            set
            {
                this.SetAxisType(AxisOrientation.Vertical, (int)value);
            }
        }

        [Category("Appearance")]
        public Color YTitleColor
        {
            get
            {
                return this.yTitleColor;
            }
            set
            {
                this.ApplyYTitleColor(value, this.GetPrimaryAxis());
                this.ApplyYTitleColor(value, this.GetSecondaryAxis());
                this.yTitleColor = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Sets the title colour of the secondary style on a single axis.
        /// </summary>
        public void ApplyYTitleColor(System.Drawing.Color color, ScalarAxisBase axis)
        {
            if (axis != null)
            {
                axis.SecondaryStyle.TitleStyle.Color = color;
            }
        }
        #endregion

        /// <summary>
        /// Starts from the full client rectangle and removes one scrollbar thickness for each
        /// scroller the controller exposes. For example, a 400 by 300 client with both scrollers
        /// and 17-pixel system scrollbars gives 383 by 283 at the same origin. Redraw passes this
        /// rectangle to the controller as the drawing bounds.
        /// </summary>
        protected RectangleF GetPlotBounds()
        {
            Rectangle client = base.ClientRectangle;
            RectangleF bounds = 
                RectangleF.FromLTRB(client.X, client.Y, client.Right,
                                    client.Bottom);
            if (this.Controller.HorizontalScroller != null)
            {
                bounds.Height -= SystemInformation.HorizontalScrollBarHeight;
            }
            if (this.Controller.VerticalScroller != null)
            {
                bounds.Width -= SystemInformation.VerticalScrollBarWidth;
            }
            return bounds;
        }

        public PlotControl GetCanvas()
        {
            return this.Canvas;
        }

        /// <summary>
        /// Returns the drag starter, typed as ChartHost.
        /// </summary>
        public ChartHost GetModeController()
        {
            return this.dragStarter;
        }

        /// <summary>
        /// Every structural canvas change below ends with a full redraw through this method.
        /// </summary>
        protected void RequestRedraw(bool full)
        {
            this.Redraw(full);
        }

        public void ResetAxis(AxisOrientation orientation)
        {
            this.Controller.ResetAxis(orientation);
        }

        /// <summary>
        /// Resets the vertical axis first and then the horizontal one, each through the controller.
        /// </summary>
        public void ResetAxes()
        {
            this.ResetAxis(AxisOrientation.Vertical);
            this.ResetAxis(AxisOrientation.Horizontal);
        }

        /// <summary>
        /// The element, overlay and clear methods change the canvas and then force a full redraw,
        /// which Redraw skips until the handle exists.
        /// </summary>
        public void AddElement(PlotElement element)
        {
            this.Canvas.AddEntry(element);
            this.RequestRedraw(true);
        }

        public void RemoveElement(PlotElement element)
        {
            this.Canvas.RemoveEntry(element);
            this.RequestRedraw(true);
        }

        public void AddOverlay(CurveHost overlay)
        {
            this.Canvas.AddItem(overlay);
            this.RequestRedraw(true);
        }

        public void RemoveOverlay(CurveHost overlay)
        {
            this.Canvas.RemoveItem(overlay);
            this.RequestRedraw(true);
        }

        public void ClearElements()
        {
            this.Canvas.RemoveAllItems();
            this.RequestRedraw(true);
        }

        public PlotElement[] GetElements()
        {
            return this.Canvas.GetEntries();
        }

        /// <summary>
        /// Removes the axis object from the canvas and drops the reference. After this, XStart and
        /// XEnd fall back to the cached fields, and the Apply methods skip the missing axis.
        /// </summary>
        public void ClearPrimaryAxis()
        {
            this.Canvas.RemoveEntry(this.PrimaryAxis);
            this.PrimaryAxis = null;
            this.RequestRedraw(true);
        }

        public void ClearSecondaryAxis()
        {
            this.Canvas.RemoveEntry(this.SecondaryAxis);
            this.SecondaryAxis = null;
            this.RequestRedraw(true);
        }

        /// <summary>
        /// Removes every canvas entry of the given orientation kind.
        /// </summary>
        public void ApplyAxisSlot(AxisOrientation orientation)
        {
            this.Canvas.RemoveEntriesOfKind(orientation);
        }

        public ScalarAxisBase GetPrimaryAxis()
        {
            return this.PrimaryAxis;
        }

        public ScalarAxisBase GetSecondaryAxis()
        {
            return this.SecondaryAxis;
        }

        /// <summary>
        /// Copies every cached appearance field onto one axis so a newly created axis matches the
        /// current settings. Each Apply call ignores a null axis, so passing null does nothing, and
        /// the fonts get fresh FontDescr wrappers for this axis.
        /// </summary>
        public void ApplyAxisStyle(ScalarAxisBase axis)
        {
            this.ApplyYTitleColor(this.yTitleColor, axis);
            this.ApplyXTitleColor(this.xTitleColor, axis);
            this.ApplyYGrid(this.yGridVisible, axis);
            this.ApplyXGrid(this.xGridVisible, axis);
            this.ApplyXAxisColor(this.xAxisColor, axis);
            this.ApplyYAxisColor(this.yAxisColor, axis);
            this.ApplyFrame(this.showFrame, axis);
            this.ApplyTicks(this.showTicks, axis);
            this.ApplyGrid(this.showGrid, axis);
            this.ApplyLabelRotation(this.labelRotation, axis);
            this.ApplyTitleColor(this.titleColor, axis);
            this.ApplyPlotAreaColor(this.plotAreaColor, axis);
            this.ApplyTickFont(new GaltaVan.UI.FontDescr(this.tickFont), axis);
            this.ApplyLabelFont(new GaltaVan.UI.FontDescr(this.labelFont), axis);
        }

        /// <summary>
        /// After styling both axes, assigns each cached range field back through its property. For
        /// example, a new horizontal axis holding (0, 10) with cached xStart -1 and xEnd 1: XStart
        /// gives (-1, 10), then XEnd gives (-1, 1). Each setter keeps the other end as the axis
        /// currently holds it.
        /// </summary>
        protected void ApplyStyleAndRanges()
        {
            this.ApplyAxisStyle(this.GetPrimaryAxis());
            this.ApplyAxisStyle(this.GetSecondaryAxis());
            this.XStart = this.xStart;
            this.XEnd = this.xEnd;
            this.YStart = this.yStart;
            this.YEnd = this.yEnd;
        }

        /// <summary>
        /// Horizontal reads PrimaryAxis and any other orientation reads SecondaryAxis. The axis's
        /// Owner kind maps to Graduated 1, Standard 2 and Offset 3; a missing axis or any other
        /// kind gives 0.
        /// </summary>
        protected int GetAxisType(AxisOrientation orientation)
        {
            ScalarAxisBase axis;
            if(orientation == AxisOrientation.Horizontal)
            {
                axis = this.PrimaryAxis;
            }
            else
            { 
                axis = this.SecondaryAxis;
            }

            if (axis == null)
            {
                return 0;
            }
            switch (axis.Owner)
            {
            case AxisKind.Graduated:
                return 1;
            case AxisKind.Standard:
                return 2;
            case AxisKind.Offset:
                return 3;
            default:
                return 0;
            }
        }

        /// <summary>
        /// Does nothing if the requested code already matches. Otherwise the existing axis of that
        /// orientation is removed first, and then code 1 builds a GraduatedAxis, code 2 a LogAxis
        /// and code 3 an OffsetAxis; any other code leaves the slot empty. For example, Horizontal
        /// with code 3 over a Graduated primary axis: 1 differs from 3, so the old axis is cleared
        /// and an OffsetAxis is added and stored in PrimaryAxis.
        /// </summary>
        protected void SetAxisType(AxisOrientation orientation, int type)
        {
            if (type == this.GetAxisType(orientation))
            {
                return;
            }
            if (orientation == AxisOrientation.Horizontal)
            {
                ClearPrimaryAxis();
            }
            else
            {
                ClearSecondaryAxis();
            }
            ScalarAxisBase axis = null;
            int axisType = type;
            switch (axisType)
            {
            case 1:
                axis = new GraduatedAxis(orientation);
                break;
            case 2:
                axis = new LogAxis(orientation);
                break;
            case 3:
                axis = new OffsetAxis(orientation);
                break;
            }
            // The new axis has to be on the canvas and stored in its field before
            // ApplyStyleAndRanges runs, because that method reaches axes only through
            // GetPrimaryAxis and GetSecondaryAxis.
            if (axis != null)
            {
                if (orientation == AxisOrientation.Horizontal)
                {
                    this.Canvas.AddEntry(axis);
                    this.PrimaryAxis = axis;
                }
                else
                {
                    this.Canvas.AddEntry(axis);
                    this.SecondaryAxis = axis;
                }
            }
            else if (orientation == AxisOrientation.Horizontal)
            {
                this.PrimaryAxis = null;
            }
            else
            {
                this.SecondaryAxis = null;
            }
            this.ApplyStyleAndRanges();
            this.RequestRedraw(true);
        }

        /// <summary>
        /// Draws at once instead of waiting for a paint message, and does nothing before the handle
        /// exists. While the controller is suspended, Render receives a null context. Otherwise a
        /// DrawContext is built over a Graphics created for the window and disposed after
        /// rendering, with bounds that exclude the scrollbars.
        /// </summary>
        public void Redraw(bool full)
        {
            if (base.IsHandleCreated)
            {
                PlotCore.DrawContext context = this.Controller.IsSuspended() ? null : new PlotCore.DrawContext(base.CreateGraphics(), this.renderSettings, true);
                this.Controller.Render(context, full, this.GetPlotBounds());
                if (context != null)
                {
                    context.Dispose();
                }
            }
        }

        /// <summary>
        /// Declared with new, not override, so calls through a Control reference still run
        /// Control.Refresh. Calls on this type (resize, timer, handle creation, scrollbar and zoom
        /// changes) draw through Redraw(false).
        /// </summary>
        public new void Refresh()
        {
            this.Redraw(false);
        }

        /// <summary>
        /// While updates are suspended, Redraw hands the controller a null context, as noted above.
        /// </summary>
        public void SuspendUpdates()
        {
            this.Controller.SuspendUpdates();
        }

        public void ResumeUpdates()
        {
            this.Controller.ResumeUpdates();
        }

        /// <summary>
        /// The coordinates go to the controller unchanged, as client coordinates.
        /// </summary>
        public void ZoomAt(int x, int y)
        {
            this.Controller.ZoomAt(x, y);
        }

        /// <summary>
        /// With both scrollers present, each is shortened by the other's thickness, leaving a
        /// bottom-right square that OnPaint fills. For example, 400 by 300 with 17-pixel bars gives
        /// horizontal (0, 283, 383, 17) and vertical (383, 0, 17, 283). A single scroller spans its
        /// full edge.
        /// </summary>
        protected void LayoutScrollBars()
        {
            int scrollBarHeight = SystemInformation.HorizontalScrollBarHeight;
            int scrollBarWidth = SystemInformation.VerticalScrollBarWidth;
            ScrollerControl horizontal = this.Controller.HorizontalScroller;
            ScrollerControl vertical = this.Controller.VerticalScroller;
            Rectangle client = base.ClientRectangle;
            if (horizontal != null)
            {
                if (vertical != null)
                {
                    horizontal.SetBounds(0, client.Height - scrollBarHeight, client.Width - scrollBarWidth, scrollBarHeight);
                    vertical.SetBounds(client.Width - scrollBarWidth, 0, scrollBarWidth, client.Height - scrollBarHeight);
                    return;
                }
                else
                {
                    horizontal.SetBounds(0, client.Height - scrollBarHeight, client.Width, scrollBarHeight);
                    return;
                }
            }
            if (vertical != null)
            {
                vertical.SetBounds(client.Width - scrollBarWidth, 0, scrollBarWidth, client.Height);
            }
        }

        /// <summary>
        /// If both axes zoom, both are turned off and the method returns without refreshing.
        /// Otherwise, including when only one is on, both are turned on and the plot refreshes.
        /// </summary>
        public void ToggleZoom()
        {
            if (this.Controller.IsZoomYEnabled() && this.Controller.IsZoomXEnabled())
            {
                this.Controller.SetZoomYEnabled(false);
                this.Controller.SetZoomXEnabled(false);
                return;
            }
            this.Controller.SetZoomYEnabled(true);
            this.Controller.SetZoomXEnabled(true);
            this.Refresh();
        }

        /// <summary>
        /// With both on, the result is Y on and X off. Otherwise only the Y flag flips: X off with
        /// Y on becomes both off, and X on with Y off becomes both on. It always refreshes.
        /// </summary>
        public void ToggleZoomX()
        {
            if (this.Controller.IsZoomYEnabled() && this.Controller.IsZoomXEnabled())
            {
                this.Controller.SetZoomYEnabled(true);
                this.Controller.SetZoomXEnabled(false);
            }
            else
            {
                this.Controller.SetZoomYEnabled(!this.Controller.IsZoomYEnabled());
            }
            this.Refresh();
        }

        /// <summary>
        /// Mirror of ToggleZoomX: with both on, the result is X on and Y off; otherwise only the X
        /// flag flips. It always refreshes.
        /// </summary>
        public void ToggleZoomY()
        {
            if (this.Controller.IsZoomYEnabled() && this.Controller.IsZoomXEnabled())
            {
                this.Controller.SetZoomYEnabled(false);
                this.Controller.SetZoomXEnabled(true);
            }
            else
            {
                this.Controller.SetZoomXEnabled(!this.Controller.IsZoomXEnabled());
            }
            this.Refresh();
        }

        public void RedrawNow()
        {
            this.Redraw(true);
        }

        protected override void OnVisibleChanged(System.EventArgs e)
        {
            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// The scrollers are repositioned before the redraw, because both LayoutScrollBars and
        /// GetPlotBounds read the new client size.
        /// </summary>
        protected override void OnResize(System.EventArgs e)
        {
            base.OnResize(e);
            this.LayoutScrollBars();
            this.Refresh();
        }
        #region updateTimer
        /// <summary>
        /// Any exception thrown during a timed refresh goes to the exception manager instead of
        /// propagating out of the tick handler.
        /// </summary>
        private void OnRefreshTimerTick(object sender, System.EventArgs e)
        {
            try
            {
                this.Refresh();
            }
            catch (Exception ex)
            {
                GaltaVan.Diagnostics.ExceptionManager.UnexpectedException(ex);
            }
        }
        #endregion

        #region Event handling
        #region Windows event handling
        /// <summary>
        /// Redraw does nothing before the handle exists, so the first draw is triggered here.
        /// </summary>
        protected override void OnHandleCreated(System.EventArgs e)
        {
            base.OnHandleCreated(e);
            this.Refresh();
        }

        protected override void OnGiveFeedback(System.Windows.Forms.GiveFeedbackEventArgs e)
        {
            base.OnGiveFeedback(e);
        }
        #endregion

        #region Mouse event handling
        protected override void OnMouseWheel(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            // The wheel coordinates are already client coordinates, so they are passed to the
            // controller as they are.
            Point point = new Point(e.X, e.Y);
            this.Controller.OnMouseWheel(new MouseEventArgs(e.Button, e.Clicks, point.X, point.Y, e.Delta), ModifierKeys);
        }

        /// <summary>
        /// Each mouse handler passes the event to the controller with the current modifier keys,
        /// then asks the controller for the cursor at the pointer, since handling the event may
        /// have changed it.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            this.Controller.OnMouseMove(e, ModifierKeys);
 
            this.Cursor = this.Controller.GetCursor(e.X, e.Y);
        }

        /// <summary>
        /// The control takes keyboard focus before the controller sees the press.
        /// </summary>
        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseDown(e);
            this.Focus();
            this.Controller.OnMouseDown(e, ModifierKeys);

            this.Cursor = this.Controller.GetCursor(e.X, e.Y);
        }

        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseUp(e);
            this.Controller.OnMouseUp(e, ModifierKeys);

            this.Cursor = this.Controller.GetCursor(e.X, e.Y);
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            base.OnMouseLeave(e);
            this.Controller.OnMouseLeave();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            this.Controller.OnMouseEnter();
        }
        #endregion
        #region Key event handling
        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(System.Windows.Forms.KeyEventArgs e)
        {
            base.OnKeyUp(e);
        }

        protected override void OnKeyPress(System.Windows.Forms.KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
        }

        /// <summary>
        /// Focus changes are passed to the controller; OnMouseDown's Focus call can lead here.
        /// </summary>
        protected override void OnLostFocus(System.EventArgs e)
        {
            base.OnLostFocus(e);
            this.Controller.OnLostFocus();
        }

        protected override void OnGotFocus(System.EventArgs e)
        {
            base.OnGotFocus(e);
            this.Controller.OnGotFocus();
        }
        #endregion
 
        #region WindowProc handling
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {

            if (m.Msg != 0xf)  // WM_PAINT
            {
                base.WndProc(ref m);
                return;
            }

            base.WndProc(ref m);
        }
        #endregion

        #region Painting
        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaintBackground(e);
        }

        /// <summary>
        /// The controller paints only the invalidated clip rectangle, through a DrawContext
        /// disposed when done. The corner square is handled only when both scrollers exist, because
        /// only then does LayoutScrollBars leave it uncovered. It gets a size grip when
        /// ShowSizeGrip is set, and otherwise a plain fill in the system control colour.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);
            using (PlotCore.DrawContext context = 
                new PlotCore.DrawContext(e.Graphics, this.renderSettings))
            {
                this.Controller.Paint(context, e.ClipRectangle);
            }
			if (
				this.Controller.VerticalScroller != null &&
				this.Controller.HorizontalScroller != null)
			{
				System.Drawing.Rectangle client = this.ClientRectangle;
				int scrollBarHeight = SystemInformation.HorizontalScrollBarHeight;
				int scrollBarWidth = SystemInformation.VerticalScrollBarWidth;

				if (this.showSizeGrip)
				{
					ControlPaint.DrawSizeGrip(e.Graphics,
						SystemColors.Control,
						client.Width - scrollBarWidth, client.Height - scrollBarHeight,
						scrollBarWidth, scrollBarHeight);
				}
				else
				{
					e.Graphics.FillRectangle(SystemBrushes.Control,
						client.Width - scrollBarWidth, client.Height - scrollBarHeight,
						scrollBarWidth, scrollBarHeight);
				}
			}
        }
		#endregion

		#endregion

		#region IDisplayStateListener Members
			
		/// <summary> 
		/// The <see cref="GaltaVan.UI.IDisplayStateListener.OnShow"/> method.
		/// </summary>
		void IDisplayStateListener.OnShow()
		{
			// The controller is activated before the full redraw, and the periodic refresh is
			// started last.
			Controller.IsActive = true;
			Redraw(true);
			RefreshTimer.Enabled = true;
		}

		/// <summary> 
		/// The <see cref="GaltaVan.UI.IDisplayStateListener.OnHide"/> method.
		/// </summary>
		void IDisplayStateListener.OnHide()
		{
			// Reverse order of OnShow: the refresh timer stops first, then the controller is
			// deactivated.
			RefreshTimer.Enabled = false;
			Controller.IsActive = false;
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Managed cleanup runs only when disposing is true. The context menu is detached from the
		/// control before it is disposed; then the timer is disposed, the controller deactivated
		/// and the canvas disposed, all before base disposal.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				ContextMenu menu = this.ContextMenu;
				this.ContextMenu = null;
				if (menu != null)
				{
					menu.Dispose();
				}
				RefreshTimer.Dispose();
				this.Controller.IsActive = false;
				this.Canvas.Dispose();
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#endregion

        /// <summary>
        /// Hidden from the property browser and from designer serialization; reading and writing
        /// still pass straight to the base.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [DesignerSerializationVisibility(
            System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }

        /// <summary>
        /// Ties the controller to this control. When a drag starts, it begins a Windows Forms
        /// drag-and-drop from its Owner that allows only Move, and returns the effect the drop
        /// target reported.
        /// </summary>
        private sealed class DragStarter : PlotController.ControllerBase
        {
            internal DragStarter(PlotController controller, PlotControl2 owner) : base((System.Windows.Forms.Control)owner, controller) { }
            public override DragDropEffects StartDragDrop(object data)
            {
                return this.Owner.DoDragDrop(data, DragDropEffects.Move);
            }
        }

        #region PlotScreenInterface
        /// <summary>
        /// Gives the controller access to the owning control. Every member first checks that the
        /// window handle exists, and otherwise does nothing or returns null.
        /// </summary>
        private sealed class PlotScreenInterface : GaltaVan.UI.IScreenInterface
        {
            private PlotControl2 owner;
            internal PlotScreenInterface(PlotControl2 owner)
            {
                this.owner = owner;
            }
            #region Painting support
            /// <summary>
            /// Invalidates the entire window to request an update.
            /// </summary>
            public void Invalidate()
            {
                if (this.isInitialized())
                {
                    owner.Invalidate();
                }
            }

            /// <summary>
            /// Invalidates the rectangle of this window to request an update.
            /// </summary>
            ///
            /// <param name="left">
            /// Left side of the area to be invalidated.
            /// </param>
            
            /// <param name="top">
            /// Top of the area to be invalidated.
            /// </param>
            
            /// <param name="width">
            /// Width of the area to be invalidated.
            /// </param>
            
            /// <param name="height">
            /// Height of the area to be invalidated.
            /// </param>
            public void Invalidate(float left, float top, float width, 
                                   float height)
            {
                if (this.isInitialized())
                {
                    // The casts from float to int truncate toward zero, so (10.7, 5.2, 20.9, 3.99)
                    // invalidates (10, 5, 20, 3).
                    this.owner.Invalidate(new Rectangle((int)left, (int)top, 
                                                    (int)width, (int)height));
                }
            }

            /// <summary>
            /// Updates the window by sending a WM_PAINT-message directly
            /// to display uncommited painting.
            /// </summary>
            public void Update()
            {
                if (this.isInitialized())
                {
                    this.owner.Update();
                }
            }

            /// <summary>
            /// Scrolls an area of display and update any area uncovered to be painted.
            /// </summary>
            ///
            /// <param name="horizontalOffset">
            /// Amount of horizontal scrolling.
            /// </param>
            ///
            /// <param name="verticalOffset">
            /// Amount of vertical scrolling.
            /// </param>
            ///
            /// <param name="rectToScroll">
            /// Client rect to scroll.
            /// </param>
            ///
            /// <param name="clipRect">
            /// Client rect that is clipped.
            /// </param>
            public void Scroll(int horizontalOffset, int verticalOffset, 
                               Rectangle rectToScroll, 
                               Rectangle clipRect)
            {
                if (this.isInitialized())
                {
                    // ScrollWindowEx takes native rectangles as left, top, right and bottom, so
                    // the Right and Bottom of each Rectangle are used instead of Width and Height.
                    NativeRect scrollRect = 
                        new NativeRect(rectToScroll.Left, rectToScroll.Top,
                                    rectToScroll.Right, rectToScroll.Bottom);
                    NativeRect clip =
                        new NativeRect(clipRect.Left, clipRect.Top,
                                    clipRect.Right, clipRect.Bottom);

                    NativeMethods.ScrollWindowEx(this.owner.Handle, horizontalOffset, 
                                     verticalOffset, scrollRect, clip, IntPtr.Zero,
                                     null, 
                                     2);
                }
            }
            #endregion

            #region Graphics
            /// <summary>
            /// Creates a drawing context for the control.
            /// Note that the caller MUST dispose the created
            /// context.
            /// </summary>
            ///
            /// <returns>
            /// A new drawing context that must be disposed by
            /// the caller.
            /// </returns>
            public PlotCore.DrawContext CreateGraphics()
            {
                // Returns null before the handle exists, so callers must check for null as well as
                // dispose any context they receive.
                if (this.isInitialized())
                {
                    return new PlotCore.DrawContext(
                        owner.CreateGraphics(), owner.renderSettings, true);
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// Builds the same kind of context as CreateGraphics, over a new Graphics for the
            /// window.
            /// </summary>
            public PlotCore.DrawContext CreateMetricsGraphics()
            {
                if (this.isInitialized())
                {
                    return new PlotCore.
                        DrawContext(owner.CreateGraphics(), owner.renderSettings, true);
                }
                else
                {
                    return null;
                }
            }
            #endregion
            /// <summary>
            /// This check on whether the handle has been created guards every member of the screen
            /// interface.
            /// </summary>
            public bool isInitialized()
            {
                return owner.IsHandleCreated;
            }
        }
        #endregion 

    }
}
