/*
 * Lets the user drag events of EventPlotParts along their axis with the mouse. A left press within
 * MAX_HIT_DISTANCE pixels of an event, or a move armed by moveEvent, calls startMove: the event is
 * hidden, the mouse captured and clipped, and a timer keeps calling updateMove with the last mouse
 * position, so autoscrolling continues while the mouse is still. updateMove redraws the mark at
 * its old position, then draws it at the new one, raising EventMoving so handlers can adjust the
 * position. endMove raises EventMove, shows the event again and clears the drag state. Start must
 * run before any move, because it creates the timer that startMove and endMove use.
 */
using System;
using GaltaVan.Diagnostics;
using System.Drawing;

using System.Windows.Forms;


using GaltaVan.Util;
using GaltaVan.Drawing;
using System.Drawing.Drawing2D;


namespace GaltaVan.UI.Plots 
{
	/// <summary>
	/// A class that makes it possible to interactively move an event,
	/// for instance during making a simulation script.
	/// </summary>
	public class EventMover : PlotInteractorAdapter
	{
	    /// <summary>
	    /// A hit needs a distance strictly below this, so 0 to 2 pixels along the axis.
	    /// </summary>
	    protected const int MAX_HIT_DISTANCE = 3;
        /// <summary>
        /// Both cursors are loaded from resources located relative to the EventMover type.
        /// </summary>
        protected static readonly Cursor HAND_CURSOR =  new Cursor(typeof(EventMover), "hand_horiz.cur");
        protected static readonly Cursor CLOSED_HAND_CURSOR = new Cursor(typeof(EventMover), "closedhand_horiz.cur");
	    /// <summary>
	    /// Plot and screen positions of the dragged event as last drawn, needed to redraw it at the
	    /// same place.
	    /// </summary>
	    protected double currentPos;
	    protected int currentScreenPos;
        protected IPlotContainer plotContainer;
        protected EventPlotPart singleEventPlotPart;
        /// <summary>
        /// Cached array of the last part looked up; getPlotDataArray re-reads the column indices
        /// when a part returns a different array.
        /// </summary>
        private PlotDataArray plotDataArray;
        protected int nPlotDataEntries;
        /// <summary>
        /// Column indices of the event position and event text; -1 until a matching column is
        /// found.
        /// </summary>
        protected int indexEventPos = -1;
        protected int indexEventStr =-1;
        protected PlotData plotData;
        private EventPlotPart movingPlotPart;
        /// <summary>
        /// A value of 0 or more means a drag is in progress on movingPlotPart.
        /// </summary>
        protected int indexMovingEvent = -1;
        private EventPlotPart eventPlotPartToMove;
        /// <summary>
        /// A move armed by moveEvent without directMove; the next left press starts it.
        /// </summary>
        protected int indexEventToMove = -1;
	    /// <summary>
	    /// The timer uses this to repeat updateMove while the mouse does not move.
	    /// </summary>
	    private Point  lastMousePos = new Point();
	    /// <summary>
	    /// True while a moving mark is drawn on screen, so it is redrawn at the old position before
	    /// the next draw.
	    /// </summary>
	    private bool eventDrawn = false;
	    private bool drawEventAfterScroll = false;
	    private bool autoscroll = true;
        private Timer timer;

        /// <summary>
        /// One instance is reused for every EventMove and EventMoving call.
        /// </summary>
        private EventMoveEventArgs eventMoveEvent = new EventMoveEventArgs();

	    public EventMover(IPlotContainer plotContainer, EventPlotPart eventPlotPart)
		{
            this.plotContainer = plotContainer;
            this.singleEventPlotPart = eventPlotPart;
		}

        public EventMover(IPlotContainer plotContainer) : this(plotContainer, null)
        {
        }

        public EventPlotPart SingleEventPlotPart
        {
            get { return singleEventPlotPart; }
            set 
            {
                singleEventPlotPart = value;
                // Clearing the cache makes the next getPlotDataArray re-read the column indices.
                this.plotDataArray = null;
          }
        }


