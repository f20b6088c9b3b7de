/*
 * Wraps a GridArea, which handles layout and drawing, and a GridEditorCore, which handles
 * selection, sorting and editing, in a scrollable control. The constructor links the two through a
 * ControlScreenInterface and subscribes to size and origin events from the area and to core
 * events, which it re-raises as the control's own events. When the base ScrollControl2 scrolls, it
 * calls DeltaScroll or AbsoluteScroll, which move gridArea.AreaOrigin while the scrolling flag is
 * set. When the area moves its own origin, gridArea_AreaOriginChanged rounds it and calls ScrollTo
 * so the base follows. Mouse input goes to the screen interface's MouseCapturer when there is one,
 * otherwise to gridCore together with gridArea. Most layout and painting members do nothing
 * special until GridContents is set.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Globalization;

using GaltaVan.Drawing;

namespace GaltaVan.UI.Grid
{
	/// <summary>
	/// Control wrapper for <see cref="GridArea"/> and <see cref="GridEditorCore"/>.
	/// </summary>
	[Designer(typeof(Designer))]
	public class GridControl : GaltaVan.UI.ScrollControl2
	{
        /// <summary>
        /// Contains the contents of the grid area.
        /// </summary>
		IGridContents                   gridContents = null;

        /// <summary>
        /// Contains the <see cref="GridEditorCore"/> object.
        /// </summary>
		GridEditorCore                  gridCore;

        /// <summary>
        /// Contains the <see cref="GridArea"/> object.
        /// </summary>
		GridArea                        gridArea;

        /// <summary>
        /// Contains the interface providing communication between
        /// the grid editor and the grid control.
        /// </summary>
		IScreenInterface2				screenInterface;

        /// <summary>
        /// Contains information used to prevent recursion in calls to AreaOriginChanged.
        /// </summary>
        bool                            scrolling;


        /// <summary>
		/// Initializes a new  <see cref="GridControl"/>.
		/// </summary>
		public GridControl()
		{
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);                    			
			
			// The core is created first because GridArea takes it in its constructor; the screen
			// interface wraps this control so the area can reach it.
			gridCore = new GridEditorCore();
			screenInterface = new ControlScreenInterface( this );
			gridArea = new GridArea( gridCore );
            gridArea.ScreenInterface = screenInterface;
            gridArea.CellsSizeChanged += new EventHandler( gridArea_CellsSizeChanged );
            gridArea.AreaOriginChanged += new EventHandler( gridArea_AreaOriginChanged );
			
            // Starts the base display origin at the area's initial origin, truncated to whole
            // pixels, so the two agree before any scrolling.
            base.SetDisplayOrigin( new Point( (int)gridArea.AreaOrigin.X, (int)gridArea.AreaOrigin.Y) );

			BackColor = SystemColors.Window;

			// Core notifications are forwarded through the On* methods, so subscribers receive
			// this control as the sender rather than the core.
			gridCore.SelectionChanged += new EventHandler( gridCore_SelectionChanged );
			gridCore.ColumnSortChanged += new EventHandler( gridCore_ColumnSortChanged );
			gridCore.RowSortChanged += new EventHandler( gridCore_RowSortChanged );
		}

		protected override Size DefaultSize
		{
			get
			{
				return new Size( 100, 100 );
			}
		}


		public event EventHandler SelectionChanged;
		public event EventHandler ColumnSortChanged;
		public event EventHandler RowSortChanged;

		protected virtual void OnSelectionChanged( EventArgs e )
		{
			if( SelectionChanged != null )
				SelectionChanged( this, e );
		}

		protected virtual void OnColumnSortChanged( EventArgs e )
		{
			if( ColumnSortChanged != null )
				ColumnSortChanged( this, e );
		}
	
		protected virtual void OnRowSortChanged( EventArgs e )
		{
			if( RowSortChanged != null )
				RowSortChanged( this, e );
		}

		private void gridCore_SelectionChanged( object sender, EventArgs e )
		{
			OnSelectionChanged( e );
		}

		private void gridCore_ColumnSortChanged( object sender, EventArgs e )
		{
			OnColumnSortChanged( e );
		}

		private void gridCore_RowSortChanged( object sender, EventArgs e )
		{
			OnRowSortChanged( e );
		}

		[
		DefaultValue( true )
		]
		public bool ShowRowHeader
		{
			get
			{
				return gridCore.ShowRowHeader;
			}

			set
			{
				gridCore.ShowRowHeader = value;
			}
		}

		[
		DefaultValue( true )
		]
		public bool ShowColumnHeader
		{
			get
			{
				return gridCore.ShowColumnHeader;
			}

			set
			{
				gridCore.ShowColumnHeader = value;
			}
		}

		[
		DefaultValue( false )
		]
		public bool FullRowSelect
		{
			get
			{
				return gridCore.FullRowSelect;
			}

			set
			{
				gridCore.FullRowSelect = value;
			}
		}

		[
		DefaultValue( false )
		]
		public bool FullColumnSelect
		{
			get
			{
				return gridCore.FullColumnSelect;
			}

			set
			{
				gridCore.FullColumnSelect = value;
			}
		}

		[
		DefaultValue( HeaderClickAction.None )
		]
		public HeaderClickAction ColumnClickAction
		{
			get
			{
				return gridCore.ColumnClickAction;
			}

			set
			{
				gridCore.ColumnClickAction = value;
			}
		}

		[
		DefaultValue( HeaderClickAction.None )
		]
		public HeaderClickAction RowClickAction
		{
			get
			{
				return gridCore.RowClickAction;
			}

			set
			{
				gridCore.RowClickAction = value;
			}
		}



		protected override void OnDisplayOriginChanged( EventArgs e )
		{
			base.OnDisplayOriginChanged (e);
		}

		/// <summary>
		/// Vertical scrolls move row by row. LineDown moves to the next row only if one exists and
		/// the last row isn't already fully visible. LineUp moves to the previous row. PageDown
		/// makes the current bottom row the top row. PageUp makes the current top row the bottom
		/// row and reads the resulting origin directly. Horizontal scrolls simply add defaultDelta
		/// pixels. The return value is the pixel distance between the new and the old display
		/// origin.
		/// </summary>
		protected override int DeltaScroll( ScrollDirection scrollDirection, ScrollAction scrollAction, int defaultDelta )
		{
			CellReference cell = gridArea.TopLeftCell;
			CellReference newCell = CellReference.Empty;

			if( scrollDirection == ScrollDirection.Vertical )
			{
				int rowCount = gridContents.RowCount;

				// With no rows there is nothing to align to, so no movement is reported.
				if( rowCount == 0 )
					return 0;

				float newOrigin = 0;
				bool simpleOrigin = false;
				switch( scrollAction )
				{
				
					case ScrollAction.LineDown:
						if( cell.Row < rowCount- 1 && !gridArea.LastRowVisible )
							newCell = new CellReference( cell.Column, cell.Row + 1 );
						break;

					case ScrollAction.LineUp:
						if( cell.Row > 0 )
							newCell = new CellReference( cell.Column, cell.Row - 1 );
						break;

					case ScrollAction.PageDown:
					{
						int bottomRow = gridArea.BottomRow;
						if( bottomRow != cell.Row )
							newCell = new CellReference( cell.Column, bottomRow );
						break;
					}
					case ScrollAction.PageUp:
						if( gridArea.BottomRow != cell.Row )
						{
							// The flag stops the origin-changed handler from calling ScrollTo
							// while the base class is already in the middle of a scroll.
							scrolling = true;
							gridArea.BottomRow = cell.Row;
							scrolling = false;
							simpleOrigin = true;
							newOrigin = gridArea.AreaOrigin.Y;
						}
						break;
				}

				if( !simpleOrigin )
				{
					// An invalid newCell means the line or page move found no row to go to (for
					// example, at the top or bottom edge, or for another action), so the origin
					// moves by the plain defaultDelta instead.
					if( newCell.Valid )
					{
						scrolling = true;
						gridArea.TopLeftCell = newCell;
						// AdjustLastRow runs after the top cell changes, while scrolling is still
						// set, so any origin change it makes is read into newOrigin.
						gridArea.AdjustLastRow();
						scrolling = false;
						newOrigin = gridArea.AreaOrigin.Y;
					}
					else
					{
						newOrigin = gridArea.AreaOrigin.Y + defaultDelta;
					}
				}

				// Rounds in the direction of travel so a fractional target still moves. For
				// example, with display origin 10, a target of 10.4 becomes 11 and a target of 9.6
				// becomes 9.
				if( newOrigin > DisplayOrigin.Y )
					newOrigin = (float)Math.Ceiling( newOrigin );
				else
					newOrigin = (float)Math.Floor( newOrigin );

				// The X coordinate stays where it is; only Y changes. The point passes through the
				// base's ValidateDisplayOrigin before it is applied to the area.
				Point newDisplayOrigin = ValidateDisplayOrigin(
					new Point(
						(int)Math.Round( gridArea.AreaOrigin.X ),
						(int)newOrigin ) );

				scrolling = true;
				gridArea.AreaOrigin = newDisplayOrigin;
				scrolling = false;

				// Example: display origin Y 100 and validated target 120 gives 20.
				return newDisplayOrigin.Y - DisplayOrigin.Y;
			}
			else
			{
				// Horizontal scrolling does not snap to columns; it adds the base's pixel delta
				// and rounds.
				float newOrigin = gridArea.AreaOrigin.X + defaultDelta;
				Point newDisplayOrigin = ValidateDisplayOrigin(
					new Point(
					(int)Math.Round( newOrigin ),
					(int)Math.Round( gridArea.AreaOrigin.Y ) ) );

				scrolling = true;
				gridArea.AreaOrigin = newDisplayOrigin;
				scrolling = false;

				return (int)(gridArea.AreaOrigin.X - DisplayOrigin.X);
			}
		}


		/// <summary>
		/// Places the area origin at the requested position on one axis, keeps the other axis
		/// rounded, and reports the requested position back to the base.
		/// </summary>
		protected override int AbsoluteScroll( ScrollDirection scrollDirection, int position )
		{
			if( scrollDirection == ScrollDirection.Vertical )
			{
				scrolling = true;
				gridArea.AreaOrigin = ValidateDisplayOrigin(
					new Point(
							(int)Math.Round( gridArea.AreaOrigin.X ), 
							position ) );
				scrolling = false;

			}
			else
			{
				scrolling = true;
				gridArea.AreaOrigin = ValidateDisplayOrigin(
					new Point(
							position, 
							(int)Math.Round( gridArea.AreaOrigin.Y ) ) );
				scrolling = false;
			}

			return position;
		}

		protected override Size GetContentsSize( Rectangle clientRect )
		{
			if( gridContents == null )
				return clientRect.Size;
			else
			{
				// The layout rectangle is updated before the size is read so that the cell size
				// reflects the current client area.
				gridArea.LayoutRectangle = clientRect;
				SizeF cellSize = gridArea.GetCellsSize( true );

				// Ceiling keeps fractional sizes from being cut off: for example, a width of 120.2
				// reports as 121.
				return new Size(
					(int)Math.Ceiling( cellSize.Width ),
					(int)Math.Ceiling( cellSize.Height ) );
			}
		}

		protected override Rectangle GetHorizontalScrollRect( Rectangle clientRect )
		{
			if( gridContents == null )
				return clientRect;
			else
			{
				// When the row header is shown, the horizontally scrolled region is narrowed by
				// the header width rounded up.
				if( gridCore.ShowRowHeader )
					RectangleUtil.setLeft( ref clientRect, (int)Math.Ceiling( gridContents.RowHeaderWidth ) );
				return clientRect;
			}
		}

		protected override Rectangle GetVerticalScrollRect( Rectangle clientRect )
		{
			if( gridContents == null )
				return clientRect;
			else
			{
				// Does the same for the column header on the vertical axis.
				if( gridCore.ShowColumnHeader )
					RectangleUtil.setTop( ref clientRect, (int)Math.Ceiling( gridContents.ColumnHeaderHeight ) );
				return clientRect;
			}
		}

		protected override void OnPaint( PaintEventArgs e )
		{
			if( gridContents != null )
			{
				// The GDI+ wrapper is disposed after each paint; without contents the control
				// paints nothing here.
				using( HybridGraphics g = new HybridGraphics( e.Graphics, GraphicsType.GdiPlus ) )
					gridArea.Draw( g, e.ClipRectangle );
			}
		}

		protected override void OnResize( EventArgs e )
		{
			Rectangle rect = ClientRectangle;
			// The layout rectangle is updated on every resize, but AdjustLastRow runs only when
			// there are rows to adjust. The base runs last so it sees the new layout.
			gridArea.LayoutRectangle = rect;
				
			if( gridContents != null )
				gridArea.AdjustLastRow();

			base.OnResize( e );
		}

		protected override void OnMouseMove( MouseEventArgs e )
		{
			base.OnMouseMove( e );

            // A capturer receiving the converted event blocks the core's normal move handling
            // until capture ends.
            FloatMouseEventArgs fe = new FloatMouseEventArgs( e );
            if (screenInterface.MouseCapturer != null)
            {
                screenInterface.MouseCapturer.OnMouseMove( fe );
            }
            else
            {
                gridCore.OnMouseMove( gridArea, fe );
            }
		}

		protected override void OnMouseDown( MouseEventArgs e )
		{
			base.OnMouseDown( e );

			// Takes keyboard focus before the press is dispatched.
			Focus();
            FloatMouseEventArgs fe = new FloatMouseEventArgs( e );
            if (screenInterface.MouseCapturer != null)
            {
                screenInterface.MouseCapturer.OnMouseDown( fe );
            }
            else
            {
                gridCore.OnMouseDown( gridArea, fe );
            }
		}

		protected override void OnMouseUp( MouseEventArgs e )
		{
			base.OnMouseUp( e );

            FloatMouseEventArgs fe = new FloatMouseEventArgs( e );
            if (screenInterface.MouseCapturer != null)
            {
                screenInterface.MouseCapturer.OnMouseUp( fe );
            }
            else
            {
                gridCore.OnMouseUp( gridArea, fe);
            }
		}

		protected override void OnMouseWheel( MouseEventArgs e )
		{
			base.OnMouseWheel (e);

            // Wheel input is dropped while another object holds the mouse capture.
            if (screenInterface.MouseCapturer == null)
            {
                FloatMouseEventArgs fe = new FloatMouseEventArgs( e );
                gridCore.OnMouseWheel( gridArea, fe );
            }
		}
		
		protected override void OnDoubleClick( EventArgs e )
		{
			base.OnDoubleClick( e );

			// Double clicks are dropped while another object holds the mouse capture.
			if( screenInterface.MouseCapturer == null )
				gridCore.OnDoubleClick( gridArea, e );
		}
		
		protected override void OnMouseEnter( EventArgs e )
		{
			base.OnMouseEnter (e);

			// Enter and leave go to the core even while a capturer is active.
			gridCore.OnMouseEnter( gridArea, e );
		}

		protected override void OnMouseLeave( EventArgs e )
		{
			base.OnMouseLeave (e);

			gridCore.OnMouseLeave( gridArea, e );
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams pars = base.CreateParams;
				// Adds the static-edge extended window style to the base parameters.
				pars.ExStyle |= 0x00020000; // WS_EX_STATICEDGE
				return pars;
			}
		}

		public IGridContents GridContents
		{
			get
			{
				return gridContents;
			}

			set
			{
				// The setter acts only when the reference changes; it then passes the contents to
				// the core, recomputes the scrollbars and repaints.
				if( value != gridContents )
				{
					gridContents = value;
					gridCore.GridContents = value;
					AdjustScrollbars();
					Invalidate();
				}

			}
		}

		public IGridRange Selection
		{
			get
			{
				return gridCore.Selection;
			}

			set
			{
				gridCore.Selection = value;
			}
		}

		public IGridCell FocusedCell
		{
			get
			{
				return gridCore.FocusedCell;
			}

			set
			{
				gridCore.FocusedCell = value;
			}
		}

		public CultureInfo CultureInfo
		{
			get
			{
				return gridCore.CultureInfo;
			}

			set
			{
				gridCore.CultureInfo = value;
			}
		}
		
		public void EndEdit()
		{
			gridCore.EndEdit();
		}

		public void CancelEdit()
		{
			gridCore.CancelEdit();
		}

		public void EnsureRowVisible( int row )
		{
			// Rows outside 0 to RowCount - 1 throw.
			if( row < 0 || row >= gridContents.RowCount )
				throw new ArgumentOutOfRangeException ("row");

			CellReference topLeftCell = gridArea.TopLeftCell;
			// A row at or above the top row becomes the new top row.
			if( topLeftCell.Row >= row )
			{
				gridArea.TopLeftCell = new CellReference( gridArea.TopLeftCell.Column, row );
			}
			else
			{
				// A row at or below the current bottom row becomes visible by moving the bottom
				// row. For example, with 50 rows and bottom row 20, row 25 sets BottomRow to 26.
				// The last row (49) sets BottomRow to 49 and then calls AdjustLastRow, since no
				// row follows it.
				if( gridArea.BottomRow <= row )
				{
					if( row < gridContents.RowCount - 1 )
					{
						gridArea.BottomRow = row + 1;
					}
					else
					{
						gridArea.BottomRow = row;
						gridArea.AdjustLastRow();
					}
				}
			}
		}

		private void gridArea_CellsSizeChanged(object sender, EventArgs e)
		{
            // A change in the total cell size alters the scrollable extent, so the scrollbars are
            // recomputed.
            AdjustScrollbars();
		}

		private void gridArea_AreaOriginChanged(object sender, EventArgs e)
		{
            // Ignored while DeltaScroll or AbsoluteScroll is setting the origin. Otherwise only a
            // whole-pixel origin is passed to ScrollTo; a fractional one (for example, 10.6, 3) is
            // replaced by its rounded value (11, 3) instead.
            if( !scrolling )
            {
				PointF areaOrigin = gridArea.AreaOrigin;
				PointF roundOrigin = new PointF( 
					(float)Math.Round( areaOrigin.X ),
					(float)Math.Round( areaOrigin.Y ) );
				if( roundOrigin != areaOrigin )
				{
					gridArea.AreaOrigin = roundOrigin;
				}
				else
				{
					ScrollTo( (int)roundOrigin.X, (int)roundOrigin.Y );
				}
            }
		}

		/// <summary>
		/// Hides Text from the property grid and from serialization, and makes Window the default
		/// BackColor, matching the constructor's setting.
		/// </summary>
		internal class Designer : ControlDesigner
		{
			protected override void PreFilterProperties( System.Collections.IDictionary properties )
			{
				base.PreFilterProperties (properties);

				properties["Text"] = TypeDescriptor.CreateProperty(
					typeof(GridControl), (PropertyDescriptor)properties["Text"],
					new BrowsableAttribute( false ), new DesignerSerializationVisibilityAttribute( DesignerSerializationVisibility.Hidden ) );
				
				properties["BackColor"] = TypeDescriptor.CreateProperty(
					typeof(GridControl), (PropertyDescriptor)properties["BackColor"],
					new DefaultValueAttribute( SystemColors.Window ) );
			}
		}
	}

    /// <summary>
    /// A row/column pair with a validity flag. Empty is the default struct with valid false. Column
    /// and Row throw on an invalid reference, so callers such as DeltaScroll check Valid first.
    /// </summary>
    public struct CellReference
    {
        public static readonly CellReference Empty = new CellReference();

        int                             column;
        int                             row;
        bool                            valid;

        public CellReference( int column, int row )
        {
            this.column = column;
            this.row = row;
            valid = true;
        }

        public int Column
        {
            get
            {
                if( valid )
                    return column;
                else
                    throw new InvalidOperationException( "CellReference is not valid" );
            }
        }

        public int Row
        {
            get
            {
                if( valid )
                    return row;
                else
                    throw new InvalidOperationException( "CellReference is not valid" );
            }
        }

        public bool Valid
        {
            get
            {
                return valid;
            }
        }
    }
}
