/*
 * Extends the tab control so a tab can carry a small dropdown button that opens a popup window
 * hosting a caller-supplied control. SetDropDownControl registers the control per page in
 * dropDownControls; UpdateTabTexts pads those tabs' header text with spaces to make room for the
 * button, and WM_PAINT handling draws the buttons over the native painting. A left click on a
 * button builds a DropDownContainer popup, moves the control into it and shows it beneath the tab;
 * CloseDropDown detaches the control and disposes the popup, and also runs when the focus tracker
 * sees focus leave the popup.
 */
namespace GaltaVan.UI
{
	using System;
	using System.Drawing;
	using System.Resources;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using System.Drawing.Drawing2D;
	using GaltaVan.WinInterop;
	using System.Collections.Specialized;
	using User = GaltaVan.WinInterop.User.UnsafeNativeMethods;
	using Gdi = GaltaVan.WinInterop.Gdi.UnsafeNativeMethods;
	public class DropDownTabControl:TabControl
	{
		private DropDownContainer currentContainer;
		private TabPage dropDownPage;
		private Size wantedDropDownSize;
		private const int TCM_FIRST = 0x1300;
		private const int TCM_GETITEMRECT = TCM_FIRST+10;
		private const int TCM_SETITEMA = TCM_FIRST+6;
		private const int TCM_SETITEMW = TCM_FIRST+61;
		private const int LVIF_TEXT = 0x0001;
		/// <summary>
		/// Private message posted to this control itself so UpdateTabTexts runs later from the
		/// message loop.
		/// </summary>
		private const int DDTCM_UPDATEPAGETEXT = 0x0500;
		public DropDownTabControl()
		{
			this.focusTracker = new FocusTracker(this);
		}
		protected override void OnControlAdded(ControlEventArgs e)
		{
			base.OnControlAdded(e);
		
			if( e.Control is TabPage)
			{
				TabPage page = (TabPage)e.Control;
				page.TextChanged +=new EventHandler(tabPage_TextChanged);
				UpdateTabTexts();
			}
		}
	
		protected override void OnControlRemoved(ControlEventArgs e)
		{
			base.OnControlRemoved(e);
			if( dropDownControls.Contains(e.Control) )
			{
				((DropDownControlData)this.dropDownControls[e.Control]).dropDownControl.Dispose();
				dropDownControls.Remove(e.Control);
			}
		}
		private void tabPage_TextChanged(object source, EventArgs e)
		{
			if( IsHandleCreated )
			{
				// Posted rather than applied at once, so the padding is rewritten after the
				// current text change has been processed.
				User.PostMessage( Handle, DDTCM_UPDATEPAGETEXT, IntPtr.Zero, IntPtr.Zero);
			}
		}

		/// <summary>
		/// Associates a dropdown control with a page and takes ownership of it: a control already
		/// set for the page is disposed, and passing null removes the entry. Throws if the page is
		/// null or not among TabPages.
		/// </summary>
		public void SetDropDownControl( TabPage page, Control dropDownControl )
		{
			if( page == null )
				throw new ArgumentNullException("Page must be non-null in SetDropDownControl");
			if( !this.TabPages.Contains(page) )
				throw new ArgumentException("Cannot set a drop down control for a page that is not added to TabControl");

			if( this.dropDownControls[page] != null )
			{
				((DropDownControlData)this.dropDownControls[page]).dropDownControl.Dispose();
			}

			if( dropDownControl != null )
			{
				this.dropDownControls[page] = new DropDownControlData( dropDownControl);
			}
			else
			{
				dropDownControls.Remove(page);
				}

			Invalidate();
		}
		/// <summary>
		/// Searches the control and all its descendants recursively; controls without a created
		/// handle are skipped but their children are still searched.
		/// </summary>
		private bool IsDropDownHandle( Control ctrl, IntPtr hWnd )
		{
			if( ctrl.IsHandleCreated && ctrl.Handle == hWnd)
				return true;
			for( int i = 0; i < ctrl.Controls.Count; i++ )
				if( IsDropDownHandle( ctrl.Controls[i] , hWnd ))
					return true;
			return false;
		}
		private bool IsDropDownHandle( IntPtr hWnd )
		{
			return (this.currentContainer != null) && IsDropDownHandle( currentContainer , hWnd );
		}

		[
		DllImport("User32")]
		private static extern IntPtr SendMessage(IntPtr hWnd,int msg, IntPtr wParam, RECT rect);

		[
		DllImport("User32")]
		private static extern IntPtr SendMessage(IntPtr hWnd,int msg, IntPtr wParam, TCITEM tcItem);

		/// <summary>
		/// Returns a 16x16 square inset 19 pixels from the right and 2 from the top of the tab's
		/// item rectangle, in control coordinates; for a tab whose right edge is 120 and top is 0
		/// this gives (101, 2, 16, 16). Pages without a dropdown get Rectangle.Empty.
		/// </summary>
		private Rectangle GetDropDownButtonRect( TabPage page )
		{
			if( dropDownControls.Contains(page) )
			{
				// Determine the area (relative to TabControl) of the tab page dropdown button
				RECT r = new RECT();
				SendMessage( Handle, TCM_GETITEMRECT, (IntPtr)this.TabPages.IndexOf(page), r );

				Rectangle rt = new Rectangle( r.right - 19, r.top + 2, 16, 16 );
				
				return rt;
			}
			else
			{
				return Rectangle.Empty;
			}
		}