        public bool getAutoscroll()
        {
            return this.autoscroll;
        }

        public void setAutoscroll(bool value)
        {
            autoscroll = value;
            // Passes a zero offset, as updateMove does when the cursor is inside the plot area.
            plotContainer.ContinuousScroll(0, 0);
        }

        /// <summary>
        /// Example: column types STRING, X, X give indexEventStr 0 and indexEventPos 1, because
        /// only the first column of each type is kept. The PlotData buffer is sized to the column
        /// count and reused for every row read.
        /// </summary>
        private void getPlotDataIndices()
        {
            this.nPlotDataEntries = 0;

            this.indexEventPos = -1;
            this.indexEventStr = -1;
            this.plotData  = null;

            if (plotDataArray != null)
            {
                PlotDataType[] plotDataTypes = plotDataArray.getDataTypes();

                this.nPlotDataEntries = plotDataTypes.Length;

                for (int i = 0; i < nPlotDataEntries; i++)
                {
                    if (plotDataTypes[i] == PlotDataType.X && this.indexEventPos == -1)
                    {
                        this.indexEventPos = i;
                    }
                    else if (plotDataTypes[i] == PlotDataType.STRING && this.indexEventStr == -1)
                    {
                        indexEventStr = i;
                    }
                }
                plotData = new PlotData(nPlotDataEntries);
            }
        }


        private PlotDataArray getPlotDataArray(EventPlotPart plotPart)
        {
            PlotDataArray ea = plotPart.getPlotDataArray();
            if (ea != this.plotDataArray)
            {
                this.plotDataArray = ea;
                getPlotDataIndices();
            }
            return plotDataArray;
        }

        private HybridGraphics createGraphics(EventPlotPart plotPart)
        {
            // The part argument is not used; the caller disposes the graphics.
            return plotContainer.CreateGraphics();
        }


        /// <summary>
        /// The event is hidden and the plot redrawn before any moving mark is drawn, so the stored
        /// drawing no longer shows it.
        /// </summary>
        private void startMove(EventPlotPart plotPart, int x, int y, int index, bool setCursorPos)
        {
            movingPlotPart = plotPart;
            indexMovingEvent = index;

            plotPart.hideEvent(index);
            Plot plot = plotContainer.getPlot();

            RectangleF pb = plot.PlotPartArea;
            RectangleF gb = plot.GraphBounds;

            plotContainer.setCapture(true);

            plotContainer.Redraw();
            
            double evPos = plotPart.getEventPosition(index);
            if (setCursorPos)
            {
                // Example: an event scrolled out of view gives an x outside the plot part area, so
                // the cursor goes to the area's horizontal centre.
                x = plotPart.AxisScaler.PlotToScreen(evPos);
                if ((x < pb.Left) || (x > pb.Right))
                {
                    x = (int)(pb.Left + pb.Width / 2);
                }
                y = (int)(pb.Top + pb.Height / 2);
                plotContainer.setCursorPos(x, y);
            }
            else
            {
                // On a mouse press the mark is drawn at the pointer at once; when the cursor is
                // moved instead, the next mouse move or timer tick draws it.
                updateMove(x, y);
            }

            plotContainer.clipCursor(new RectangleF(gb.Left, pb.Top, gb.Right, pb.Bottom));
            // Requires Start to have created the timer.
            timer.Start();
        }


