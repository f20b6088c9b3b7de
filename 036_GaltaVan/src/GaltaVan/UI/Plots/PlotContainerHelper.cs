using System;
using PlotCommand = Plots.PlotCommands;
using GaltaVan.Diagnostics;
using System.Collections;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using GaltaVan;
using GaltaVan.Util;
using GaltaVan.Drawing;
using GaltaVan.WinInterop;
using RECT = GaltaVan.WinInterop.Gdi.CRECT;
using User = GaltaVan.WinInterop.User.UnsafeNativeMethods;

namespace GaltaVan.UI.Plots
{
    /// <summary>
    /// Utility class to assist the process of hosting a Plot in an GUI control.
    /// </summary>
    public sealed class PlotContainerHelper : IDisposable
    {
        private const double WHEEL_ZOOM_SPEED = 1.5d;
        private const int MAX_ZOOM_STATES = 30;
        private const int SCROLL_INTERVAL = 40;
        private const double X_SPEED_FACTOR = 1d;
        private const double Y_SPEED_FACTOR = 1d;

        internal Plot plot;
        private IScreenInterface screenInterface;
        private readonly PlotInteractionManager m_plotInteractionManager;
        private Point lastMouseClickPos = new Point();
        private bool initialized;
        private ScaleScroller horizontalScroller;
        private ScaleScroller verticalScroller;
        private ContinuousScroller continuousScroller;

        /// <summary>
        /// Event raised when the AutoScale property has changed.
        /// </summary>
        public event EventHandler AutoScaleChanged;

        /// <summary>
        /// Event raised prior to a manual change of one of the scales of the plot.
        /// If the event arguments are set to Handled this class will not evaluate if
        /// the manual scaling of the plot should stop the autoscaling of the axis.
        /// </summary>
        public event SingleEndScaleChangeEventHandler SingleEndScaleChange;

        /// <summary>
        /// Event raised when the plot has changed and needs to be redrawn.
        /// </summary>
        public event System.EventHandler PlotChanged;

        /// <summary>
        /// Event raised when the interactor(s) have changed.
        /// </summary>
        public event EventHandler InteractorsChanged;

        private GaltaVan.Util.Rect workRect = new GaltaVan.Util.Rect();
        private AxisType manualScaleAxis = AxisType.None;
        private int suspendCount;
        private bool shouldUpdate;
        internal ModeTracker modeTracker = new ModeTracker();
        internal ZoomMode zoomMode;
        internal PlotSelectionMode selectionMode;
        internal DataReaderMode dataReaderMode;
        private StandardAutoscale stdAutoscaleX = StandardAutoscale.MinMaxAll;
        private StandardAutoscale stdAutoscaleY = StandardAutoscale.MinMaxScreen;

        private IPlotInteractor[] plotInteractors = new IPlotInteractor[0];

        private ArrayList selectedPlotParts = new ArrayList();

        private readonly ArrayList zoomStates = new ArrayList();

        /// <summary>
        /// Initializes a new instance of the <see cref="PlotContainerHelper"/> class.
        /// </summary>
        /// <param name="plot">The plot displayed by the <see cref="PlotContainerHelper"/>.</param>
        /// <param name="screenInterface">The screen interface implementation.</param>
        public PlotContainerHelper(Plot plot, IScreenInterface screenInterface)
        {
            this.plot = plot;
            this.screenInterface = screenInterface;
            m_plotInteractionManager = new PlotInteractionManager();

            UICommandManager.AddCommandClass(typeof(PlotCommand));
            plot.PlotPartRemoved += new PlotPartEventHandler(plot_plotPartRemoved);
        }

        /// <summary>
        /// Constructs a new instance of the <see cref="PlotContainerHelper"/> class without a screen interface implementation.
        /// Such an instance is usually only usable for off-screen plotiing.
        /// </summary>
        /// <param name="plot">The plot displayed by the <see cref="PlotContainerHelper"/>.</param>
        public PlotContainerHelper(Plot plot)
            : this(plot, null)
        {
        }

        /// <summary>
        /// Disposes any resources allocated for this instance.
        /// </summary>
        public void Dispose()
        {
            // Dispose only stops the interactors. Event subscriptions and the scroll timer are not
            // released here.
            for (int i = 0; i < plotInteractors.Length; i++)
            {
                plotInteractors[i].Stop();
            }
        }