		class DropDownContainer:UserControl
		{
			DropDownTabControl owner;
			internal DropDownContainer( DropDownTabControl owner )
			{
				this.owner = owner;
			}

			protected override CreateParams CreateParams
			{
				get
				{
					CreateParams cp = base.CreateParams; 
					// WS_POPUP | WS_CLIPCHILDREN | WS_CLIPSIBLINGS
					cp.Style = unchecked((int)0x86000000);
					// Tool-window and topmost extended styles keep the popup above other windows
					// and out of the taskbar.
					cp.ExStyle = User.WS_EX_TOOLWINDOW | User.WS_EX_TOPMOST;
					return cp;
				}
			}

			protected override void OnHandleCreated(EventArgs e)
			{
				base.OnHandleCreated (e);
				// Hands the focus tracker to every IFocusedDropDown found in the popup's control
				// tree.
				owner.TrackFocus( this );
			}
		}
	
		private void UpdateTabTexts()
		{
			if( IsHandleCreated)
			{
				// Estimate the maximum width for the dropdown button (in pixels)
				int	maxDDWidth = 
					SystemInformation.Border3DSize.Width*2 + 
					SystemInformation.HorizontalScrollBarArrowWidth;

				// Convert to an estimated wanted number of spaces in the tab page
				// header text.
				int nSpaceCount = 0;
				Graphics g = CreateGraphics();
				try
				{
					// Trailing spaces are ignored by default, so without this flag a single space
					// would measure zero wide.
					StringFormat stringFormat = StringFormat.GenericTypographic;
					stringFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
					float oneSpaceWidth = g.MeasureString(" ", Font, 0, stringFormat).Width;
					// Truncates the ratio and adds one space; if the target were 21 pixels and a
					// space 4 pixels wide, 21 / 4 + 1 = 6.25 gives 6 spaces.
					nSpaceCount = (int)(maxDDWidth / oneSpaceWidth + 1);
				}
				finally
				{
					if( g != null )
						g.Dispose();
				}

				string ddSpace = new string(' ', nSpaceCount);

				for( int i = 0; i < TabPages.Count; i++ )
				{
					TabPage page = TabPages[i];
					if( dropDownControls.Contains(page) )
					{
						TCITEM item = new TCITEM();
						item.mask = LVIF_TEXT;
						item.pszText = page.Text + ddSpace;

						SendMessage( Handle, TCM_SETITEMW, (IntPtr)i, item);
					}
				}

				// Padding can change tab widths, so an open popup is moved to follow its button.
				if( currentContainer != null )
				{
					currentContainer.Bounds = GetDropDownRect( dropDownPage, wantedDropDownSize );					
				}
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated (e);

			// Send this message to it is handled after the Windows Form base class has subclassed 
			// the control. 
			User.PostMessage(this.Handle, DDTCM_UPDATEPAGETEXT, IntPtr.Zero, IntPtr.Zero );
		}

		[
		DllImport("User32", EntryPoint="GetUpdateRgn")]
		private static extern int GetUpdateRgn(IntPtr hWnd, IntPtr hRgn, bool bErase);

		protected override void WndProc(ref Message m)
		{
			if( m.Msg == User.WM_PAINT )
			{
				IntPtr updateRgn = Gdi.CreateRectRgn( 0, 0, 0, 0);
				// The update region is read before base painting, because that painting validates
				// the window and empties it; the buttons are then clipped to this region.
				GetUpdateRgn( Handle, updateRgn, false);
				base.WndProc (ref m);
				using( Graphics g = CreateGraphics() )
				{
					using( Region region = Region.FromHrgn(updateRgn) )
					{
						g.Clip = region;

						for( int i = 0; i < TabPages.Count; i++ )
						{
							if( dropDownControls.Contains(TabPages[i]) )
							{
								Rectangle r = GetDropDownButtonRect(TabPages[i]);
								// The selected tab's button shows pushed while a popup is open;
								// buttons on other tabs are drawn flat.
								if( SelectedIndex == i )
									ControlPaint.DrawScrollButton(g, r, ScrollButton.Down, (currentContainer != null ? ButtonState.Pushed : ButtonState.Normal) );
								else
									ControlPaint.DrawScrollButton(g, r, ScrollButton.Down, ButtonState.Flat );
							}
						}
					}
				}

				Gdi.DeleteObject( updateRgn );
			}
			else 
				if( m.Msg == DDTCM_UPDATEPAGETEXT )
			{
				UpdateTabTexts();
			}
			else
				base.WndProc (ref m);
		}

		/// <summary>
		/// Maps each TabPage to its DropDownControlData; the control in each entry is owned here
		/// and disposed when replaced, when its page is removed, or when this control is disposed.
		/// </summary>
		private readonly ListDictionary dropDownControls = new ListDictionary();

		private class DropDownControlData
		{
			internal Control dropDownControl;
			internal Size initialSize;
			internal DropDownControlData( Control dropDownControl )
			{
				this.dropDownControl = dropDownControl;
				this.initialSize = dropDownControl.Size;
			}
		}

		private TabPage GetDropDownPageAt( Point pt )
		{
			for( int i = 0; i < TabPages.Count; i++ )
			{
				TabPage page = TabPages[i];
				if( dropDownControls.Contains(page) )
				{
					if( GetDropDownButtonRect(page).Contains(pt) )
						return page;
				}
			}

			return null;
		}

		private Rectangle GetDropDownRect( TabPage page, Size size )
		{
			Rectangle buttonRect = GetDropDownButtonRect(page);

			RECT r = new RECT();
			SendMessage( Handle, TCM_GETITEMRECT, (IntPtr)this.Controls.IndexOf( page ), r );

			// The popup is at least as wide as the span from the tab's left edge to the button's
			// right edge.
			int width = Math.Max( size.Width, buttonRect.Right - r.left );

			Rectangle suggestedRect = RectangleToScreen( buttonRect);
			Rectangle actualRect = new Rectangle( suggestedRect.Right - width, suggestedRect.Bottom, width, size.Height );
			Rectangle workingArea = Screen.GetWorkingArea(suggestedRect);

			if( workingArea.Contains( actualRect ) )
				return actualRect;

			if( actualRect.X < workingArea.X )
			{
				actualRect.X = workingArea.X;
			}
			if( actualRect.Right > workingArea.Right )
			{
				actualRect.X -= actualRect.Right - workingArea.Right;
			}

			// If it would run off the bottom, the popup goes above the button instead; for a
			// 200-pixel-high popup and a button top at screen y 900 the new Y is 700.
			if( actualRect.Bottom > workingArea.Bottom )
			{
				actualRect.Y = suggestedRect.Top - size.Height;
			}

			return actualRect;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			TabPage page = this.GetDropDownPageAt( new Point( e.X, e.Y ) );

			// Computed before base handling; a second click on the open page's button closes the
			// popup instead of reopening it.
			bool bIsDropDown = page == dropDownPage;

			base.OnMouseDown (e);
			
			if( e.Button == MouseButtons.Left && page != null )
			{
				if( bIsDropDown )
				{
					CloseDropDown();
				}
				else
				{
					CloseDropDown();
					DropDownControlData ddData = (DropDownControlData)this.dropDownControls[page];
					Control dropDownControl = ddData.dropDownControl; 
					currentContainer = new DropDownContainer( this );
					wantedDropDownSize = ddData.initialSize;

					currentContainer.Bounds = GetDropDownRect( page, wantedDropDownSize );

					// The control is docked and added before CreateControl, so it is already in
					// the tree when the container's OnHandleCreated registers the focus tracker.
					dropDownControl.Dock = DockStyle.Fill;
					currentContainer.Controls.Add(dropDownControl);
					currentContainer.CreateControl();
					currentContainer.Show();
					currentContainer.Focus();
					this.dropDownPage = page;

					Invalidate();
				}
			}
		}

		public void CloseDropDown()
		{
			if( currentContainer != null )
			{
				// Detaching the hosted control first keeps it alive when the container is
				// disposed, so it can be shown again later.
				if( currentContainer.Controls.Count > 0 )
					currentContainer.Controls[0].Parent = null;
				currentContainer.Dispose();
				dropDownPage = null;
				currentContainer = null;
				Invalidate();
			}
		}

		#region Focus Management
		private class FocusTracker:IFocusTracker
		{
			DropDownTabControl owner;

			internal FocusTracker( DropDownTabControl owner )
			{
				this.owner = owner;
			}
			#region IFocusTracker Members

			public void NewFocusWindow(IntPtr hWnd)
			{
				if( !owner.IsDropDownHandle( hWnd ) )
				{
					owner.CloseDropDown();
				}
			}

			#endregion
		}

		private FocusTracker focusTracker;
		private void TrackFocus( Control ctrl )
		{
			if( ctrl is IFocusedDropDown )
			{
				((IFocusedDropDown)ctrl).SetFocusTracker( focusTracker );
			}

			for( int i = 0; i < ctrl.Controls.Count; i++ )
				TrackFocus( ctrl.Controls[i] );
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				CloseDropDown();
				foreach( DropDownControlData cd in this.dropDownControls.Values )
				{
					cd.dropDownControl.Dispose();
				}
			}

			base.Dispose (disposing);
		}

		[StructLayout(LayoutKind.Sequential)]
		private class RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		/// <summary>
		/// CharSet.Auto marshals pszText as Unicode on Unicode systems, matching the TCM_SETITEMW
		/// message it is sent with; mask marks only the text as set.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		private class TCITEM 
		{
			internal int    mask;
			internal int    dwState;
			internal int    dwStateMask;
			[MarshalAs(UnmanagedType.LPTStr)] internal string pszText;
			internal int    cchTextMax;
			internal int    iImage;
			internal IntPtr lParam = IntPtr.Zero;
		}
	}
}