        private void updateMove(float x, float y)
        {
            Plot plot = plotContainer.getPlot();
            
            using (HybridGraphics g = createGraphics(movingPlotPart))
            {
                if (eventDrawn)
                {
                    movingPlotPart.DrawEventAt(g, indexMovingEvent, currentPos, currentScreenPos, true);
                }

                // Example: with the cursor 20 pixels left of the plot part area, the container
                // scrolls by -20 and x is clamped to the left edge.
                if (autoscroll)
                {
                    RectangleF pr = plot.PlotPartArea;
                    if (x < pr.Left)
                    {
                        plotContainer.ContinuousScroll(x - pr.Left, 0);
                        x = pr.Left;
                    }
                    else if (x > pr.Right)
                    {
                        plotContainer.ContinuousScroll(x - pr.Right, 0);
                        x = pr.Right;
                    }
                    else
                    {
                        plotContainer.ContinuousScroll(0, 0);
                    }
                }

                currentPos = movingPlotPart.AxisScaler.ScreenToPlot(x);

                eventMoveEvent.eventIndex = indexMovingEvent;
                eventMoveEvent.pos = currentPos;
                // Handlers may change pos, for example to snap it, and the adjusted value is what
                // gets drawn.
                OnEventMoving(eventMoveEvent);
                currentPos = eventMoveEvent.pos;

                currentScreenPos = movingPlotPart.AxisScaler.PlotToScreen(currentPos);
                movingPlotPart.DrawEventAt(g, indexMovingEvent, currentPos, currentScreenPos, true);

                eventDrawn = true;
            }
        }


        /// <summary>
        /// Stops the timer first, so no tick calls updateMove on the state cleared below.
        /// </summary>
        private void endMove(int x, int y)
        {
            timer.Stop();

            Plot plot = plotContainer.getPlot();
            using (HybridGraphics g = createGraphics(movingPlotPart))
            {
                if (eventDrawn)
                {
                    movingPlotPart.DrawEventAt(g, indexMovingEvent, currentPos, currentScreenPos, true); 
                }
                eventDrawn = false;
            }

            {
                RectangleF pr = plot.PlotPartArea;
                // The pointer is clamped to the plot part area before the final position is
                // computed.
                if (x < pr.Left)
                {
                    x = (int) pr.Left;
                }
                else if (x > pr.Right)
                {
                    x = (int) pr.Right;
                }
                currentPos = movingPlotPart.AxisScaler.ScreenToPlot(x);

                eventMoveEvent.eventIndex = indexMovingEvent;
                eventMoveEvent.pos = currentPos;
                // EventMove receives this clamped pointer position; EventMoving is not raised for
                // it.
                OnEventMove(eventMoveEvent);
                    
                plotContainer.ContinuousScroll(0, 0);


                // The event is shown again and capture and clipping are released before the final
                // redraw.
                movingPlotPart.showEvent(indexMovingEvent);
                movingPlotPart = null;
                indexMovingEvent = -1;
                plotContainer.setCapture(false);
                plotContainer.clipCursor(Rectangle.Empty);

                plotContainer.Redraw();
            }
        }



        /// <summary>
        /// With directMove the drag starts now and the cursor is moved to the event; otherwise the
        /// move is armed for the next left press. Needs a part given at construction or through
        /// SingleEventPlotPart.
        /// </summary>
        public void moveEvent(int index, bool directMove)
        {
            if (this.singleEventPlotPart == null)
            {
                throw new System.InvalidOperationException("No EventPlotPart was supplied to EventMover");
            }

            if (directMove)
            {
                startMove(singleEventPlotPart, 0, 0, index, true);
            }
            else
            {
                eventPlotPartToMove = singleEventPlotPart;
                indexEventToMove = index;
            }
        }

        /// <summary>
        /// Same as the other overload, for any given part.
        /// </summary>
        public void moveEvent(EventPlotPart eventPlotPart, int index, bool directMove)
        {
            if (directMove)
            {
                startMove(eventPlotPart, 0, 0, index, true);
            }
            else
            {
                indexEventToMove = index;
                this.eventPlotPartToMove = eventPlotPart;
            }
        }

        public event EventMoveEventHandler EventMove;

        protected virtual void OnEventMove(EventMoveEventArgs e)
        {
            if (EventMove != null)
            {
                EventMove(this, e);
            }
        }

        public event EventMoveEventHandler EventMoving;

        protected virtual void OnEventMoving(EventMoveEventArgs e)
        {
            if (EventMoving != null)
            {
                EventMoving(this, e);
            }
        }

