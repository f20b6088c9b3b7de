/*
 * Adds scroll bars to a bordered control: scrolled content is tracked as a pixel display origin,
 * and native scroll bars are driven through Win32 scroll calls. adjustScrollbars decides which
 * bars are needed from the contents and page sizes that subclasses report, and toggles
 * WS_HSCROLL/WS_VSCROLL through CreateParams. syncScrollbars then clamps the origin and pushes
 * range, page and position to the native bars. WM_VSCROLL and WM_HSCROLL messages turn into a
 * target origin, and scrollBy moves the window bits with ScrollWindowEx. Layout, handle creation
 * and resumeScrollbars all re-run adjustScrollbars, while suspendScrollbars defers that work.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using GaltaVan.Diagnostics;
using GaltaVan.WinInterop;
using User = GaltaVan.WinInterop.User;
using Gdi = GaltaVan.WinInterop.Gdi;

namespace GaltaVan.UI
{
	public class ScrollControl : BorderedControl
	{

		/// <summary>
		/// Pixel offset of the content shown at the client's top-left corner; syncScrollbars clamps
		/// it to between 0 and contents size minus page size on each axis.
		/// </summary>
		private Point displayOrigin;
		/// <summary>
		/// Pixels per scroll-bar unit, recomputed in syncScrollbars so that contents wider than
		/// 32767 pixels still fit the scroll range; 1 for smaller contents.
		/// </summary>
		private int xScale = 1;
		private int yScale = 1;

		/// <summary>
		/// Bar identifiers passed straight to SetScrollInfo/GetScrollInfo, matching SB_HORZ and
		/// SB_VERT.
		/// </summary>
		protected const int HORIZONTAL = 0;
		protected const int VERTICAL = 1;
		/// <summary>
		/// Codes handed to deltaScroll so overrides can tell a line step from a page step; these
		/// are separate from the User.ScrollEvent values in the message.
		/// </summary>
		protected const int LINEDOWN = 0;
		protected const int LINEUP = 1;
		protected const int PAGEDOWN = 2;
		protected const int PAGEUP = 3;

		/// <summary>
		/// Nesting depth of suspendScrollbars calls; while it is above zero, adjustScrollbars and
		/// syncScrollbars do nothing.
		/// </summary>
		private int suspendCount;
		private bool hasVerticalScrollbar;
		private bool hasHorizontalScrollbar;
		private ScrollBarVisible verticalVisible = ScrollBarVisible.AS_NEEDED;
		private ScrollBarVisible horizontalVisible = ScrollBarVisible.AS_NEEDED;

		[Category("Appearance")]
		[DefaultValue(ScrollBarVisible.AS_NEEDED)]
		public ScrollBarVisible VerticalVisible
		{
			get { return verticalVisible; }
			set { verticalVisible = value; }
		}

		[Category("Appearance")]
		[DefaultValue(ScrollBarVisible.AS_NEEDED)]
		public ScrollBarVisible HorizontalVisible
		{
			get { return horizontalVisible; }
			set { horizontalVisible = value; }
		}

		private void setHScroll(bool _value)
		{
			hasHorizontalScrollbar = _value;
		}


		protected bool getHScroll()
		{
			return hasHorizontalScrollbar;
		}

		public bool HasHorizontalScrollbar
		{
			get
			{
				return hasHorizontalScrollbar;
			}
		}

		private void setVScroll(bool _value)
		{
			hasVerticalScrollbar = _value;
		}

		protected bool getVScroll()
		{
			return hasVerticalScrollbar;
		}

		public bool HasVerticalScrollbar
		{
			get
			{
				return hasVerticalScrollbar;
			}
		}

		protected override CreateParams CreateParams
		{
			get
			{
				// UpdateStyles reads this property, so the style bits follow the flags set by
				// setVisibleScrollbars; each bit is also cleared explicitly in case the base style
				// carries it.
				CreateParams cp = base.CreateParams;
				if (getHScroll())
				{
					cp.Style |= User.WS.HSCROLL;
				}

				else
				{
					cp.Style &= ~User.WS.HSCROLL;
				}

				if (getVScroll())
				{
					cp.Style |= User.WS.VSCROLL;
				}

				else
				{
					cp.Style &= ~User.WS.VSCROLL;
				}

				return cp;
			}
		}

		protected virtual Size getContentsSize(Rectangle clientRect)
		{
			// Default size is all of client area of scroll control.
			return new Size(clientRect.Width, clientRect.Height);
		}

		/// <summary>
		/// Width comes from the horizontal scroll rect and height from the vertical one, so
		/// subclasses that narrow either rect also shrink the page on that axis.
		/// </summary>
		protected virtual Size getPageSize(Rectangle clientRect)
		{
			Rectangle r = getHorizontalScrollRect(clientRect);
			return new Size(r.Width, getVerticalScrollRect(clientRect).Height);
		}

		protected virtual Rectangle getHorizontalScrollRect(Rectangle clientRect)
		{
			// Default size is all of client area of scroll control.
			return clientRect;
		}

		protected virtual Rectangle getVerticalScrollRect(Rectangle clientRect)
		{
			// Default size is all of client area of scroll control.
			return clientRect;
		}

		private bool setVisibleScrollbars(
			bool showHorizontal,
			bool showVertical)
		{
			bool modified = false;

			// True when either requested visibility differs from the current flag.
			if ((!showHorizontal && getHScroll()) ||
				(showHorizontal && !getHScroll()) ||
				(!showVertical && getVScroll()) ||
				(showVertical && !getVScroll()))
			{
				modified = true;
			}

			if (modified)
			{
				// Force origin to (0,0) if there is no visible scrollbar
				int x, y;
				Point p = getDisplayOrigin();
				x = p.X;
				y = getDisplayOrigin().Y;
				// An axis that loses its bar can no longer be scrolled, so its origin goes back to
				// 0.
				if (!showHorizontal)
				{
					x = 0;
				}

				if (!showVertical)
				{
					y = 0;
				}

				setDisplayOrigin(x, y);

				// The flags must be set before UpdateStyles, because UpdateStyles re-reads
				// CreateParams, which reads these flags.
				setHScroll(showHorizontal);
				setVScroll(showVertical);

				if (IsHandleCreated)
				{
					UpdateStyles();
					UpdateBounds();
				}
			}

			return modified;
		}

		protected void removeScrollbars()
		{
			setVisibleScrollbars(false, false);
		}

		protected void syncScrollbars(bool redraw)
		{
			// Before the handle exists there is no native bar to update, and while suspended the
			// update waits for resumeScrollbars.
			if (IsHandleCreated && (suspendCount == 0))
			{
				User.SCROLLINFO si = new User.SCROLLINFO();

				Rectangle clientRect;
				Size contentsSize;
				Size pageSize;
				int dx, dy;

				clientRect = ClientRectangle;
				contentsSize = getContentsSize(clientRect);
				pageSize = getPageSize(clientRect);

				// Increase precision of scrollbar sliders by grouping
				// pixels when contents size is too large.
				xScale = contentsSize.Width / 32767 + 1;
				yScale = contentsSize.Height / 32767 + 1;

				// Calculate maximum offset range.
				dx = System.Math.Max(contentsSize.Width - pageSize.Width, 0);
				dy = System.Math.Max(contentsSize.Height - pageSize.Height, 0);

				// Make sure we don't exceed limits
				if (displayOrigin.X < 0)
				{
					displayOrigin.X = 0;
				}

				if (displayOrigin.X > dx)
				{
					displayOrigin.X = dx;
				}

				if (displayOrigin.Y < 0)
				{
					displayOrigin.Y = 0;
				}

				if (displayOrigin.Y > dy)
				{
					displayOrigin.Y = dy;
				}

				// Adjust vertical scrollbar.
				si.fMask = User.SIF.DISABLENOSCROLL |
					User.SIF.POS | User.SIF.PAGE | User.SIF.RANGE;
				si.nMin = 0;
				si.nMax = (verticalVisible != ScrollBarVisible.NEVER) ?
					contentsSize.Height / yScale - 1 : 0;
				si.nPage = pageSize.Height / yScale;
				si.nPos = (verticalVisible != ScrollBarVisible.NEVER) ?
					displayOrigin.Y / yScale : 0;

				User.UnsafeNativeMethods.SetScrollInfo(Handle, VERTICAL, si, redraw);

				// Adjust horizontal scrollbar.
				si.fMask = User.SIF.DISABLENOSCROLL |
					User.SIF.POS | User.SIF.PAGE | User.SIF.RANGE;
				si.nMin = 0;
				si.nMax = (horizontalVisible != ScrollBarVisible.NEVER) ?
					contentsSize.Width / xScale - 1 : 0;
				si.nPage = pageSize.Width / xScale;
				si.nPos = (horizontalVisible != ScrollBarVisible.NEVER) ?
					displayOrigin.X / xScale : 0;

				User.UnsafeNativeMethods.SetScrollInfo(Handle, HORIZONTAL, si, redraw);
			}
		}

		protected void adjustScrollbars()
		{
			if (suspendCount <= 0)
			{
				bool showHBar, showVBar;

				int vertWidth = SystemInformation.VerticalScrollBarWidth;
				int horzHeight = SystemInformation.HorizontalScrollBarHeight;

				// Once the handle exists, ClientRectangle already excludes any visible bars, so
				// room is added back for bars the control may drop; before creation the style is
				// not applied yet, so room is removed for bars that are always shown.
				Rectangle borderedRect = this.ClientRectangle;

				// Calculate how much space is available for clientRect area,
				// including room for scrollbars that may be needed.
				if (IsHandleCreated)
				{
					if (getHScroll() && horizontalVisible != ScrollBarVisible.ALWAYS)
						borderedRect.Height += horzHeight;

					if (getVScroll() && verticalVisible != ScrollBarVisible.ALWAYS)
						borderedRect.Width += vertWidth;
				}

				else
				{
					if (horizontalVisible == ScrollBarVisible.ALWAYS)
						borderedRect.Height -= horzHeight;
					if (verticalVisible == ScrollBarVisible.ALWAYS)
						borderedRect.Width -= vertWidth;
				}

				// Calculate needed scrollbars.
				Size contentsSize = getContentsSize(borderedRect);
				Size pageSize = getPageSize(borderedRect);

				showHBar = (horizontalVisible == ScrollBarVisible.ALWAYS) ||
					(horizontalVisible == ScrollBarVisible.AS_NEEDED &&
					pageSize.Width < contentsSize.Width);

				showVBar = (verticalVisible == ScrollBarVisible.ALWAYS) ||
					(verticalVisible == ScrollBarVisible.AS_NEEDED &&
					pageSize.Height < contentsSize.Height);

				// That it's not an AUTO-synchronized scrollbar.
				if (showHBar != showVBar && horizontalVisible != ScrollBarVisible.ALWAYS && verticalVisible != ScrollBarVisible.ALWAYS)
				{
					// Try to remove a scrollbar if we don't need it.
					if (showHBar)
						borderedRect.Height -= horzHeight;

					if (showVBar)
						borderedRect.Width -= vertWidth;

					// Re-calculate needed scrollbars.
					contentsSize = getContentsSize(borderedRect);
					pageSize = getPageSize(borderedRect);

					showHBar = (horizontalVisible == ScrollBarVisible.ALWAYS) ||
						(horizontalVisible == ScrollBarVisible.AS_NEEDED &&
						 pageSize.Width < contentsSize.Width);
					showVBar = (verticalVisible == ScrollBarVisible.ALWAYS) ||
						(verticalVisible == ScrollBarVisible.AS_NEEDED &&
						 pageSize.Height < contentsSize.Height);
				}

				// Set scrollbars.
				setVisibleScrollbars(showHBar, showVBar);

				// Handle layout here too.
				if (IsHandleCreated)
				{
					UpdateBounds();
					syncScrollbars(true);
				}
			}
		}

		protected void suspendScrollbars()
		{
			suspendCount++;
		}

		protected void resumeScrollbars()
		{
			suspendCount--;
			// The count is floored at 0 after adjusting, so extra resume calls cannot leave it
			// negative and block later updates.
			if (suspendCount <= 0)
			{
				adjustScrollbars();
				suspendCount = 0;
			}
		}

		protected void scrollBy(int dx, int dy)
		{
			int oldDx = displayOrigin.X;
			int oldDy = displayOrigin.Y;

			// We want to move the display to a particular region, but
			// we don't scroll by dx but by -dx
			displayOrigin.X -= dx;
			displayOrigin.Y -= dy;

			// Make sure rectangle is valid, and update scrollbars
			syncScrollbars(true);

			// The real move is measured after syncScrollbars has clamped the origin, so scrolling
			// past the end moves only as far as the range allows.
			dx = oldDx - displayOrigin.X;
			dy = oldDy - displayOrigin.Y;

			// Don't bother doing things when no offset changed.
			if (dx == 0 && dy == 0)
				return;

			Rectangle clientRect = this.ClientRectangle;
			Rectangle xScrollRect = new Rectangle();
			bool xScrollRectValid = false;
			Rectangle yScrollRect = new Rectangle();
			bool yScrollRectValid = false;
			if (dx != 0)
				xScrollRect = getHorizontalScrollRect(clientRect);
			xScrollRectValid = true;

			if (dy != 0)
			{
				yScrollRect = getVerticalScrollRect(clientRect);
				yScrollRectValid = true;
			}

			if (!xScrollRectValid)
				xScrollRect = yScrollRect;
			else if (!yScrollRectValid)
				yScrollRect = xScrollRect;

 			// Regular scrolling without having to redraw that much of window
			if (xScrollRect.Equals(yScrollRect))
			{
				Gdi.CRECT scrollRect = new Gdi.CRECT(xScrollRect.X,
					xScrollRect.Y, xScrollRect.Right,
					xScrollRect.Bottom);

				User.UnsafeNativeMethods.ScrollWindowEx(this.Handle, dx, dy,
					scrollRect, scrollRect, IntPtr.Zero, null, (int)User.SW.INVALIDATE);
			}

			else
			{
				// Otherwise each axis is scrolled only inside its own rect, so areas outside one
				// axis's rect do not move along that axis.
				Gdi.CRECT scrollRect = new Gdi.CRECT(xScrollRect.X,
					xScrollRect.Y, xScrollRect.Right,
					xScrollRect.Bottom);

				User.UnsafeNativeMethods.ScrollWindowEx(this.Handle, dx, 0,
					scrollRect, scrollRect, IntPtr.Zero, null, (int)User.SW.INVALIDATE);

				scrollRect = new Gdi.CRECT(yScrollRect.X,
					yScrollRect.Y, yScrollRect.Right,
					yScrollRect.Bottom);

				User.UnsafeNativeMethods.ScrollWindowEx(this.Handle, 0, dy,
					scrollRect, scrollRect, IntPtr.Zero, null, (int)User.SW.INVALIDATE);
			}
		}

		/// <summary>
		/// Converts an absolute origin into the relative form scrollBy takes; for example, origin
		/// (0,100) to (0,40) calls scrollBy(0, 60).
		/// </summary>
		protected void scrollTo(int x, int y)
		{
			scrollBy(displayOrigin.X - x, displayOrigin.Y - y);
		}

		public Point getDisplayOrigin()
		{
			return displayOrigin;
		}

		public void setDisplayOrigin(int x, int y)
		{
			displayOrigin.X = x;
			displayOrigin.Y = y;
		}

		public void setDisplayOrigin(Point pt)
		{
			displayOrigin.X = pt.X;
			displayOrigin.Y = pt.Y;
		}

		/// <summary>
		/// Hook for subclasses to change step sizes; scrollCode is one of the
		/// LINEDOWN/LINEUP/PAGEDOWN/PAGEUP constants, and the default keeps the caller's delta.
		/// </summary>
		protected virtual int deltaScroll(int scrollDirection, int scrollCode,
			int defaultDelta)
		{
			return defaultDelta;
		}

		/// <summary>
		/// Hook for subclasses to adjust a thumb-drag target; position is already in pixels, scaled
		/// by xScale or yScale.
		/// </summary>
		protected virtual int absoluteScroll(int scrollDirection, int position)
		{
			return position;
		}

		protected void offsetOrigin(PaintEventArgs pe)
		{
			// NOTE: This doesn't really work with Graphics and mapping modes, so the code from CDC
			// is not replicated.
		}

		// wParam = type of scroll event (see winuser.h).
		// lParam = window handle of scrollbar which caused the event.
		// param is scrolled position.
		private int wmVScroll(int hWnd, int scrollCode, int pos)
		{
			// Handle scroll - might be better to use set origin to get
			// more control/prettier scrolling.

			User.SCROLLINFO scrollInfo = new User.SCROLLINFO();

			// Get info about SB_VERT (SB_HORZ is 0),
			scrollInfo.fMask = User.SIF.POS | User.SIF.PAGE | User.SIF.RANGE;
			User.UnsafeNativeMethods.GetScrollInfo(this.Handle, VERTICAL, scrollInfo);

			// Although named oldY, this holds the target origin after the switch; scroll codes not
			// listed leave it unchanged, so no scrolling follows.
			int oldY = displayOrigin.Y;
			switch (scrollCode)
			{
				case (int)User.ScrollEvent.THUMBPOSITION:
					// THUMBPOSITION reads the final position back from the bar, while THUMBTRACK
					// uses the 16-bit position carried in the message during the drag.
					oldY = absoluteScroll(VERTICAL, scrollInfo.nPos * yScale);
					break;
				case (int)User.ScrollEvent.THUMBTRACK:
					oldY = absoluteScroll(VERTICAL, pos * yScale);
					break;

				case (int)User.ScrollEvent.LINEDOWN:
					// A line step defaults to 20 pixels and a page step to the bar's nPage.
					oldY += deltaScroll(VERTICAL, LINEDOWN, 20);
					break;
				case (int)User.ScrollEvent.LINEUP:
					oldY += deltaScroll(VERTICAL, LINEUP, -20);
					break;
				case (int)User.ScrollEvent.PAGEDOWN:
					oldY += deltaScroll(VERTICAL, PAGEDOWN, scrollInfo.nPage);
					break;
				case (int)User.ScrollEvent.PAGEUP:
					oldY += deltaScroll(VERTICAL, PAGEUP, -scrollInfo.nPage);
					break;
			}

			if (oldY != displayOrigin.Y)
			{
				// Passing the difference makes scrollBy set the origin to oldY, subject to
				// clamping.
				scrollBy(0, displayOrigin.Y - oldY);
			}

			// Returning 0 reports the message as handled; it is not passed on to the base WndProc.
			return 0;

		}

		private int wmHScroll(int hWnd, int scrollCode, int pos)
		{
			User.SCROLLINFO scrollInfo = new User.SCROLLINFO();

			// Get info about SB_HORZ (SB_VERT is 1),
			scrollInfo.fMask = User.SIF.POS | User.SIF.PAGE | User.SIF.RANGE;
			User.UnsafeNativeMethods.GetScrollInfo(this.Handle, HORIZONTAL, scrollInfo);

			// oldX becomes the target origin, computed the same way as in wmVScroll.
			int oldX = displayOrigin.X;
			switch (scrollCode)
			{
				case (int)User.ScrollEvent.THUMBPOSITION:
					oldX = absoluteScroll(HORIZONTAL, scrollInfo.nPos * xScale);
					break;
				case (int)User.ScrollEvent.THUMBTRACK:
					oldX = absoluteScroll(HORIZONTAL, pos * xScale);
					break;

				case (int)User.ScrollEvent.LINEDOWN:
					oldX += deltaScroll(HORIZONTAL, LINEDOWN, 20);
					break;
				case (int)User.ScrollEvent.LINEUP:
					oldX += deltaScroll(HORIZONTAL, LINEUP, -20);
					break;
				case (int)User.ScrollEvent.PAGEDOWN:
					oldX += deltaScroll(HORIZONTAL, PAGEDOWN,
						scrollInfo.nPage);
					break;
				case (int)User.ScrollEvent.PAGEUP:
					oldX += deltaScroll(HORIZONTAL, PAGEUP, -scrollInfo.nPage);
					break;
			}

			if (oldX != displayOrigin.X)
			{
				scrollBy(displayOrigin.X - oldX, 0);
			}

			return 0;
		}

		protected override void WndProc(ref Message msg)
		{
			switch (msg.Msg)
			{
				case (int)User.WM.VSCROLL:
					// The low word of WParam is the scroll code and the high word is the thumb
					// position; LParam is the handle of the scroll-bar control, if any.
					msg.Result = (IntPtr)wmVScroll((int)msg.LParam, (int)msg.WParam & 0xffff, (int)msg.WParam >> 16);
					break;

				case (int)User.WM.HSCROLL:
					msg.Result = (IntPtr)wmHScroll((int)msg.LParam, (int)msg.WParam & 0xffff, (int)msg.WParam >> 16);
					break;

				default:
               base.WndProc(ref msg);
					break;
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			// Bar visibility is decided only once the handle exists, because adjustScrollbars
			// measures space differently before and after creation.
			adjustScrollbars();
		}

		protected override void OnLayout(LayoutEventArgs le)
		{
			base.OnLayout(le);

			// This may be in a layout event.
			// In this case use our own method instead of the
			// windows method - maybe there is a
			// better way to tell if we are in window creation?
			adjustScrollbars();
		}
	}
}