        /// <summary>
        /// Gets or sets whether this helper is active, i.e. whether the container interface
        /// is used.
        /// </summary>
        public bool Active
        {
            get { return plot.Active; }
            set
            {
                // Interactors are started or stopped only on a real change. Setting the same value
                // twice does not restart them.
                if (value != plot.Active)
                {
                    plot.Active = value;
                    if (plotInteractors != null)
                    {
                        for (int i = 0; i < plotInteractors.Length; i++)
                        {
                            if (value)
                                plotInteractors[i].Start();
                            else
                                plotInteractors[i].Stop();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="AutoScaleChanged"/> event.
        /// </summary>
        private void OnAutoScaleChanged(System.EventArgs _event)
        {
            if (AutoScaleChanged != null)
            {
                this.AutoScaleChanged(this, _event);
            }
        }

        /// <summary>
        /// Raises the <see cref="SingleEndScaleChange"/> event
        /// </summary>
        /// <param name="e">The SingleEndScaleChangeEventArgs containing the event data.</param>
        private void OnSingleEndScaleChange(SingleEndScaleChangeEventArgs e)
        {
            if (SingleEndScaleChange != null)
            {
                SingleEndScaleChange(this, e);
            }
        }

        /// <summary>
        /// Plot part removed.
        /// </summary>
        /// <param name="source">The object that raised the event. Usually a plot part.</param>
        /// <param name="e">The PlotPartEventArgs that contains the event data.</param>
        private void plot_plotPartRemoved(object source, PlotPartEventArgs e)
        {
            // A part removed from the plot also leaves the selection, and its dispose handler is
            // detached.
            selectedPlotParts.Remove(e.PlotPart);
            e.PlotPart.Disposed -= plotPart_Disposed;
        }

        /// <summary>
        /// Gets the screen interface implementation.
        /// </summary>
        /// <returns>A value of type <see cref="IScreenInterface"/>.</returns>
        public IScreenInterface getScreenInterface()
        {
            return screenInterface;
        }

        /// <summary>
        /// Sets the screen interface implementation. The screen interface is required 
        /// for redrawing etc.
        /// </summary>
        public void setScreenInterface(IScreenInterface screenInterface)
        {
            this.screenInterface = screenInterface;
        }

        /// <summary>
        /// Sets the mode tracker. The mode tracker is responsible for returning
        /// to the previous interaction mode when an interaction ends (i.e. when
        /// the mouse is raised after a drag).
        /// An application can use the same mode tracker for all modes, if nested
        /// modes are required,  or different mode trackers for each mode, if no
        /// nested modes are required.
        /// </summary>
        public void setModeTracker(ModeTracker modeTracker)
        {
            // Before the mode tracker is swapped, the old tracker is told to leave its modes, so
            // they get their removal notification.
            if (this.modeTracker == modeTracker)
                return; // Nothing to do

            if (this.modeTracker != null)
            {
                // Make sure the modes are notified when removed from control
                this.modeTracker.enterMode(null, true);
            }

            this.modeTracker = modeTracker;
        }

        /// <summary>
        /// Gets the mode tracker. 
        /// </summary>
        public ModeTracker getModeTracker()
        {
            return modeTracker;
        }

        /// <summary>
        /// Gets the zoom mode.
        /// </summary>
        /// <returns>A <see cref="ZoomMode"/> instance.</returns>
        public ZoomMode ZoomMode
        {
            get { return zoomMode; }
        }

        /// <summary>
        /// Gets the data reader mode.
        /// </summary>
        /// <returns>A <see cref="DataReaderMode"/> instance.</returns>
        public DataReaderMode DataReaderMode
        {
            get { return dataReaderMode; }
        }

        /// <summary>
        /// Gets the selection mode.
        /// </summary>
        /// <returns>A <see cref="PlotSelectionMode"/> instance.</returns>
        public PlotSelectionMode SelectionMode
        {
            get { return selectionMode; }
        }

        /// <summary>
        ///  Gets the context menu.
        /// </summary>
        /// <returns>A <see cref="CommandSet"/> instance.</returns>
        public CommandSet ContextMenu
        {
            get
            {
                StaticCommandSet cs = new StaticCommandSet();
                cs.add(new string[] {
                       "zoomIn",
                       "zoomOut",
                       "-",
                       "autoscaleAll",
                       "autoscaleX",
                       "autoscaleY",
                       "-",
                       "scaleToShowAll",
                       "undoZoom" });

                return cs;
            }
        }

        /// <summary>
        /// Gets or sets whether the data reader mode should display the
        /// index values for selected points.
        /// </summary>
        public bool ShowDataReaderIndices
        {
            get { return dataReaderMode.getShowDataReaderIndices(); }
            set { dataReaderMode.setShowDataReaderIndices(value); }
        }

        /// <summary>
        /// Gets whether autoscaling in the horizontal direction is on.
        /// </summary>
        /// <returns>True if autoscale is on, false otherwise.</returns>
        public bool getAutoscaleX()
        {
            return stdAutoscaleX != StandardAutoscale.None;
        }

        /// <summary>
        /// Gets whether autoscaling in the vertical direction is on.
        /// </summary>
        /// <returns>True if autoscale is on, false otherwise.</returns>
        public bool getAutoscaleY()
        {
            return stdAutoscaleY != StandardAutoscale.None;
        }

        /// <summary>
        /// Sets the standard autoscale in the horizontal direction.
        /// </summary>
        /// <param name="stdAutoscale">The standard autoscale.</param>
        public void setStandardAutoscaleX(StandardAutoscale stdAutoscale)
        {
            bool changed = false;
            foreach (Axis axis in plot.getAxes())
            {
                // Every X axis is assumed to be a ScalarAxis; any other axis type makes this cast
                // throw.
                if (axis.AxisType == AxisType.X)
                {
                    var scalarAxis = (ScalarAxis)axis;
                    if (scalarAxis.getStandardAutoScale() != stdAutoscale)
                    {
                        scalarAxis.setStandardAutoscale(stdAutoscale);
                        changed = true;
                    }
                }
            }

            if (stdAutoscaleX != stdAutoscale)
            {
                stdAutoscaleX = stdAutoscale;
                changed = true;
            }

            // The plot is redrawn and the event raised only when an axis or the stored setting
            // actually changed.
            if (changed)
            {
                updatePlot();
                OnAutoScaleChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// Turns on or off the autoscaling in the horizontal direction.
        /// </summary>
        /// <param name="autoscaleX">On or off.</param>
        public void setAutoscaleX(bool autoscaleX)
        {
            // Turning X on uses MinMaxAll, while turning Y on uses MinMaxScreen. The two axes have
            // different default behaviours.
            setStandardAutoscaleX(autoscaleX ? StandardAutoscale.MinMaxAll : StandardAutoscale.None);
        }

        /// <summary>
        /// Sets the standard autoscale in the vertical direction.
        /// </summary>
        /// <param name="stdAutoscale">The standard autoscale.</param>
        public void setStandardAutoscaleY(StandardAutoscale stdAutoscale)
        {
            bool changed = false;
            Axis[] axes = plot.getAxes();
            foreach (Axis axis in axes)
            {
                if (axis.AxisType == AxisType.Y)
                {
                    var scalarAxis = (ScalarAxis)axis;
                    if (scalarAxis.getStandardAutoScale() != stdAutoscale)
                    {
                        scalarAxis.setStandardAutoscale(stdAutoscale);
                        changed = true;
                    }
                }
            }

            if (stdAutoscaleY != stdAutoscale)
            {
                stdAutoscaleY = stdAutoscale;
                changed = true;
            }

            if (changed)
            {
                updatePlot();
                OnAutoScaleChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets the standard autoscale in the horizontal direction.
        /// </summary>
        /// <returns>The standard autoscale.</returns>
        public StandardAutoscale getStandardAutoscaleX()
        {
            return stdAutoscaleX;
        }

        /// <summary>
        /// Gets the standard autoscale in the vertical direction.
        /// </summary>
        /// <returns>The standard autoscale.</returns>
        public StandardAutoscale getStandardAutoscaleY()
        {
            return stdAutoscaleY;
        }

        /// <summary>
        /// Turns on or off the autoscaling in the vertical direction.
        /// </summary>
        /// <param name="autoscaleY">On or off.</param>
        public void setAutoscaleY(bool autoscaleY)
        {
            setStandardAutoscaleY(autoscaleY ? StandardAutoscale.MinMaxScreen : StandardAutoscale.None);
        }

        /// <summary>
        /// Updates the standard autoscale value of all scalar axes in accordance with the
        /// autoscale properties of this class and refreshes the plot.
        /// </summary>
        public void updateAutoscale()
        {
            Axis[] axes = plot.getAxes();
            foreach (Axis axis in axes)
            {
                if (axis.AxisType == AxisType.X)
                {
                    var scalarAxis = axis as ScalarAxis;
                    scalarAxis.setStandardAutoscale(stdAutoscaleX);
                }
                else if (axis.AxisType == AxisType.Y)
                {
                    var scalarAxis = axis as ScalarAxis;
                    scalarAxis.setStandardAutoscale(stdAutoscaleY);
                }
            }
            updatePlot();
        }

        /// <summary>
        /// Toggles the autoscale property.
        /// If any one is enabled they will all be disabled,
        /// if none is enabled they will all be enabled.
        /// </summary>
        public void toggleAutoscaleAll()
        {
            // Autoscale is turned off on both axes only when both are already on. Any other
            // combination turns both on.
            if (getAutoscaleX() && getAutoscaleY())
            {
                setAutoscaleX(false);
                setAutoscaleY(false);
            }
            else
            {
                setAutoscaleX(true);
                setAutoscaleY(true);
                updatePlot();
            }
        }

        public void toggleAutoscaleX()
        {
            // When both axes are autoscaling, this leaves X only. Otherwise it flips X alone. The
            // command shows as checked for the X-only state.
            if (getAutoscaleX() && getAutoscaleY())
            {
                setAutoscaleX(true);
                setAutoscaleY(false);
            }
            else
                setAutoscaleX(!getAutoscaleX());
            updatePlot();
        }

        public void toggleAutoscaleY()
        {
            // When both axes are autoscaling, this leaves Y only. Otherwise it flips Y alone.
            if (getAutoscaleX() && getAutoscaleY())
            {
                setAutoscaleX(false);
                setAutoscaleY(true);
            }
            else
                setAutoscaleY(!getAutoscaleY());
            updatePlot();
        }

        /// <summary>
        /// Scales the plot to show all data for the specified axis.
        /// </summary>
        public void scaleToShowAll(AxisType axisType)
        {
            // The plot is updated first, so that the extent being fitted reflects the current
            // data.
            plot.Update();
            plot.scaleToShowAll(axisType);
            updatePlot();
        }

        /// <summary>
        /// Processes a command.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <param name="cmdState">State of the commandnds.</param>
        /// <returns>True if the command was processed by this container.</returns>
        public bool processCommand(UICommand cmd, CommandState cmdState)
        {
            if (cmd == PlotCommand.SelectionMode)
            {
                modeTracker.enterMode(selectionMode, false);
                return true;
            }
            else if (cmd == PlotCommand.ZoomMode)
            {
                modeTracker.enterMode(zoomMode, false);
                return true;
            }
            else if (cmd == PlotCommand.DataReader)
            {
                modeTracker.enterMode(dataReaderMode, false);
                return true;
            }
            else if (cmd == PlotCommand.ZoomIn)
            {
                plot.zoomIn(this.lastMouseClickPos);
                return true;
            }
            else if (cmd == PlotCommand.ZoomOut)
            {
                plot.zoomOut(lastMouseClickPos);
                return true;
            }
            else if (cmd == PlotCommand.ScaleToShowAll)
            {
                scaleToShowAll(AxisType.X);
                scaleToShowAll(AxisType.Y);
                return true;
            }
            else if (cmd == PlotCommand.AutoscaleAll)
            {
                toggleAutoscaleAll();
                return true;
            }
            else if (cmd == PlotCommand.AutoscaleX)
            {
                toggleAutoscaleX();
                return true;
            }
            else if (cmd == PlotCommand.AutoscaleY)
            {
                toggleAutoscaleY();
                return true;
            }
            else if (cmd == PlotCommand.UndoZoom)
            {
                restoreZoomState();
                return true;
            }
            else if (cmd == UICommand.COPY)
            {
                // With nothing selected, Copy leaves the clipboard as it was but still reports
                // that it handled the command.
                if (selectedPlotParts.Count > 0)
                {
                    Clipboard.SetDataObject(new PlotPartsDataObject((PlotPart[])selectedPlotParts.ToArray(typeof(PlotPart))));
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Updates the specified command (e.g. set to enabled, disabled, checked etc.).
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <param name="cu">The CommandUpdater.</param>
        /// <returns>True if the command was updated by this container.</returns>
        public bool updateCommand(UICommand cmd, CommandUpdater cu)
        {
            if (cmd == PlotCommand.SelectionMode)
            {
                if (modeTracker.getCurrentMode() == selectionMode)
                {
                    cu.Checked = true;
                    cu.Enabled = true;
                }
                else
                {
                    cu.Enabled = true;
                }
                return true;
            }
            else if (cmd == PlotCommand.ZoomMode)
            {
                if (modeTracker.getCurrentMode() == zoomMode)
                {
                    cu.Checked = true;
                    cu.Enabled = true;
                }
                else
                {
                    cu.Enabled = true;
                }
                return true;
            }
            else if (cmd == PlotCommand.DataReader)
            {
                if (modeTracker.getCurrentMode() == dataReaderMode)
                {
                    cu.Checked = true;
                    cu.Enabled = true;
                }
                else
                {
                    cu.Enabled = true;
                }
                return true;
            }
            else if (cmd == PlotCommand.ScaleToShowAll
                || cmd == PlotCommand.ZoomIn
                || cmd == PlotCommand.ZoomOut
                || cmd == UICommand.COPY)
            {
                cu.Enabled = true;
                return true;
            }
            else if (cmd == PlotCommand.AutoscaleAll)
            {
                cu.Enabled = true;
                cu.Checked = getAutoscaleX() && getAutoscaleY();
                return true;
            }
            else if (cmd == PlotCommand.AutoscaleX)
            {
                cu.Enabled = true;
                cu.Checked = getAutoscaleX() && !getAutoscaleY();
                return true;
            }
            else if (cmd == PlotCommand.AutoscaleY)
            {
                cu.Enabled = true;
                cu.Checked = !getAutoscaleX() && getAutoscaleY();
                return true;
            }
            else if (cmd == PlotCommand.UndoZoom)
            {
                // Undo is enabled only while there is saved zoom history.
                cu.Enabled = zoomStates.Count > 0;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scrolls the plot.
        /// </summary>
        /// <param name="xUnits">The number of pixels to scroll in the horisontal direction.</param>
        /// <param name="yUnits">The number of pixels to scroll in the vertical direction.</param>
        internal void scrollRange(int xUnits, int yUnits)
        {
            bool doScroll = true;

            if (xUnits != 0)
            {
                // The scroll on an axis happens only if every interactor allows it. All
                // interactors are then bracketed with startScroll and endScroll around the plot
                // change.
                for (int i = 0; doScroll && i < plotInteractors.Length; i++)
                    doScroll = doScroll && plotInteractors[i].canScroll(AxisType.X);

                if (doScroll)
                {
                    for (int i = 0; i < plotInteractors.Length; i++)
                        plotInteractors[i].startScroll(AxisType.X);
                    plot.scrollRange(AxisType.X, xUnits);
                    for (int i = 0; i < plotInteractors.Length; i++)
                        plotInteractors[i].endScroll(AxisType.X);
                }
            }

            if (yUnits != 0)
            {
                // The flag is reset so that a refusal on X does not block the Y scroll.
                doScroll = true;
                for (int i = 0; doScroll && i < plotInteractors.Length; i++)
                    doScroll = doScroll && plotInteractors[i].canScroll(AxisType.Y);

                if (doScroll)
                {
                    for (int i = 0; i < plotInteractors.Length; i++)
                        plotInteractors[i].startScroll(AxisType.Y);
                    plot.scrollRange(AxisType.Y, yUnits);
                    for (int i = 0; i < plotInteractors.Length; i++)
                        plotInteractors[i].endScroll(AxisType.Y);
                }
            }

            // Without a screen interface the range still moves, but nothing is laid out or
            // repainted.
            if (screenInterface != null)
            {
                using (HybridGraphics g = screenInterface.CreateMetricsGraphics())
                {
                    updatePlot(g, true, plot.GraphBounds);
                }

                screenInterface.Update();
            }
        }

        /// <summary>
        /// Updates the plot.
        /// </summary>
        public void updatePlot(HybridGraphics g, bool invalidateAll, RectangleF plotRect)
        {
            // While updates are suspended, the request is only recorded. endUpdate replays it once
            // the count returns to zero.
            if (suspendCount > 0)
            {
                this.shouldUpdate = true;
                return;
            }

            bool updateScreen = invalidateAll;
            bool raiseChange = false;
            bool changAxisRange = false;

            // The layout runs first, so that autoscaling works against the current graph bounds.
            if (plot.LayoutGraph(g, plotRect, plotRect))
            {
                updateScreen = true;
                raiseChange = true;
            }

            RectangleF layoutBounds = plot.Update();
            if (!layoutBounds.IsEmpty)
            {
                raiseChange = true;
            }

            // A single interactor that refuses a scale change suppresses autoscaling on both axes
            // for this update.
            bool doScale = true;
            for (int i = 0; i < plotInteractors.Length; i++)
            {
                if (!plotInteractors[i].allowScaleChange())
                {
                    doScale = false;
                    break;
                }
            }

            if (doScale && plot.AutoScale(AxisType.X))
            {
                updateScreen = true;
                changAxisRange = true;
                raiseChange = true;
            }

            if (doScale)
            {
                // After X is rescaled, the plot is updated again before Y is autoscaled. This
                // matters because the Y autoscale can depend on the data visible in the new X
                // range.
                if(changAxisRange)
                    plot.Update();
                if (plot.AutoScale(AxisType.Y))
                {
                    changAxisRange = true;
                    raiseChange = true;
                    updateScreen = true;
                }
            }

            // A range change can alter the axis label widths, so the layout runs a second time. If
            // that layout moves anything, another Update follows.
            if (raiseChange)
            {
                if (plot.LayoutGraph(g, plotRect, plotRect))
                {
                    updateScreen = true;
                    changAxisRange = true;
                }
            }

            if (changAxisRange)
                plot.Update();

            if (screenInterface != null)
            {
                // A full invalidate takes precedence. Otherwise only the bounds reported by
                // plot.Update are repainted.
                if (updateScreen)
                {
                    screenInterface.Invalidate();
                }
                else if (!layoutBounds.IsEmpty)
                {
                    screenInterface.Invalidate(layoutBounds.Left, layoutBounds.Top, layoutBounds.Width, layoutBounds.Height);
                }
            }

            if (raiseChange)
            {
                OnPlotChanged(EventArgs.Empty);
            }
            shouldUpdate = false;
        }

        /// <summary>
        /// Updates the plot.
        /// </summary>
        private void updatePlot()
        {
            // This overload does nothing until a screen interface exists and has been initialized.
            // Off-screen helpers therefore never redraw through it.
            if (screenInterface != null && screenInterface.isInitialized())
            {
                if (suspendCount > 0)
                {
                    this.shouldUpdate = true;
                    return;
                }

                using (HybridGraphics g = screenInterface.CreateMetricsGraphics())
                {
                    updatePlot(g, true, plot.GraphBounds);
                }

                screenInterface.Update();
            }
        }

        /// <summary>
        /// Suppresses updates of the plot, until <see cref="endUpdate"/> is called.
        /// </summary>
        public void beginUpdate()
        {
            this.suspendCount++;
        }

        /// <summary>
        /// Re-enables updates of the plot, after a previous call to <see cref="beginUpdate"/>.
        /// </summary>
        public void endUpdate()
        {
            // Each endUpdate must match an earlier beginUpdate. An extra call throws instead of
            // letting the count go negative.
            if (suspendCount == 0)
            {
                throw new InvalidOperationException("Cannot end update without calling beginUpdate");
            }

            this.suspendCount--;
            // The deferred update runs on every endUpdate that finds shouldUpdate set. If the
            // count is still above zero, updatePlot just defers it again.
            if (shouldUpdate)
            {
                updatePlot();
            }
        }

        /// <summary>
        /// Returns true if the plot container is between calls to <see cref="beginUpdate"/>
        /// and <see cref="endUpdate"/>.
        /// </summary>
        /// <returns>True if updates are suspended.</returns>
        public bool isUpdating()
        {
            return suspendCount > 0;
        }

        private bool shouldStopAutoScale(ManualScaleEventArgs e)
        {
            bool doStop = false;

            // Determine the scale end for the expected preserved boundary
            bool checkLow;
            bool checkHigh;

            // On the Y axis the ends to check are swapped relative to X: a drag reported on the
            // High end is checked against the low end. This follows screen Y growing downward.
            if (manualScaleAxis == AxisType.X)
            {
                checkLow = e.ScaleEnd == ScaleEnd.Low;
                checkHigh = e.ScaleEnd == ScaleEnd.High;
            }
            else
            {
                checkLow = e.ScaleEnd == ScaleEnd.High;
                checkHigh = e.ScaleEnd == ScaleEnd.Low;
            }

            Axis[] axes = plot.getAxes();
            for (int i = 0; i < axes.Length && !doStop; i++)
            {
                if (axes[i].AxisType == manualScaleAxis)
                {
                    // Check if this end is locked

                    AutoScaleData asdata = ((ScalarAxis)axes[i]).getAutoScaleData();
                    // An axis with no autoscale data never stops autoscaling. The method returns
                    // at once, without looking at the remaining axes.
                    if (asdata == null)
                    {
                        // no autoscaling options defined, return
                        return false;
                    }

                    bool lowUnlocked = false;
                    bool highUnlocked = false;

                    switch (asdata.type)
                    {
                        case Ranging.FREE_RANGE:
                            lowUnlocked = !asdata.lowEnd.locked;
                            highUnlocked = !asdata.highEnd.locked;
                            break;
                        case Ranging.LOCKED_RANGE:
                            highUnlocked = !asdata.lowEnd.locked && !asdata.highEnd.locked;
                            break;
                        case Ranging.EXPANDING_RANGE:
                            lowUnlocked = !asdata.lowEnd.locked && !asdata.highEnd.locked;
                            break;
                    }

                    // The event is raised only when the end being dragged is one that autoscale is
                    // free to move. Dragging an end that autoscale has locked leaves autoscaling
                    // on.
                    if ((lowUnlocked && checkLow != false)
                        || (highUnlocked && checkHigh != false))
                    {
                        doStop = true;
                    }
                }
            }

            return doStop;
        }

        /// <summary>
        /// Handles the Scroll event of the scaleScroller control.
        /// Updates the plot container accordingly.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">The ScrollEventArgs that contains the event data.</param>
        private void scaleScroller_scroll(object sender, ScaleScrollEventArgs e)
        {
            float range;
            int amount;

            double scrolled = e.ScrollAmount;
            if (sender == horizontalScroller)
            {
                // Ids 2 and 3 separate horizontal from vertical scroller gestures. Each continuous
                // drag merges into a single undo step per direction.
                this.saveZoomState(2, true);
                setAutoscaleX(false);

                RectangleF rect = plot.GraphBounds;

                range = rect.Width;

                // ScrollAmount is a fraction of the graph size. For example, 0.1 on a 500 px wide
                // graph scrolls 50 px; the int cast drops any fractional pixel.
                amount = (int)(scrolled * range);

                scrollRange(amount, 0);
            }
            else
            {
                this.saveZoomState(3, true);
                setAutoscaleY(false);

                range = plot.GraphBounds.Height;

                amount = (int)(scrolled * range);

                scrollRange(0, amount);
            }
        }

        /// <summary>
        /// Handles the RelativeRangeChange event of the scaleScroller control.
        /// Updates the plot container accordingly.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">The RangeChangeEventArgs that contains the event data.</param>
        private void scaleScroller_relativeRangeChange(object sender, RangeChangeEventArgs e)
        {
            AxisType axisType;
            if (sender == horizontalScroller)
            {
                axisType = AxisType.X;
                saveZoomState(2, true);
            }
            else
            {
                axisType = AxisType.Y;
                saveZoomState(3, true);
            }

            plot.setRelativeRange(axisType, e.Range);

            if (screenInterface != null)
            {
                using (HybridGraphics g = screenInterface.CreateMetricsGraphics())
                {
                    updatePlot(g, true, plot.GraphBounds);
                }

                screenInterface.Update();
            }
        }

        /// <summary>
        /// Handles the ResetRelativeRange event of the scaleScroller control.
        /// Updates the plot container accordingly.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">The EventArgs.</param>
        private void scaleScroller_resetRelativeRange(object sender, EventArgs e)
        {
            AxisType axisType;
            if (sender == horizontalScroller)
            {
                axisType = AxisType.X;
            }
            else
            {
                axisType = AxisType.Y;
            }

            plot.resetRelativeRange(axisType);
        }

        /// <summary>
        /// Handles the ManualScaleBegin event of the scaleScroller control.
        /// Updates the plot container accordingly.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">The EventArgs.</param>
        private void scaleScroller_manualScaleBegin(object sender, EventArgs e)
        {
            AxisType axisType;
            if (sender == horizontalScroller)
            {
                axisType = AxisType.X;
            }
            else
            {
                axisType = AxisType.Y;
            }

            manualScaleAxis = axisType;
        }

        /// <summary>
        /// Handles the ManualScaling event of the scaleScroller control.
        /// Updates the plot container accordingly.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">The ManualScaleEventArgs that contains the event data.</param>
        private void scaleScroller_manualScaling(object sender, ManualScaleEventArgs e)
        {
            SingleEndScaleChangeEventArgs cea = new SingleEndScaleChangeEventArgs(manualScaleAxis, e.ScaleEnd);
            OnSingleEndScaleChange(cea);
            // A handler that marks the event Handled keeps autoscaling on, whatever end was
            // dragged.
            if (!cea.Handled)
            {
                if (manualScaleAxis == AxisType.X && shouldStopAutoScale(e))
                {
                    setAutoscaleX(false);
                }

                if (manualScaleAxis == AxisType.Y && shouldStopAutoScale(e))
                {
                    setAutoscaleY(false);
                }
            }
        }

        /// <summary>
        /// Handles the ManualScaleEnd event of the scaleScroller control.
        /// Updates the plot container accordingly.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">The ManualScaleEventArgs that contains the event data.</param>
        private void scaleScroller_manualScaleEnd(object sender, ManualScaleEventArgs e)
        {
            SingleEndScaleChangeEventArgs cea = new SingleEndScaleChangeEventArgs(manualScaleAxis, e.ScaleEnd);
            OnSingleEndScaleChange(cea);
            if (!cea.Handled && shouldStopAutoScale(e))
            {
                if (manualScaleAxis == AxisType.X)
                {
                    setAutoscaleX(false);
                }
                else
                {
                    setAutoscaleY(false);
                }
            }
            // This clears the axis recorded at ManualScaleBegin. Without it, the next drag would
            // use the old axis.
            manualScaleAxis = AxisType.None;
        }

        /// <summary>
        /// Initializes the scale scroller.
        /// </summary>
        /// <param name="scroller">The scroller to initialize.</param>
        private void initScaleScroller(ScaleScroller scroller)
        {
            if (scroller != null)
            {
                scroller.Scroll += scaleScroller_scroll;
                scroller.RelativeRangeChange += scaleScroller_relativeRangeChange;
                scroller.ResetRelativeRange += scaleScroller_resetRelativeRange;
                scroller.ManualScaleBegin += scaleScroller_manualScaleBegin;
                scroller.ManualScaling += scaleScroller_manualScaling;
                scroller.ManualScaleEnd += scaleScroller_manualScaleEnd;
            }
        }

        /// <summary>
        /// Detaches the event handlers of the specified scale scroller.
        /// </summary>
        /// <param name="scroller">The scale scroller whose event handlers to detach.</param>
        private void cleanupScaleScroller(ScaleScroller scroller)
        {
            if (scroller != null)
            {
                scroller.Scroll -= scaleScroller_scroll;
                scroller.RelativeRangeChange -= scaleScroller_relativeRangeChange;
                scroller.ResetRelativeRange -= scaleScroller_resetRelativeRange;
                scroller.ManualScaleBegin -= scaleScroller_manualScaleBegin;
                scroller.ManualScaling -= scaleScroller_manualScaling;
                scroller.ManualScaleEnd -= scaleScroller_manualScaleEnd;
            }
        }

        /// <summary>
        /// Sets whether the horizontal scroller is enabled.
        /// </summary>
        public bool HasHorizontalScroller
        {
            set
            {
                // Handlers are detached from the old scroller before it is replaced, so it no
                // longer drives this helper.
                cleanupScaleScroller(horizontalScroller);
                if (value)
                {
                    horizontalScroller = new ScaleScroller();
                    horizontalScroller.ScrollDirection = ScrollDirection.Horizontal;
                    initScaleScroller(horizontalScroller);
                }
                else
                {
                    horizontalScroller = null;
                }
            }
        }

        /// <summary>
        /// Gets the horizontal scroller.
        /// </summary>
        /// <returns>The horizontal scroller if enabled, null otherwise.</returns>
        public ScaleScroller HorizontalScroller
        {
            get { return horizontalScroller; }
        }

        /// <summary>
        /// Sets whether the vertical scroller is enabled.
        /// </summary>
        public bool HasVerticalScroller
        {
            set
            {
                cleanupScaleScroller(verticalScroller);
                if (value)
                {
                    verticalScroller = new ScaleScroller();
                    verticalScroller.ScrollDirection = ScrollDirection.Vertical;
                    initScaleScroller(verticalScroller);
                }
                else
                {
                    verticalScroller = null;
                }
            }
        }

        /// <summary>
        /// Gets the vertical scroller.
        /// </summary>
        /// <returns>The vertical scroller if enabled, null otherwise.</returns>
        public ScaleScroller VerticalScroller
        {
            get { return verticalScroller; }
        }

        /// <summary>
        /// Starts or stops continuous scrolling.
        /// </summary>
        /// <param name="xSpeed">The horizontal scroll speed, 
        /// zero or negative value to stop horizontal scrolling</param>
        /// <param name="ySpeed">The vertical scroll speed, 
        /// zero or negative value to stop vertical scrolling.</param>
        public void continuousScroll(float xSpeed, float ySpeed)
        {
            // Continuous scrolling stops only when both speeds are exactly zero. A negative speed
            // keeps the timer running and scrolls in the opposite direction.
            if (xSpeed == 0 && ySpeed == 0)
            {
                if (continuousScroller != null)
                {
                    continuousScroller.stop();
                    continuousScroller = null;
                }
            }
            else
            {
                if (continuousScroller == null)
                {
                    // The first nonzero request creates and starts the timer. Later requests only
                    // change the speed, so the interval is not restarted.
                    continuousScroller = new ContinuousScroller(this, xSpeed, ySpeed);
                    continuousScroller.start();
                }
                else
                {
                    continuousScroller.setSpeed(xSpeed, ySpeed);
                }
            }
        }

        /// <summary>
        /// Draws the plot and the plot interactors.
        /// </summary>
        public void draw(HybridGraphics graphics, RectangleF rect)
        {
            // Interactors are painted after the plot, in chain order, so they appear on top of it.
            plot.Draw(graphics, rect);

            for (int i = 0; i < plotInteractors.Length; i++)
            {
                plotInteractors[i].Paint(graphics, rect);
            }
        }

        /// <summary>
        /// Raises the PlotChanged event.
        /// </summary>
        private void OnPlotChanged(EventArgs e)
        {
            if (PlotChanged != null)
            {
                PlotChanged(this, e);
            }

            for (int i = 0; i < plotInteractors.Length; i++)
                plotInteractors[i].plotChanged();
        }

        /// <summary>
        /// Saves the current zoom state, which can later be restored by the
        /// undo zoom command.
        /// </summary>
        public void saveZoomState(int id, bool merge)
        {
            // With merge set, a state is skipped when the newest entry has the same id. This makes
            // a continuous gesture, such as scrolling or a wheel run, undo in one step.
            if (zoomStates.Count > 0)
            {
                PlotZoomState lastState = (PlotZoomState)zoomStates[zoomStates.Count - 1];
                if (merge && lastState != null && lastState.id == id)
                    return;
            }

            Axis[] axes = plot.getAxes();
            int nAxes = axes.Length;
            AxisZoomState[] axisStates = new AxisZoomState[nAxes];
            for (int i = 0; i < nAxes; i++)
            {
                ScalarAxis axis = axes[i] as ScalarAxis;
                if (axis != null)
                {
                    // The range is copied into a new Range. A later change to the axis therefore
                    // cannot change the saved state.
                    axisStates[i] = new AxisZoomState(axis, new Range(axis.AxisRange), axis.getStandardAutoScale());
                }
                else
                {
                    // Non-scalar axes are not considered
                    return;
                }
            }

            PlotZoomState plotState = new PlotZoomState(id, axisStates);

            // The history is capped at MAX_ZOOM_STATES (30). The oldest entries are dropped first,
            // so the 31st save discards the first one.
            while (zoomStates.Count >= MAX_ZOOM_STATES)
            {
                zoomStates.RemoveAt(0);
            }

            zoomStates.Add(plotState);
        }

        /// <summary>
        /// Restores the last saved zoom state.
        /// </summary>
        private void restoreZoomState()
        {
            if (zoomStates.Count > 0)
            {
                // Restore the last added zoom state
                PlotZoomState plotState = (PlotZoomState)zoomStates[zoomStates.Count - 1];
                // The state is popped before the axes are compared. A state that no longer matches
                // the axes is therefore dropped rather than retried.
                zoomStates.Remove(plotState);

                AxisZoomState[] axisStates = plotState.axisZoomStates;

                Axis[] axes = plot.getAxes();

                // The state is restored only when the plot has the same axes, as the same objects
                // in the same order, as when it was saved.
                if (axisStates.Length != axes.Length)
                    return; // Axes has changed

                // Check that the same axes are used
                for (int i = 0; i < axisStates.Length; i++)
                {
                    if (axisStates[i].axis != axes[i] || !(axes[i] is ScalarAxis))
                        return; // Axes has changed
                }

                // Reset the X and Y standard autoscale values
                stdAutoscaleX = StandardAutoscale.Undefined;
                stdAutoscaleY = StandardAutoscale.Undefined;

                for (int i = 0; i < axisStates.Length; i++)
                {
                    var axis = (ScalarAxis)axes[i];
                    axis.setRange(axisStates[i].range);
                    StandardAutoscale stdAutoscale = axisStates[i].stdAutoscale;
                    axis.setStandardAutoscale(stdAutoscale);

                    if (axis.AxisType == AxisType.X)
                    {
                        if (stdAutoscaleX == StandardAutoscale.Undefined)
                        {
                            stdAutoscaleX = stdAutoscale;
                        }
                        else if (stdAutoscaleX != stdAutoscale)
                        {
                            stdAutoscaleX = StandardAutoscale.None;
                        }
                    }

                    if (axis.AxisType == AxisType.Y)
                    {
                        if (stdAutoscaleY == StandardAutoscale.Undefined)
                        {
                            stdAutoscaleY = stdAutoscale;
                        }
                        else if (stdAutoscaleY != stdAutoscale)
                        {
                            stdAutoscaleY = StandardAutoscale.None;
                        }
                    }
                }

                // The fields were changed directly, not through the setters, so the event has to
                // be raised here by hand.
                OnAutoScaleChanged(EventArgs.Empty);
                updatePlot();
            }
        }

        /// <summary>
        /// Processes a mouse wheel event. Zooms in out of the plot to show more or less of the visible
        /// data, centered around the current mouse position.
        /// </summary>
        /// <param name="e">The MouseEventArgs that contains the event data.</param>
        /// <param name="modifierKeys">Keyboard modifier keys.</param>
        public bool OnMouseWheel(MouseEventArgs e, Keys modifierKeys)
        {
            // Any interactor that forbids a scale change blocks the wheel zoom entirely. Returning
            // false lets the caller handle the event itself.
            for (int i = 0; i < plotInteractors.Length; i++)
            {
                if (!plotInteractors[i].allowScaleChange())
                    return false;
            }

            // Wheel events outside the graph area are not handled here, so they leave the zoom
            // history unchanged.
            if (!plot.GraphBounds.Contains(e.X, e.Y))
                return false;

            // Id 0 with merge set means a run of wheel notches is stored as a single undo step.
            saveZoomState(0, true);

            RectangleF rect = plot.GraphBounds;

            float width = rect.Width;
            float height = rect.Height;

            // A wheel notch reports a Delta of 120, so dd is the number of notches times
            // WHEEL_ZOOM_SPEED. For example, one notch gives dd = 1.5 and three notches give dd =
            // 4.5.
            double dd = (Math.Abs(e.Delta) / 120d) * WHEEL_ZOOM_SPEED;

            int extraWidth, extraHeight;

            // Wheeling forward picks a rectangle smaller than the graph, so the plot zooms in.
            // Wheeling back picks a larger one, so it zooms out. For example, a 600 px wide graph
            // with dd = 1.5 gives a 400 px rectangle when zooming in and a 900 px rectangle when
            // zooming out.
            if (e.Delta > 0)
            {

                extraWidth = (int)(width / dd);
                extraHeight = (int)(height / dd);
            }
            else
            {
                extraWidth = (int)(width * dd);
                extraHeight = (int)(height * dd);
            }

            // relX and relY give the mouse position as a fraction of the graph, from 0 to 1. The
            // new rectangle is split around the mouse by the same fractions, so the point under
            // the cursor stays in place. For example, with the mouse at 25% across and a 400 px
            // wide rectangle, 100 px lie to its left and 300 px to its right.
            double relX = (e.X - rect.Left) / width;
            double relY = (e.Y - rect.Top) / height;

            plot.zoomRect(RectangleF.FromLTRB(e.X - (int)(extraWidth * relX),
                                         e.Y - (int)(extraHeight * relY),
                                         e.X + (int)(extraWidth * (1 - relX)),
                                         e.Y + (int)(extraHeight * (1 - relY))));

            // The zoom sets a manual range, so autoscaling is switched off on both axes. Without
            // this, the next update would autoscale the range straight back.
            setAutoscaleX(false);
            setAutoscaleY(false);

            // This uses screenInterface with no null check, so the wheel path assumes a screen
            // interface is present.
            using (HybridGraphics g = screenInterface.CreateMetricsGraphics())
            {
                updatePlot(g, true, plot.GraphBounds);
            }

            return true;
        }

        /// <summary>
        /// Processes a mouse move event.
        /// </summary>
        /// <param name="e">The MouseEventArgs that contains the event data.</param>
        /// <param name="modifierKeys">Keyboard modifier keys.</param>
        public bool OnMouseMove(MouseEventArgs e, Keys modifierKeys)
        {
            bool active = false;
            for (int i = 0; i < plotInteractors.Length; i++)
            {
                // Each interactor is told whether an earlier one in the chain has already handled
                // the event. The result is true if any of them handled it.
                active |= plotInteractors[i].mouseMove(e, modifierKeys, active);
            }

            return active;
        }

        /// <summary>
        /// Processes a mouse button down event.
        /// </summary>
        /// <param name="e">The MouseEventArgs that contains the event data.</param>
        /// <param name="modifierKeys">Keyboard modifier keys.</param>
        public bool OnMouseDown(MouseEventArgs e, Keys modifierKeys)
        {
            // The position is kept so that the zoom commands from the context menu zoom around the
            // point last clicked.
            lastMouseClickPos.X = e.X;
            lastMouseClickPos.Y = e.Y;

            bool active = false;
            for (int i = 0; i < plotInteractors.Length; i++)
            {
                active |= plotInteractors[i].mouseDown(e, modifierKeys, active);
            }

            return active;
        }

        /// <summary>
        /// Processes a mouse button up event.
        /// </summary>
        /// <param name="e">The MouseEventArgs that contains the event data.</param>
        /// <param name="modifierKeys">Keyboard modifier keys.</param>
        public bool OnMouseUp(MouseEventArgs e, Keys modifierKeys)
        {
            lastMouseClickPos.X = e.X;
            lastMouseClickPos.Y = e.Y;

            bool active = false;
            for (int i = 0; i < plotInteractors.Length; i++)
            {
                active |= plotInteractors[i].mouseUp(e, modifierKeys, active);
            }

            return active;
        }

        /// <summary>
        /// Processes the mouse enter event.
        /// </summary>
        public bool OnMouseEnter()
        {
            bool active = false;
            for (int i = 0; i < plotInteractors.Length; i++)
                active |= plotInteractors[i].mouseEnter(active);

            return active;
        }

        /// <summary>
        /// Processes the mouse leave event.
        /// </summary>
        public bool OnMouseLeave()
        {
            bool active = false;
            for (int i = 0; i < plotInteractors.Length; i++)
                active |= plotInteractors[i].mouseLeave(active);

            return active;
        }

        /// <summary>
        /// Processes the lost focus notification.
        /// </summary>
        public void OnLostFocus()
        {
            for (int i = 0; i < plotInteractors.Length; i++)
                plotInteractors[i].lostFocus();
        }

        /// <summary>
        /// Processes the got focus notification.
        /// </summary>
        public void OnGotFocus()
        {
            for (int i = 0; i < plotInteractors.Length; i++)
                plotInteractors[i].gotFocus();
        }

        /// <summary>
        /// Gets the cursor to display at the specified position.
        /// </summary>
        /// <param name="posX">the x position.</param>
        /// <param name="posY">the y position.</param>
        /// <returns>The cursor to use, null to use the parents cursor.</returns>
        public Cursor getCursor(int posX, int posY)
        {
            Cursor result = null;
            // The first interactor in the chain that returns a cursor decides which cursor is
            // shown.
            for (int i = 0; i < plotInteractors.Length && result == null; i++)
                result = plotInteractors[i].getCursor(posX, posY);

            return result;
        }

        /// <summary>
        /// Raises the InteractorsChanged event.
        /// </summary>
        private void OnInteractorsChanged(EventArgs e)
        {
            if (InteractorsChanged != null) InteractorsChanged(this, e);
        }

        /// <summary>
        /// Sets the plot interactor.
        /// </summary>
        /// <param name="interactor">the plot interactor, or null to unset the plot interactor</param>
        /// <returns>The previous interactor</returns>
        public IPlotInteractor[] SetInteractor(IPlotInteractor interactor)
        {
            // Replacing the interactors also clears the plot interaction manager's posterity
            // curve. SetInteractors does not do this.
            m_plotInteractionManager.ClearPosterityCurve();

            for (int i = 0; i < plotInteractors.Length; i++)
                plotInteractors[i].Stop();

            IPlotInteractor[] oldInteractors = plotInteractors;
            if (interactor != null)
            {
                plotInteractors = new IPlotInteractor[] { interactor };
                // The single interactor is started even when the plot is inactive. SetInteractors
                // and AddInteractor start interactors only while the plot is active.
                interactor.Start();
            }
            else
            {
                plotInteractors = new IPlotInteractor[] { };
            }

            OnInteractorsChanged(EventArgs.Empty);
            return oldInteractors;
        }

        /// <summary>
        /// Sets the plot interactors.
        /// </summary>
        /// <param name="interactors">the plot interactors, or null to unset the plot interactors</param>
        /// <returns>The previous interactors</returns>
        public IPlotInteractor[] SetInteractors(IPlotInteractor[] interactors)
        {
            for (int i = 0; i < plotInteractors.Length; i++)
                plotInteractors[i].Stop();

            IPlotInteractor[] oldInteractors = plotInteractors;
            // A null array is replaced with an empty one, so the loops elsewhere never need a null
            // check.
            plotInteractors = interactors;
            if (plotInteractors != null)
            {
                if (plot.Active)
                {
                    for (int i = 0; i < plotInteractors.Length; i++)
                        plotInteractors[i].Start();
                }
            }
            else
            {
                plotInteractors = new IPlotInteractor[] { };
            }

            OnInteractorsChanged(EventArgs.Empty);
            return oldInteractors;
        }

        /// <summary>
        /// Adds a new interactor to this Plot Container.
        /// </summary>
        /// <param name="interactor">the plot interactor to be added</param>
        /// <param name="first">true if the interactor should be the first in the chain, false to add the interactor last in the chain</param>
        public void AddInteractor(IPlotInteractor interactor, bool first)
        {
            if (first)
            {
                plotInteractors = (IPlotInteractor[])ArrayUtilities.Insert(interactor, 0, plotInteractors);
            }
            else
            {
                plotInteractors = (IPlotInteractor[])ArrayUtilities.Add(plotInteractors, interactor);
            }

            if (plot.Active)
                interactor.Start();

            OnInteractorsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Adds one ore more interactors to this Plot Container.
        /// </summary>
        /// <param name="interactors">the plot interactors to be added</param>
        public void AddInteractors(IPlotInteractor[] interactors)
        {
            int count = plotInteractors.Length;
            int newCount = interactors.Length;
            // The array grows to make room and the new interactors are appended at the end of the
            // chain. Only the new ones are started.
            plotInteractors = (IPlotInteractor[])MemUtilities.realloc (plotInteractors, count + newCount);
            Array.Copy(interactors, 0, plotInteractors, count, newCount);

            if (plot.Active)
            {
                for (int i = 0; i < newCount; i++)
                    interactors[i].Start();
            }

            OnInteractorsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Removes an interactor from this Plot Container.
        /// </summary>
        /// <param name="interactor">the plot interactor to be removed</param>
        public void RemoveInteractor(IPlotInteractor interactor)
        {
            if (ArrayUtilities.Contains(plotInteractors, interactor))
            {
                // The interactor is stopped only while the plot is active, which mirrors the way
                // it was started.
                if (plot.Active)
                    interactor.Stop();

                plotInteractors = (IPlotInteractor[])ArrayUtilities.Remove(plotInteractors, interactor);
                OnInteractorsChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets if this Plot Container has a specified interactor.
        /// </summary>
        /// <param name="interactor">the plot interactor</param>
        /// <returns>True if this Plot Container has the specified interactor</returns>
        public bool HasInteractor(IPlotInteractor interactor)
        {
            for (int i = 0; i < plotInteractors.Length; i++)
            {
                if (plotInteractors[i] == interactor)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Get the plot parts that are currently selected.
        /// </summary>
        /// <returns>empty if no plot parts are selected</returns>
        public PlotPart[] getSelectedPlotParts()
        {
            return (PlotPart[])selectedPlotParts.ToArray(typeof(PlotPart));
        }

        /// <summary>
        /// Sets the selected plot parts.
        /// </summary>
        /// <param name="plotParts">The plot parts.</param>
        public void setSelectedPlotParts(PlotPart[] plotParts)
        {
            // Dispose handlers are removed from the old selection before it is cleared, so parts
            // that are no longer selected cannot call back into this helper. A null argument
            // clears the selection.
            for (int i = 0; i < selectedPlotParts.Count; i++)
            {
                ((PlotPart)selectedPlotParts[i]).Disposed -= plotPart_Disposed;
            }
            selectedPlotParts.Clear();

            int count = (plotParts != null ? plotParts.Length : 0);
            for (int i = 0; i < count; i++)
            {
                selectedPlotParts.Add(plotParts[i]);
                plotParts[i].Disposed += plotPart_Disposed;
            }
        }

        /// <summary>
        /// Plot part was disopsed. Remove it from the set of selected plot parts.
        /// </summary>
        /// <param name="source">The object that raised the event. Usually a plot part.</param>
        /// <param name="e">The EventArgs.</param>
        private void plotPart_Disposed(object source, EventArgs e)
        {
            // A disposed part is taken out of the selection, so that Copy never places it on the
            // clipboard.
            selectedPlotParts.Remove(source);
            ((PlotPart)source).Disposed -= plotPart_Disposed;
        }

        /// <summary>
        /// A Container adapter.
        /// Since this class is not abstract a default container is provided,
        /// which could useful for off-screen plotting.
        /// </summary>
        public class ContainerAdapter : IPlotContainer
        {
            private PlotContainerHelper owner;

            /// <summary>
            /// Keeps track of captures, since Control.Capture can only be
            /// enabled/disabled and not nested.
            /// </summary>
            private int nCaptures = 0;

            /// <summary>
            /// This is null for off-screen use. The cursor methods do nothing in that case, and
            /// capture is only counted.
            /// </summary>
            protected Control control;
            /// <summary>
            /// Constructs the Container adapter.
            /// </summary>
            /// <param name="control">The container control.</param>.
            protected ContainerAdapter(Control control, PlotContainerHelper owner)
            {
                // The adapter creates the owner's three built-in modes, so the helper's mode
                // properties stay null until an adapter is built.
                this.control = control;
                this.owner = owner;
                owner.zoomMode = new ZoomMode(this);
                owner.selectionMode = new PlotSelectionMode(this);
                owner.dataReaderMode = new DataReaderMode(this, control, false);
            }

            /// <summary>
            /// Constructs a non-abstract Container adapter. All the methods
            /// mentioned in IPlotContainer provides default implementations.
            /// </summary>
            protected ContainerAdapter(PlotContainerHelper owner)
                : this(null, owner)
            {
            }

            /// <summary>
            /// Sets the Form control.
            /// </summary>
            /// <param name="control">control.</param>.
            public void setControl(Control control)
            {
                this.control = control;
            }

            /// <summary>
            /// Gets the Form control.
            /// </summary>
            /// <returns>The control.</returns>
            public Control getControl()
            {
                return control;
            }

            /// <summary>
            /// Returns a new <see cref="HybridGraphics"/> instance initialized in accordance with
            /// the screen resolution.
            /// </summary>
            /// <returns>A <see cref="HybridGraphics"/> instance.</returns>
            public virtual HybridGraphics CreateGraphics()
            {
                if (owner.screenInterface != null)
                    return owner.screenInterface.CreateGraphics();
                else
                    return null;
            }

            /// <summary>
            /// Returns a new HybridGraphics instance initialized as an metrics graphics
            /// with the same transformation parameters as returned by
            /// CreateGraphics.
            /// </summary>
            /// <returns>An <see cref="HybridGraphics"/> instance.</returns>
            public virtual HybridGraphics CreateMetricsGraphics()
            {
                if (owner.screenInterface != null)
                    return owner.screenInterface.CreateMetricsGraphics();
                else
                    return null;
            }

            /// <summary>
            /// Starts a drag and drop operation.
            /// </summary>
            /// <returns>Always DragDropEffects.None.</returns>
            public virtual DragDropEffects DoDragDrop(object _object)
            {
                return DragDropEffects.None;
            }

            /// <summary>
            /// Captures or releases all mouse events.
            /// </summary>
            /// <param name="capture">True to capture the mouse events.
            /// False to stop capturing events.</param>
            public virtual void setCapture(bool capture)
            {
                // Control.Capture is set on every call, so a release turns capture off even while
                // nested captures remain counted.
                if (control != null) control.Capture = capture;
                if (capture)
                {
                    nCaptures++;
                }
                else
                {
                    // Extra releases are ignored, so the count never goes below zero.
                    if (nCaptures > 0) nCaptures--;
                }
            }

            /// <summary>
            /// Gets whether this container has the mouse capture.
            /// </summary>
            /// <returns>True if the container has the mouse capture.</returns>
            public virtual bool getCapture()
            {
                return nCaptures > 0;
            }

            /// <summary>
            /// Gets the current selected plot parts.
            /// </summary>
            /// <returns>An array with the selected PlotParts. Empty array if there are none selected plot parts.</returns>
            public virtual PlotPart[] getSelectedPlotParts()
            {
                return (PlotPart[])owner.selectedPlotParts.ToArray(typeof(PlotPart));
            }

            /// <summary>
            /// Selects the specified plot parts.
            /// </summary>
            public virtual void setSelectedPlotParts(PlotPart[] plotParts)
            {
                owner.setSelectedPlotParts(plotParts);
            }

            /// <summary>
            /// Records the current axis range, so that the zoom operation
            /// can later be undone.
            /// </summary>
            /// <param name="id">An id identifying the event that caused the range to be saved.</param>
            /// <param name="merge">Merge with last recorded state if the last recorded state
            /// has the same id.</param>
            public virtual void saveZoomState(int id, bool merge)
            {
                owner.saveZoomState(id, merge);
            }

            /// <summary>
            /// Gets the plot.
            /// </summary>
            /// <returns>The plot.</returns>
            public Plot getPlot()
            {
                return owner.plot;
            }

            /// <summary>
            /// Moves the cursor.
            /// </summary>
            /// <param name="x">The x coordinate.</param>
            /// <param name="y">The y coordinate.</param>
            public virtual void setCursorPos(int x, int y)
            {
                if (control == null) return;

                Point p = control.PointToScreen(new Point(x, y));
                User.SetCursorPos(p.X, p.Y);
            }

            /// <summary>
            /// Restricts the cursor ot the specified rectangle, or release the cursor.
            /// </summary>
            /// <param name="rect">The rectangle.</param>
            public virtual void clipCursor(RectangleF rect)
            {
                if (control == null) return;

                // An empty rectangle releases the cursor clip instead of restricting the cursor.
                if (rect.IsEmpty)
                {
                    User.ClipCursor(null);
                }
                else
                {
                    // Convert coordinates to global coordinates
                    Point p1 = control.PointToScreen(new Point((int)rect.Left, (int)rect.Top));
                    Point p2 = control.PointToScreen(new Point((int)rect.Right, (int)rect.Bottom));
                    RECT r = new RECT();
                    r.left = p1.X;
                    r.top = p1.Y;
                    r.right = p2.X;
                    r.bottom = p2.Y;
                    User.ClipCursor(r);
                }
            }

            /// <summary>
            /// Redraws the entire plot.
            /// </summary>
            public virtual void Redraw()
            {
                if (owner.screenInterface != null)
                {
                    using (HybridGraphics g = CreateMetricsGraphics())
                    {
                        if(g != null)
                            owner.updatePlot(g, true, owner.plot.GraphBounds);
                    }
                }
            }

            /// <summary>
            /// Redraws an area of the plot.
            /// </summary>
            public virtual void Redraw(RectangleF rect)
            {
                if (owner.screenInterface != null)
                {
                    // The area is invalidated before the update, which runs without invalidateAll.
                    // This limits the repaint to that area unless layout or scaling changes.
                    owner.screenInterface.Invalidate(rect.Left, rect.Top, rect.Width, rect.Height);
                    using (HybridGraphics g = CreateMetricsGraphics())
                    {
                        if (g != null)
                            owner.updatePlot(g, false, owner.plot.GraphBounds);
                    }
                }
            }

            /// <summary>
            /// Starts or stops continuous scrolling.
            /// </summary>
            /// <param name="xSpeed">The horizontal scroll speed, 
            /// zero or negative value to stop horizontal scrolling</param>
            /// <param name="ySpeed">The vertical scroll speed, 
            /// zero or negative value to stop vertical scrolling.</param>
            public virtual void ContinuousScroll(float xSpeed, float ySpeed)
            {
                owner.continuousScroll(xSpeed, ySpeed);
            }

            /// <summary>
            /// Invalidates the autoscale setting of the specified axis type.
            /// This causes the plot container to disable the specified autoscale.
            /// </summary>
            /// <param name="axisType">type of the axis.</param>
            public virtual void invalidateAutoscale(AxisType axisType)
            {
                if (axisType == AxisType.X)
                {
                    owner.setAutoscaleX(false);
                }
                else if (axisType == AxisType.Y)
                {
                    owner.setAutoscaleY(false);
                }
            }

            /// <summary>
            /// Sets the plot interactors.
            /// </summary>
            /// <param name="interactors">the plot interactors, or null to unset the plot interactors</param>
            /// <returns>The previous interactors</returns>
            public virtual IPlotInteractor[] SetInteractors(IPlotInteractor[] interactors)
            {
                return owner.SetInteractors(interactors);
            }

            /// <summary>
            /// Adds a new interactor to this Plot Container.
            /// </summary>
            /// <param name="interactor">the plot interactor to be added</param>
            /// <param name="first">true if the interactor should be the first in the chain, false to add the interactor last in the chain</param>
            public virtual void AddInteractor(IPlotInteractor interactor, bool first)
            {
                owner.AddInteractor(interactor, first);
            }

            /// <summary>
            /// Enters the specific user interaction mode.
            /// </summary>
            /// <param name="mode">the mode</param>
            public virtual void enterMode(IUIMode mode)
            {
                owner.modeTracker.enterMode(mode, false);
            }

            /// <summary>
            /// Leaves the current user interaction mode and returns to the previous mode.
            /// </summary>
            public virtual void leaveMode()
            {
                owner.modeTracker.leaveMode(false);
            }

            /// <summary>
            /// Returns the current user interaction mode.
            /// </summary>
            /// <returns>the current mode.</returns>
            public virtual IUIMode getCurrentMode()
            {
                return owner.modeTracker.getCurrentMode();
            }

            /// <summary>
            /// Gets the object that is used to get complete access to the plot interaction manager.
            /// </summary>
            /// <value>The object that is used to get complete access to the plot interaction manager.</value>
            public IPlotInteractionManager PlotInteractorManager
            {
                get { return owner.m_plotInteractionManager; }
            }
        }

        /// <summary>
        /// This class provide continuous scrolling of the plot.
        /// </summary>
        internal class ContinuousScroller
        {
            private PlotContainerHelper owner;
            private float xSpeed, ySpeed;
            private Timer timer;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="owner">The plot container which owns the scroller.</param>
            /// <param name="xSpeed">The horizontal scroll speed.</param>
            /// <param name="ySpeed">The vertical scroll speed.</param>
            internal ContinuousScroller(PlotContainerHelper owner, float xSpeed, float ySpeed)
            {
                this.owner = owner;
                this.xSpeed = xSpeed;
                this.ySpeed = ySpeed;
            }

            /// <summary>
            /// Sets the scroll speed.
            /// </summary>
            /// <param name="xSpeed">The horizontal scroll speed.</param>
            /// <param name="ySpeed">The vertical scroll speed.</param>
            internal void setSpeed(float xSpeed, float ySpeed)
            {
                this.xSpeed = xSpeed;
                this.ySpeed = ySpeed;
            }

            /// <summary>
            /// Handles the timerTick event.
            /// Causes the plot container to scroll the plot.
            /// </summary>
            /// <param name="source">The source of the event.</param>
            /// <param name="e">The EventArgs</param>
            private void timer_timer(object source, EventArgs e)
            {
                try
                {
                    // Speeds are truncated to whole pixels on each tick. For example, a speed of
                    // 0.9 scrolls nothing, and 2.5 scrolls 2 px every 40 ms.
                    owner.scrollRange((int)(xSpeed * X_SPEED_FACTOR), (int)(ySpeed * Y_SPEED_FACTOR));
                }
                catch (Exception tex)
                {
                    ExceptionManager.UnexpectedException(tex);
                }
            }

            /// <summary>
            /// Starts the scroller.
            /// </summary>
            internal void start()
            {
                // Stopping first means a repeated start never leaves two timers running.
                stop();
                timer = new Timer();
                timer.Tick += timer_timer;
                timer.Interval = SCROLL_INTERVAL;
                timer.Enabled = true;
            }

            /// <summary>
            /// Stops the scroller.
            /// </summary>
            internal void stop()
            {
                if (timer != null)
                {
                    timer.Enabled = false;
                    timer = null;
                }
            }
        }

        /// <summary>
        /// Represents a zoom state which can be undone.
        /// </summary>
        private class PlotZoomState
        {
            internal int id;
            internal AxisZoomState[] axisZoomStates;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="id">The id of the zoom state.</param>
            /// <param name="axisZoomStates">The axis zoom states contained by this zoom state.</param>
            internal PlotZoomState(int id, AxisZoomState[] axisZoomStates)
            {
                this.id = id;
                this.axisZoomStates = axisZoomStates;
            }
        }

        /// <summary>
        /// Represents a single axis zoom state.
        /// </summary>
        internal class AxisZoomState
        {
            internal Axis axis;
            internal Range range;
            internal StandardAutoscale stdAutoscale;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="axis">The axis.</param>
            /// <param name="range">The axis range.</param>
            /// <param name="stdAutoscale">The standard autoscale of the axis.</param>
            internal AxisZoomState(ScalarAxis axis, Range range, StandardAutoscale stdAutoscale)
            {
                this.axis = axis;
                this.range = range;
                this.stdAutoscale = stdAutoscale;
            }
        }
    }
}