        /// <summary>
        /// With a single part set only it is searched; otherwise one pass counts the plot's
        /// EventPlotParts and a second fills an array of that size.
        /// </summary>
        private EventPlotPart[] getEventPlotParts()
        {
            if (singleEventPlotPart != null)
            {
                return new EventPlotPart[]{ singleEventPlotPart };
            }
            else
            {
                PlotPart[] genPlotParts = plotContainer.getPlot().getPlotParts();
                int nEventPlotParts = 0;
                for (int i = 0; i < genPlotParts.Length; i++)
                {
                    if (genPlotParts[i] is EventPlotPart)
                    {
                        nEventPlotParts++;
                    }
                }

                EventPlotPart[] plotParts = new EventPlotPart[nEventPlotParts];
                int curPlotPart = 0;
                for (int i = 0; i < genPlotParts.Length; i++)
                {
                    if (genPlotParts[i] is EventPlotPart)
                    {
                        plotParts[curPlotPart++] = (EventPlotPart)genPlotParts[i];
                    }
                }
                return plotParts;
            }

        }


        class EventInfo
        {
            internal EventInfo(EventPlotPart eventPlotPart, int index)
            {
                this.eventPlotPart = eventPlotPart;
                this.index = index;
            }
            internal EventPlotPart eventPlotPart;
            internal int index;
        }

        /// <summary>
        /// Only events inside the scaler's visible range count, measured along x for an X axis and
        /// along y otherwise. Example: event at screen 102, cursor at 100 gives distance 2 and a
        /// hit; distance 3 is a miss. On ties the earlier event is kept.
        /// </summary>
        private EventInfo getClosestEvent(int x, int y)
        {
            EventPlotPart[] eventPlotParts= getEventPlotParts();
            EventPlotPart curClosestPlotPart = null;
            int curClosestIndex = -1;

            int curBestDist = Int32.MaxValue;

            for (int i = 0; i < eventPlotParts.Length; i++)
            {
                EventPlotPart ep = eventPlotParts[i];

                PlotDataArray ea = this.getPlotDataArray(ep);
                // The array stays locked while rows are read, and the finally block releases it
                // even when a row read throws.
                ea.Lock();
                try
                {
                    ScalarAxis scalarAxis = ep.getAxis();
                    Range plotRange = ep.AxisScaler.GetRange();


                    for (int indCurEvent = 0; indCurEvent < ea.getNumData(); indCurEvent++)
                    {
                        ea.getDataAt(indCurEvent, plotData);

                        // Reads the position from the first X column found by getPlotDataIndices.
                        double evPos = plotData.entries[this.indexEventPos].val;

                        if (evPos >= plotRange.Min && evPos <= plotRange.Max)
                        {
                            int screenPos = ep.AxisScaler.PlotToScreen((double)evPos);

                            int dist;
                            if (scalarAxis.AxisType == AxisType.X )
                            {
                                dist = Math.Abs(screenPos - x);
                            }
                            else
                            {
                                dist = Math.Abs(screenPos - y);
                            }
                            if (dist < curBestDist)
                            {
                                curBestDist = dist;
                                curClosestIndex = indCurEvent;
                                curClosestPlotPart = ep;
                            }
                        }
                    }
                }
                finally
                {
                    ea.Unlock();
                }
            }

            if (curBestDist < MAX_HIT_DISTANCE)
            {
                return new EventInfo(curClosestPlotPart, curClosestIndex);
            }

            return null;
        }

        /// <summary>
        /// Closed hand while dragging, open hand over an event that can be hit, and null otherwise.
        /// </summary>
        public override Cursor getCursor(int cursorPosX, int cursorPosY)
        {
            if (indexMovingEvent >= 0) 
            {
                return CLOSED_HAND_CURSOR;
            }

            EventInfo ei = getClosestEvent(cursorPosX, cursorPosY);
            if (ei != null)
            {
                return HAND_CURSOR;
            }

            return null;
        }


        public override bool mouseMove(MouseEventArgs e, Keys modifierKeys, bool handled)
        {
            // Stored for the timer, which repeats updateMove at this position.
            this.lastMousePos.X = e.X;
            this.lastMousePos.Y = e.Y;
            if (indexMovingEvent >= 0)
            {
                updateMove(e.X, e.Y);
                return true;
            }

            // When another interactor has not handled the move, hovering over an event still
            // reports it handled.
            if (!handled)
            {
                EventInfo ei = getClosestEvent(e.X, e.Y);
                if (ei != null)
                {
                    return true;
                }

            }

            return false;
        }

