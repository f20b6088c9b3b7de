/*
 * Lays out a column of page controls in the Outlook style: each page has a header strip, the
 * headers of pages up to the selected one stack at the top, the rest stack at the bottom, and the
 * selected page fills the space between. Pages come in through TabCollection, which pairs each
 * page with an OutlookTab header, keeps the pairs in the shared tabs list and hooks each page's
 * Layout event so that positionPages runs again. A click on a header calls back into the owner,
 * which sets SelectedIndex and lays everything out again. When the selected page holds one
 * scrollable child taller than itself, scroll arrows appear on the headers, and an empty header is
 * added at the bottom if no header follows the selected one.
 */
namespace GaltaVan.UI
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Windows.Forms.Design;
	using System.Collections;
	using System.Security.Permissions;

	/// <summary>
	/// A control that shows its pages as stacked, Outlook-style tabs.
	/// </summary>
	[Designer(typeof(OutlookTabControl.TabDesigner))]
	public class OutlookTabControl : BorderedControl
	{
		/// <summary>
		/// Header strip for one page, or an empty strip when page is null. It has a clickable tab
		/// area and, when drawArrow is not -1, a separate arrow button ARROW_SIZE pixels wide on
		/// its right edge. Each area tracks its own hover and pressed state.
		/// </summary>
		internal sealed class OutlookTab : System.Windows.Forms.Control
		{
			private OutlookTabControl owner;
			internal OutlookTabPage page;

			/// <summary>
			/// Hover and press state for the tab area; a click only counts when both are still true
			/// on mouse up.
			/// </summary>
			private bool mouseOverTab;
			private bool tabPressed;
			
			private bool mouseOverArrow;
			private bool arrowPressed;

			// -1 no arrow, 0 up, 1 down
			private int drawArrow = -1;

			/// <summary>
			/// page is null only for the empty strip that TabCollection keeps, and that strip
			/// starts out showing the down arrow.
			/// </summary>
			internal OutlookTab( OutlookTabControl owner, OutlookTabPage page )
			{
				this.owner = owner;
				this.page = page;

				// ResizeRedraw repaints the whole strip on resize, because text trimming and the
				// arrow position depend on the width; Opaque skips background erasing since
				// OnPaint fills everything itself.
				SetStyle( ControlStyles.ResizeRedraw, true );
				SetStyle( ControlStyles.Opaque, true );

				this.BackColor = SystemColors.Control;
				this.ForeColor = SystemColors.WindowText;

				if( page == null )
					this.drawArrow = 1;
			}

			internal OutlookTabPage getPage()
			{
				return this.page;
			}

			/// <summary>
			/// Repaints only when the direction really changes, because positionPages sets this for
			/// every header on each layout pass.
			/// </summary>
			internal void setDrawArrow( int arrowDirection )
			{
				if( this.drawArrow != arrowDirection )
				{
					this.drawArrow = arrowDirection;
					Invalidate();
				}
			}

			private Rectangle getArrowRect()
			{
				int width = Width;
				int height = Height;
				return new Rectangle( width-ARROW_SIZE, 0, ARROW_SIZE, height );
			}

			/// <summary>
			/// With an arrow showing, the tab area stops 2 pixels short of the arrow box; for
			/// example, a 200 px wide strip gives a 182 px tab area and an arrow box at x 184.
			/// </summary>
			private Rectangle getTabRect()
			{
				int width = Width;
				int height = Height;
				if( drawArrow != -1 )
					return new Rectangle( 0, 0, width-ARROW_SIZE-2, height );
				else
					return new Rectangle( 0, 0, width, height );
			}
    
			/// <summary>
			/// Draws a two-pixel bevel. Pressed while hovered draws it sunken (dark top-left).
			/// Hovered or pressed alone draws it raised with a dark-dark outer bottom-right.
			/// Neither draws a flat raised edge. The fill clears only the area inside the bevel.
			/// </summary>
			private void drawBorder(Graphics g, bool pressed, bool mouseOver,
				int x, int y, int width, int height, bool fill)
			{
				Pen topLeft, topLeft2, bottomRight, bottomRight2;
				if(mouseOver && pressed == true)
				{
					topLeft = SystemPens.ControlDarkDark;
					bottomRight2 = SystemPens.ControlLightLight;

					topLeft2 = SystemPens.ControlDark;
					bottomRight = SystemPens.Control;
				}
				else if((!mouseOver && pressed == true) || (mouseOver && pressed == false))
				{
					topLeft = SystemPens.ControlLightLight;
					bottomRight2 = SystemPens.ControlDarkDark;
					
					topLeft2 = SystemPens.Control;
					bottomRight = SystemPens.ControlDark;
				}
				else
				{
					topLeft = SystemPens.ControlLightLight; 
					bottomRight2 = SystemPens.ControlDark;

					topLeft2 = bottomRight = SystemPens.Control;
				}
				
				g.DrawLine(topLeft, x, y, x+width-1, y);	// along the top
				g.DrawLine(topLeft, x, y+1, x, y+height-1); // along the left
				g.DrawLine(bottomRight2, x, y+height-1, x+width, y+height-1); // along the bottom
				g.DrawLine(bottomRight2, x+width-1, y, x+width-1, y+height); // along the right

				g.DrawLine(topLeft2, x+1, y+1, x+width-2, y+1);	// along the top
				g.DrawLine(topLeft2, x+1, y+2, x+1, y+height-2); // along the left

				g.DrawLine(bottomRight, x+1, y+height-2, x+width-1, y+height-2); // along the bottom
				g.DrawLine(bottomRight, x+width-2, y+1, x+width-2, y+height-1); // along the right

				if(fill == true)
				{
					g.FillRectangle(SystemBrushes.Control, x+2, y+2, width-4, height-4);
				}
			}

			/// <summary>
			/// Picks which bevels to draw: the full strip when there is no arrow, or the tab area
			/// plus a separate arrow bevel. The empty strip gets no tab bevel, only a filled
			/// background under its arrow.
			/// </summary>
			private void drawBorder( Graphics g, bool fill )
			{
				int width = Width;
				int height = Height;
				if( drawArrow == -1 )
				{
					if( page != null )
					{
						drawBorder( g, tabPressed, mouseOverTab, 0, 0, width, height, fill );
					}
				}
				else
				{
					if( page != null )
					{
						drawBorder( g, tabPressed, mouseOverTab, 0, 0, width-2-ARROW_SIZE, height, fill );
						if( fill )
							g.FillRectangle( SystemBrushes.Control, width-2-ARROW_SIZE, 0, ARROW_SIZE+2, height );
					}
					else if( fill )
						g.FillRectangle( SystemBrushes.Control, 0, 0, width-ARROW_SIZE, height );

					drawBorder( g, arrowPressed, mouseOverArrow, width-ARROW_SIZE, 0, ARROW_SIZE, height, fill );
				}
			}

			/// <summary>
			/// Raises the <see cref="Control.MouseDown"/> event.
			/// </summary>
			/// <param name="me">A <see cref="MouseEventArgs"/> that contains the event data.</param>
			protected override void OnMouseDown( MouseEventArgs me )
			{
				// Hit-testing uses the same rectangles as drawing, so a press is credited to
				// whichever area is under the pointer, and only that area's pressed flag is set.
				base.OnMouseDown (me);

				Rectangle tabRect = getTabRect();
				if( tabRect.Contains( me.X, me.Y ) )
					tabPressed = true;
				else if( getArrowRect().Contains( me.X, me.Y) )
					arrowPressed = true;

				// Redraws only the bevels (fill false) straight onto the control instead of
				// invalidating it, so the text and image are not repainted on each mouse event.
				Graphics gr = CreateGraphics();
				this.drawBorder(gr, false );
				gr.Dispose();
			}

			/// <summary>
			/// Raises the <see cref="Control.MouseMove"/> event.
			/// </summary>
			/// <param name="me">A <see cref="MouseEventArgs"/> that contains the event data.</param>
			protected override void OnMouseMove( MouseEventArgs me )
			{
				base.OnMouseMove (me);

				bool invalidate = false;

				Rectangle tabRect = getTabRect();
				bool mouseOver = tabRect.Contains( me.X, me.Y );
				if( mouseOver != mouseOverTab )
				{
					mouseOverTab = mouseOver;
					invalidate = true;
				}

				// Each area's hover flag changes on its own, and the bevels are redrawn only when
				// one of them flips, which keeps mouse moves inside one area from repainting.
				bool mouseOverArrow = getArrowRect().Contains( me.X, me.Y );
				if( mouseOverArrow != this.mouseOverArrow )
				{
					this.mouseOverArrow = mouseOverArrow;
					invalidate = true;
				}

				if( invalidate )
				{
					Graphics gr = CreateGraphics();
					this.drawBorder(gr, false );
					gr.Dispose();
				}
			}

			/// <summary>
			/// Raises the <see cref="Control.MouseLeave"/> event.
			/// </summary>
			/// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
			protected override void OnMouseLeave( EventArgs e )
			{
				base.OnMouseLeave (e);

				this.mouseOverTab = false;
				this.mouseOverArrow = false;
				Graphics gr = CreateGraphics();
				this.drawBorder(gr, false );
				gr.Dispose();
			}

			/// <summary>
			/// ARROW_SIZE is the arrow box width used by getArrowRect, getTabRect and drawBorder.
			/// The bitmaps and their sizes are static, so they are loaded once and shared by all
			/// headers.
			/// </summary>
			private const int ARROW_SPACING = 2;
			private const int ARROW_SIZE = 16;
			private static readonly Bitmap dnArrowBitmap = Properties.Resources.dnarrow;
			private static readonly Size dnArrowSize = dnArrowBitmap.Size;
			private static readonly Bitmap upArrowBitmap = Properties.Resources.uparrow;
			private static readonly Size upArrowSize = upArrowBitmap.Size;
			
			/// <summary>
			/// Raises the <see cref="Paint"/> event.
			/// </summary>
			/// <param name="pe">A <see cref="PaintEventArgs"/> that contains the event data.</param>
			protected override void OnPaint( PaintEventArgs pe )
			{
				Graphics g = pe.Graphics;

				// The text area is inset 4 pixels on each side. With an arrow it is narrowed
				// further by the inner height plus 2; a 24 px high strip loses 16 + 2 = 18 pixels.
				int tabX = 4;
				int tabY = 4;
				int tabHeight = Height-8;
				int tabWidth = Width-8;
				if( drawArrow != -1 )
					tabWidth -= tabHeight + 2;

				drawBorder( g, true );

				if( page != null )
				{
					Size imageSize;
					// With an image list, the image is centred vertically at the left inset and
					// the text starts after the image width plus 2. Headers whose page ImageIndex
					// is negative skip drawing but keep the gap.
					if( owner.m_ImageList != null )
					{
						imageSize = owner.m_ImageList.ImageSize;
						if( page.ImageIndex >= 0 )
							owner.m_ImageList.Draw( g, tabX, tabY+(tabHeight-imageSize.Height)/2, page.ImageIndex );

						tabX += imageSize.Width+2;
						tabWidth -= imageSize.Width-4;
					}

					// Text is centred vertically and trimmed with an ellipsis, and LineLimit keeps
					// partly visible lines from showing in the short strip.
					StringFormat sf = new StringFormat( StringFormat.GenericDefault );
					sf.Trimming = StringTrimming.EllipsisCharacter;
					sf.LineAlignment = StringAlignment.Center;
					sf.FormatFlags |= StringFormatFlags.LineLimit;

					g.DrawString( page.Text, this.Font, SystemBrushes.WindowText, new RectangleF( tabX, tabY, tabWidth, tabHeight ), sf );
				}

				if( drawArrow != -1 )
				{
					Rectangle r = getArrowRect();
					// Both arrow bitmaps are drawn centred in the arrow box.
					switch( drawArrow )
					{
						case 0:
							g.DrawImage( upArrowBitmap, r.X + (r.Width - upArrowSize.Width)/2, r.Y + (r.Height - upArrowSize.Height) / 2 );
							break;
						case 1:
							g.DrawImage( dnArrowBitmap, r.X + (r.Width - dnArrowSize.Width)/2,  r.Y + (r.Height - dnArrowSize.Height) / 2 );
							break;
						default:
							return;
					}

				}
			}

			/// <summary>
			/// Raises the <see cref="Control.MouseUp"/> event.
			/// </summary>
			/// <param name="me">A <see cref="MouseEventArgs"/> that contains the event data.</param>
			protected override void OnMouseUp( MouseEventArgs me )
			{
				// A tab click wins over an arrow click. Since both pressed flags are cleared
				// afterwards, a press that is dragged out of its area and released produces no
				// action.
				if( page != null && tabPressed && mouseOverTab )
				{
					owner.tabSelected( this );
				}
				else if( drawArrow != -1 && arrowPressed && mouseOverArrow )
				{
					owner.arrowClicked( this );
				}

				tabPressed = false;
				arrowPressed = false;

				Graphics gr = CreateGraphics();
				this.drawBorder(gr, false );
				gr.Dispose();

				base.OnMouseUp (me);
			}
		}

		/// <summary>
		/// m_ImageList is read directly by each OutlookTab's OnPaint through its owner.
		/// </summary>
		private const int BORDER_SIZE = 2;
		private ImageList m_ImageList;

		/// <summary>
		/// Design-time behaviour: the strips stay clickable in the designer, while clicks inside
		/// the selected page area are left to the designer for selecting and dragging child
		/// controls.
		/// </summary>
		internal sealed class TabDesigner : ControlDesigner
		{
			private TabDesigner()
			{
			}

			/// <summary>
			/// This allows the container to override the current hit test functionality.
			/// </summary>
			protected override bool GetHitTest( System.Drawing.Point pt )
			{
				// Returning true hands the mouse message to the control itself. That happens for
				// every point outside the selected page's bounds, meaning on the headers, so
				// clicking a header in the designer switches pages.
				OutlookTabControl tabControl = (OutlookTabControl)Control;
				if( tabControl.selectedIndex < 0 || tabControl.selectedIndex >= tabControl.tabs.Count )
					return false;
				return !tabControl.getWantedPageBounds(tabControl.getTab(tabControl.selectedIndex)).Contains( pt );
			}

			/// <summary>
			/// Allows a designer to add to the set of properties it exposes through a TypeDescriptor.
			/// </summary>
			protected override void PreFilterProperties(System.Collections.IDictionary properties)
			{
				base.PreFilterProperties (properties);

				// Default values are set to match the colours assigned in the constructor, so the
				// designer does not serialize them while they are unchanged.
				properties["BackColor"] = TypeDescriptor.CreateProperty( typeof( OutlookTabControl ), (PropertyDescriptor)properties["BackColor"],
					new Attribute[] { new DefaultValueAttribute( SystemColors.ControlDark )} );

				properties["ForeColor"] = TypeDescriptor.CreateProperty( typeof( OutlookTabControl ), (PropertyDescriptor)properties["ForeColor"],
					new Attribute[] { new DefaultValueAttribute( SystemColors.Window )} );
			}
		}

		/// <summary>
		/// Fixed pixel height of every header strip, including the empty one.
		/// </summary>
		private int tabHeight = 24;

		/// <summary>
		/// Holds OutlookTab objects, not pages, in display order; TabCollection gets the same list
		/// instance, so changes made by either side are seen by both. When the empty tab is present
		/// it is always the last entry.
		/// </summary>
		private ArrayList tabs = new ArrayList();
		private int selectedIndex;

		public OutlookTabControl()
		{
			// We may have to paint our OutlookTabs fully opaque
			SetStyle( ControlStyles.Opaque, true );

			this.BackColor = SystemColors.ControlDark;
			this.ForeColor = SystemColors.Window;

			// The collection is created here and returned from CreateControlsInstance, so pages
			// added through Controls go through TabCollection.Add and get a header.
			tabCollection = new TabCollection( this, this.tabs );
			tabPage_layoutEventHandler = new LayoutEventHandler( tabPage_layout );
		}

		/// <summary>
		/// Creates a new instance of the control collection for the control.
		/// </summary>
		/// <returns>A new instance of <see cref="Control.ControlCollection"/> assigned to the control.</returns>
		protected override Control.ControlCollection CreateControlsInstance()
		{
			return tabCollection;
		}
		
		[Description("The image list to retrieve images from")]
		[Category("Data")]
		[DefaultValue(null)]
		// Cannot synchronize the image list, since the image list may have been disposed at this point
		public ImageList ImageList
		{
			get{ return m_ImageList; }
			set{ m_ImageList = value; }
		}

		public OutlookTabPage getPage( int index )
		{
			return ((OutlookTab)this.tabs[index]).getPage();
		}

		internal OutlookTab getTab( int index )
		{
			return (OutlookTab)this.tabs[index];
		}

		/// <summary>
		/// Worked example: client height 200, 3 tabs, tabHeight 24, selected 0. Height becomes 200
		/// - 72 = 128. Page 0 gets Y 24 with its header at 0; page 1 gets Y 48 + 128 = 176 with its
		/// header at 152; page 2 gets Y 200 with its header at 176. Non-selected pages below the
		/// selection are pushed past the selected page's height.
		/// </summary>
		private Rectangle getWantedPageBounds( int index )
		{
			Rectangle bounds = this.ClientRectangle;

			bounds.Height -= this.tabHeight * this.tabs.Count;
			bounds.Y += this.tabHeight * (index+1);
			if( index > this.selectedIndex )
				bounds.Y += bounds.Height;

			return bounds;
		}

		/// <summary>
		/// Looks the header up by position in tabs, so it gives the right bounds only for headers
		/// currently in that list.
		/// </summary>
		private Rectangle getWantedPageBounds( OutlookTab ctrl )
		{
			return getWantedPageBounds( this.tabs.IndexOf( ctrl ) );
		}

		private void addEmptyTab()
		{
			tabCollection.AddEmptyTab();
		}

		internal void removeEmptyTab()
		{
			tabCollection.RemoveEmptyTab();
		}

		private bool hasEmptyTab()
		{
			return tabCollection.HasEmptyTab();
		}

		internal int TabHeight
		{
			get
			{
				return tabHeight;
			}
		}

		private bool positioningPages=false;
		/// <summary>
		/// The guard is needed because page.SetBounds raises each page's Layout event, which is
		/// hooked to tabPage_layout and would call back into this method. The empty tab is removed
		/// first so that tabsLength and all bounds count only the real pages.
		/// </summary>
		internal void positionPages()
		{
			if( positioningPages )
				return;

			positioningPages=true;
			bool selectedTabNeedsReposition = false;

			removeEmptyTab();

			int tabsLength = this.tabs.Count;
			for( int i = 0;i < tabsLength;i++ )
			{
				OutlookTab ctrl = getTab(i);
				OutlookTabPage page = ctrl.getPage();

				Rectangle wantedBounds = getWantedPageBounds(ctrl);
		
				// Each header sits in the tabHeight strip directly above its page's bounds, and
				// every arrow is cleared here before being set again below for the selected page.
				ctrl.SetBounds( wantedBounds.X, wantedBounds.Y-tabHeight, wantedBounds.Width, tabHeight );
				ctrl.BringToFront();
				ctrl.setDrawArrow( -1 );

				// The page is inset by 1 pixel on each side, leaving room for the 3D border that
				// OnPaint draws around the selected page's bounds.
				page.SetBounds( wantedBounds.X+1, wantedBounds.Y+1, wantedBounds.Width-2, wantedBounds.Height-2 );
			
				if( i == selectedIndex )
				{
					page.BringToFront();

					// A single scrollable child taller than the page keeps its current Top, so the
					// arrows can scroll it, and only its width is adjusted. A child that fits is
					// reset to the top-left corner.
					if( page.Controls.Count == 1 && page.Controls[0] is IScrollableOutlookPageChild )
					{
						Control pageChild = page.Controls[0];
						int childHeight = pageChild.Height;
						if( childHeight > page.Height )
						{
							selectedTabNeedsReposition = true;
							pageChild.Width = wantedBounds.Width-2;
						}
						else
							pageChild.SetBounds( 0, 0, wantedBounds.Width-2, childHeight );
					}

				}
				if( i == selectedIndex )
				{
					// Visible is only assigned when it changes, which avoids extra visibility and
					// layout events on each pass.
					if( !page.Visible )
						page.Visible = true;
				}
				else
				{
					if( page.Visible )
						page.Visible = false;
				}
			}

			// The selected header gets the up arrow and the next header the down arrow. If the
			// selected page is last, the empty tab is appended at the bottom to carry the down
			// arrow, and the page is shortened by tabHeight so the empty tab does not cover it.
			if( selectedTabNeedsReposition )
			{
				OutlookTab olSelTabCtrl = getTab(selectedIndex);
				olSelTabCtrl.setDrawArrow( 0 );
				if( selectedIndex+1 < tabsLength )
				{
					OutlookTab olLastTabCtrl = getTab(selectedIndex+1);
					olLastTabCtrl.setDrawArrow( 1 );
				}
				else
				{
					// We have to show the empty tab, and shorten our selected page...
					addEmptyTab();
					olSelTabCtrl.getPage().Height = olSelTabCtrl.getPage().Height - tabHeight;
				}
			}

			positioningPages=false;
		}

		/// <summary>
		/// Child indices newIndex*2 and newIndex*2+1 follow from Add inserting each header directly
		/// before its page. Only the tabs list order is used by positionPages.
		/// </summary>
		public void MoveTabPage( OutlookTabPage tabPage, int newIndex )
		{
			OutlookTab tab = null;

			// Find the index to move
			int prevIndex;
			for( prevIndex = 0; prevIndex < tabs.Count;prevIndex++ )
			{
				tab = tabs[prevIndex] as OutlookTab;
				if( tab.getPage() == tabPage )
					break;
			}

			// The search loop leaves prevIndex equal to tabs.Count when no header holds the page,
			// and that case is reported as an invalid argument.
			if( prevIndex >= tabs.Count )
				throw new ArgumentException( "The supplied page is not added to the OutlookTabControl" );

			Controls.SetChildIndex( tab, newIndex*2 );
			Controls.SetChildIndex( tabPage, newIndex*2+1 );

			tabs.RemoveAt( prevIndex );
			tabs.Insert( newIndex, tab );
		}

		/// <summary>
		/// Raises the <see cref="Control.Layout"/> event and positions the tabs and pages.
		/// </summary>
		/// <param name="le">A <see cref="LayoutEventArgs"/> that contains the event data.</param>
		protected override void OnLayout(LayoutEventArgs le)
		{
			base.OnLayout (le);
			positionPages();
		}

		private LayoutEventHandler tabPage_layoutEventHandler;
		private void tabPage_layout( object source, LayoutEventArgs le )
		{
			positionPages();
		}

		private void animatePages()
		{
		}

		public void OnShow()
		{}

		public void OnHide()
		{}

		/// <summary>
		/// Raises the <see cref="Control.Resize"/> event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
		protected override void OnResize( EventArgs e )
		{
			base.OnResize (e);
		}

		/// <summary>
		/// Raises the <see cref="Control.HandleCreated"/> event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
		protected override void OnHandleCreated( EventArgs e )
		{
			base.OnHandleCreated( e );
		}

		/// <summary>
		/// Paints the border around the selected page.
		/// </summary>
		/// <param name="pe">A <see cref="PaintEventArgs"/> that contains the event data.</param>
		protected override void OnPaint( PaintEventArgs pe )
		{
			// The selected page's bounds get a sunken edge on the left and top and a raised edge
			// on the right and bottom. The one-pixel inset of the page keeps the border visible.
			Graphics g = pe.Graphics;
			if( selectedIndex >= 0 )
			{
				Rectangle pageBounds = getWantedPageBounds( selectedIndex );
				ControlPaint.DrawBorder3D( g, pageBounds, Border3DStyle.SunkenInner, Border3DSide.Left | Border3DSide.Top );
				ControlPaint.DrawBorder3D( g, pageBounds, Border3DStyle.RaisedInner, Border3DSide.Right | Border3DSide.Bottom );
			}
		}

		private TabCollection tabCollection = null;

		public class TabCollection : Control.ControlCollection
		{
			private OutlookTabControl owner;
			private ArrayList tabs;
			private OutlookTab emptyTab;

			internal TabCollection( OutlookTabControl owner, ArrayList tabs )
				: base(owner)
			{
				this.owner = owner;
				this.tabs = tabs;
				this.emptyTab = new OutlookTab( owner, null );
			}

			/// <summary>
			/// The empty tab is added after every real tab, both as a child control and in tabs;
			/// that is why the SelectedIndex setter refuses the last index while it is present.
			/// </summary>
			internal void AddEmptyTab()
			{
				Rectangle bounds = owner.ClientRectangle;

				this.emptyTab.Bounds = new Rectangle( 0, bounds.Bottom-owner.tabHeight, bounds.Width, owner.tabHeight );

				base.Add( this.emptyTab );
				this.tabs.Add( this.emptyTab );
			}

			/// <summary>
			/// Checks first so that calling it with no empty tab present does nothing.
			/// </summary>
			internal void RemoveEmptyTab()
			{
				if( tabs.Contains( this.emptyTab ) )
				{
					base.Remove( this.emptyTab );
					this.tabs.Remove( this.emptyTab );
				}
			}

			internal bool HasEmptyTab()
			{
				return this.tabs.Contains( this.emptyTab );
			}

			/// <summary>
			/// Adds the specified control to the collection.
			/// </summary>
			/// <param name="ctrl">The <see cref="Control"/> to add to the collection.</param>
			/// <exception cref="ArgumentException">The control being added is not an <see cref="OutlookTabPage"/>.</exception>
			public override void Add(Control ctrl)
			{
				if( ctrl is OutlookTabPage )
				{
					// The empty tab is taken out first so the new header is appended after the
					// real headers rather than after the empty one.
					owner.removeEmptyTab();
					OutlookTab newTab = new OutlookTab( owner, (OutlookTabPage)ctrl );

					this.tabs.Add( newTab );

					// We must set the tabs visible manually, since control collection
					// does remember its own visible property...
					newTab.Visible = true;
					// The header is added before its page, which gives the header-then-page child
					// order that MoveTabPage relies on.
					base.Add(newTab);
					base.Add(ctrl);

					// Before a handle exists, layout happens later through OnLayout.
					if( owner.IsHandleCreated )
						owner.positionPages();

					// Add child to container, if any
					ISite site = owner.Site;
					// At design time, a page that has no site yet is added to the designer's
					// container, so it becomes a component the designer can select and serialize.
					if( site != null )
					{
						ISite ctrlSite = ctrl.Site;
						if( ctrlSite == null )
						{
							IContainer container = site.Container;
							container.Add( ctrl );
						}
					}

					ctrl.Layout += this.owner.tabPage_layoutEventHandler;
				}
				else
					throw new ArgumentException( "Must only add tabpages to OutlookTabControl" );
			}

			public override void Remove(Control ctrl)
			{
				// Either half of a pair may be passed in: the matching pair is found by header or
				// by page, the page's Layout hook is removed, and the other half is removed too.
				base.Remove (ctrl);

				int tabIndex;
				for( tabIndex = 0;tabIndex < this.tabs.Count;tabIndex++ )
				{
					OutlookTab tab = (OutlookTab)this.tabs[tabIndex];
					if( tab == (object)ctrl || tab.getPage() == (object)ctrl )
					{
						tab.getPage().Layout -= this.owner.tabPage_layoutEventHandler;
						// We must remove the page also
						if( tab == (object)ctrl )
							base.Remove( tab.getPage() );
						else
							base.Remove( tab );
						this.tabs.RemoveAt( tabIndex );
						break;
					}
				}

				// The selection moves to the entry before the removed one, but not below 0. When
				// nothing matched, tabIndex equals the count, so the request is for the last
				// remaining index.
				this.owner.SelectedIndex = Math.Max( tabIndex-1, 0 );
			}
		}

		private void tabSelected( OutlookTab tab )
		{
			int tabIndex = this.tabs.IndexOf( tab );
			this.SelectedIndex = tabIndex;
		}

		private void arrowClicked( OutlookTab clickedTab )
		{
			int tabsLength = this.tabs.Count;
			int arrow = -1;

			// The up arrow only appears on the selected header, so a click on the selected header
			// means scroll up and a click on any other header means scroll down.
			for( int t = 0;t < tabsLength;t++ )
			{
				OutlookTab tab = getTab(t);
				if( tab == clickedTab )
				{
					if( t == this.selectedIndex )
						arrow = 0;
					else
						arrow = 1;
					break;
				}
			}

			if( arrow != -1 )
			{
				OutlookTab selTabCtrl = getTab(this.selectedIndex);
				OutlookTabPage selPageCtrl = selTabCtrl.getPage();
				// Arrows only appear when the selected page has exactly one scrollable child, so
				// Controls[0] is that child.
				Control pageChild = selPageCtrl.Controls[0];
				switch( arrow )
				{
					case 0:
						// Scrolls in 20 px steps: with the child at Top -30, an up click gives
						// min(-10, 0) = -10, and the next gives 0, never going above the page's
						// top edge. A down click only moves while the child's bottom is still
						// below the page.
						pageChild.Top = Math.Min( pageChild.Top+20, 0 );
						break;
					case 1:
						if( pageChild.Bottom > selPageCtrl.Height )
							pageChild.Top = pageChild.Top - 20;
						break;
				}
			}
		}

		/// <summary>
		/// Gets or sets the indexed values for this OutlookTabControl. Only
		/// for use by the GUI designer
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("Appearance")]
		public OutlookTabPage[] Tabs
		{
			get
			{
				// Builds the array from the headers, so it follows display order; while the empty
				// tab is present its entry is null.
				OutlookTabPage[] tabsToReturn = new OutlookTabPage[this.tabs.Count];

				for( int tab = 0;tab < tabsToReturn.Length;tab++ )
					tabsToReturn[tab] = getPage(tab);

				return tabsToReturn;
			}
			set
			{
				this.Controls.Clear();
				this.Controls.AddRange( (Control[])value );
			}
		}

		[Description( "Indicates which tab is selected" ),
		Category( "Appearance" ),
		DefaultValue(0),
		Browsable( false ),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public OutlookTabPage SelectedTab
		{
			set
			{
				// Matches by page. With a handle created, an unmatched page sends -1, which the
				// SelectedIndex setter ignores, so the selection stays as it was.
				int tabsLength = this.tabs.Count;
				for( int t = 0;t < tabsLength;t++ )
				{
					OutlookTab tab = (OutlookTab)this.tabs[t];
					if( tab.page == value )
					{
						this.SelectedIndex = t;
						return;
					}
				}

				this.SelectedIndex = -1;
			}
			get
			{
				if( this.selectedIndex != -1 && this.selectedIndex < this.tabs.Count )
					return getTab(this.selectedIndex).getPage();
				else
					return null;
			}
		}

		[Description( "Indicates which tab is selected" ),
		Category("Appearance"),
		DefaultValue(0)]
		public int SelectedIndex
		{
			get
			{
				return selectedIndex;
			}
			set
			{
				// Once the handle exists, out-of-range and unchanged values are ignored, and so is
				// the empty tab's index. Before the handle exists, the value is stored unchecked
				// and used on the first layout.
				if( this.IsHandleCreated )
				{
					int count = this.tabs.Count;
					if( value >= 0 && value < count && value != this.selectedIndex )
					{
						if( hasEmptyTab() && value == count-1 )
							return;

						this.selectedIndex = value;
						this.positionPages();
					}
				}
				else
					this.selectedIndex = value;
			}
		}

		/// <summary>
		/// Integer arithmetic rounds down: x = 24 gives 7 * 24 / 12 - 1 = 13, and calcArrowSize(24)
		/// gives 8.
		/// </summary>
		private static int calcArrowBack( int x )
		{
			return 7*x/12-1;
		}

		private static int calcArrowSize( int x )
		{
			return x/3;
		}
	}
}
