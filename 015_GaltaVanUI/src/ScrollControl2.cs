using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using GaltaVan.WinInterop.User;
using GaltaVan.WinInterop.Gdi;
using ScrollBar = GaltaVan.WinInterop.User.ScrollBar;
using UnsafeNativeMethods = GaltaVan.WinInterop.User.UnsafeNativeMethods;
using GaltaVan.Util;
using GaltaVan.Diagnostics;

namespace GaltaVan.UI
{
	/// <summary>
	/// Scrollable control
	/// </summary>
	/// <remarks>
	/// <para>
	/// This class provides the same functionality as the BasicScrollableControl,
	/// but generalises the function a little, and uses a simpler implementation
	/// based on the Windows API instead of DrawScrollWindowEx (since this is overly
	/// complex for this purpose).
	/// </para>
	/// </remarks>
	public class ScrollControl2 : BorderedControl
	{
		/// <summary>
		/// Scroll position in content pixels, not in scrollbar units; the scrollbar units are this
		/// value divided by xScale or yScale.
		/// </summary>
		private Point displayOrigin = new Point();

		/// <summary>
		/// While this is above zero, AdjustScrollbars and SyncScrollbars do nothing.
		/// </summary>
		private int suspendCount;

		/// <summary>
		/// Divisors that keep Win32 scrollbar values within 32767; they are recomputed from the
		/// contents size.
		/// </summary>
		private int xScale = 1, yScale = 1;

		private ScrollBarVisible verticalVisible = ScrollBarVisible.AS_NEEDED;
		private ScrollBarVisible horizontalVisible = ScrollBarVisible.AS_NEEDED;

		private bool hasVerticalScrollbar;
		private bool hasHorizontalScrollbar;

		#region Events
		public event EventHandler DisplayOriginChanged;