        public override bool mouseDown(MouseEventArgs e, Keys modifierKeys, bool handled)
        {
            if (handled)
            {
                return false;
            }

            this.lastMousePos.X = e.X;
            this.lastMousePos.Y = e.Y;

            if (e.Button == MouseButtons.Left)
            {
                // A press during a drag ends it; this ends a drag begun by a direct moveEvent,
                // where no button is held.
                if (indexMovingEvent >= 0)
                {
                    endMove(e.X, e.Y);
                    return true;
                }
                else if (indexEventToMove >= 0)
                {
                    // The armed move is cleared before starting, so it is used once.
                    int index = indexEventToMove;
                    indexEventToMove = -1;
                    startMove(this.eventPlotPartToMove, e.X, e.Y, index, false);
                    return true;

                }
                else
                {
                    EventInfo ei = getClosestEvent(e.X, e.Y);
                    if (ei != null)
                    {
                        startMove(ei.eventPlotPart, e.X, e.Y, ei.index, false);
                        return true;
                    }
                }
            }
            return false;
        }

        public override bool mouseUp(MouseEventArgs e, Keys modifierKeys, bool handled)
        {
            // Releasing the left button ends a drag started by a press, giving press-drag-release
            // behaviour.
            if (e.Button == MouseButtons.Left && indexMovingEvent >= 0)
            {
                endMove(e.X, e.Y);
                return true;
            }

            return false;
        }



        public override void Paint(HybridGraphics g, RectangleF paintRect)
        {
            // Draws the moving mark again after the container repaints, so it stays visible during
            // the drag.
            if (indexMovingEvent >= 0 && eventDrawn)
            {
                Plot plot = plotContainer.getPlot();

                movingPlotPart.DrawEventAt(g, indexMovingEvent, currentPos, currentScreenPos, true); 
            }
        }


        /// <summary>
        /// A scrolling operation has been started.
        /// </summary>
        /// <param name="axisType">The axis type to be scrolled</param>
        public override void startScroll(AxisType axisType)
        {
            // The mark is removed before the plot scrolls and flagged to be drawn again when the
            // scroll ends.
            if (eventDrawn)
            {
                Plot plot = plotContainer.getPlot();
                HybridGraphics g = createGraphics(movingPlotPart);
                movingPlotPart.DrawEventAt(g, indexMovingEvent, this.currentPos, currentScreenPos, true);
                eventDrawn = false;
                drawEventAfterScroll = true;
                g.Dispose();
            }
        }

        public override void endScroll(AxisType axisType)
        {
            if (drawEventAfterScroll)
            {

                Plot plot = plotContainer.getPlot();
                HybridGraphics g = createGraphics(movingPlotPart);
                // The mark keeps its screen position, so its plot position is recomputed for the
                // scrolled axis.
                currentPos = movingPlotPart.AxisScaler.ScreenToPlot(currentScreenPos);
                movingPlotPart.DrawEventAt(g, indexMovingEvent, this.currentPos, currentScreenPos, true);
                eventDrawn = true;
                g.Dispose();
                drawEventAfterScroll = false;
            }
        }



        private void timer_Timer(object source, EventArgs e)
        {
            try
            {
                // The catch keeps an exception from escaping the timer's Tick handler.
                if (indexMovingEvent >= 0)
                {
                    updateMove(lastMousePos.X, lastMousePos.Y);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.UnexpectedException(ex);
            }
        }



        public override void Start()
        {
            // Ticks every 100 ms; startMove starts and endMove stops it.
            timer = new Timer();
            timer.Interval = 100;
            timer.Tick += new EventHandler(this.timer_Timer);
        }

        public override void Stop()
        {
            // Disposes the timer created in Start and clears the reference.
            timer.Dispose();
            timer = null;
        }
	}
}
