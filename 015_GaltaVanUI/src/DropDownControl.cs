/*
 * Abstract drop-down control that paints a selection area (through the subclass's drawSelected)
 * and a combo button in a strip the width of a vertical scroll bar at its right edge. A left click
 * toggles a borderless top-most DropPanel form holding the subclass's getDropDownControl result,
 * placed below the control and kept inside the screen's work area. When the panel's handle is
 * created it records the handles of the IFocusedDropDown windows in its tree, and FTracker closes
 * the drop-down when WM_SETFOCUS names a window outside that list. An optional edit control from
 * getEditControl is laid over the selection area while the control has focus.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using GaltaVan.Collections;


namespace GaltaVan.UI
{
	/// <summary>
	/// Summary description for DropDownControl.
	/// </summary>
	public abstract partial class DropDownControl : BorderedControl
	{
		/// <summary>
		/// Button state drawn when the control is enabled and not dropped down; getButtonDrawState
		/// overrides it in those cases.
		/// </summary>
		private ButtonState buttonType = System.Windows.Forms.ButtonState.Normal;

		private bool m_allowFocus = true;
		private bool m_readOnly = false;

		/// <summary>
		/// Zero means no fixed height; any other value is reapplied by OnResize whenever the height
		/// drifts.
		/// </summary>
		private int enforcedHeight = 0;

		private bool isDroppedDown = false;

		/// <summary>
		/// Both are created lazily on the first drop-down and then reused until Dispose.
		/// </summary>
		private Control dropDownCtrl = null;
		private DropPanel dropPanel = null;

		private FTracker focusTracker;
		private bool ignoreNextMouseDown = false;
		private int innerMargin = 1;
		/// <summary>
		/// Window handles (cast to int) of the panel and its IFocusedDropDown descendants; the same
		/// instance is shared with focusTracker, so clearing or adding here is what the tracker
		/// sees.
		/// </summary>
		private IntVector focusTrackingWindows = new IntVector();

		public DropDownControl()
		{
			SetStyle( ControlStyles.ResizeRedraw, true );
			SetStyle( ControlStyles.StandardClick, false );
			BorderStyle = ControlBorderStyle.Sunken;
			BackColor = System.Drawing.SystemColors.Window;

			focusTracker = new FTracker( this, focusTrackingWindows );
		}

		#region Protected Properties

		/// <summary>
		/// Setting a non-zero value resizes at once; setting zero only stops further enforcement
		/// and leaves the current height.
		/// </summary>
		protected void setEnforcedHeight( int value )
		{
			if ( enforcedHeight != value ) {
				enforcedHeight = value;
				if ( enforcedHeight != 0 ) {
					Height = enforcedHeight;
				}
			}
		}

		[Category( "Behavior" )]
		[DefaultValue( true )]
		public bool AllowFocus
		{
			get
			{
				return m_allowFocus;
			}
			set
			{
				m_allowFocus = value;
			}
		}

		[Description( "Indicates that the control is readonly" )]
		[DefaultValue( false )]
		[Category( "Behavior" )]
		public bool ReadOnly
		{
			get
			{
				return m_readOnly;
			}
			set
			{
				m_readOnly = value;
			}
		}

		protected void setInnerMargin( int value )
		{
			if ( innerMargin != value ) {
				innerMargin = value;
				Invalidate();
			}
		}

		protected int getInnerMargin()
		{
			return innerMargin;
		}

		#endregion

		#region Draw Helper Methods
		/// <summary>
		/// Disabled wins over dropped down, so a disabled control never draws a pushed button.
		/// </summary>
		private ButtonState getButtonDrawState()
		{
			if ( !Enabled )
				return ButtonState.Inactive;
			if ( isDroppedDown )
				return ButtonState.Pushed;
			return buttonType;
		}

		/// <summary>
		/// Inflating by 4 on each side grows the rectangle by 8 in width and height, e.g. 100x20
		/// becomes 108x28 starting 4 pixels up and left.
		/// </summary>
		protected void drawFocusRect( Graphics g, Rectangle rectangle )
		{
			if ( Focused || isDroppedDown ) {
				Rectangle focusRect = Rectangle.Inflate( rectangle, 4, 4 );
				ControlPaint.DrawFocusRectangle( g, focusRect );
			}
		}

		/// <summary>
		/// When enabled but neither focused nor dropped down nothing is filled, leaving the
		/// existing background.
		/// </summary>
		protected void drawBackground( Graphics g, Rectangle rectangle )
		{
			if ( !Enabled ) {
				g.FillRectangle( SystemBrushes.Control, rectangle );
			}
			else {
				if ( Focused || isDroppedDown ) {
					g.FillRectangle( new SolidBrush( SystemColors.Highlight ), rectangle );
				}
			}
		}

		#endregion

		#region Drop Down Control methods
		protected virtual Control getEditControl( Rectangle bounds )
		{
			return null;
		}

		protected virtual bool hasEditControl()
		{
			return false;
		}

		/// <summary>
		/// The button strip spans the full client height; with a 150x21 client and a 17-pixel
		/// scroll bar width it is (133, 0, 17, 21). The designer's hit test also uses it.
		/// </summary>
		protected Rectangle getComboRect()
		{
			Rectangle rect = ClientRectangle;
			int icon_width = SystemInformation.VerticalScrollBarWidth;
			return new Rectangle( rect.X + rect.Width - icon_width, rect.Y, icon_width, rect.Height );
		}

		/// <summary>
		/// Requires a non-null Parent, whose coordinates convert this control's Bounds to screen
		/// space.
		/// </summary>
		private void dropDownControl()
		{
			if ( isDroppedDown )
				return;

			isDroppedDown = true;

			if ( dropPanel == null ) {
				dropDownCtrl = getDropDownControl();
				dropPanel = new DropPanel( this, dropDownCtrl );
			}

			Rectangle parentBounds = Bounds;
			Rectangle screenBounds = Parent.RectangleToScreen( parentBounds );
			Rectangle droppedBounds = dropDownCtrl.Bounds;
			droppedBounds.X = screenBounds.X;
			droppedBounds.Y = screenBounds.Y + parentBounds.Height;

			// Clamping example: control at screen Y 700, height 20, drop-down 200 tall, work area
			// bottom 800 gives Y 720 and bottom 920, so the panel flips above to Y 500. A right
			// edge past the work area shifts X left by the overflow.
			Rectangle workArea = Screen.GetWorkingArea( droppedBounds );

			if ( droppedBounds.X < workArea.Left )
				droppedBounds.X = workArea.Left;
			if ( droppedBounds.Right > workArea.Right )
				droppedBounds.X -= ( droppedBounds.Right - workArea.Right );
			if ( droppedBounds.Y < workArea.Top )
				droppedBounds.Y = workArea.Top;
			if ( droppedBounds.Bottom > workArea.Bottom )
				droppedBounds.Y = screenBounds.Y - droppedBounds.Height;

			dropPanel.Bounds = droppedBounds;
			dropPanel.Visible = true;

			bool hasCapture = false;

			// A single-click drop-down captures the mouse so the release of the opening press is
			// seen by captureControl_mouseUp; otherwise keyboard focus simply moves into the
			// drop-down.
			if ( dropDownCtrl is ISingleClickDropDown ) {
				Control capCtrl = ( (ISingleClickDropDown)dropDownCtrl ).GetCaptureControl();
				if ( capCtrl != null ) {
					capCtrl.Capture = true;
					capCtrl.MouseUp += new MouseEventHandler( captureControl_mouseUp );
					hasCapture = true;
				}
			}
			if ( !hasCapture ) {
				dropDownCtrl.Focus();
			}

			Invalidate();
		}

		/// <summary>
		/// Focus returns to this control before the panel is hidden, so focus has already left the
		/// panel when it disappears.
		/// </summary>
		internal void internalDropDownDone()
		{
			if ( isDroppedDown ) {
				Focus();
				dropPanel.Visible = false;
				isDroppedDown = false;
				Invalidate();
			}
		}

		protected void dropDownDone()
		{
			internalDropDownDone();
		}

		public bool IsDroppedDown
		{
			get
			{
				return isDroppedDown;
			}
		}

		/// <summary>
		/// Only a left release is handled; the handler releases capture and unsubscribes itself so
		/// it runs once per drop-down. Releasing over this control keeps the list open, releasing
		/// elsewhere outside the capture control closes it.
		/// </summary>
		private void captureControl_mouseUp( object source, MouseEventArgs me )
		{
			if ( me.Button == MouseButtons.Left ) {
				Control capCtrl = (Control)source;
				capCtrl.Capture = false;
				capCtrl.MouseUp -= new MouseEventHandler( captureControl_mouseUp );

				Rectangle bounds = capCtrl.Bounds;
				if ( !bounds.Contains( me.X, me.Y ) ) {
					Point p = capCtrl.PointToScreen( new Point( me.X, me.Y ) );
					if ( Bounds.Contains( Parent.PointToClient( p ) ) ) {
						capCtrl.Focus();
					}
					else {
						dropDownDone();
					}
				}
				else {
					capCtrl.Focus();
				}
			}
		}

		#endregion

		#region Overridden Control methods

		protected override void OnLostFocus( EventArgs e )
		{
			base.OnLostFocus( e );
			Invalidate();
		}

		private void editControl_lostFocus( object source, EventArgs e )
		{
			Control editCtrl = (Control)source;
			editCtrl.LostFocus -= new EventHandler( editControl_lostFocus );
			editCtrl.Visible = false;
		}


		/// <summary>
		/// The edit control gets the client area minus the button strip; it is hidden while
		/// reparented, then shown and focused, and editControl_lostFocus hides it and unsubscribes
		/// when focus leaves.
		/// </summary>
		protected override void OnGotFocus( EventArgs e )
		{
			base.OnGotFocus( e );

			Rectangle bounds = ClientRectangle;
			int sb_width = SystemInformation.VerticalScrollBarWidth;
			bounds.Width -= sb_width;
			Control editControl = getEditControl( bounds );
			if ( editControl != null ) {
				editControl.Visible = false;
				editControl.Parent = this;
				editControl.Visible = true;
				editControl.LostFocus += new EventHandler( editControl_lostFocus );
				editControl.Focus();
			}
			else {
				Invalidate();
			}
		}



		protected override void OnPaint( System.Windows.Forms.PaintEventArgs e )
		{
			base.OnPaint( e );

			Rectangle clip = e.ClipRectangle;
			Graphics g = e.Graphics;
			Rectangle rect = ClientRectangle;
			bool draw_disabled = !Enabled;

			int sb_width = SystemInformation.VerticalScrollBarWidth;

			// With innerMargin 1, a 150x21 client and 17-pixel strip this yields (1, 1, 131, 19).
			Rectangle selectionRect = new Rectangle( rect.X + innerMargin, rect.Y + innerMargin, rect.Width - innerMargin * 2 - sb_width, rect.Height - innerMargin * 2 );

			Color backgroundColor = ( Focused || isDroppedDown ) ? SystemColors.Highlight : BackColor;
			Color textColor = ( Focused || isDroppedDown ) ? SystemColors.HighlightText : ForeColor;

			if ( draw_disabled ) {
				backgroundColor = SystemColors.Control;
			}

			drawSelected( g, selectionRect, textColor, backgroundColor, Focused || isDroppedDown, draw_disabled );

			Rectangle comboRect = getComboRect();
			ControlPaint.DrawComboButton( g, comboRect, getButtonDrawState() );

		}



		/// <summary>
		/// With an edit control, a click outside the button strip only takes focus (which shows the
		/// edit control); otherwise each left press toggles the drop-down.
		/// </summary>
		protected override void OnMouseDown( MouseEventArgs mouseEvent )
		{
			base.OnMouseDown( mouseEvent );
			if ( mouseEvent.Button == MouseButtons.Left ) {
				if ( !ignoreNextMouseDown ) {
					if ( hasEditControl() && !getComboRect().Contains( mouseEvent.X, mouseEvent.Y ) ) {
						Focus();
					}
					else {
						if ( !isDroppedDown ) {
							dropDownControl();
						}
						else {
							dropDownDone();
						}
					}
				}
				ignoreNextMouseDown = false;
			}
		}

		protected override void OnMouseUp( MouseEventArgs mouseEvent )
		{
			base.OnMouseUp( mouseEvent );

		}

		protected override void OnMouseMove( MouseEventArgs mouseEvent )
		{
			base.OnMouseMove( mouseEvent );
		}



		protected override void OnResize( EventArgs e )
		{
			base.OnResize( e );
			if ( enforcedHeight != 0 ) {
				Size size = Size;
				if ( size.Height != enforcedHeight ) {
					Size = new Size( size.Width, enforcedHeight );
				}
			}
		}

		/// <summary>
		/// Closes an open drop-down before disposing the panel, which also disposes the drop-down
		/// control it contains.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing ) {
				if ( isDroppedDown ) {
					dropDownDone();
				}

				if ( dropPanel != null ) {
					dropPanel.Dispose();
					dropPanel = null;
					dropDownCtrl = null;
				}
			}
			base.Dispose( disposing );
		}


		protected override void WndProc( ref Message msg )
		{
			const int WM_MOUSEACTIVATE = 0x0021;
			const int MA_ACTIVATEANDEAT = 2;

			// While dropped down, a mouse activation of this window is answered with
			// activate-and-eat, so the activating click message is discarded and does not reach
			// OnMouseDown.
			if ( msg.Msg == WM_MOUSEACTIVATE && isDroppedDown ) {
				msg.Result = (IntPtr)MA_ACTIVATEANDEAT;
				return;
			}

			base.WndProc( ref msg );
		}

		#endregion

		#region DropDown Classes and Methods

		/// <summary>
		/// Holds the outer control and the shared handle list; the handle passed in is
		/// WM_SETFOCUS's WParam, which carries the window that lost focus, and a handle outside the
		/// list closes the drop-down.
		/// </summary>
		private sealed class FTracker : IFocusTracker
		{
			private DropDownControl outer;
			private IntVector focusTrackingWindows;

			internal FTracker( DropDownControl outer, IntVector focusTrackingWindows )
			{
				this.outer = outer;
				this.focusTrackingWindows = focusTrackingWindows;
			}

			public void NewFocusWindow( IntPtr handle )
			{
				if ( !focusTrackingWindows.Contains( (int)handle ) ) {
					outer.internalDropDownDone();
				}
			}

		}

		private sealed class DropPanel : Form, IFocusedDropDown
		{
			private DropDownControl outer;
			private IFocusTracker focusTracker = null;

			internal DropPanel( DropDownControl outer, Control child )
			{
				this.outer = outer;
				// Manual start position lets the Bounds computed in dropDownControl take effect as
				// given.
				TopLevel = true;
				TopMost = true;
				ShowInTaskbar = false;
				FormBorderStyle = FormBorderStyle.None;
				StartPosition = FormStartPosition.Manual;
				Controls.Add( child );
			}

			protected override void WndProc( ref Message msg )
			{
				base.WndProc( ref msg );
				const int WM_SETFOCUS = 8;
				// The base handler runs first; focusTracker is set by trackFocus when the handle
				// is created, before this window can receive focus.
				if ( msg.Msg == WM_SETFOCUS ) {
					focusTracker.NewFocusWindow( msg.WParam );
				}
			}

			public void SetFocusTracker( IFocusTracker tracker )
			{
				focusTracker = tracker;
			}

			protected override CreateParams CreateParams
			{
				get
				{
					CreateParams cp = base.CreateParams;

					return cp;
				}
			}

			/// <summary>
			/// The tracked handle list is rebuilt from scratch each time the panel gets a new
			/// handle, so stale handles from an earlier handle are dropped.
			/// </summary>
			protected override void OnHandleCreated( EventArgs e )
			{
				base.OnHandleCreated( e );

				outer.cleanupFocusTrackingWindows();
				outer.trackFocus( this );
			}
		}


		public class SingleControlDropDownMenu : Panel, ISingleClickDropDown
		{
			private IFocusTracker focusTracker = null;
			private Control control = null;

			public void setFocusTracker( IFocusTracker tracker )
			{
				focusTracker = tracker;
			}

			protected override void WndProc( ref Message msg )
			{
				base.WndProc( ref msg );
				const int WM_SETFOCUS = 8;
				if ( msg.Msg == WM_SETFOCUS ) {
					focusTracker.NewFocusWindow( msg.WParam );
				}
			}

			public SingleControlDropDownMenu( Control control )
				: base()
			{
				this.control = control;
				Controls.Add( control );
			}

			public Control GetCaptureControl()
			{
				return control;
			}
		}

		protected abstract void drawSelected( Graphics g, Rectangle rectangle, Color textColor, Color backColor, bool drawFocused, bool drawDisabled );
		protected abstract Control getDropDownControl();

		/// <summary>
		/// Walks the whole control tree depth first; only IFocusedDropDown controls get the tracker
		/// and are recorded, but children of any control are still visited.
		/// </summary>
		private void trackFocus( Control ctrl )
		{
			if ( ctrl is IFocusedDropDown ) {
				( (IFocusedDropDown)ctrl ).SetFocusTracker( focusTracker );
				focusTrackingWindows.Add( (int)ctrl.Handle );
			}

			for ( int i = 0; i < ctrl.Controls.Count; i++ ) {
				trackFocus( ctrl.Controls[i] );
			}
		}

		internal void cleanupFocusTrackingWindows()
		{
			focusTrackingWindows.Clear();
		}



		#endregion
	}
}