		protected virtual void OnDisplayOriginChanged(EventArgs e) 
		{
			if( DisplayOriginChanged != null )
				DisplayOriginChanged( this, e );
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Specifies under what condtions a vertical scrollbar should be shown.
		/// </summary>
		/// <remarks>
		/// This defines the behavior of a scrollable control. 
		/// Specifies whether to show a vertical scroll bar always, when needed or never.
		/// </remarks>
		[DefaultValue(ScrollBarVisible.AS_NEEDED),Category("Appearance")]
		public ScrollBarVisible VerticalVisible {
			get { return verticalVisible; }
			set { verticalVisible = value; }
		}

		/// <summary>
		/// Specifies under what conditions a horizontal scrollbar should be shown.
		/// </summary>
		/// <remarks>
		/// This defines the behavior of a scrollable control. 
		/// Specifies whether to show a horizontal scroll bar always, when needed or never.
		/// </remarks>
		[DefaultValue(ScrollBarVisible.AS_NEEDED),Category("Appearance")]
		public ScrollBarVisible HorizontalVisible {
			get { return horizontalVisible; }
			set { horizontalVisible = value; }
		}
		
		#endregion

		#region Implementation of Control

		private void setHScroll(bool _value) 
		{
			hasHorizontalScrollbar = _value;
		}

		/// <summary>
		/// Returns whether the Control has horizontal scrollbar (not
		/// whether the control is showing horizontal scrollbar).
		/// </summary>
		/// <returns></returns>
		protected bool getHScroll() 
		{
			return hasHorizontalScrollbar;
		}

		private void setVScroll(bool _value) 
		{
			hasVerticalScrollbar = _value;
		}

		/// <summary>
		/// Returns whether the Control has vertical scrollbar (not
		/// whether the control is showing vertical scrollbar).
		/// </summary>
		/// <returns></returns>
		protected bool getVScroll() 
		{
			return hasVerticalScrollbar;
		}

		
		/// <summary>
		/// Scrollbar presence lives in the window style, so UpdateStyles must run after the flags
		/// change for the change to take effect.
		/// </summary>
		protected override CreateParams CreateParams 
		{
			get 
			{
				CreateParams cp = base.CreateParams;
				if( getHScroll() ) 
				{
					cp.Style |= WS.HSCROLL;
				} 
				else 
				{
					cp.Style &= ~WS.HSCROLL;
				}
			
				if( getVScroll() ) 
				{
					cp.Style |= WS.VSCROLL;
				} 
				else 
				{
					cp.Style &= ~WS.VSCROLL;
				}
			
				return cp;
			}
		}

		#endregion

		#region Scrolling Methods

		/// <summary>
		/// Gets the actual size of the virtual scrollable area.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The default implementation returns the size of the client area.
		/// </para>
		/// </remarks>
		/// <param name="clientRect">The client area of the control.</param>
		/// <returns>The size of the virtual scrollable area.</returns>
		protected virtual Size GetContentsSize( Rectangle clientRect ) 
		{
			return new Size(clientRect.Width, clientRect.Height); 
		}

		/// <summary>
		/// Gets the pag size of the control.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Is used for determining scrolling steps.
		/// </para>
		/// <para>
		/// The default implementation uses the width of the horizontal and the
		/// height of the vertical scrollbar rectangles.
		/// </para>
		/// </remarks>
		/// <param name="clientRect">The client area of the control.</param>
		/// <returns>The page size of the control.</returns>
		protected virtual Size GetPageSize( Rectangle clientRect ) 
		{
			Rectangle hRect = GetHorizontalScrollRect( clientRect );
			return new Size( hRect.Width, GetVerticalScrollRect( clientRect ).Height );
		}
		
		/// <summary>
		/// Gets the dimensions of the horizontal scrollbar rectangle.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The default implentation returns the client rectangle.
		/// </para>
		/// <para>
		/// Is used for determining scrollable area minus the scrollbars.
		/// </para>
		/// </remarks>
		/// <param name="clientRect">The client area of the control.</param>
		/// <returns>The rectangle not covered by vertical scrollbars.</returns>
		protected virtual Rectangle GetHorizontalScrollRect( Rectangle clientRect ) 
		{
			return clientRect;
		}

		/// <summary>
		/// Gets the dimensions of the vertical scrollbar rectangle.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The default implentation returns the client rectangle.
		/// </para>
		/// <para>
		/// Is used for determining scrollable area minus the scrollbars.
		/// </para>
		/// </remarks>
		/// <param name="clientRect">The client area of the control.</param>
		/// <returns>The rectangle not covered by vertical scrollbars.</returns>
		protected virtual Rectangle GetVerticalScrollRect( Rectangle clientRect ) 
		{
			return clientRect;
		}

		/// <summary>
		/// Updates horizontal and vertical scroll bars.
		/// </summary>
		/// <param name="showHorizontal">Show horizontal scrollbar if <c>true</c>.</param>
		/// <param name="showVertical">Show vertical scrollbar if <c>true</c>.</param>
		/// <returns><c>true</c> if the style was updated, <c>false</c> otherwise.</returns>
		private bool SetVisibleScrollbars( bool showHorizontal, bool showVertical ) 
		{
			bool updated = false;
			// Changes the style only when a flag actually differs, which avoids needless
			// UpdateStyles and layout work.
			if( (!showHorizontal && getHScroll()) || (showHorizontal && !getHScroll()) ||
				(!showVertical && getVScroll()) || showVertical && !getVScroll() )
				updated = true;

			if( updated ) 
			{
				setHScroll( showHorizontal );
				setVScroll( showVertical );
				// Before the handle exists, only the flags are stored; CreateParams reads them
				// when the window is created.
				if (IsHandleCreated) 
				{
					UpdateStyles();
					UpdateBounds();
				}
			}
			return updated;
		}

		protected void RemoveScrollbars() 
		{
			SetVisibleScrollbars( false, false );
		}

		/// <summary>
		/// Validates the a new display origin value.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Checks the value of the newOrigin parameter to make sure
		/// it doesn't scroll outside of the scrollable area. The new
		/// value is returned (and might be a modified version of the
		/// newOrigin parameter).
		/// </para>
		/// <para>
		/// To set the new value of DisplayOrigin, SyncScrollbars() most 
		/// be called, to update the scrollbars.
		/// </para>
		/// <para>
		/// This method only validates the parameter, and doesn't set the
		/// variable.
		/// </para>
		/// </remarks>
		/// <param name="newOrigin"></param>
		/// <returns></returns>
		protected Point ValidateDisplayOrigin( Point newOrigin ) 
		{
			Rectangle client = base.ClientRectangle;
        
			Size cs = GetContentsSize( client );
			Size pageSize  = GetPageSize( client );
			// Contents of up to 32766 get a scale of 1; for example, a height of 70000 gives 70000
			// / 32767 + 1 = 3, so the range shrinks to about 23333.
			xScale = cs.Width / 32767 + 1;
			yScale = cs.Height / 32767 + 1;
			
			// Then determine the maximum values allowed
			int maxX = Math.Max( cs.Width - pageSize.Width + 1, 0 );
			int maxY = Math.Max( cs.Height - pageSize.Height + 1, 0 );
			
			if( newOrigin.X < 0 )  
				newOrigin.X = 0;

			if( newOrigin.X > maxX )
				newOrigin.X = maxX;


			if( newOrigin.Y < 0 )
				newOrigin.Y = 0;

			if( newOrigin.Y > maxY )
				newOrigin.Y = maxY;

			return newOrigin;
		}

		protected bool SyncScrollbars( bool redraw ) 
		{
			// Returns false without touching the scrollbars when there is no handle or while they
			// are suspended.
			if( !IsHandleCreated || (suspendCount > 0) )
				return false;

			// There are two things we need to determine here:
			//
			// - whether the user should have the option to show the scrollbars
			//	 (the result is stored in hasVerticalScrollbar/hasHorizontalScrollbar,
			//	 the methods getVScroll and getHScroll is used to retrieve the 
			//	 result by subclasses.
			//
			//
			// - whether the intrinsic scrollbar have to be shown.
			//	 If both of these are set to AUTO, the following algorithm is used:
			//
			//   1.	show scrollbars iff contents size > window size AND
			//		the control has scrollbars.

			Rectangle client = base.ClientRectangle;

			// Find the requested widths
			Size cs = GetContentsSize( client );
			Size pageSize  = GetPageSize( client );
			xScale = cs.Width / 32767 + 1;
			yScale = cs.Height / 32767 + 1;
			
			// Then determine the maximum values allowed
			int maxX = Math.Max( cs.Width - pageSize.Width + 1, 0 );
			int maxY = Math.Max( cs.Height - pageSize.Height + 1, 0 );
			
			bool needsUpdate = false;

			Point clamped = new Point( Math.Min( Math.Max( displayOrigin.X, 0 ), maxX ), Math.Min( Math.Max( displayOrigin.Y, 0 ), maxY ) );
			if( clamped != displayOrigin ) { displayOrigin = clamped; needsUpdate = true; }

			SCROLLINFO si = new SCROLLINFO();
			// DISABLENOSCROLL greys a bar out rather than hiding it when its range fits inside the
			// page.
			si.fMask = SIF.POS | SIF.RANGE | SIF.PAGE | SIF.DISABLENOSCROLL;

			if( getVScroll() ) 
			{
				si.nMin = 0;
				// With NEVER, the range and position are pinned to 0, so the bar cannot move.
				si.nMax = verticalVisible != ScrollBarVisible.NEVER ? (cs.Height / yScale) - 1 : 0;
				si.nPage = (pageSize.Height/yScale);
				si.nPos = verticalVisible != ScrollBarVisible.NEVER ? displayOrigin.Y / yScale : 0;
				
				UnsafeNativeMethods.SetScrollInfo( Handle, (int)ScrollBar.VERT, si, redraw );
			}

			if( getHScroll() ) 
			{
				si.nMin = 0;
				si.nMax = horizontalVisible != ScrollBarVisible.NEVER ? (cs.Width / xScale) - 1 : 0;
				si.nPage = (pageSize.Width/xScale);
				si.nPos = horizontalVisible != ScrollBarVisible.NEVER ? displayOrigin.X / xScale : 0;
				
				UnsafeNativeMethods.SetScrollInfo( Handle, (int)ScrollBar.HORZ, si, redraw );
			}

			// needsUpdate is set only when the origin had to be clamped; then the event is raised
			// and true is returned.
			if( needsUpdate )
				OnDisplayOriginChanged( EventArgs.Empty );

			return needsUpdate;
		}

		protected void AdjustScrollbars() 
		{
			if( suspendCount > 0 )
				return;

			int scrollBarWidth = SystemInformation.VerticalScrollBarWidth;
			int scrollBarHeight = SystemInformation.HorizontalScrollBarHeight;
			
			// If we've got at least one auto scrollbar, the state of the hasVert/HorizontalScrollbar
			// flags affect the canscroll variables, so we set them as first thing.

			Rectangle clientRect = this.ClientRectangle;

			// Increase the clientRect to include any scrollbars which exists currently,
			// but is not supposed to be there anymore.
			if( IsHandleCreated ) 
			{
				// With a handle, ClientRectangle already excludes the bars now shown, so their
				// size is added back to measure the full area before deciding again.
				if( getHScroll() && horizontalVisible != ScrollBarVisible.ALWAYS ) 
					clientRect.Height += scrollBarHeight;
				if( getVScroll() && verticalVisible != ScrollBarVisible.ALWAYS ) 
					clientRect.Width += scrollBarWidth;
			} 
			else 
			{
				// Without a handle, no bars exist yet, so space for bars set to ALWAYS is taken
				// off up front.
				if( horizontalVisible == ScrollBarVisible.ALWAYS )
					clientRect.Height -= scrollBarHeight;
				if( verticalVisible == ScrollBarVisible.ALWAYS )
					clientRect.Width -= scrollBarWidth;
			}

			Size contentsSize = GetContentsSize( clientRect );
			Size pageSize = GetPageSize( clientRect );
			
			bool hasHVisible = horizontalVisible == ScrollBarVisible.ALWAYS ||
				(horizontalVisible == ScrollBarVisible.AS_NEEDED && pageSize.Width < contentsSize.Width);
			bool hasVVisible = verticalVisible == ScrollBarVisible.ALWAYS ||
				(verticalVisible == ScrollBarVisible.AS_NEEDED && pageSize.Height < contentsSize.Height);

			// A second pass runs only when neither bar is ALWAYS and exactly one bar was found
			// needed. It takes the needed bar's space off and decides again.
			if( hasHVisible != hasVVisible && 
				horizontalVisible != ScrollBarVisible.ALWAYS && 
				verticalVisible != ScrollBarVisible.ALWAYS ) 
			{
				if( hasHVisible )
					clientRect.Height -= scrollBarHeight;

				if( hasVVisible )
					clientRect.Width -= scrollBarWidth;

				contentsSize = GetContentsSize( clientRect );
				pageSize = GetPageSize( clientRect );
				
				// In the second pass a bar set to ALWAYS stays true, and an AS_NEEDED bar is
				// decided again against the reduced area.
				hasHVisible = horizontalVisible == ScrollBarVisible.ALWAYS || (horizontalVisible == ScrollBarVisible.AS_NEEDED && pageSize.Width < contentsSize.Width);
				hasVVisible = verticalVisible == ScrollBarVisible.ALWAYS || (verticalVisible == ScrollBarVisible.AS_NEEDED && pageSize.Height < contentsSize.Height);
			}

			SetVisibleScrollbars( hasHVisible, hasVVisible );

			// The scroll ranges are pushed only once a handle exists; OnHandleCreated calls this
			// method again at that point.
			if( IsHandleCreated ) {
				UpdateBounds();
				SyncScrollbars( true );
			}
		}

		
		#region SuspendScrollbars and ResumeScrollbars methods

		/// <summary>
		/// Suspends the scrollbars.
		/// </summary>
		/// <remarks>
		/// Recursive behaviour, so it can be called in child-parent classes.
		/// </remarks>
		protected void SuspendScrollbars() 
		{
			suspendCount++;
		}

		/// <summary>
		/// Resumes the scrollbars.
		/// </summary>
		/// <remarks>
		/// Recursive behaviour, so it can be called in child-parent classes.
		/// </remarks>
		protected void ResumeScrollbars() 
		{
			// The count is set back to 0 after the adjustment, so extra Resume calls cannot push
			// it below zero for later Suspend calls.
			suspendCount--;
			if( suspendCount <= 0 ) 
			{
				AdjustScrollbars();

				suspendCount = 0;
			}
		}

		/// <summary>
		/// Scrolls the displayOrigin by a certain amount.
		/// </summary>
		/// <remarks>
		/// The syncScrollbars parameter is defaulted to <c>true</c>.
		/// </remarks>
		/// <param name="dx">The amount to scroll in the x-direction</param>
		/// <param name="dy">The amount to scroll in the y-direction</param>
		protected void ScrollBy( int dx, int dy ) 
		{
			ScrollBy( dx, dy, true );
		}

		/// <summary>
		/// Scrolls the displayOrigin by a certain amount.
		/// </summary>
		/// <param name="dx">The amount to scroll in the x-direction</param>
		/// <param name="dy">The amount to scroll in the y-direction</param>
		/// <param name="syncScrollbars">If true, calls SyncScrollbars after scrolling.</param>
		protected void ScrollBy( int dx, int dy, bool syncScrollbars ) 
		{
			int originalX = displayOrigin.X;
			int originalY = displayOrigin.Y;
			
			// A positive delta moves the content toward positive screen coordinates, so the origin
			// decreases.
			displayOrigin.X -= dx;
			displayOrigin.Y -= dy;

			if( syncScrollbars )
				SyncScrollbars( true );

			// This is needed since the displayOrigin can be scrolled by SyncScrollbars
			dx = originalX - displayOrigin.X;
			dy = originalY - displayOrigin.Y;

			// Only update if there is a change
			if( dx == 0 && dy == 0 )
				return;

			OnDisplayOriginChanged( EventArgs.Empty );

			Rectangle client = base.ClientRectangle;
			Rectangle r1 = new Rectangle();

			bool keepHorizontalRect = false;
			if( dx != 0 ) 
			{
				r1 = GetHorizontalScrollRect( client );
			}
			// keepHorizontalRect is set whether or not dx is 0, so r1 stays an empty rectangle when only dy
			// changes.
			keepHorizontalRect = true;

			Rectangle r2 = new Rectangle();
			bool hasVerticalRect = false;

			if( dy != 0 ) 
			{
				r2 = GetVerticalScrollRect( client );
				hasVerticalRect = true;
			}
			

			if( !keepHorizontalRect ) 
			{
				r1 = r2;
			} 
			else if( !hasVerticalRect ) 
			{
				r2 = r1;
			}

			GaltaVan.WinInterop.Gdi.CRECT r;

			// When both areas match, one call scrolls both axes together; otherwise each axis is
			// scrolled within its own rectangle.
			if( r1.Equals( r2 ) ) 
			{
				r = new GaltaVan.WinInterop.Gdi.CRECT( r1.X, r1.Y, r1.Right, r1.Bottom );
				// SW.INVALIDATE marks the uncovered strip for repaint, so OnPaint has to draw it
				// using the new origin.
				UnsafeNativeMethods.ScrollWindowEx( Handle, dx, dy, r, r, IntPtr.Zero, null, (int)SW.INVALIDATE );
			}
			else 
			{
				r = new GaltaVan.WinInterop.Gdi.CRECT( r1.X, r1.Y, r1.Right, r1.Bottom );
				UnsafeNativeMethods.ScrollWindowEx( Handle, dx, 0, r, r, IntPtr.Zero, null, (int)SW.INVALIDATE );
				
				r = new GaltaVan.WinInterop.Gdi.CRECT( r2.X, r2.Y, r2.Right, r2.Bottom );
				UnsafeNativeMethods.ScrollWindowEx( Handle, 0, dy, r, r, IntPtr.Zero, null, (int)SW.INVALIDATE );
			}
		}

		/// <summary>
		/// Scrolls the displayOrigin to the given position.
		/// </summary>
		/// <param name="x">The new x-position.</param>
		/// <param name="y">The new y-position.</param>
		protected void ScrollTo( int x, int y) 
		{
			// ScrollBy subtracts its deltas, so passing origin minus target lands the origin on
			// (x, y).
			ScrollBy(displayOrigin.X - x, displayOrigin.Y - y);
		}
		
		#endregion

		public Point DisplayOrigin 
		{
			get {
				return displayOrigin;
			}
		}

		protected void SetDisplayOrigin( Point value ) 
		{
			displayOrigin = value;
		}
		
		/// <summary>
		/// Determine how much to scroll by.
		/// </summary>
		/// <remarks>
		/// <para>
		/// defaultDelta is based on 32767 scrollable area, and the actual
		/// scroll delta is determines how much one scroll set below equals
		/// in real scrolled pixels.
		/// </para>
		/// </remarks>
		/// <param name="scrollDirection">Horizontal or vertical?</param>
		/// <param name="scrollAction">Set for scroll point and scroll amount.</param>
		/// <param name="defaultDelta">Default scroll delta amount.</param>
		/// <returns>The amount to scroll.</returns>
		protected virtual int DeltaScroll( ScrollDirection scrollDirection, ScrollAction scrollAction, int defaultDelta ) 
		{
			return defaultDelta;
		}

		/// <summary>
		/// Determine how much to scroll absolutely.
		/// </summary>
		/// <param name="scrollDirection">Horizontal or vertical?</param>
		/// <param name="position">The new scroll pos.</param>
		/// <returns>The new scroll pos.</returns>
		protected virtual int AbsoluteScroll( ScrollDirection scrollDirection, int position ) 
		{
			return position;
		}

		/// <summary>
		/// Offset the point origin in the graphics context so that
		/// the whole panel is not redrawn.
		/// </summary>
		/// <param name="pe"></param>
		/// <remarks>
		/// <para>
		/// This method doesn't do anything but can be overridden by subclasses
		/// to avoid redrawing the whole panel.
		/// </para>
		/// </remarks>
		protected void offsetOrigin(PaintEventArgs pe)
		{
		}

		#region Message Handling

		private int wmVScroll(int hWnd, int scrollCode, int pos) 
		{
			SCROLLINFO si = new SCROLLINFO();
			si.fMask = SIF.RANGE | SIF.PAGE | SIF.POS;
			
			UnsafeNativeMethods.GetScrollInfo( Handle, (int)ScrollBar.VERT, si );
			int newPos = displayOrigin.Y;

			bool update = true;
			
			switch (scrollCode) 
			{
				case (int)ScrollEvent.THUMBPOSITION:
                    // The bar's position is in scaled units, so it is multiplied by yScale to get
                    // pixels; for example, position 100 with yScale 3 gives 300.
                    newPos = AbsoluteScroll( ScrollDirection.Vertical, pos * yScale );
					break;
				case (int)ScrollEvent.THUMBTRACK:
                    newPos = AbsoluteScroll( ScrollDirection.Vertical, pos * yScale );
					break;
				case (int)ScrollEvent.LINEDOWN: // Down arrow
					// Default line step: 7 pixels vertically; a subclass can change it through
					// DeltaScroll.
					newPos += DeltaScroll( ScrollDirection.Vertical, ScrollAction.LineDown, 7 );
					break;
				case (int)ScrollEvent.LINEUP: // Up arrow
					newPos += DeltaScroll( ScrollDirection.Vertical, ScrollAction.LineUp, -7 );
					break;
				case (int)ScrollEvent.PAGEDOWN: // Bottom bar
					// The page step is nPage, which is in scaled units, so it is multiplied by the
					// scale before being added to the pixel position.
					newPos += DeltaScroll( ScrollDirection.Vertical, ScrollAction.PageDown, si.nPage * yScale );
					break;
				case (int)ScrollEvent.PAGEUP: // Top bar
					newPos += DeltaScroll( ScrollDirection.Vertical, ScrollAction.PageUp, -si.nPage * yScale );
					break;
			}
			
			// Don't update if nothing has scrolled
			if( newPos != displayOrigin.Y ) 
			{
                ScrollBy( 0, displayOrigin.Y - newPos, update );
			}

			return 0;
		}

		private int wmHScroll(int hWnd, int scrollCode, int pos) 
		{
			SCROLLINFO si = new SCROLLINFO();
			si.fMask = SIF.RANGE | SIF.PAGE | SIF.POS;
			
			UnsafeNativeMethods.GetScrollInfo( Handle, (int)ScrollBar.HORZ, si );
			
			int newPos = displayOrigin.X;
			
			switch (scrollCode) 
			{
				case (int)ScrollEvent.THUMBPOSITION:
					// THUMBPOSITION here uses nPos from GetScrollInfo, while the vertical handler
					// uses the message's position.
					newPos = AbsoluteScroll( ScrollDirection.Horizontal, si.nPos * xScale );
					break;
				case (int)ScrollEvent.THUMBTRACK:
					newPos = AbsoluteScroll( ScrollDirection.Horizontal, pos * xScale );
					break;
				case (int)ScrollEvent.LINEDOWN: // Right arrow
					// Default line step: 20 pixels horizontally.
					newPos += DeltaScroll( ScrollDirection.Horizontal, ScrollAction.LineDown, 20 );
					break;
				case (int)ScrollEvent.LINEUP: // Left arrow
					newPos += DeltaScroll( ScrollDirection.Horizontal, ScrollAction.LineUp, -20 );
					break;
				case (int)ScrollEvent.PAGEDOWN: // Right bar
					newPos += DeltaScroll( ScrollDirection.Horizontal, ScrollAction.PageDown, si.nPage * xScale );
					break;
				case (int)ScrollEvent.PAGEUP: // Left bar
					newPos += DeltaScroll( ScrollDirection.Horizontal, ScrollAction.PageUp, -si.nPage * xScale );
					break;
			}
			
			// Don't update if nothing has scrolled
			if( newPos != displayOrigin.X ) {
				ScrollBy( displayOrigin.X - newPos, 0 );
			}

			return 0;
		}

		protected override void WndProc(ref System.Windows.Forms.Message msg) 
		{
			switch (msg.Msg) 
			{
				case (int)WM.VSCROLL:
					// The low word of WParam is the scroll code and the high word is the thumb
					// position. That position is 16 bits, which is why the ranges are scaled to
					// stay at or below 32767.
					msg.Result = (IntPtr)wmVScroll((int)msg.LParam, (int)msg.WParam & 0xffff,(int)msg.WParam >> 16);
					break;
				case (int)WM.HSCROLL:
					msg.Result = (IntPtr)wmHScroll((int)msg.LParam, (int)msg.WParam & 0xffff,(int)msg.WParam >> 16);
					break;
				default:
					base.WndProc(ref msg);
					break;
			}
		}
		#endregion
		#endregion

		#region Layout
		// The layout of this control occurs in two different places.
		// First, OnHandleCreated is overriden to call AdjustScrollbars so
		// that the scrollbars match the newly created handle.
		// Then, OnLayout is overriden so that AdjustScrollbars is called
		// again if the resized control will change scrollbar settings.

		/// <summary>
		/// This makes sure that the control adjusts correctly if, for instance, the
		/// horizontal scrollbar is always shown.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnHandleCreated(EventArgs e) 
		{
			base.OnHandleCreated (e);
			// Adjusting once the handle exists applies the style bits and the scroll ranges to the
			// real window.
			AdjustScrollbars();
		}

		/// <summary>
		/// Overrides Control.OnLayout so that AdjustScrollbars is called.
		/// </summary>
		/// <param name="le"></param>
		protected override void OnLayout( LayoutEventArgs le ) 
		{
			base.OnLayout( le );
			AdjustScrollbars();
		}

		#endregion
	}
}
