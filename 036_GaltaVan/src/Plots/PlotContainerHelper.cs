/*
 * Sits between a PlotControl and its interaction tools. It keeps an ordered tool array and passes
 * mouse, paint, hover, cursor and redraw notices to each tool in turn. It records an autoscale
 * mode per axis and pushes it into every horizontal or vertical axis entry, redrawing and raising
 * ViewChanged when anything changes. Optional scroller controls report presses and drags, and a
 * drag against a fixed axis end switches that axis's autoscale off. A bounded stack snapshots axis
 * ranges and modes for undo. While BeginUpdate/EndUpdate nesting is open, redraw requests only set
 * a pending flag. The nested adapter gives tools a route back to the host control and the
 * container.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using PlotCore;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Util;
using GaltaVan.Drawing;

using GaltaVan.UI;

namespace Plots
{
	public sealed partial class PlotContainer : IDisposable
	{
		/// <summary>
		/// Gives tools one object through which they reach the host control, the cursor, the
		/// selection, the undo stack, tool registration and the mode tracker. Nearly every member
		/// delegates to the owning container.
		/// </summary>
		public class PlotHostAdapter : ChartHost
		{
			#region "fields"
			private PlotContainer container; // the owning container
			/// <summary>
			/// Counts SetCapture(true) calls not yet matched by SetCapture(false). It never drops
			/// below zero.
			/// </summary>
			private int captureCount;
			protected System.Windows.Forms.Control hostControl;
			#endregion

			#region "constructors"
			/// <summary>
			/// Writes new ZoomTool, PanTool and SelectTool instances into the container, so
			/// building another adapter for the same container replaces the tools the earlier one
			/// made. c may be null; the cursor methods then do nothing until SetHostControl
			/// supplies a control.
			/// </summary>
			protected PlotHostAdapter(System.Windows.Forms.Control c, PlotContainer s)
			{
				hostControl = c;
				container = s;
				s.ZoomTool = new ZoomMode(this);
				s.PanTool = new PermanentModeController(this);
				s.SelectTool = new SelectMode(this, c, false);
			}

			protected PlotHostAdapter(PlotContainer s) : this(null, s) { } // explicit invocation of the above constructor
			/// <summary>
			/// Only replaces the field. The SelectMode built in the constructor was given the
			/// control that was current at that time.
			/// </summary>
			public void SetHostControl(System.Windows.Forms.Control c)
			{
				hostControl = c;
			}

			public System.Windows.Forms.Control GetHostControl() { return hostControl; }
			#endregion

			#region "methods"
			/// <summary>
			/// Returns null when the container has no screen interface, so callers must check the
			/// result.
			/// </summary>
			public virtual DrawContext CreateGraphics() { return container.screenInterface == null ? null : container.screenInterface.CreateGraphics(); }

            public virtual DrawContext CreateMetricsGraphics() { return container.screenInterface == null ? null : container.screenInterface.CreateMetricsGraphics(); }
            /// <summary>
            /// By default every drag payload is refused; subclasses may override this.
            /// </summary>
            public virtual DragDropEffects GetDragEffect(object v) { return DragDropEffects.None; }

			/// <summary>
			/// The control's Capture flag follows the latest call, but the counter tracks nesting.
			/// Example: true, true, false leaves Capture false on the control while IsCapturing
			/// still reports true, with a count of 1.
			/// </summary>
			public virtual void SetCapture(bool f)
			{
				if (hostControl != null) hostControl.Capture = f;
				if (f) captureCount++; else if (captureCount > 0) captureCount--;
			}

			public virtual bool IsCapturing() { return captureCount > 0; }

            /// <summary>
            /// Builds a new array on each call, so changing the returned array does not change the
            /// container's selection list.
            /// </summary>
            public virtual CurveHost[] GetSelection() { return (CurveHost[])container.selectedItems.ToArray(typeof(CurveHost)); }
			public virtual void SetSelection(CurveHost[] v) { container.SetSelectedItems(v); }

            /// <summary>
            /// When replace is true, PushUndo skips the push if the newest snapshot already has the
            /// same level.
            /// </summary>
            public virtual void RecordUndo(int level, bool replace) { container.PushUndo(level, replace); }

            public PlotControl GetPlot() { return container.Plot; }

			/// <summary>
			/// Converts the client coordinates to screen coordinates before moving the system
			/// cursor.
			/// </summary>
			public virtual void SetCursorPosition(int x, int y)
			{
				if (hostControl == null) return;
				Point pt = hostControl.PointToScreen(new Point(x, y));
				ScreenHelper.SetCursorPos(pt.X, pt.Y);
			}

			/// <summary>
			/// An empty rectangle releases the clip. Otherwise the float corners are truncated to
			/// ints and then mapped to the screen. Example: r = (10.7, 5.2, width 100, height 50)
			/// gives client corners (10,5) and (110,55), because Right 110.7 becomes 110 and Bottom
			/// 55.2 becomes 55.
			/// </summary>
			public virtual void ClipCursor(RectangleF r)
			{
				if (hostControl == null) return;
				if (r.IsEmpty) ScreenHelper.ClipCursor(null);
				else
				{
					Point p1 = hostControl.PointToScreen(new Point((int)r.Left, (int)r.Top));
					Point p2 = hostControl.PointToScreen(new Point((int)r.Right, (int)r.Bottom));
                    ScreenRect rect = default(ScreenRect);
					rect.Left = p1.X;
					rect.Top = p1.Y;
					rect.Right = p2.X;
					rect.Bottom = p2.Y;
					ScreenHelper.ClipCursorTo(ref rect);
				}
			}

			/// <summary>
			/// A step of (0,0) stops any running auto-scroll; see AutoScrollTo.
			/// </summary>
			public virtual void AutoScroll(float x, float y) { container.AutoScrollTo(x, y); }
			/// <summary>
			/// Sets that axis's autoscale to Fixed. Any orientation other than Horizontal or
			/// Vertical does nothing.
			/// </summary>
			public virtual void ResetAxisView(AxisOrientation a) { if (a == AxisOrientation.Horizontal) container.SetXEnabled(false); else if (a == AxisOrientation.Vertical) container.SetYEnabled(false); }
			public virtual InteractionBase[] SetTools(InteractionBase[] p) { return container.SetTools(p); }
			public virtual void AddTool(InteractionBase p, bool f) { container.AddTool(p, f); }
            /// <summary>
            /// Mode calls go to whatever tracker the container holds at the time, so a tracker
            /// swapped in through SetModeTracker is used from then on.
            /// </summary>
            public virtual void EnterMode(IUIMode m) { container.Modes.enterMode(m, false); }
            public virtual void LeaveMode() { container.Modes.leaveMode(false); }
            public virtual IUIMode GetCurrentMode() { return container.Modes.getCurrentMode(); }
			#endregion
		}

		#region "events"
		/// <summary>
		/// Each accessor reads the current delegate, builds the combined one, and stores it only if
		/// the field still holds the value it read; otherwise it retries. This way concurrent add
		/// and remove calls cannot lose a subscription.
		/// </summary>
		public event System.EventHandler ViewChanged
		{
			add
			{
				for (; ; )
				{
					System.EventHandler handler = viewChanged;
					System.EventHandler handler2 = (System.EventHandler)((System.EventHandler)Delegate.Combine(handler, value));
					// CompareExchange returns the field's previous value. Equality with handler
					// means no other thread wrote in between, so the new delegate was stored.
					if (System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref viewChanged, handler2, handler) == handler)
					{
						break;
					}
				}
			}
			remove
			{
				for (; ; )
				{
					System.EventHandler handler = viewChanged;
					System.EventHandler handler2 = (System.EventHandler)((System.EventHandler)Delegate.Remove(handler, value));
					if (System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref viewChanged, handler2, handler) == handler)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Uses the same retry pattern as ViewChanged. The event is raised from OnDragging and
		/// OnDragEnded with the shared viewEventArgs instance.
		/// </summary>
		public event PlotViewEventHandler ModeChanged
		{
			add
			{
				for (; ; )
				{
					PlotViewEventHandler handler = modeChanged;
					PlotViewEventHandler handler2 = (PlotViewEventHandler)((PlotViewEventHandler)Delegate.Combine(handler, value));
                    if (System.Threading.Interlocked.CompareExchange<PlotViewEventHandler>(ref modeChanged, handler2, handler) == handler)
					{
						break;
					}
				}
			}
			remove
			{
				for (; ; )
				{
					PlotViewEventHandler handler = modeChanged;
					PlotViewEventHandler handler2 = (PlotViewEventHandler)((PlotViewEventHandler)Delegate.Remove(handler, value));
					if (System.Threading.Interlocked.CompareExchange<PlotViewEventHandler>(ref modeChanged, handler2, handler) == handler)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Uses the same retry pattern. OnRedrawn raises it only when RequestRedraw found changed
		/// layout or data.
		/// </summary>
		public event System.EventHandler Redrawn
		{
			add
			{
				for (; ; )
				{
					System.EventHandler handler = redrawn;
					System.EventHandler handler2 = (System.EventHandler)((System.EventHandler)Delegate.Combine(handler, value));
					if (System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref redrawn, handler2, handler) == handler)
					{
						break;
					}
				}
			}
			remove
			{
				for (; ; )
				{
					System.EventHandler handler = redrawn;
					System.EventHandler handler2 = (System.EventHandler)((System.EventHandler)Delegate.Remove(handler, value));
					if (System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref redrawn, handler2, handler) == handler)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Uses the same retry pattern. It is raised after every change to the tool array.
		/// </summary>
		public event System.EventHandler ToolsChanged
		{
			add
			{
				for (; ; )
				{
					System.EventHandler handler = toolsChanged;
					System.EventHandler handler2 = (System.EventHandler)((System.EventHandler)Delegate.Combine(handler, value));
					if (System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref toolsChanged, handler2, handler) == handler)
					{
						break;
					}
				}
			}
			remove
			{
				for (; ; )
				{
					System.EventHandler handler = toolsChanged;
					System.EventHandler handler2 = (System.EventHandler)((System.EventHandler)Delegate.Remove(handler, value));
					if (System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref toolsChanged, handler2, handler) == handler)
					{
						break;
					}
				}
			}
		}
		#endregion

		#region "fields"
		private static readonly ILogger log = LoggerManager.GetLogger("GaltaVan.UI.Plots.PlotContainerHelper");

		internal PlotControl Plot;  // our primary owner/parent object
        /// <summary>
        /// May be null. CreateGraphics, CreateMetricsGraphics and RequestRedraw all check it before
        /// use.
        /// </summary>
        private IScreenInterface screenInterface;
        private ScrollerControl xScroller;
        private ScrollerControl yScroller;

		/// <summary>
		/// Updated on mouse down and move. ZoomIn and ZoomOut use it as their anchor point.
		/// </summary>
		private Point lastMousePosition = new Point();
		/// <summary>
		/// Set by OnPressStarted and reset to None by OnDragEnded. HasFixedEnd compares entry kinds
		/// against it.
		/// </summary>
		private AxisOrientation draggedAxis = AxisOrientation.None;
		/// <summary>
		/// Non-null only while auto-scroll is running.
		/// </summary>
		private ScrollAnimator scrollAnimator;
		internal ModeTracker Modes = new ModeTracker();
		/// <summary>
		/// updateCount is the BeginUpdate nesting depth. redrawPending records that a redraw
		/// request arrived while that depth was above zero.
		/// </summary>
		private int updateCount;
		private bool redrawPending;
		/// <summary>
		/// One instance is reused for every ModeChanged raise, and its fields are overwritten each
		/// time, so handlers should not keep it.
		/// </summary>
		private PlotViewEventArgs viewEventArgs = new PlotViewEventArgs();
		internal ZoomMode ZoomTool;
		internal PermanentModeController PanTool;
		internal SelectMode SelectTool;
		/// <summary>
		/// These are the container's own record of each axis's autoscale mode. After an undo they
		/// can hold None or Off when entries disagree.
		/// </summary>
		private PlotTool xMode = PlotTool.InitialX;
		private PlotTool yMode = PlotTool.InitialY;
		/// <summary>
		/// The array order is the dispatch order. It is never null after SetTools or SetSingleTool.
		/// </summary>
		private InteractionBase[] tools = new InteractionBase[0];
		private ArrayList selectedItems = new ArrayList();
		/// <summary>
		/// Holds UndoSnapshot objects, newest last. PushUndo keeps at most 30.
		/// </summary>
		private ArrayList undoStack = new ArrayList();
		private System.EventHandler viewChanged;
		private PlotViewEventHandler modeChanged;
		private System.EventHandler redrawn;
		private System.EventHandler toolsChanged;
		#endregion

		#region "constructors"
		/// <summary>
		/// Registers the PlotCommands class with the command manager and subscribes to ItemsChanged
		/// so the selection can drop items. ZoomTool, PanTool and SelectTool stay null until a
		/// PlotHostAdapter is built for this container.
		/// </summary>
		public PlotContainer(PlotControl o, IScreenInterface iface)
		{
			Plot = o;
            screenInterface = iface;
            GaltaVan.UI.UICommandManager.AddCommandClass(typeof(PlotCommands));
            o.ItemsChanged += new PlotPartEventHandler(OnItemRemoved);
		}

		public PlotContainer(PlotControl o) : this(o, null) { }
		#endregion

		#region "methods"

        /// <summary>
        /// Release resources.
        /// </summary>
        public void Dispose()
		{
			// deactivate all tools
			for (int i = 0; i < tools.Length; i++)
			{
				tools[i].Deactivate();
			}

			// DetachScroller also disposes each scroller, so the fields are then cleared.
			DetachScroller(xScroller);
			DetachScroller(yScroller);
			xScroller = null;
			yScroller = null;
		}

        /// <summary>
        /// Mirrors Plot.IsActive. Setting a new value activates or deactivates every current tool;
        /// setting the same value does nothing, so tools are never activated twice.
        /// </summary>
        public bool Enabled
        {
            get { return Plot.IsActive; }
            set
            {
                if (value != Plot.IsActive)
                {
                    Plot.IsActive = value;

                    if (tools != null)
                    {
                        for (int i = 0; i < tools.Length; i++)
                        {
                            if (value)
                                tools[i].Activate();
                            else
                                tools[i].Deactivate();
                        }
                    }
                }
            }
        }

		private void OnViewChanged(EventArgs e)
		{
			if (viewChanged != null) viewChanged(this, e);
		}

		private void OnModeChanged(PlotViewEventArgs e)
		{
			if (modeChanged != null) modeChanged(this, e);
		}
		#endregion

		#region "Plot callbacks"
		/// <summary>
		/// Runs for every ItemsChanged raise. It always drops e.Item from the selection and unhooks
		/// its Removed handler.
		/// </summary>
		private void OnItemRemoved(object o, ItemEventArgs e)
		{
			selectedItems.Remove(e.Item);
			e.Item.Removed -= new System.EventHandler(OnSelectedItemRemoved);
		}
		#endregion

		#region "Public properties and methods"
		public IScreenInterface GetScreenInterface()
		{
			return screenInterface;
		}

		public void SetScreenInterface(IScreenInterface isi)
		{
			screenInterface = isi;
		}

		/// <summary>
		/// Passing the tracker already held does nothing. Otherwise the old tracker is forced into
		/// the null mode before it is replaced.
		/// </summary>
		public void SetModeTracker(ModeTracker v)
		{
			if (this.Modes == v) return;
			if (this.Modes != null)
            {
				this.Modes.enterMode(null, true /* forced */);
            }
			this.Modes = v;
		}

		public ModeTracker GetModeTracker()
		{
			return this.Modes;
		}

		public ZoomMode Zoom { get { return ZoomTool; } }
		public SelectMode Select { get { return SelectTool; } }
		public PermanentModeController Pan { get { return PanTool; } }

		/// <summary>
		/// A new StaticCommandSet is built on each read.
		/// </summary>
		public CommandSet Commands
		{
			get
			{
				StaticCommandSet commandSet = new StaticCommandSet();
				commandSet.add(new string[] {
					"zoomIn",
					"zoomOut",
					"-",
					"autoscaleAll",
					"autoscaleX",
					"autoscaleY",
					"-",
					"scaleToShowAll",
					"undoZoom" });

				return commandSet;
			}
		}

		/// <summary>
		/// Requires SelectTool to exist, which means a PlotHostAdapter must have been built for
		/// this container.
		/// </summary>
		public bool SelectionEnabled
		{
			get { return SelectTool.IsEnabled(); }
			set { SelectTool.SetEnabled(value); }
		}

		/// <summary>
		/// An axis counts as active for every mode except Off and Fixed, so None and the autoscale
		/// modes all count.
		/// </summary>
		public bool IsXActive() { return !(xMode == PlotTool.Off || xMode == PlotTool.Fixed); }
		public bool IsYActive() { return !(yMode == PlotTool.Off || yMode == PlotTool.Fixed); }
		/// <summary>
		/// Applies v to each horizontal entry whose standard autoscale differs, then records v. It
		/// redraws and raises ViewChanged only when an entry or xMode actually changed, so
		/// repeating the same mode is silent. Horizontal entries are cast to ScalarAxisBase.
		/// </summary>
		public void SetXMode(PlotTool v)
		{
			bool changed = false;

			PlotElement[] plots = Plot.GetEntries();
			for (int i = 0; i < plots.Length; i++)
			{
				if (plots[i].Kind == AxisOrientation.Horizontal)
				{
					ScalarAxisBase p = (ScalarAxisBase)plots[i];
					if (p.GetStandardAutoScale() != v)
					{
						p.ApplyStandardAutoScale(v);
						changed = true;
					}
				}
			}

			if (xMode != v)
			{
				xMode = v;
				changed = true;
			}

			if (changed)
			{
				Redraw();
				OnViewChanged(System.EventArgs.Empty);
			}
		}

		/// <summary>
		/// true maps to AutoX and false to Fixed.
		/// </summary>
		public void SetXEnabled(bool v) { SetXMode(v ? PlotTool.AutoX : PlotTool.Fixed); }

		/// <summary>
		/// Mirrors SetXMode for vertical entries and yMode.
		/// </summary>
		public void SetYMode(PlotTool v)
		{
			bool changed = false;

			PlotElement[] plots = Plot.GetEntries();
			for (int i = 0; i < plots.Length; i++)
			{
				if (plots[i].Kind == AxisOrientation.Vertical)
				{
					ScalarAxisBase p = (ScalarAxisBase)plots[i];
					if (p.GetStandardAutoScale() != v)
					{
						p.ApplyStandardAutoScale(v);
						changed = true;
					}
				}
			}

			if (yMode != v)
			{
				yMode = v;
				changed = true;
			}

			if (changed)
			{
				Redraw();
				OnViewChanged(System.EventArgs.Empty);
			}
		}

		public PlotTool GetXMode() { return xMode; }
		public PlotTool GetYMode() { return yMode; }
		public void SetYEnabled(bool v) { SetYMode(v ? PlotTool.AutoY : PlotTool.Fixed); }

		/// <summary>
		/// Re-applies the stored modes to every axis entry without comparing them first. It always
		/// redraws but does not raise ViewChanged.
		/// </summary>
		public void ApplyModes()
		{
			PlotElement[] plots = Plot.GetEntries();
			for (int i = 0; i < plots.Length; i++)
			{
				if (plots[i].Kind == AxisOrientation.Horizontal)
				{
					ScalarAxisBase p = (ScalarAxisBase)plots[i];
					p.ApplyStandardAutoScale(xMode);
				}
				else if (plots[i].Kind == AxisOrientation.Vertical)
				{
					ScalarAxisBase p = (ScalarAxisBase)plots[i];
					p.ApplyStandardAutoScale(yMode);
				}
			}

			Redraw();
		}

		/// <summary>
		/// If both axes are active, both become Fixed and the method returns before its own Redraw;
		/// the setters have already redrawn on change. Otherwise both axes are enabled. Example: X
		/// auto and Y fixed ends with both auto.
		/// </summary>
		public void ToggleAll()
		{
			if (IsXActive() && IsYActive())
			{
				SetXEnabled(false);
				SetYEnabled(false);
				return;
			}
			else
			{
				SetXEnabled(true);
				SetYEnabled(true);
			}
			Redraw();
		}

		/// <summary>
		/// From both active, only X stays active. Otherwise only X is flipped and Y is left as it
		/// is. Example: X fixed and Y fixed gives X auto; a second call gives X fixed again.
		/// </summary>
		public void ToggleX()
		{
			if (IsXActive() && IsYActive())
			{
				SetXEnabled(true);
				SetYEnabled(false);
			}
			else
				SetXEnabled(!IsXActive());
			Redraw();
		}

		/// <summary>
		/// Mirrors ToggleX with the axes swapped.
		/// </summary>
		public void ToggleY()
		{
			if (IsXActive() && IsYActive())
			{
				SetXEnabled(false);
				SetYEnabled(true);
			}
			else
				SetYEnabled(!IsYActive());
			Redraw();
		}

		/// <summary>
		/// Queries the data bounds, resets the entries of kind v, then redraws.
		/// </summary>
		public void ResetAxis(AxisOrientation v)
		{
			Plot.GetDataBounds();
			Plot.ResetEntryKind(v);
			Redraw();
		}

		#region "IUICommandTarget implementation"
		/// <summary>
		/// Returns true for every command it recognises, including COPY with an empty selection,
		/// and false otherwise so the caller can route the command elsewhere. SelectionMode enters
		/// PanTool and DataReader enters SelectTool. ZoomIn calls TranslateEntries and ZoomOut
		/// calls ScaleEntries, both at the last mouse position.
		/// </summary>
		public bool ExecuteCommand(UICommand cmd, CommandState state)
		{
			if (cmd == PlotCommands.SelectionMode)
			{
				this.Modes.enterMode(PanTool, false); return true;
			}
			else if (cmd == PlotCommands.ZoomMode)
			{
				this.Modes.enterMode(ZoomTool, false); return true;
			}
			else if (cmd == PlotCommands.DataReader)
			{
				this.Modes.enterMode(SelectTool, false); return true;
			}
			else if (cmd == PlotCommands.ZoomIn)
			{
				Plot.TranslateEntries(lastMousePosition); return true;
			}
			else if (cmd == PlotCommands.ZoomOut)
			{
				Plot.ScaleEntries(lastMousePosition); return true;
			}
			else if (cmd == PlotCommands.ScaleToShowAll)
			{
				ResetAxis(AxisOrientation.Horizontal); ResetAxis(AxisOrientation.Vertical); return true;
			}
			else if (cmd == PlotCommands.AutoscaleAll)
			{
				ToggleAll(); return true;
			}
			else if (cmd == PlotCommands.AutoscaleX)
			{
				ToggleX(); return true;
			}
			else if (cmd == PlotCommands.AutoscaleY)
			{
				ToggleY(); return true;
			}
			else if (cmd == PlotCommands.UndoZoom)
			{
				PopUndo(); return true;
			}
			else if (cmd == UICommand.COPY)
			{
				// With nothing selected the clipboard is left untouched.
				if (selectedItems.Count > 0)
				{
					ClipboardHelper.SetDataObject(new ItemDataObject((CurveHost[])selectedItems.ToArray(typeof(CurveHost))));
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// The three mode commands are always enabled and are checked only when their tool is the
		/// current mode. Checked is only ever set to true for them here. The autoscale checks match
		/// the ToggleX/ToggleY states: All when both axes are active, X when only X is, Y when only
		/// Y is. When neither axis is active, none is checked.
		/// </summary>
		public bool UpdateCommand(UICommand cmd, CommandUpdater updater)
		{
			if (cmd == PlotCommands.SelectionMode)
			{
				if (this.Modes.getCurrentMode() == PanTool)
				{
					updater.Checked = true;
					updater.Enabled = true;
				}
				else
					updater.Enabled = true;
				return true;
			}
			else if (cmd == PlotCommands.ZoomMode)
			{
				if (this.Modes.getCurrentMode() == ZoomTool)
				{
					updater.Checked = true;
					updater.Enabled = true;
				}
				else
					updater.Enabled = true;
				return true;
			}
			else if (cmd == PlotCommands.DataReader)
			{
				if (this.Modes.getCurrentMode() == SelectTool)
				{
					updater.Checked = true;
					updater.Enabled = true;
				}
				else
					updater.Enabled = true;
				return true;
			}
			else if (cmd == PlotCommands.ScaleToShowAll || cmd == PlotCommands.ZoomIn || cmd == PlotCommands.ZoomOut || cmd == UICommand.COPY)
			{
				updater.Enabled = true;
				return true;
			}
			else if (cmd == PlotCommands.AutoscaleAll)
			{
				updater.Enabled = true;
				updater.Checked = (IsXActive() && IsYActive() ? true : false);
				return true;
			}
			else if (cmd == PlotCommands.AutoscaleX)
			{
				updater.Enabled = true;
				updater.Checked = (IsXActive() && !IsYActive() ? true : false);
				return true;
			}
			else if (cmd == PlotCommands.AutoscaleY)
			{
				updater.Enabled = true;
				updater.Checked = (!IsXActive() && IsYActive() ? true : false);
				return true;
			}
			else if (cmd == PlotCommands.UndoZoom)
			{
				// Enabled exactly while at least one snapshot is stored.
				updater.Enabled = undoStack.Count > 0;
				return true;
			}
			return false;
		}
		#endregion

		/// <summary>
		/// While an update is open, the method only marks a redraw as pending and sets Plot.Bounds.
		/// Otherwise it lays out the entries and, unless a tool blocks autoscale, refreshes
		/// horizontal then vertical entries, then runs a second layout when anything changed. A
		/// full change invalidates the whole screen; otherwise only the data bounds read before
		/// autoscale are invalidated. Redrawn fires only when layout or data changed.
		/// </summary>
		public void RequestRedraw(DrawContext g, bool f, RectangleF r)
		{
			if (updateCount > 0) { redrawPending = true; Plot.Bounds = true; return; }
			bool draw = f;
			bool info = false, layout = false;

			if (Plot.LayoutEntries(g, r, r)) { draw = true; info = true; }

			RectangleF rf = Plot.GetDataBounds();
			if (!rf.IsEmpty) info = true;

			// One tool returning false from AllowsAutoScale blocks the refresh on both axes.
			bool allowAutoScale = true;
			for (int i = 0; i < tools.Length; i++)
				if (!tools[i].AllowsAutoScale()) { allowAutoScale = false; break; }

			if (allowAutoScale && Plot.RefreshEntriesOfKind(AxisOrientation.Horizontal)) { draw = true; layout = true; info = true; }
			// The vertical refresh runs after the horizontal one and re-queries the bounds first
			// if horizontal layout changed.
			if (allowAutoScale) { if (layout) Plot.GetDataBounds(); if (Plot.RefreshEntriesOfKind(AxisOrientation.Vertical)) { layout = true; info = true; draw = true; } }
			if (info && Plot.LayoutEntries(g, r, r)) { draw = true; layout = true; }
			if (layout) Plot.GetDataBounds();

            // The else belongs to if (draw). With no full redraw and empty bounds, nothing is
            // invalidated.
            if (screenInterface != null)
				if (draw)
					screenInterface.Invalidate();
				else
                    if (!rf.IsEmpty)
                        screenInterface.Invalidate(
                            rf.Left,
                            rf.Top,
                            rf.Width,
                            rf.Height);

			// Both flags are cleared only after a completed pass, never on the early return.
			Plot.Bounds = false;
			redrawPending = false;
			if (info) OnRedrawn(System.EventArgs.Empty);
		}

		/// <summary>
		/// Calls must be paired. EndUpdate throws when the count is already zero.
		/// </summary>
		public void BeginUpdate() { updateCount++; }
		public void EndUpdate()
		{
			if (updateCount == 0) throw new System.InvalidOperationException("Cannot end update without calling beginUpdate");
			updateCount--;
			// Redraws whenever a redraw is pending, even if an outer update is still open.
			if (redrawPending) Redraw();
		}

		public bool IsUpdating() { return (updateCount > 0); }

        /// <summary>
        /// Decides whether the scroller end being dragged is fixed on any entry of the dragged
        /// axis. For horizontal, Low means the low end; for vertical the mapping is swapped. Limit
        /// kinds 0, 3 and 4 fix each end that is not auto. Kind 1 fixes the start, and kind 2 the
        /// end, only when both values are set. Example: a vertical drag with Source High sets
        /// lowEnd, and a kind 0 entry with a set Start locks it.
        /// </summary>
        private bool HasFixedEnd(ChangeEventArgs e)
        {
            bool locked = false;

            bool lowEnd, highEnd;
            if (draggedAxis == AxisOrientation.Horizontal)
            {
                lowEnd = (e.Source == ScaleChangeSource.Low);
                highEnd = (e.Source == ScaleChangeSource.High);
            }
            else
            {
                lowEnd = (e.Source == ScaleChangeSource.High);
                highEnd = (e.Source == ScaleChangeSource.Low);
            }

            PlotElement[] plots = Plot.GetEntries();
            // The loop stops at the first locked entry. An entry with null limits returns false
            // only if no earlier entry locked.
            for (int i = 0; i < plots.Length && !locked; i++)
            {
                if (plots[i].Kind == draggedAxis)
                {
                    PathSegment limits = ((ScalarAxisBase)plots[i]).GetRangeLimits();
                    if (limits == null)
                        return false;

                    bool startFixed = false;
                    bool endFixed = false;

                    switch ((int)limits.Kind)
                    {
                        case 0:
                            startFixed = !limits.Start.IsAuto;
                            endFixed = !limits.End.IsAuto;
                            break;
                        case 2:
                            endFixed = !limits.Start.IsAuto && !limits.End.IsAuto;
                            break;
                        case 1:
                            startFixed = !limits.Start.IsAuto && !limits.End.IsAuto;
                            break;
                        case 3:
                            startFixed = !limits.Start.IsAuto;
                            endFixed = !limits.End.IsAuto;
                            break;
                        case 4:
                            startFixed = !limits.Start.IsAuto;
                            endFixed = !limits.End.IsAuto;
                            break;
                        default:
                            break;
                    }

                    if ((startFixed && (lowEnd == true)) || (endFixed && (highEnd == true)))
                        locked = true;
                }
            }

            return locked;
        }

		/// <summary>
		/// Any sender other than xScroller is treated as the vertical scroller.
		/// </summary>
		private void OnThumbDragStarted(object o, System.EventArgs e)
		{
			AxisOrientation axis = (o == xScroller ? AxisOrientation.Horizontal : AxisOrientation.Vertical);
			Plot.CommitEntries(axis);
		}

		/// <summary>
		/// Records the axis so the following Dragging and DragEnded events know which entries to
		/// check.
		/// </summary>
		private void OnPressStarted(object o, System.EventArgs e)
		{
			AxisOrientation axis = (o == xScroller ? AxisOrientation.Horizontal : AxisOrientation.Vertical);
			this.draggedAxis = axis;
		}

		/// <summary>
		/// Raises ModeChanged first. A handler that sets Handled keeps autoscale untouched;
		/// otherwise a drag against a fixed end switches that axis to Fixed.
		/// </summary>
		private void OnDragging(object o, ChangeEventArgs e)
		{
			viewEventArgs.Handled = false;
			viewEventArgs.Axis = draggedAxis;
			viewEventArgs.Source = e.Source;
			OnModeChanged(viewEventArgs);
			if (!viewEventArgs.Handled)
			{
				if (draggedAxis == AxisOrientation.Horizontal && HasFixedEnd(e)) SetXEnabled(false);
				if (draggedAxis == AxisOrientation.Vertical && HasFixedEnd(e)) SetYEnabled(false);
			}
		}

		/// <summary>
		/// Applies the same check once more, then clears draggedAxis so later events start fresh.
		/// </summary>
		private void OnDragEnded(object o, ChangeEventArgs e)
		{
			viewEventArgs.Handled = false;
			viewEventArgs.Axis = draggedAxis;
			viewEventArgs.Source = e.Source;
			OnModeChanged(viewEventArgs);
			if (!viewEventArgs.Handled && HasFixedEnd(e))
			{
				if (draggedAxis == AxisOrientation.Horizontal) SetXEnabled(false);
				else SetYEnabled(false);
			}
			draggedAxis = AxisOrientation.None;
		}

        /// <summary>
        /// Must subscribe exactly the handlers DetachScroller removes.
        /// </summary>
        private void AttachScroller(ScrollerControl d)
        {
            if (d != null)
            {
                d.Scrolled += new ScrollMoveHandler(OnScrolled);
                d.ThumbChanged += new ThumbChangeHandler(OnThumbChanged);
                d.ThumbDragStarted += new System.EventHandler(OnThumbDragStarted);
                d.PressStarted += new System.EventHandler(OnPressStarted);
                d.Dragging += new ScrollStateHandler(OnDragging);
                d.DragEnded += new ScrollStateHandler(OnDragEnded);
            }
        }

        /// <summary>
        /// Also disposes the scroller, so a detached scroller is not meant to be attached again.
        /// </summary>
        private void DetachScroller(ScrollerControl d)
        {
            if (d != null)
            {
                d.Scrolled -= new ScrollMoveHandler(OnScrolled);
                d.ThumbChanged -= new ThumbChangeHandler(OnThumbChanged);
                d.ThumbDragStarted -= new System.EventHandler(OnThumbDragStarted);
                d.PressStarted -= new System.EventHandler(OnPressStarted);
                d.Dragging -= new ScrollStateHandler(OnDragging);
                d.DragEnded -= new ScrollStateHandler(OnDragEnded);
                d.Dispose();
            }
        }

        /// <summary>
        /// The setter always disposes the current scroller, even when value is true, and then
        /// builds a new one. A reference obtained earlier from XAxis therefore becomes stale after
        /// any set.
        /// </summary>
        public bool XAxisEnabled
        {
            set
            {
                DetachScroller(xScroller);
                if (value == true)
                {
                    xScroller = new ScrollerControl();
                    xScroller.Orientation = 0;
                    AttachScroller(xScroller);
                }
                else
                {
                    xScroller = null;
                }
            }
        }
        public ScrollerControl XAxis { get { return xScroller; } }

        /// <summary>
        /// Mirrors XAxisEnabled for the vertical scroller, with Orientation 1.
        /// </summary>
        public bool YAxisEnabled
        {
            set
            {
                DetachScroller(yScroller);
                if (value == true)
                {
                    yScroller = new ScrollerControl();
                    yScroller.Orientation = 1;
                    AttachScroller(yScroller);
                }
                else
                {
                    yScroller = null;
                }
            }
        }
        public ScrollerControl YAxis { get { return yScroller; } }

        /// <summary>
        /// Only an exact (0,0) stops and discards the animator. Any other step starts one or
        /// updates its step. Example: (0, 0.4) keeps the timer running even though each tick
        /// truncates 0.4 to 0.
        /// </summary>
        public void AutoScrollTo(float d, float e)
        {
            if (d == 0 && e == 0)
            {
                if (scrollAnimator != null)
                {
                    scrollAnimator.Stop();
                    scrollAnimator = null;
                }
            }
            else
            {
                if (scrollAnimator == null)
                {
                    scrollAnimator = new ScrollAnimator(this, d, e);
                    scrollAnimator.Start();
                }
                else
                    scrollAnimator.SetTarget(d, e);
            }
        }

        /// <summary>
        /// The plot is drawn first, then each tool in array order, so tools paint over the plot and
        /// later tools over earlier ones.
        /// </summary>
        public void Paint(DrawContext g, RectangleF f)
        {
            Plot.Draw(g, f);
            for (int i = 0; i < tools.Length; i++)
                tools[i].Paint(g, f);
        }

        /// <summary>
        /// Event subscribers run first, then every tool's OnPlotRedrawn.
        /// </summary>
        private void OnRedrawn(System.EventArgs e)
        {
            if (redrawn != null) redrawn(this, e);
            for (int i = 0; i < tools.Length; i++) tools[i].OnPlotRedrawn();
        }

        /// <summary>
        /// With r set, a push at the same level as the newest snapshot is skipped, so consecutive
        /// pushes at one level keep only the first state. The whole push is abandoned if any entry
        /// is not a ScalarAxisBase.
        /// </summary>
        public void PushUndo(int i, bool r)
        {
            if (undoStack.Count > 0)
            {
                UndoSnapshot last = (UndoSnapshot)undoStack[undoStack.Count - 1];
                if (r && last != null && last.Level == i)
                    return;
            }

            PlotElement[] p = Plot.GetEntries();
            int size = p.Length;
            ElementState[] plotDatas = new ElementState[size];
            for (int j = 0; j < size; j++)
            {
                if (p[j] is ScalarAxisBase)
                {
                    ScalarAxisBase e = (ScalarAxisBase)p[j];
                    plotDatas[j] = new ElementState(e, new AxisRange(e.RangeValue), e.GetStandardAutoScale());
                }
                else
                    return;
            }
            
            UndoSnapshot snapshot = new UndoSnapshot(i, plotDatas);
            // Only keep a certain number of data sets in memory
            while (undoStack.Count >= 30)
                undoStack.RemoveAt(0);
            undoStack.Add(snapshot);
        }

        /// <summary>
        /// Removes the newest snapshot before validating it. A snapshot whose entries no longer
        /// match by count, identity or order is therefore discarded with no effect.
        /// </summary>
        private void PopUndo()
        {
            if (undoStack.Count > 0)
            {
                UndoSnapshot last = (UndoSnapshot)undoStack[undoStack.Count - 1];
                undoStack.Remove(last);
                ElementState[] u = last.Items;
                PlotElement[] p = Plot.GetEntries();
                if (u.Length != p.Length)
                    return;

                // Error check;
                for (int j = 0; j < u.Length; j++)
                {
                    if (u[j].Element != p[j] || !(p[j] is ScalarAxisBase))
                        return;
                }

                // None marks an axis that no restored entry has touched yet.
                xMode = PlotTool.None;
                yMode = PlotTool.None;
                
                // Set data
                for (int j = 0; j < u.Length; j++)
                {
                    ScalarAxisBase e = (ScalarAxisBase)p[j];
                    e.SetRangeNoFixup(u[j].Range);
                    PlotTool m = u[j].Mode;
                    e.ApplyStandardAutoScale(m);
                    // The first mode seen for an axis is taken, and any later disagreement turns
                    // it into Off. Example: two horizontal axes restored as AutoX and Fixed leave
                    // xMode Off. An axis with no entries keeps None.
                    if (e.Kind == AxisOrientation.Horizontal)
                    {
                        if (xMode == PlotTool.None)
                            xMode = m;
                        else if (xMode != m)
                            xMode = PlotTool.Off;
                    }
                    if (e.Kind == AxisOrientation.Vertical)
                    {
                        if (yMode == PlotTool.None)
                            yMode = m;
                        else if (yMode != m)
                            yMode = PlotTool.Off;
                    }
                }

                OnViewChanged(System.EventArgs.Empty);
                Redraw();
            }
        }

        /// <summary>
        /// Every tool is called and receives whether an earlier tool already handled the event; the
        /// result is the OR of all replies. Example: replies false, true, false give true, and the
        /// third tool saw handled = true.
        /// </summary>
        public bool HandleMouseWheel(MouseEventArgs e, Keys k)
        {
            bool handled = false;
            for (int i = 0; i < tools.Length; i++)
                handled |= tools[i].HandleMouseWheel(e, k, handled);
            return handled;
        }

        public bool HandleMouseDown(MouseEventArgs e, Keys k)
        {
            // Stored before dispatch so ZoomIn and ZoomOut anchor at the latest press.
            lastMousePosition.X = e.X; lastMousePosition.Y = e.Y;
            bool handled = false;
            for (int i = 0; i < tools.Length; i++)
                handled |= tools[i].HandleMouseDown(e, k, handled);
            return handled;
        }

        public bool HandleMouseMove(MouseEventArgs e, Keys k)
        {
            lastMousePosition.X = e.X; lastMousePosition.Y = e.Y;
            bool handled = false;
            for (int i = 0; i < tools.Length; i++)
                handled |= tools[i].HandleMouseMove(e, k, handled);
            return handled;
        }

        public bool FinishMouseInteraction()
        {
            bool handled = false;
            for (int i = 0; i < tools.Length; i++)
                handled |= tools[i].FinishMouseInteraction(handled);
            return handled;
        }

        public bool StartMouseInteraction()
        {
            bool handled = false;
            for (int i = 0; i < tools.Length; i++)
                handled |= tools[i].StartMouseInteraction(handled);
            return handled;
        }

        public void ResetHover()
        {
            for (int i = 0; i < tools.Length; i++)
                tools[i].ResetHover();
        }

        public void ClearHover()
        {
            for (int i = 0; i < tools.Length; i++)
                tools[i].ClearHover();
        }
        
        public Cursor GetCursor(int x, int y)
        {
            Cursor c = null;
            // The empty loop body is intentional: the assignment runs in the iterator, and the
            // loop stops at the first tool that returns a non-null cursor.
            for (int i = 0; i < tools.Length && c == null; c = tools[i].GetCursor(x, y), i++) ;
            return c;
        }

        private void OnToolsChanged(System.EventArgs e)
        {
            if (toolsChanged != null) toolsChanged(this, e);
        }

        /// <summary>
        /// Deactivates every current tool, then installs p alone and activates it whether or not
        /// the plot is active, unlike SetTools. Returns the previous array; null leaves the array
        /// empty.
        /// </summary>
        public InteractionBase[] SetSingleTool(InteractionBase p)
        {
            int i;
            for (i = 0; i < tools.Length; i++)
                tools[i].Deactivate();
            InteractionBase[] oldpas = tools;

            if (p != null)
            {
                tools = new InteractionBase[1] { p };
                p.Activate();
            }
            else
                tools = new InteractionBase[0];
            OnToolsChanged(System.EventArgs.Empty);
            return oldpas;
        }

        /// <summary>
        /// Stores the caller's array itself. New tools are activated only if the plot is active,
        /// and null becomes an empty array.
        /// </summary>
        public InteractionBase[] SetTools(InteractionBase[] h)
        {
            int i;
            for (i = 0; i < tools.Length; i++)
                tools[i].Deactivate();
            InteractionBase[] oldpas = tools;

            tools = h;
            if (tools != null)
            {
                if (Plot.IsActive)
                {
                    for (i = 0; i < tools.Length; i++)
                        tools[i].Activate();
                }
            }
            else
                tools = new InteractionBase[0];
            OnToolsChanged(System.EventArgs.Empty);
            return oldpas;
        }

        /// <summary>
        /// With r true, p goes first and so sees each event before the others. Duplicates are not
        /// checked.
        /// </summary>
        public void AddTool(InteractionBase p, bool r)
        {
            if (r)
                tools = ArrayHelper.Insert(tools, 0, p);
            else
                tools = ArrayHelper.Append(tools, p);
            if (Plot.IsActive)
                p.Activate();
            OnToolsChanged(System.EventArgs.Empty);
        }

        /// <summary>
        /// Grows the array and copies l after the existing tools.
        /// </summary>
        public void AddTools(InteractionBase[] l)
        {
            int i = tools.Length;
            int j = l.Length;
            tools = (InteractionBase[])ArrayHelper2.Resize((object[])tools, i + j);
            Array.Copy((Array)l, 0, (Array)tools, i, j);
            
            if (Plot.IsActive)
            {
                for (i = 0; i < j; i++)
                    l[i].Activate();
            }
            OnToolsChanged(System.EventArgs.Empty);
        }

        /// <summary>
        /// Does nothing if l is absent. The tool is deactivated only when the plot is active.
        /// </summary>
        public void RemoveTool(InteractionBase l)
        {
            if (ArrayHelper.Contains((object[])tools, (object)l))
            {
                if (Plot.IsActive)
                    l.Deactivate();
                ArrayHelper.Remove(ref tools, l);
                OnToolsChanged(System.EventArgs.Empty);
            }
        }

        public bool ContainsTool(InteractionBase c)
        {
            for (int i = 0; i < tools.Length; i++)
            {
                if (tools[i] == c)
                    return true;
            }
            return false;
        }

        public CurveHost[] GetSelectedItems()
        {
            return (CurveHost[])selectedItems.ToArray(typeof(CurveHost));
        }

        /// <summary>
        /// Unhooks Removed from every previously selected item before clearing, then hooks each new
        /// item, so removed items leave the selection on their own. null is treated as empty.
        /// </summary>
        public void SetSelectedItems(CurveHost[] t)
        {
            for (int i = 0; i < selectedItems.Count; i++)
                ((CurveHost)(selectedItems[i])).Removed -= new System.EventHandler(OnSelectedItemRemoved);
            selectedItems.Clear();

            int s = (t != null ? t.Length : 0);
            for (int k = 0; k < s; k++)
            {
                selectedItems.Add(t[k]);
                t[k].Removed += new System.EventHandler(OnSelectedItemRemoved);
            }
        }

		/// <summary>
		/// e is the sender, the CurveHost being removed.
		/// </summary>
		private void OnSelectedItemRemoved(object e, System.EventArgs c)
		{
			selectedItems.Remove(e);
			((CurveHost)e).Removed -= new System.EventHandler(OnSelectedItemRemoved);
		}
		#endregion

		#region "Timer class"
		/// <summary>
		/// Runs a Windows Forms timer every 40 ms that scrolls the owner by the current step. An
		/// exception from a tick is reported and does not propagate out of the tick.
		/// </summary>
		internal class ScrollAnimator
		{
			private PlotContainer owner; private float dx; private float dy;
			private System.Windows.Forms.Timer timer;

			internal ScrollAnimator(PlotContainer container, float r, float q) { owner = container; dx = r; dy = q; }
			internal void SetTarget(float r, float q) { dx = r; dy = q; }
			private void OnTick(object o, System.EventArgs e)
			{
				try
				{
					// The cast truncates toward zero. Example: 2.9 becomes 2 and -2.9 becomes -2.
					owner.ScrollBy((int)(dx * 1), (int)(dy * 1));
				}
				catch (System.Exception ex)
				{
					ExceptionManager.UnexpectedException(ex);
				}
			}
			/// <summary>
			/// Calls Stop first so repeated starts never leave two timers running.
			/// </summary>
			internal void Start()
			{
				Stop();
				timer = new System.Windows.Forms.Timer();
				timer.Tick += new System.EventHandler(OnTick);
				timer.Interval = 40;
				timer.Enabled = true;
			}

			internal void Stop()
			{
				if (timer != null)
				{
					timer.Enabled = false;
					timer.Dispose();
					timer = null;
				}
			}
		}
		#endregion

		#region "Undo buffer classes"
		/// <summary>
		/// PushUndo compares Level when deciding whether to replace the newest entry.
		/// </summary>
		private class UndoSnapshot  // History item
		{
			internal int Level;
			internal ElementState[] Items;
			internal UndoSnapshot(int r, ElementState[] p) { Level = r; Items = p; }
		}

		/// <summary>
		/// Holds an entry reference plus its range and mode. PopUndo compares Element by reference
		/// against the current entries.
		/// </summary>
		internal class ElementState
		{
			internal PlotElement Element;
			internal AxisRange Range;
			internal PlotTool Mode;
			internal ElementState(ScalarAxisBase p, AxisRange ds, PlotTool m) { Element = p; Range = ds; Mode = m; }
		}
		#endregion
	}
}
