/*
 * Displays a two-dimensional matrix of typed cells (number, time, boolean, string, custom) with
 * row and column headers, and lets the user edit one cell at a time. Scrolling moves in whole rows
 * and columns. The grid reads cell counts, cells and header text from an IGridMatrix. It reads row
 * heights, column widths and cell formats from an IGridFormatProvider, and registers itself as
 * that provider's default provider. Scroll position is kept as m_TopRow/m_LeftCol and converted to
 * pixels by summing sizes. Editing runs startEdit, which shows a hidden child editor over the
 * cell; endEdit then moves focus back to the grid, and the editor's LostFocus handler runs
 * updateMatrixCell to commit the value. Matrix and format listeners are attached only between
 * OnShow and OnHide, and the cached sizes stay valid only while shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using GaltaVan.WinInterop;

namespace GaltaVan.UI
{
	/// <summary>
	/// An editable grid GridControl.
	/// </summary>
	[Designer(typeof(GridControl.Designer))]
	public class GridControl : ScrollControl, ITrimmableControl, IDefaultGridPropertiesProvider, IDisplayStateListener
	{
		#region Constants
		/// <summary>
		/// Minimum border width used by drawCell when insetting text: the inset is (border width +
		/// MIN_BORDERWIDTH) / 2, so a 3-pixel border gives 2 pixels.
		/// </summary>
		protected const int MIN_BORDERWIDTH = 1;

		private const int DIRECTION_VERTICAL = 1;
		/// <summary>
		/// Scroll codes handled by deltaScroll. SCROLL_DOWN and PAGE_DOWN mean forward on both
		/// axes, which is rightwards for the horizontal direction.
		/// </summary>
		private const int SCROLL_DOWN = 0;
		private const int SCROLL_UP = 1;
		private const int PAGE_DOWN = 2;
		private const int PAGE_UP = 3;

		private const int WM_GETDLGCODE = 0x0087;
		private const int WM_CHAR = 0x0102;
		/// <summary>
		/// Raster operation for Gdi.PatBlt that inverts the destination pixels. drawSelection uses
		/// it to draw the selection frame without needing a pen or colour.
		/// </summary>
		private const int DSTINVERT = 0x00550009;
		#endregion
		
		#region Static Fields
		private static readonly StringFormat DefaultFloatStringDrawFormat;
		private static readonly StringFormat DefaultAbsoluteTimeStringDrawFormat;
		private static readonly StringFormat DefaultRelativeTimeStringDrawFormat;
		private static readonly StringFormat DefaultStringStringDrawFormat;
		private static readonly StringFormat DefaultColumnHeaderFormat;
		private static readonly StringFormat DefaultRowHeaderFormat;
		#endregion
		#region Static constructor to initialize defaults
		/// <summary>
		/// Builds the shared string formats. drawCell uses them when a cell format supplies no
		/// StringDrawFormat of its own, and header painting and trimColumnHeaders use the header
		/// formats.
		/// </summary>
		static GridControl()
		{
			DefaultFloatStringDrawFormat = new StringFormat( 
				StringFormat.GenericDefault );
			DefaultAbsoluteTimeStringDrawFormat = new StringFormat( 
				StringFormat.GenericDefault );
			DefaultRelativeTimeStringDrawFormat = new StringFormat( 
				StringFormat.GenericDefault );
			DefaultStringStringDrawFormat = new StringFormat( 
				StringFormat.GenericDefault );
			DefaultColumnHeaderFormat = new StringFormat( 
				StringFormat.GenericDefault );
			DefaultRowHeaderFormat = new StringFormat( 
				StringFormat.GenericDefault );
			
			// Strings are left-aligned and cut with an ellipsis. Numbers and absolute times are
			// right-aligned, and all of these are vertically centred.
			DefaultStringStringDrawFormat.Alignment = StringAlignment.Near;
			DefaultStringStringDrawFormat.LineAlignment = StringAlignment.Center;
			DefaultStringStringDrawFormat.Trimming = StringTrimming.EllipsisCharacter;
			
			DefaultFloatStringDrawFormat.Alignment = StringAlignment.Far;
			DefaultFloatStringDrawFormat.LineAlignment = StringAlignment.Center;
			
			DefaultAbsoluteTimeStringDrawFormat.Alignment = 
				StringAlignment.Far;
			DefaultAbsoluteTimeStringDrawFormat.
				LineAlignment = StringAlignment.Center;

			DefaultColumnHeaderFormat.Alignment = StringAlignment.Center;
			DefaultColumnHeaderFormat.LineAlignment = StringAlignment.Near;
			// Clearing NoWrap lets header text wrap. trimColumnHeaders measures with this same
			// format, so the height it computes matches what OnPaint draws.
			DefaultColumnHeaderFormat.FormatFlags &= ~StringFormatFlags.NoWrap;

			DefaultRowHeaderFormat.Alignment = StringAlignment.Center;
			DefaultRowHeaderFormat.LineAlignment = StringAlignment.Center;
			DefaultRowHeaderFormat.FormatFlags &= ~StringFormatFlags.NoWrap;
		}
		#endregion

		/// <summary>
		/// Default pens and brushes start as system objects. The Color properties below replace
		/// them with new solid pens or brushes, and the ShouldSerialize/Reset pairs compare against
		/// the same system colours.
		/// </summary>
		private Pen m_DefaultBrdr = SystemPens.Control;
		private Brush m_DefaultCellPattern = SystemBrushes.Window;
		private Brush m_IntermediateCellPattern = SystemBrushes.Control;
		private Pen m_IntermediateCellBrdr = SystemPens.ControlDark;
		private Brush m_OutsideCellPattern = SystemBrushes.ControlDark;
		/// <summary>
		/// Single rich-text renderer shared by header painting and trimColumnHeaders. It is cleared
		/// and re-fed before every header it draws or measures.
		/// </summary>
		protected RichText richText = new RichText();
		/// <summary>
		/// Editor for number cells, and also for time cells while UsingRelativeTime is true.
		/// </summary>
		protected FormattedEdit doubleEdit = new FormattedEdit();
		private CheckBox boolEdit = new CheckBox();
		private TextBox stringEdit = new TextBox();
		/// <summary>
		/// Colour of cachedTextBrush. drawCell builds a new brush only when a cell's text colour
		/// differs from this value.
		/// </summary>
		private Color cachedTextColor = Color.Transparent;
		protected FormattedDateTimePicker dateEdit =
			new FormattedDateTimePicker();

		/// <summary>
		/// Header sizes. rowHeightAt(-1) and columnWidthAt(-1) fall back to these values when the
		/// format provider gives a negative size for the header index.
		/// </summary>
		private int m_ColHeaderHeight = 32;
		private int m_RowHeaderWidth = 40;

		/// <summary>
		/// Creates a grid GridControl without any content.
		/// </summary>
		public GridControl()
		{
			InitializeComponent();
			// The handlers are kept in fields so the very same delegate instances can be removed
			// later, in Dispose and when a custom editor is released.
			textChangeHandler = new EventHandler( editCtrl_valueChanged );
			lostFocusHandler = new EventHandler( editCtrl_lostFocus );
			keyPressHandler = new KeyPressEventHandler( editCtrl_keyPress );

			// Opaque with UserPaint means the background is not erased first. OnPaint or
			// paintEmpty must cover every pixel of the clip area.
			SetStyle(ControlStyles.Opaque, true);
			SetStyle(ControlStyles.UserPaint, true);
			
			TabStop = true;
			BorderStyle = ControlBorderStyle.SunkenSingle;
			doubleEdit.TextChanged += textChangeHandler;
			doubleEdit.KeyPress += keyPressHandler;
			doubleEdit.LostFocus += lostFocusHandler;
			// WantTab lets Tab reach the KeyPress handler, so handleKeyPress can move the
			// selection while a number is being edited.
			doubleEdit.WantTab = true;
			doubleEdit.Visible = false;
			doubleEdit.BorderStyle = BorderStyle.None;
			doubleEdit.AutoSize = false;
			doubleEdit.AllowUnitLessPrefix = true;
			// Each editor is added as a hidden child control. updateEdit later positions and shows
			// only the editor for the current cell type.
			Controls.Add(doubleEdit);
			boolEdit.CheckedChanged += new EventHandler(boolEdit_CheckedChanged);
			boolEdit.KeyPress += keyPressHandler;
			boolEdit.LostFocus += lostFocusHandler;
			boolEdit.Visible = false;
			boolEdit.ThreeState = false;
			boolEdit.CheckAlign = ContentAlignment.MiddleCenter;
			boolEdit.BackColor = SystemColors.Window;
			Controls.Add(boolEdit);
			stringEdit.TextChanged += new EventHandler(stringEdit_TextChanged);
			stringEdit.KeyPress += keyPressHandler;
			stringEdit.LostFocus += lostFocusHandler;
			stringEdit.Visible = false;
			stringEdit.BackColor = SystemColors.Window;
			Controls.Add(stringEdit);
			// The date editor is wired for value changes and focus loss only. Enter and Tab
			// navigation through handleKeyPress is not attached to it.
			dateEdit.Visible = false;
			dateEdit.ValueChanged += textChangeHandler;
			dateEdit.LostFocus += lostFocusHandler;
			Controls.Add(dateEdit);
		}

		/// <summary>
		/// Removes the date editor's handlers before base disposal. The child editors are in
		/// Controls and are disposed along with the control by the base Control.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				dateEdit.ValueChanged -= textChangeHandler;
				dateEdit.LostFocus -= lostFocusHandler;

				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		protected override void OnEnabledChanged( EventArgs e )
		{
			base.OnEnabledChanged( e );
			
			// Commits and hides any open editor before the editors' Enabled state is changed, so a
			// value typed before disabling is not left in a hidden editor.
			updateMatrixCell();
			dateEdit.Enabled = Enabled;
			doubleEdit.Enabled = Enabled;

			Invalidate();
		}

		#region External properties' update methods
		/// <summary>
		/// Pixel right edge and bottom edge of the grid as last painted by OnPaint.
		/// Listener.sizeChanged compares against them to decide which strip to repaint.
		/// </summary>
		internal int GridRight
		{
			get { return gridRight; }
		}

		internal int GridBottom
		{
			get { return gridBottom; }
		}
		#endregion

		[DefaultValue(32)]
		[Category("Appearance")]
		[Description("The height of the column headers")]
		public int ColHeaderHeight
		{
			get { return m_ColHeaderHeight; }
			set
			{
				// Only repaints. The cached screen size and display origin are not recomputed
				// here.
				m_ColHeaderHeight = value;
				Invalidate();
			}
		}

		[Category("Appearance")]
		[Description( "The color of the default border.")]
		public Color DefaultBrdrColor
		{
			get
			{
				return m_DefaultBrdr.Color;
			}
			set
			{
				if( value != m_DefaultBrdr.Color)
				{
					// Replaces the pen instead of changing its Color. This also works while the
					// current pen is one of the SystemPens, which cannot be modified, and it keeps
					// the current width.
					DefaultBrdr = new Pen( value,
						m_DefaultBrdr.Width );
				}
			}
		}

		/// <summary>
		/// Designer convention: the colour is written to the designer code only when it differs
		/// from SystemColors.Control, and Reset restores that colour.
		/// </summary>
		public bool ShouldSerializeDefaultBrdrColor()
		{
			return DefaultBrdrColor != SystemColors.Control;
		}

		public void ResetDefaultBrdrColor()
		{
			DefaultBrdrColor = SystemColors.Control;
		}

		[Browsable(false)]
		public Pen DefaultBrdr
		{
			get
			{
				return m_DefaultBrdr;
			}
			set
			{
				if( value != m_DefaultBrdr)
				{
					m_DefaultBrdr = value;
					Invalidate();
				}
			}
		}

		[Category("Appearance")]
		[Description("The color of a default cell.")]
		public Color DefaultCellColor
		{
			get
			{
				// Any brush other than a SolidBrush reports Transparent, because such a brush has
				// no single colour.
				if( m_DefaultCellPattern is SolidBrush )
					return ((SolidBrush)m_DefaultCellPattern).Color;
				else
					return Color.Transparent;
			}
			set
			{
				// Compared with the getter, so a non-solid pattern is replaced by a SolidBrush
				// unless Transparent is requested.
				if( value != DefaultCellColor)
					DefaultCellPattern = new SolidBrush( value );
			}
		}

		public bool ShouldSerializeDefaultCellColor()
		{
			return DefaultCellColor != SystemColors.Window;
		}

		public void ResetDefaultCellColor()
		{
			DefaultCellColor = SystemColors.Window;
		}

		[Browsable(false)]
		public Brush DefaultCellPattern
		{
			get
			{
				return m_DefaultCellPattern;
			}
			set
			{
				if( value != m_DefaultCellPattern)
				{
					m_DefaultCellPattern = value;
					Invalidate();
				}
			}
		}

		private int m_DefaultColWidth = 70;
		[Category("Appearance")]
		[Description("Default column width")]
		[DefaultValue(70)]
		public int DefaultColWidth
		{
			get { return m_DefaultColWidth; }
			set
			{
				m_DefaultColWidth = value;
				Invalidate();
			}
		}

		private int m_DefaultRowHeight = 20;
		[DefaultValue(20)]
		[Description("Default row height")]
		[Category("Appearance")]
		public int DefaultRowHeight
		{
			get { return m_DefaultRowHeight; }
			set
			{
				m_DefaultRowHeight = value;
				Invalidate();
			}
		}

		[Browsable(false)]
		public bool ExpandHorizontally
		{
			get
			{
				// True when the matrix reports horizontal expansion. Selection, scrolling and
				// contents size may then go past the current last column.
				return ( matrix != null && matrix.getExpandHorizontally() );
			}
		}

		[Browsable(false)]
		public bool ExpandVertically
		{
			get
			{
				return ( matrix != null && matrix.getExpandVertically() );
			}
		}

		/// <summary>
		/// Read by OnResize and Listener.sizeChanged together with bottomRowVisible, so that the
		/// last row stays in view when rows are added. startEdit clears it so an edit is not
		/// scrolled away.
		/// </summary>
		private bool m_FollowBottomRow = false;
		[Category("Behavior")]
		[DefaultValue(false)]
		[Description("Indicates that if the bottom row is visible, it should remain visible when new rows are added.")]
		public bool FollowBottomRow
		{
			get { return m_FollowBottomRow; }
			set { m_FollowBottomRow = value; }
		}

		private bool m_FollowRightColumn = false;
		[Category("Behavior")]
		[DefaultValue(false)]
		[Description("Indicates that if the right column is visible, it should remain visible when new columns are added.")]
		public bool FollowRightColumn
		{
			get { return m_FollowRightColumn; }
			set { m_FollowRightColumn = value; }
		}

		[Category("Appearance")]
		[Description("The color used to fill intermediate cells (i.e. cells that are not a part of the underlying data)")]
		public Color IntermediateCellColor
		{
			get
			{
				if( m_IntermediateCellPattern is SolidBrush )
					return ((SolidBrush)m_IntermediateCellPattern).Color;
				else
					return Color.Transparent;
			}
			set
			{
				if( value != IntermediateCellColor)
					IntermediateCellPattern = new SolidBrush( value );
			}
		}

		public bool ShouldSerializeIntermediateCellColor()
		{
			return IntermediateCellColor != SystemColors.Control;
		}

		public void ResetIntermediateCellColor()
		{
			IntermediateCellColor = SystemColors.Control;
		}

		[Browsable(false)]
		public Brush IntermediateCellPattern
		{
			get
			{
				return m_IntermediateCellPattern;
			}
			set
			{
				if( value != m_IntermediateCellPattern)
				{
					m_IntermediateCellPattern = value;
					Invalidate();
				}
			}
		}

		[Category("Appearance")]
		[Description("The color used to draw border around intermediate cells.")]
		public Color IntermediateCellBrdrColor
		{
			get
			{
				return m_IntermediateCellBrdr.Color;
			}
			set
			{
				if( value != m_IntermediateCellBrdr.Color)
				{
					IntermediateCellBrdr = new Pen(
						value, m_IntermediateCellBrdr.Width );
				}
			}
		}

		public bool ShouldSerializeIntermediateCellBrdrColor()
		{
			return IntermediateCellBrdrColor != SystemColors.ControlDark;
		}

		public void ResetIntermediateCellBrdrColor()
		{
			IntermediateCellBrdrColor = SystemColors.ControlDark;
		}

		[Browsable(false)]
		public Pen IntermediateCellBrdr
		{
			get
			{
				return m_IntermediateCellBrdr;
			}
			set
			{
				if( value != m_IntermediateCellBrdr)
				{
					m_IntermediateCellBrdr = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// When true, selecting a cell starts editing it right away, and drawSelection draws no
		/// inverted frame.
		/// </summary>
		private bool oneClickEdit;
		[Category("Behavior")]
		[DefaultValue(false)]
		public bool OneClickEdit
		{
			get { return oneClickEdit; }
			set
			{
				if( oneClickEdit != value )
				{
					oneClickEdit = value;
					Invalidate();
				}
			}
		}

		private int m_LeftCol = 0;
		[Category("Appearance")]
		[DefaultValue(0)]
		[Description("Identifies the first visible column")]
		public int LeftCol
		{
			get { return m_LeftCol; }
			set
			{
				// Without a matrix the index is only stored. updateDisplayOrigin converts it to
				// pixels once a format provider is set.
				if( matrix == null )
					m_LeftCol = value;
				else
				{
					// Clamps to the last column unless the grid expands horizontally. With zero
					// columns this gives -1, which the next check raises to 0.
					if( value >= getMatrixWidth() && !ExpandHorizontally )
						value = getMatrixWidth() - 1;
					if( value < 0 )
						value = 0;
					// Pixel distance between the old and new first column, summed over the columns
					// passed. Moving back from column 3 to column 1 with 70-pixel columns gives
					// +140; moving forward gives a negative value.
					int delta = 0;
					if( value < m_LeftCol )
					{
						delta = 0;
						for( int i = value;
							i < m_LeftCol;
							i++ )
						{
							delta += columnWidthAt( i );
						}
					}
					else if( value > m_LeftCol )
					{
						for( int i = m_LeftCol;
							i < value;
							i++ )
						{
							delta -= columnWidthAt( i );
						}
					}
					if( delta != 0 )
						scrollBy( delta, 0 );
					m_LeftCol = value;
				}

				// Raised even when the value did not change or no matrix is set. Handlers
				// therefore see repeated notifications.
				OnTopLeftChanged( EventArgs.Empty );
			}
		}

		[Category("Appearance")]
		[Description( "The color used to fill cells outside the underlying data." )]
		public Color OutsideCellColor
		{
			get
			{
				if( m_OutsideCellPattern is SolidBrush )
					return ((SolidBrush)m_OutsideCellPattern).Color;
				else
					return Color.Transparent;
			}
			set
			{
				if( value != OutsideCellColor)
					OutsideCellPattern = new SolidBrush( value );
			}
		}

		public bool ShouldSerializeOutsideCellColor()
		{
			return OutsideCellColor != SystemColors.ControlDark;
		}

		public void ResetOutsideCellColor()
		{
			OutsideCellColor = SystemColors.ControlDark;
		}

		[Browsable(false)]
		public Brush OutsideCellPattern
		{
			get
			{
				return m_OutsideCellPattern;
			}
			set
			{
				if( value != m_OutsideCellPattern)
				{
					m_OutsideCellPattern = value;
					Invalidate();
				}
			}
		}

		[DefaultValue(40)]
		[Category("Appearance")]
		[Description( "The width of the row header." )]
		public int RowHeaderWidth
		{
			get { return m_RowHeaderWidth; }
			set
			{
				m_RowHeaderWidth = value;
				Invalidate();
			}
		}

		private int m_TopRow = 0;
		[Category("Appearance")]
		[DefaultValue(0)]
		[Description("Identifies the first visible row")]
		public int TopRow
		{
			get { return m_TopRow; }
			set
			{
				// Mirrors LeftCol for rows: it clamps to the row count unless the grid expands
				// vertically, scrolls by the summed row heights, then raises TopLeftChanged. For
				// example, moving from row 0 to row 2 with 20-pixel rows scrolls by -40.
				if( matrix == null )
					m_TopRow = value;
				else
				{
					if( value >= getMatrixHeight() && !ExpandVertically )
						value = getMatrixHeight() - 1;
					if( value < 0 )
						value = 0;
					int delta = 0;
					if( value < m_TopRow )
					{
						delta = 0;
						for( int i = value;
							i < m_TopRow;
							i++ )
						{
							delta += rowHeightAt( i );
						}
					}
					else if( value > m_TopRow )
					{
						for( int i = m_TopRow;
							i < value;
							i++ )
						{
							delta -= rowHeightAt( i );
						}
					}
					if( delta != 0 )
						scrollBy( 0, delta );
					m_TopRow = value;
				}

				OnTopLeftChanged( EventArgs.Empty );
			}
		}

		private bool m_useRelativeTime = false;
		/// <summary>
		/// Time offset subtracted from stored time values when they are shown or edited in relative
		/// mode, and added back when an edit is committed.
		/// </summary>
		private double? m_relativeTimeOrigin = null;
		
		public double? RelativeTimeOrigin
		{
			get { return m_relativeTimeOrigin; }
			set { m_relativeTimeOrigin = value; }
		}
		
		public bool UseRelativeTime
		{
			get { return m_useRelativeTime; }
			set
			{
				if( m_useRelativeTime == value )
					return;
				
				m_useRelativeTime = value;
				
				// Asks the format provider to drop its format cache before repainting, because
				// time cells are formatted differently in the two modes.
				if( gridFormatProvider != null )
					gridFormatProvider.ClearFormatCache();
				
				Invalidate();
			}
		}
		
		public bool UsingRelativeTime
		{
			// Relative mode needs both the flag and an origin. Every place that casts
			// RelativeTimeOrigin to double runs only while this is true.
			get { return m_useRelativeTime && m_relativeTimeOrigin != null; }
		}

		[Category("Action")]
		[Description("Occurrs when the top left position of the grid has changed.")]
		public event EventHandler TopLeftChanged;

		protected virtual void OnTopLeftChanged( EventArgs _event )
		{
			if( TopLeftChanged != null )
				TopLeftChanged( this, _event );

			// Repositions the open editor after every change of the top-left cell, so the editor
			// moves with the cell while scrolling.
			updateEdit();
		}
		
		#region External methods
		public int getGridHeight()
		{
			// Index -1 is the header row or column, so these sizes exclude the headers.
			return ClientSize.Height - rowHeightAt( -1 );
		}

		public int getGridWidth()
		{
			return ClientSize.Width - columnWidthAt( -1 );
		}

		public Size getGridSize()
		{
			Size r = ClientSize;
			r.Width -= columnWidthAt( -1 );
			r.Height -= rowHeightAt( -1 );
			return r;
		}

		protected static int getHorzSpacing( int height )
		{
			// Horizontal text inset derived from the font height; a 16-pixel font gives 2 pixels.
			return height / 8;
		}
		#endregion
		#region Display update methods
		/// <summary>
		/// Sets the scroll origin to the pixel size of the rows and columns above and left of
		/// TopRow/LeftCol; LeftCol 2 with 70-pixel columns gives x = 140. Without a format provider
		/// the origin is left unchanged.
		/// </summary>
		protected void updateDisplayOrigin()
		{
			if( gridFormatProvider == null )
				return;

			int x = 0;
			int y = 0;
			for( int i = 0; i < m_LeftCol; i++ )
				x += columnWidthAt( i );
			for( int i = 0; i < m_TopRow; i++ )
				y += rowHeightAt( i );
			setDisplayOrigin( x, y );
		}

		/// <summary>
		/// A non-negative provider value is a height in pixels. A negative value is a multiple of
		/// the default height, taken from DefaultRowHeight for data rows and ColHeaderHeight for
		/// row -1; -1.5 with a default of 20 gives 30. Without a provider, -1 selects the plain
		/// default.
		/// </summary>
		protected int rowHeightAt( int row )
		{
			float val;
			
			if( gridFormatProvider == null )
				val = -1;
			else
				val = gridFormatProvider.rowHeightAt( row );

			if( val < 0 )
			{
				if( row >= 0 )
					return (int) (val * -m_DefaultRowHeight);
				else
					return (int) (val * -m_ColHeaderHeight);
			}
			else
				return (int) val;
		}

		/// <summary>
		/// Column counterpart of rowHeightAt. Negative values scale DefaultColWidth, or
		/// RowHeaderWidth for column -1.
		/// </summary>
		protected int columnWidthAt( int col )
		{
			float val;
			
			if( gridFormatProvider == null )
				val = -1;
			else
				val = gridFormatProvider.columnWidthAt( col );

			if( val < 0 )
			{
				if( col >= 0 )
					return (int) (val * -m_DefaultColWidth);
				else
					return (int) (val * -m_RowHeaderWidth);
			}
			else
				return (int) val;
		}
		#endregion
		#region Sizing methods
		/// <summary>
		/// Sets ColHeaderHeight to the tallest column header measured at its column width. Both RTF
		/// and plain headers are measured, and 4 pixels of margin are added.
		/// </summary>
		public void trimColumnHeaders()
		{
			// Measures on a screen device context, so this works before the control has a window
			// handle.
			using( Graphics g = Graphics.FromHwnd( IntPtr.Zero ) )
			{
				// The matrix lock is held across the whole loop, so a matrix must be set before
				// calling this.
				matrix.Lock();
				int maxHeight = 0;
				GaltaVan.Util.SizeI mSize = matrix.getSize();
				for( int i = 0,
					mWidth = mSize.Width;
					i < mWidth;
					i++ )
				{
					RichTextString str =
						RichTextString.FromRichString(
						matrix.ColHeaderAt( i ) );
					if( str.IsSourceRtf )
					{
						// The 4 pixels subtracted match the 2-pixel margins on each side used when
						// OnPaint draws headers.
						int colWidth = columnWidthAt( i ) - 4;
						richText.clear();
						richText.setDefaultFont( Font );
						richText.setText( str.Rtf, true );
						Size rtSize = richText.calculateSize( g, colWidth );
						maxHeight = Math.Max( maxHeight, rtSize.Height );
					}
					else if( str.IsSourcePlainText )
					{
						int colWidth = columnWidthAt( i ) - 4;
						Size strSize = g.MeasureString(
							str.PlainText,
							Font,
							colWidth,
							DefaultColumnHeaderFormat ).ToSize();

						maxHeight = Math.Max( maxHeight,
							strSize.Height );
					}
				}

				matrix.Unlock();
				// A tallest header of 26 pixels gives 30. If no header is RTF or plain text, the
				// height becomes 4.
				ColHeaderHeight = maxHeight + 4;
			}
		}

		/// <summary>
		/// Resizes the control so its client area exactly fits the headers plus the full cell
		/// contents, in the requested directions only. A direction that expands is skipped, because
		/// its contents grow with the control.
		/// </summary>
		public void Trim( TrimDirection direction )
		{
			adjustScrollbars();
			
			// We do a "worst-case" calculation on the client rect in case
			// we need to fit an optional scrollbar
			Rectangle clientRect = ClientRectangle;
			
			// Without a handle the scrollbars are not yet laid out. Their space is therefore
			// subtracted whenever getHScroll/getVScroll report them, as a worst case.
			if( !IsHandleCreated )
			{
				if( getHScroll() )
					clientRect.Height -= SystemInformation.HorizontalScrollBarHeight;
			
				if( getVScroll() )
					clientRect.Width -= SystemInformation.VerticalScrollBarWidth;
			}
			
			Size clientSize = getContentsSize( clientRect );
			
			clientSize.Width += RowHeaderWidth;
			clientSize.Height += ColHeaderHeight;
			
			int deltaWidth = 0;
			int deltaHeight = 0;
			// Example: contents 300 wide plus a 40-pixel row header is 340. With a 300-pixel
			// client width the control becomes 40 pixels wider.
			if( !ExpandHorizontally && (direction & TrimDirection.Horizontal) != 0 )
				deltaWidth = clientSize.Width - clientRect.Width;
			
			if( !ExpandVertically && (direction&TrimDirection.Vertical) != 0 )
				deltaHeight = clientSize.Height - clientRect.Height;

			Size = new Size( Width+deltaWidth, Height+deltaHeight );
		}

		private bool m_pendingTrim = false;
		/// <summary>
		/// Before a handle exists the measurement is not final. The flag makes OnHandleCreated
		/// repeat the trim once the handle is created.
		/// </summary>
		public void trim()
		{
			m_pendingTrim = false;
			Trim( TrimDirection.Both );
			
			if( !IsHandleCreated )
				m_pendingTrim = true;
		}

		/// <summary>
		/// Drops the cached pixel size of the contents so getContentsSize re-sums row heights and
		/// column widths. It also resynchronises the scrollbars.
		/// </summary>
		protected void invalidateMatrixScreenSize()
		{
			hasMatrixScreenSize = false;
			syncScrollbars(true);
		}
		
		/// <summary>
		/// Same as above, but lets the caller skip the scrollbar sync.
		/// </summary>
		protected void invalidateMatrixScreenSize(bool callSyncScrollbars)
		{
			hasMatrixScreenSize = false;
			
			if( callSyncScrollbars )
				syncScrollbars(true);
		}

		/// <summary>
		/// Drops both the cell-count cache and the pixel-size cache, since the pixel size depends
		/// on the counts.
		/// </summary>
		protected void InvalidateMatrixSize()
		{
			hasMatrixSize = false;
			invalidateMatrixScreenSize();
		}
		#endregion
		#region Matrix access methods
		protected GaltaVan.Util.IGridMatrix matrix;
		private Listener matrixListener;
		private Listener formatListener;
		/// <summary>
		/// Cached cell counts and pixel size. Each is valid only while its has… flag is set, and
		/// the flags are set only while shown.
		/// </summary>
		private Size matrixSize;
		private bool hasMatrixSize;
		private Size matrixScreenSize;
		private bool hasMatrixScreenSize;
		private int gridBottom;
		private int gridRight;
		/// <summary>
		/// Set at the end of OnPaint when the last matrix row is fully visible. It makes
		/// FollowBottomRow keep following after a resize or a size change.
		/// </summary>
		private bool bottomRowVisible;
		protected IGridFormatProvider gridFormatProvider;

		/// <summary>
		/// Returns the matrix size in cells, or 0×0 without a matrix.
		/// SingleThreadListener.pollThreadEvents is called before the cache is checked, and the
		/// size is read under the matrix lock.
		/// </summary>
		public Size getMatrixSize()
		{
			if( matrix == null )
				return new Size(0,0);

			GaltaVan.Util.Event.SingleThreadListener.pollThreadEvents();

			if( !hasMatrixSize )
			{
				matrix.Lock();
				GaltaVan.Util.SizeI size = matrix.getSize();
				matrixSize = new Size( size.Width, size.Height );
				// The result is cached only while shown, because the listeners that clear the
				// cache on size changes are attached only then. A hidden grid re-reads the size on
				// every call.
				if( shown )
					hasMatrixSize = true;
				matrix.Unlock();
			}

			return matrixSize;
		}

		/// <summary>
		/// Height-only form of getMatrixSize, with the same polling, locking and caching.
		/// </summary>
		public int getMatrixHeight()
		{
			if( matrix == null )
				return 0;

			GaltaVan.Util.Event.SingleThreadListener.pollThreadEvents();

			if( !hasMatrixSize )
			{
				matrix.Lock();
				GaltaVan.Util.SizeI size = matrix.getSize();
				matrixSize = new Size( size.Width, size.Height );
				if( shown )
					hasMatrixSize = true;
				matrix.Unlock();
			}

			return matrixSize.Height;
		}

		/// <summary>
		/// Width-only form of getMatrixSize, with the same polling, locking and caching.
		/// </summary>
		public int getMatrixWidth() {
			if( matrix == null )
				return 0;

			GaltaVan.Util.Event.SingleThreadListener.pollThreadEvents();

			if( !hasMatrixSize )
			{
				matrix.Lock();
				GaltaVan.Util.SizeI size = matrix.getSize();
				matrixSize = new Size( size.Width, size.Height );
				if( shown )
					hasMatrixSize = true;
				matrix.Unlock();
			}

			return matrixSize.Width;
		}

		public void setMatrix( GaltaVan.Util.IGridMatrix matrix)
		{
			if( this.matrix != null && matrixListener != null )
			{
				// Commits any open edit on the old matrix before its listener is removed.
				endEdit();
				this.matrix.RemoveMatrixListener( matrixListener );
			}

			this.matrix = matrix;

			InvalidateMatrixSize();
			matrixListener = new Listener( this, false );
			// The listener is attached here only while shown. Otherwise OnShow attaches it later.
			if( shown )
				matrix.AddMatrixListener( new GaltaVan.Util.Event.MainThreadListener( matrixListener ) );
			if( matrix is ICustomGridCellProvider )
				setCustomGridCellProvider( (ICustomGridCellProvider) matrix );

			// A matrix that is also a format provider is passed to setFormatProvider, which does
			// the origin, scrollbar and repaint work. Otherwise that work is done here.
			if( matrix is IGridFormatProvider )
				setFormatProvider( (IGridFormatProvider)matrix );
			else
			{
				updateDisplayOrigin();
				adjustScrollbars();
				syncScrollbars(true);
				Invalidate();
			}
		}

		public GaltaVan.Util.IGridMatrix getMatrix()
		{
			return matrix;
		}
		#endregion
		
		#region IDisplayStateListener Members
		/// <summary>
		/// Tracks visibility reported through IDisplayStateListener. It gates listener registration
		/// and the size caches.
		/// </summary>
		private bool shown = false;
		
		public void OnShow ()
		{
			// Repeated OnShow calls are ignored, so listeners are never added twice.
			if( shown )
				return;
			
			shown = true;
			
			if( matrix != null && matrixListener != null )
				matrix.AddMatrixListener( matrixListener );
			if( gridFormatProvider != null && formatListener != null )
				gridFormatProvider.AddFormatListener( formatListener );
			
			// Both caches are dropped, because changes made while hidden produced no
			// notifications.
			InvalidateMatrixSize();
			updateDisplayOrigin();
			adjustScrollbars();
			syncScrollbars(true);
		}
		
		public void OnHide()
		{
			if( !shown )
				return;
			
			shown = false;
			
			// Detaches both listeners. Their Listener objects are kept so OnShow can reattach
			// them.
			if( matrix != null && matrixListener != null )
				matrix.RemoveMatrixListener( matrixListener );
			if( gridFormatProvider != null && formatListener != null )
				gridFormatProvider.RemoveFormatListener( formatListener );
		}
		#endregion

		#region Format provider methods
		public void setFormatProvider( IGridFormatProvider provider )
		{
			// Unhooks the previous provider and clears its link back to this grid before
			// switching.
			if( gridFormatProvider != null && formatListener != null )
			{
				gridFormatProvider.RemoveFormatListener( formatListener );
				gridFormatProvider.setDefaultFormatProvider( null );
			}
			gridFormatProvider = provider;
			// The grid becomes the provider's source of defaults, through
			// IDefaultGridPropertiesProvider.
			provider.setDefaultFormatProvider( this );
			// A Listener in format mode handles header notifications by re-measuring the layout,
			// instead of repainting a strip.
			formatListener = new Listener( this, true );
			if( shown )
				gridFormatProvider.AddFormatListener( new GaltaVan.Util.Event.MainThreadListener( formatListener ) );

			invalidateMatrixScreenSize();
			updateDisplayOrigin();
			adjustScrollbars();
			syncScrollbars(true);
			Invalidate();
		}
		#endregion
		#region Custom cell provider methods
		
		public void setCustomGridCellProvider( ICustomGridCellProvider customGridCellProvider )
		{
			this.customGridCellProvider = customGridCellProvider;
			
			adjustScrollbars();
		}
		
		#endregion
		
		#region Update methods
		/// <summary>
		/// Starts a batched update only if the matrix grants it. While updating, scrollbars are
		/// suspended and Listener.sizeChanged skips adjustScrollbars.
		/// </summary>
		public bool startUpdate()
		{
			updating = matrix.startUpdate();
			if( updating )
				suspendScrollbars();

			return updating;
		}

		public void endUpdate()
		{
			// Calls matrix.endUpdate and resumeScrollbars even when startUpdate returned false.
			updating = false;
			matrix.endUpdate();
			resumeScrollbars();
		}
		#endregion

		#region Column clearing/setting methods
		/// <summary>
		/// Writes an empty value of the column's own type into every row of the column, inside one
		/// batched update. An out-of-range column, or a refused update, does nothing.
		/// </summary>
		public void clearColumn( int colNo )
		{
			if( colNo < getMatrixWidth() && startUpdate() )
			{
				int height = getMatrixHeight();
				GaltaVan.Util.IGridCell data = null;
				for( int i = 0; i < height; i++ )
				{
					// A null result means the cell cannot be edited, and that row is skipped.
					GaltaVan.Util.IGridCell elem = matrix.startEdit( colNo, i );
					if( elem != null )
					{
						if( data == null )
							data = new GaltaVan.Util.SimpleGridCell(elem.getType(),null);
						matrix.endEdit( data );
					}
				}
				endUpdate();
			}
		}

		/// <summary>
		/// Writes data[i] to row startRow + i of the column, as cells of colType, within one
		/// batched update. Cells for which startEdit returns null are left unchanged.
		/// </summary>
		public void setColumnData( int colNo,
			int startRow, GaltaVan.Util.CellType colType,
			object[] data )
		{
			if( colNo < getMatrixWidth() && startUpdate() )
			{
				for( int i = 0;
					i < data.Length;
					i++ )
				{
					GaltaVan.Util.IGridCell elem = matrix.startEdit( colNo, startRow+i );
					if( elem != null )
					{
						GaltaVan.Util.SimpleGridCell d = new GaltaVan.Util.SimpleGridCell(
							colType, data[i] );
						matrix.endEdit( d );
					}

				}
				endUpdate();
			}
		}
		#endregion

		#region Edit methods
		/// <summary>
		/// True between a successful startUpdate and endUpdate.
		/// </summary>
		private bool updating = false;
		/// <summary>
		/// Returns the last fully visible row. Row heights are added from TopRow below the column
		/// header until the total reaches the client height. With a 32-pixel header, 20-pixel rows
		/// and height 100, the totals are 52, 72, 92, 112, so the result is TopRow + 2. The result
		/// is never below TopRow.
		/// </summary>
		public int getBottomRow()
		{
			int matrixHeight = getMatrixHeight();
			Size size = ClientSize;
			int sum = m_ColHeaderHeight;
			for( int i = m_TopRow;
				i < matrixHeight || ExpandVertically;
				i++ )
			{
				sum += rowHeightAt( i );
				if( sum >= size.Height )
					return Math.Max( i-1, m_TopRow );
			}
			return matrixHeight-1;
		}

		/// <summary>
		/// Column counterpart of getBottomRow. Here a column ending exactly at the client edge
		/// counts as visible: a 40-pixel header, 70-pixel columns and width 180 give LeftCol + 1.
		/// </summary>
		public int getRightCol()
		{
			int matrixWidth = getMatrixWidth();
			Size size = ClientSize;
			int sum = m_RowHeaderWidth;
			for( int i = m_LeftCol;
				i < matrixWidth || ExpandHorizontally;
				i++ )
			{
				sum += columnWidthAt( i );
				if( sum > size.Width )
					return Math.Max( i-1, m_LeftCol );
			}
			return matrixWidth-1;
		}

		/// <summary>
		/// Scrolls so that the given row becomes the bottom row, by walking upwards while earlier
		/// rows still fit. With a 100-pixel client, a 32-pixel header and 20-pixel rows, row 10
		/// gives TopRow 8, which shows rows 8–10 in 92 pixels.
		/// </summary>
		public void setBottomRow( int row )
		{
			Size size = ClientSize;
			if( !ExpandVertically )
			{
				int h = getMatrixHeight();
				row = Math.Min( row, h-1 );
			}
			int sum = m_ColHeaderHeight + rowHeightAt( row );
			while( row > 0 && sum < size.Height )
			{
				sum += rowHeightAt( row-1 );
				if( sum < size.Height )
					row -= 1;
			}
			TopRow = row;
		}

		/// <summary>
		/// Column counterpart of setBottomRow. It picks the smallest LeftCol for which the columns
		/// up to col still fit the client width.
		/// </summary>
		public void setRightCol( int col )
		{
			Size size = ClientSize;
			if( !ExpandHorizontally )
			{
				int w = getMatrixWidth();
				col = Math.Min( col, w-1 );
			}
			int sum = m_RowHeaderWidth + columnWidthAt(col);
			while( col > 0 && sum < size.Width )
			{
				sum += columnWidthAt( col - 1 );
				if( sum < size.Width )
					col -= 1;
			}
			LeftCol = col;
		}
		#endregion

		#region Selection methods
		/// <summary>
		/// Cell position whose axes each carry a validity flag. default(CellReference) has both
		/// flags false and means "no cell", and reading X or Y of such a value throws.
		/// </summary>
		public struct CellReference
		{
			public CellReference( int x, int y )
			{
				this.x = x;
				this.y = y;
				xValid = true;
				yValid = true;
			}
			int x, y;
			bool xValid, yValid;
			public int X
			{
				get
				{
					if( xValid )
						return x;
					else
						throw new InvalidOperationException( "CellReference is not valid" );
				}
				set
				{
					x = value;
					xValid = true;
				}
			}
			public int Y
			{
				get
				{
					if( yValid )
						return y;
					else
						throw new InvalidOperationException( "CellReference is not valid" );
				}
				set
				{
					y = value;
					yValid = true;
				}
			}

			public bool Valid
			{
				get { return xValid && yValid; }
			}
		}

		/// <summary>
		/// Starts as the default value, so nothing is selected.
		/// </summary>
		private CellReference selectedCell = new CellReference();

		public CellReference getSelectedCellPosition()
		{
			// Returns a copy, because CellReference is a struct.
			return selectedCell;
		}
		#endregion
		#region Overriden scrollbar behavior methods
		/// <summary>
		/// Page size covers only whole cells: the width of the columns from LeftCol that fit
		/// completely in the client width minus the row header. With 300 pixels, a 40-pixel header
		/// and 70-pixel columns, that is 210. Rows follow the same rule.
		/// </summary>
		protected override Size getPageSize( Rectangle clientRect )
		{
			int width = 0;
			int height = 0;
			Size clientSize = new Size( clientRect.Width, clientRect.Height );
			clientSize.Width -= m_RowHeaderWidth;
			clientSize.Height -= m_ColHeaderHeight;

			int delta;
			for( int col = m_LeftCol; (delta = columnWidthAt( col )) + width <= clientSize.Width; col += 1 )
				width += delta;
			
			int hd;
			for( int row = m_TopRow; (hd = rowHeightAt( row )) + height <= clientSize.Height; row += 1 )
				height += hd;
			
			clientSize.Width = width;
			clientSize.Height = height;
			return clientSize;
		}

		/// <summary>
		/// Size of the scrollable contents in pixels. It is the sum of every column width and row
		/// height, cached while shown, plus extra columns or rows beyond the data when the grid
		/// expands.
		/// </summary>
		protected override Size getContentsSize( Rectangle clientRect )
		{
			if( matrix == null )
				return base.getContentsSize (clientRect);

			GaltaVan.Util.Event.SingleThreadListener.pollThreadEvents();

			if( !hasMatrixScreenSize )
			{
				Size size = getMatrixSize();
				int width = 0;
				int height = 0;
				int w = size.Width;
				int h = size.Height;
				int i;
				
				for( i = 0; i < w; i += 1)
					width += columnWidthAt( i );
				
				for( i = 0; i < h; i += 1)
					height += rowHeightAt( i );
				
				matrixScreenSize = new Size( width, height );
				if( shown )
					hasMatrixScreenSize = true;
			}

			int vExtra = 0;
			int hExtra = 0;
			if( ExpandHorizontally )
			{
				int mw = getMatrixWidth();
				// Extra columns run up to one past the larger of the matrix width and the right
				// column (plus one when LeftCol is 0). With 5 columns, LeftCol 0 and right column
				// 3, this adds column 5; with LeftCol 4 and right column 8 it adds columns 5–8.
				int lastCol = Math.Max( mw, getRightCol() + (m_LeftCol != 0 ? 0 : 1) ) + 1;
				for( int col = mw; col < lastCol; col++ )
					hExtra += columnWidthAt( col );
			}
			if( ExpandVertically )
			{
				int mh = getMatrixHeight();
				int lastRow = Math.Max( mh, getBottomRow() + (m_TopRow != 0 ? 0 : 1) ) + 1;
				for( int row = mh; row < lastRow; row++ )
					vExtra += rowHeightAt( row );
			}

			return new Size( matrixScreenSize.Width + hExtra, matrixScreenSize.Height + vExtra );
		}
		#endregion

		/// <summary>
		/// Pixel rectangle of a cell in client coordinates. inner shrinks it by half of each border
		/// width, for the editor and the selection frame. Outer grows it by the rest, for
		/// invalidation.
		/// </summary>
		protected Rectangle getCellRect( int column, int row, bool inner )
		{
			int sum = m_ColHeaderHeight;
			int total = m_RowHeaderWidth;

			int rowStart = 0;
			int colStart = 0;

			// A cell above or left of the first visible cell is measured from cell 0 and shifted
			// by the display origin, which gives negative coordinates. This switch applies to both
			// axes together.
			if( row < m_TopRow || column < m_LeftCol )
			{
				Point org = getDisplayOrigin();
				sum -= org.Y;
				total -= org.X;
			}
			else
			{
				rowStart = m_TopRow;
				colStart = m_LeftCol;
			}

			for( int i = rowStart; i < row; i++ )
				sum += rowHeightAt( i );

			for( int i = colStart; i < column; i++ )
				total += columnWidthAt( i );

			// Create rectangle
			int right = total + columnWidthAt( column );
			int bottom = sum + rowHeightAt( row );

			ICellFormat format = gridFormatProvider != null ? gridFormatProvider.cellFormatAt( column, row ) : null;

			if( format != null )
			{
				// Sides without a border count as 1 pixel wide.
				int left = 1;
				int top = 1;
				int rt = 1;
				int bm = 1;
				Pen brdr = format.getBorder( BorderSide.LEFT );
				if( brdr != null )
					left = (int)brdr.Width;
				brdr = format.getBorder( BorderSide.TOP );
				if( brdr != null )
					top = (int)brdr.Width;
				brdr = format.getBorder( BorderSide.RIGHT );
				if( brdr != null )
					rt = (int)brdr.Width;
				brdr = format.getBorder( BorderSide.BOTTOM );
				if( brdr != null )
					bm = (int)brdr.Width;

				// Inner rounds the left and top halves down and the right and bottom halves up;
				// outer does the opposite. A 3-pixel left border moves the left edge by +1 for
				// inner and by -2 for outer.
				if( inner )
				{
					total += left / 2;
					sum += top / 2;
					right -= (rt + 1) / 2;
					bottom -= (bm + 1) / 2;
				}
				else
				{
					total -= (left + 1) / 2;
					sum -= (top + 1) / 2;
					right += rt / 2;
					bottom += bm / 2;
				}
			}

			return new Rectangle( total, sum, right-total, bottom-sum );
		}

		/// <summary>
		/// Gives the number editor the height of one line of the cell's font, centred in the cell
		/// and indented by getHorzSpacing. A 20-pixel cell with a 13-pixel font puts it 3 pixels
		/// down with a 1-pixel indent.
		/// </summary>
		private void UpdateFormattedEdit( FormattedEdit formattedEdit, ICellFormat format, Rectangle rect )
		{
			using( Graphics g = CreateGraphics() )
			{
				Font f = format.getFont();
				if( f == null )
					f = Font;
				int height = GetFontHeight( g, f );
				int offset = getHorzSpacing( height );

				formattedEdit.SetBounds( rect.X + offset,
					rect.Y + ((rect.Height-height)/2), rect.Width-offset, height );
				formattedEdit.Visible = true;
				formattedEdit.Select();
			}
		}

		/// <summary>
		/// Places and shows the editor for the open cell's type over the inner cell rectangle, then
		/// focuses it. It does nothing when no edit is open.
		/// </summary>
		protected void updateEdit()
		{
			if( editCell == null )
				return;

			int col = selectedCell.X;
			int row = selectedCell.Y;

			Rectangle rect = getCellRect( col, row, true );
			// Uses the edit format, the same one OnPaint uses for the cell being edited.
			ICellFormat format = gridFormatProvider.cellEditFormatAt( col, row );
			
			switch( editCell.getType() )
			{
				case GaltaVan.Util.CellType.CELL_TIME:
					if( UsingRelativeTime )
					{
						UpdateFormattedEdit( doubleEdit, format, rect );
					}
					else
					{
						dateEdit.Bounds = rect;
						dateEdit.Visible = true;
						dateEdit.Select();
					}
					break;
				case GaltaVan.Util.CellType.CELL_FLOAT:
					UpdateFormattedEdit( doubleEdit, format, rect );
					break;
				case GaltaVan.Util.CellType.CELL_BOOL:
					boolEdit.SetBounds( rect.X, rect.Y, rect.Width, rect.Height );
					boolEdit.Visible = true;
					boolEdit.Select();
					break;
				case GaltaVan.Util.CellType.CELL_STRING:
					stringEdit.SetBounds( rect.X, rect.Y, rect.Width, rect.Height );
					stringEdit.Visible = true;
					stringEdit.Select();
					break;
				case GaltaVan.Util.CellType.CELL_CUSTOM:
					customCellEditor.Parent = this;
					customCellEditor.Bounds = rect;
					customCellEditor.Visible = true;
					customCellEditor.Focus();
					break;
			}
		}

		/// <summary>
		/// Replays the WM_CHAR recorded by PreProcessMessage into the editor's window, so the key
		/// that started the edit becomes the first character typed.
		/// </summary>
		private void SendLastCharMsg( FormattedEdit edit )
		{
			User.SendMessage( edit.getEditHandle(), WM_CHAR, lastCharWParam, lastCharLParam );
		}

		/// <summary>
		/// Opens an editor on the selected cell. It ends any current edit first, loads the cell
		/// value into the editor for its type, shows the editor, then applies per-type start
		/// behaviour. It returns false when nothing is selected or the matrix refuses the edit, and
		/// true otherwise; ke is non-null only when a typed key started the edit.
		/// </summary>
		protected bool startEdit( KeyPressEventArgs ke )
		{
			if( editCell != null )
				endEdit();

			if( !selectedCell.Valid )
				return false;

			int col = selectedCell.X;
			int row = selectedCell.Y;

			// The matrix returns null for cells that cannot be edited.
			editCell = matrix.startEdit( col, row );
			if( editCell == null )
				return false;

			// Following the bottom row or right column is turned off, so rows or columns added
			// during the edit do not scroll the cell away.
			m_FollowBottomRow = false;
			m_FollowRightColumn = false;

			ICellFormat format = gridFormatProvider.cellEditFormatAt( col, row );

			switch( editCell.getType() )
			{
				case GaltaVan.Util.CellType.CELL_TIME:
					GaltaVan.Util.CDouble val = (GaltaVan.Util.CDouble)editCell.getData();
					
					if( UsingRelativeTime )
					{
						doubleEdit.ParseRelativeTime = true;
						doubleEdit.ParsePrefix = false;
						doubleEdit.UsePrefix = false;
						doubleEdit.DefaultPrefix = null;
						
						if( val != null )
						{
							doubleEdit.Format = format.getFormatStr();
							// The editor shows the offset from the origin; updateMatrixCell adds
							// the origin back on commit.
							doubleEdit.Value = val.doubleValue() - (double) RelativeTimeOrigin;
						}
						else
							doubleEdit.Undefined = true;
					}
					else
					{
						if( val != null )
						{
							// The date picker's check box appears only for undefined values, so
							// the user can mark a value as present.
							dateEdit.ShowCheckBox = false;
							dateEdit.setDoubleValue( val.doubleValue() );
						}
						else
						{
							dateEdit.ShowCheckBox = true;
							dateEdit.setUndefined( true );
						}
						dateEdit.Precision = format.getTimeFormat().precision;
						dateEdit.MaxTimeBase = format.getTimeFormat().maxTimeBase;
					}
					break;
				case GaltaVan.Util.CellType.CELL_FLOAT:
					doubleEdit.ParseRelativeTime = false;
					doubleEdit.ParsePrefix = true;
					doubleEdit.UsePrefix = true;
					doubleEdit.Format = format.getFormatStr();

					// A valid default prefix is passed as text to the editor; otherwise the editor
					// has none.
					GaltaVan.Util.Prefix prefix = format.getDefaultPrefix();
					if( prefix.Valid )
						doubleEdit.DefaultPrefix =
							GaltaVan.Util.Prefix.GetStr( prefix );
					else
						doubleEdit.DefaultPrefix = null;

					if( editCell.getData() != null )
						doubleEdit.Value = ((GaltaVan.Util.CDouble)editCell.getData()).doubleValue();
					else
						doubleEdit.Undefined = true;
					break;
				case GaltaVan.Util.CellType.CELL_BOOL:
					GaltaVan.Util.CBoolean check = (GaltaVan.Util.CBoolean)editCell.getData();
					if( check != null )
						boolEdit.CheckState = check.booleanValue() ? CheckState.Checked : CheckState.Unchecked;
					else
						boolEdit.CheckState = CheckState.Indeterminate;
					break;
				case GaltaVan.Util.CellType.CELL_STRING:
					string str = (string)editCell.getData();
					if( str != null )
						stringEdit.Text = str;
					else
						stringEdit.Text = "";
					break;
				case GaltaVan.Util.CellType.CELL_CUSTOM:
					if( customGridCellProvider != null )
						customCellEditor = customGridCellProvider.GetCellEditor( editCell );
					
					if( customCellEditor == null )
					{
						// Custom cells need an editor from the ICustomGridCellProvider, and throw
						// if none is supplied.
						throw new InvalidOperationException("Cannot edit custom cells without a custom cell editor, provided by ICustomGridCellProvider");
					}
					
					customCellEditor.Visible = false;
					// These handlers are removed again in updateMatrixCell before the custom
					// editor is disposed.
					customCellEditor.LostFocus += lostFocusHandler;
					customCellEditor.KeyPress += keyPressHandler;
					break;
			}

			// Cleared after the values are loaded, because loading them fires the change handlers
			// that set this flag.
			editModified = false;

			// Repaints the cell so OnPaint draws it with the edit format.
			Rectangle rect = getCellRect( col, row, false);
			Invalidate( rect );
			
			System.Console.WriteLine( "Updating edit" );
			updateEdit();
			System.Console.WriteLine( "Will throw null" );

			switch( editCell.getType() )
			{
				case GaltaVan.Util.CellType.CELL_FLOAT:
					string text = doubleEdit.Text;
					int len = text.Length;
					// Selects all text except a trailing prefix character, so typing replaces the
					// number but keeps its prefix. Assuming 'k' is a recognised prefix character,
					// "12.5k" gives a selection of length 4.
					if( len > 0 && GaltaVan.Util.Prefix.FromChar(text[len-1]) != GaltaVan.Util.Prefix.ERROR )
						len -= 1;

					doubleEdit.SelectionStart = 0;
					doubleEdit.SelectionLength = len;

					if( ke != null )
						SendLastCharMsg( doubleEdit );
					break;
				case GaltaVan.Util.CellType.CELL_TIME:
					if(!UsingRelativeTime)
						break;
					
					doubleEdit.SelectionStart = 0;
					doubleEdit.SelectionLength = doubleEdit.Text.Length;
					
					if( ke != null )
						SendLastCharMsg( doubleEdit );
					
					break;
				case GaltaVan.Util.CellType.CELL_BOOL:
					// A click or key that starts a boolean edit flips the value at once and counts
					// as a change. An indeterminate value is left as it is.
					switch( boolEdit.CheckState )
					{
						case CheckState.Checked:
							boolEdit.CheckState = CheckState.Unchecked;
							break;
						case CheckState.Unchecked:
							boolEdit.CheckState = CheckState.Checked;
							break;
					}
					editModified = true;
					break;
				default:
					break;
			}

			return true;
		}

		/// <summary>
		/// Reports whether the editor for the open cell's type has focus. String cells and unlisted
		/// types report false.
		/// </summary>
		bool editHasFocus()
		{
			if( editCell == null )
				return false;

			switch( editCell.getType() )
			{
				case GaltaVan.Util.CellType.CELL_FLOAT:
					return doubleEdit.Focused;
				case GaltaVan.Util.CellType.CELL_TIME:
					if( !UsingRelativeTime )
						return dateEdit.Focused;
					else
						return doubleEdit.Focused;
				case GaltaVan.Util.CellType.CELL_BOOL:
					return boolEdit.Focused;
				case GaltaVan.Util.CellType.CELL_CUSTOM:
					return customCellEditor.Focused;
				default:
					return false;
			}
		}

		/// <summary>
		/// Commits the open edit: it hides the editor and sends matrix.endEdit a new cell built
		/// from the editor value when editModified is set. Otherwise it sends null, except for
		/// strings, which pass back the original cell. It then repaints the cell.
		/// </summary>
		private void updateMatrixCell()
		{
			if( editCell != null )
			{
				GaltaVan.Util.IGridCell data = null;
				GaltaVan.Util.CellType type = editCell.getType();
				switch( type )
				{
					case GaltaVan.Util.CellType.CELL_TIME:
						if( !UsingRelativeTime )
						{
							dateEdit.Visible = false;

							if( editModified )
							{
								// An undefined date becomes a cell with the type and no value.
								if( dateEdit.getUndefined() )
									data = new GaltaVan.Util.SimpleGridCell(type);
								else
									data = new GaltaVan.Util.SimpleGridCell(type, new GaltaVan.Util.CDouble(dateEdit.getDoubleValue()) );
							}
						}
						else
						{
							doubleEdit.Visible = false;
							
							if( editModified )
							{
								if( doubleEdit.Undefined )
									data = new GaltaVan.Util.SimpleGridCell(type);
								else
									data = new GaltaVan.Util.SimpleGridCell(type, new GaltaVan.Util.CDouble(doubleEdit.Value + (double) RelativeTimeOrigin) );
							}
						}
						break;
					case GaltaVan.Util.CellType.CELL_FLOAT:
						doubleEdit.Visible = false;
						
						if( editModified )
						{
							if( doubleEdit.Undefined )
								data = new GaltaVan.Util.SimpleGridCell(type);
							else
								data = new GaltaVan.Util.SimpleGridCell(type, new GaltaVan.Util.CDouble(doubleEdit.Value));
						}
						break;
					case GaltaVan.Util.CellType.CELL_BOOL:
						boolEdit.Visible = false;
						if( editModified )
						{
							// An indeterminate check box is stored as a null value.
							if( boolEdit.CheckState == CheckState.Indeterminate )
								data = new GaltaVan.Util.SimpleGridCell(type,null);
							else
								data = new GaltaVan.Util.SimpleGridCell(type,new GaltaVan.Util.CBoolean(boolEdit.Checked));
						}
						break;
					case GaltaVan.Util.CellType.CELL_STRING:
						stringEdit.Visible = false;
						if( editModified )
						{
							string text = stringEdit.Text;
							data = new GaltaVan.Util.SimpleGridCell(type,text);
						}
						else
						{
							data = editCell;
						}
						break;
					case GaltaVan.Util.CellType.CELL_CUSTOM:
						customCellEditor.Visible = false;
						// The custom editor is unhooked and disposed after its data is read; the
						// next custom edit asks the provider for a new editor.
						customCellEditor.LostFocus -= lostFocusHandler;
						customCellEditor.KeyPress -= keyPressHandler;
						if( customCellEditor.Modified )
						{
							data = customCellEditor.CellData;
						}
						customCellEditor.Dispose();
						customCellEditor = null;
						break;
				}
				// editCell is cleared before the matrix is told, so any later check sees no open
				// edit.
				editCell = null;
				matrix.endEdit( data );

				Invalidate( getCellRect( selectedCell.X, selectedCell.Y, false ) );
			}
		}

		/// <summary>
		/// Ends editing indirectly. Focusing the grid takes focus from the editor, and the editor's
		/// LostFocus handler calls updateMatrixCell.
		/// </summary>
		protected void endEdit()
		{
			Select();
		}

		/// <summary>
		/// The rectangle is grown by one pixel on each side, because drawSelection inverts one
		/// pixel outside the cell's outer rectangle.
		/// </summary>
		private void invalidateSelection()
		{
			if( selectedCell.Valid )
			{
				Rectangle rect = getCellRect( selectedCell.X, selectedCell.Y, false );
				rect.X -= 1;
				rect.Width += 2;
				rect.Y -= 1;
				rect.Height += 2;
				Invalidate( rect );
			}
		}

		/// <summary>
		/// Scrolls the least needed so the selected cell is visible, separately for rows and
		/// columns.
		/// </summary>
		protected void showSelectedCell()
		{
			if( !selectedCell.Valid )
				return;
			
			if( TopRow > selectedCell.Y )
				TopRow = selectedCell.Y;
			else if( getBottomRow() < selectedCell.Y )
				setBottomRow( selectedCell.Y );

			if( LeftCol > selectedCell.X )
				LeftCol = selectedCell.X;
			else if( getRightCol() < selectedCell.X )
				setRightCol( selectedCell.X );
		}

		/// <summary>
		/// Moves the selection one cell per step. At an edge, allowWrap continues in the next row
		/// or column, and wrapping past the last cell returns to the first. An expanding axis moves
		/// past its edge instead of wrapping.
		/// </summary>
		protected void moveSelection( int nCols, int nRows, bool allowWrap )
		{
			// Commits any open edit before the selection moves.
			endEdit();

			if( !selectedCell.Valid )
				return;

			invalidateSelection();

			Size matrixSize = getMatrixSize();
			if( nCols >= 0 )
			{
				for( int i = 0; i < nCols; i++ )
				{
					// Example on a 3×3 matrix with wrapping: right from (2,1) gives (0,2), and
					// right from (2,2) gives (0,0). Without wrapping, (2,1) stays where it is.
					if( selectedCell.X < matrixSize.Width-1|| allowWrap || ExpandHorizontally )
					{
						selectedCell.X += 1;

						if( selectedCell.X >= matrixSize.Width &&
							!ExpandHorizontally )
						{
							selectedCell.X = 0;
							selectedCell.Y += 1;
							if( selectedCell.Y >= matrixSize.Height &&
								!ExpandVertically )
							{
								selectedCell.Y = 0;
							}
						}
					}
				}
			}
			else
			{
				for( int i = 0; i < -nCols; i++ )
				{
					// Left or up from the first cell with wrapping, and without expansion, goes to
					// the last column of the previous row; from (0,0) it goes to the bottom-right
					// cell.
					if( selectedCell.X > 0 )
						selectedCell.X -= 1;
					else if( !ExpandHorizontally )
					{
						if( allowWrap )
						{
							if( selectedCell.Y > 0 || !ExpandVertically )
							{
								selectedCell.X = matrixSize.Width-1;

								if( selectedCell.Y > 0 )
									selectedCell.Y -= 1;
								else
									selectedCell.Y = matrixSize.Height-1;
							}
						}
					}
				}
			}

			if( nRows >= 0 )
			{
				for( int i = 0; i < nRows; i++ )
				{
					if( selectedCell.Y < matrixSize.Height - 1 || allowWrap || ExpandVertically )
					{
						selectedCell.Y += 1;

						if( selectedCell.Y >= matrixSize.Height &&
							!ExpandVertically )
						{
							selectedCell.Y = 0;
							selectedCell.X += 1;
							if( selectedCell.X >= matrixSize.Width &&
								!ExpandHorizontally )
							{
								selectedCell.X = 0;
							}
						}
					}
				}
			}
			else
			{
				for( int i = 0; i < -nRows; i++ )
				{
					if( selectedCell.Y > 0 )
						selectedCell.Y -= 1;
					else if( !ExpandVertically )
					{
						if( allowWrap )
						{
							selectedCell.Y = matrixSize.Height-1;
							if( selectedCell.X > 0 )
								selectedCell.X -= 1;
							else if( !ExpandHorizontally )
								selectedCell.X = matrixSize.Width-1;
						}
					}
				}
			}

			invalidateSelection();
			// In one-click mode a cell that refuses editing is skipped. A single-step move repeats
			// in the same direction while a further move is possible, and otherwise the selection
			// is cleared. Larger moves are not retried.
			if( oneClickEdit )
			{
				if( !startEdit( null ) )
				{
					bool movePossible = false;

					if( nCols == 1 && nRows == 0 )
					{
						if( selectedCell.X < matrixSize.Width-1 )
							movePossible = true;
						else if( allowWrap &&
							selectedCell.X == matrixSize.Width-1 &&
							selectedCell.Y < matrixSize.Height-1 )
							movePossible = true;
					}
					else if( nCols == -1 && nRows == 0 )
					{
						if( selectedCell.X > 0 )
							movePossible = true;
						else if( allowWrap && selectedCell.Y > 0 )
							movePossible = true;
					}
					else if( nCols == 0 && nRows == 1 )
					{
						if( selectedCell.Y < matrixSize.Height-1 )
							movePossible = true;
						else if( allowWrap && selectedCell.X < matrixSize.Width-1 )
							movePossible = true;
					}
					else if( nCols == 0 && nRows == -1 )
					{
						if( selectedCell.Y > 0 )
							movePossible = true;
					}
					
					if( movePossible )
					{
						moveSelection( nCols, nRows, allowWrap );
					}
					else
					{
						setSelectedCell( new CellReference() );
					}
				}
				else
				{
					showSelectedCell();
				}
			}
			else
			{
				showSelectedCell();
			}
		}

		/// <summary>
		/// Commits any edit and repaints the old selection before replacing it, then repaints the
		/// new one.
		/// </summary>
		protected void setSelectedCell( CellReference pos )
		{
			if( selectedCell.Valid )
			{
				endEdit();
				invalidateSelection();
			}

			selectedCell = pos;
			invalidateSelection();
		}

		/// <summary>
		/// Horizontal scrolling moves only the area right of the row header column, so the row
		/// headers stay fixed.
		/// </summary>
		protected override Rectangle getHorizontalScrollRect( Rectangle clientRect )
		{
			int width = columnWidthAt( -1 );
			return new Rectangle( width, 0, clientRect.Width - width, clientRect.Height );
		}

		#region Component Designer generated code
		private Container components = null;

		private void InitializeComponent()
		{
		}
		#endregion

		protected override void OnHandleCreated( EventArgs e )
		{
			base.OnHandleCreated( e );
			
			// Workaround for not being able trim
			// grid before the handle is created
			if( m_pendingTrim )
				trim();
		}

		/// <summary>
		/// Vertical scrolling moves only the area below the column header row.
		/// </summary>
		protected override Rectangle getVerticalScrollRect( Rectangle clientRect )
		{
			int height = rowHeightAt( -1 );
			return new Rectangle( 0, height, clientRect.Width, clientRect.Height - height );
		}

		private Graphics currGraphics;
		private Font currFont;
		private int currFontHeight;

		/// <summary>
		/// Caches the last font height, keyed by the Graphics and Font references. A different
		/// object, even an equal one, triggers a new measurement.
		/// </summary>
		protected int GetFontHeight( Graphics g, Font f )
		{
			if( g != currGraphics || f != currFont )
			{
				currFontHeight = (int) f.GetHeight( g );
				currFont = f;
				currGraphics = g;
			}

			return currFontHeight;
		}

		/// <summary>
		/// Maps a client point to a cell, walking column widths from LeftCol and row heights from
		/// TopRow. The corner gives an invalid reference. Header hits give -1 on that axis when
		/// includeHeaders is true, and an invalid reference otherwise.
		/// </summary>
		protected CellReference cellAt( int x, int y, bool includeHeaders )
		{
			Rectangle clientRect = ClientRectangle;
			if( x < m_RowHeaderWidth && y < m_ColHeaderHeight )
				return new CellReference();

			if( x < m_RowHeaderWidth || y < m_ColHeaderHeight )
			{
				if( !includeHeaders )
					return new CellReference();
			}

			int right = m_RowHeaderWidth;
			int bottom = m_ColHeaderHeight;

			int col = m_LeftCol;
			int row = m_TopRow;

			// With a 40-pixel header and 70-pixel columns, x = 150 lands in LeftCol + 1. A point
			// exactly on a boundary, x = 110, belongs to the left column.
			while( right < x )
			{
				right += columnWidthAt( col );
				if( right < x )
					col += 1;
			}

			while( bottom < y )
			{
				bottom += rowHeightAt( row );
				if( bottom < y )
					row += 1;
			}

			if( x < m_RowHeaderWidth )
				col = -1;

			if( y < m_ColHeaderHeight )
				row = -1;

			return new CellReference( col, row );
		}

		#region Scroll event handler delegates
		/// <summary>
		/// Performs line and page scroll steps. It updates m_TopRow/m_LeftCol directly, since the
		/// base scroll applies the returned pixel delta itself, so going through the properties
		/// would scroll twice. The finally block raises TopLeftChanged only when the index changed.
		/// </summary>
		protected override int deltaScroll( int scrollDirection, int scrollCode, int defaultDelta )
		{
			bool top = false;
			try
			{
				Size size = getMatrixSize();
				if( scrollDirection == DIRECTION_VERTICAL )
				{
					switch( scrollCode )
					{
						case SCROLL_DOWN:
						{
							int bottomRow = getBottomRow();
							// A forward line scroll is refused when the last row is already fully
							// visible, unless the grid expands.
							if( bottomRow >= size.Height-1 && !ExpandVertically )
								return 0;

							m_TopRow += 1;
							top = true;
							return rowHeightAt(m_TopRow-1);
						}
						case SCROLL_UP:
							if( m_TopRow <= 0 )
								return 0;
							m_TopRow -= 1;
							top = true;
							return -rowHeightAt(m_TopRow);
						case PAGE_DOWN:
						{
							// Page forward makes the row after the last fully visible one the new
							// top. It returns the summed heights of the rows passed, and returns 0
							// once that row would be at or past the last row.
							int bottomRow = getBottomRow() + 1;
							if( bottomRow >= size.Height-1 )
								return 0;
							int sum = 0;
							for( int i = m_TopRow; i < bottomRow; i++ )
								sum += rowHeightAt(i);
							m_TopRow = bottomRow;
							top = true;
							return sum;
						}
						case PAGE_UP:
						{
							// Page back moves the top up by as many rows as fit strictly inside
							// the grid height. A 68-pixel grid with 20-pixel rows moves 3 rows up
							// and returns -60.
							int oldTop = TopRow;
							int sum = 0;
							int height = getGridHeight();
							int newTop;
							for( newTop = oldTop; newTop > 0; newTop-- )
							{
								int delta = rowHeightAt(newTop-1);
								if( sum + delta >= height )
									break;
								sum += delta;
							}
							m_TopRow = newTop;
							top = true;
							return -sum;
						}
						default:
							return 0;
					}
				}
				else
				{
					switch( scrollCode )
					{
						case SCROLL_DOWN:
						{
							int rightCol = getRightCol();
							if( rightCol >= size.Width-1 && !ExpandHorizontally )
								return 0;
							
							// Same rules as the vertical cases, applied to LeftCol, column widths
							// and the grid width.
							m_LeftCol += 1;
							top = true;
							return columnWidthAt(m_LeftCol-1);
						}
						case SCROLL_UP:
							if( m_LeftCol <= 0 )
								return 0;
							m_LeftCol -= 1;
							top = true;
							return -columnWidthAt(m_LeftCol);
						case PAGE_DOWN:
						{
							int rightCol = getRightCol() + 1;
							if( rightCol >= size.Width-1 )
								return 0;
							int sum = 0;
							for( int i = m_LeftCol; i < rightCol; i++ )
								sum += columnWidthAt(i);
							m_LeftCol = rightCol;
							top = true;
							return sum;
						}
						case PAGE_UP:
						{
							int oldLeft = LeftCol;
							int sum = 0;
							int width = getGridWidth();
							int newCol;
							for( newCol = oldLeft; newCol > 0; newCol-- )
							{
								int delta = columnWidthAt(newCol-1);
								if( sum + delta >= width )
									break;
								sum += delta;
							}
							m_LeftCol = newCol;
							top = true;
							return -sum;
						}
						default:
							return 0;
					}
				}
			}
			finally
			{
				if( top )
					OnTopLeftChanged( EventArgs.Empty );
			}
		}

		/// <summary>
		/// Turns a scrollbar position in pixels into a first row or column. It searches from the
		/// current index towards the position and returns the start pixel of the row or column
		/// found, so the view snaps to a boundary.
		/// </summary>
		protected override int absoluteScroll( int scrollDirection, int position )
		{
			bool top = false;
			try
			{
				Point origPoint = getDisplayOrigin();
				Size size = getMatrixSize();
				if( scrollDirection == DIRECTION_VERTICAL )
				{
					int height = origPoint.Y;
					int delta;
					int row;
					if( height <= position )
					{
						// Forward search: a row matches when its span start ≤ position < end. With
						// origin 0, 20-pixel rows and position 45, row 2 at [40, 60) matches, so
						// TopRow becomes 2 and 40 is returned.
						for( row = m_TopRow; row < size.Height || ExpandVertically; row++ )
						{
							delta = rowHeightAt(row);

							if( height <= position && height + delta > position )
							{
								m_TopRow = row;
								top = true;
								return height;
							}
							height += delta;
						}

						// Past the last row, the top becomes the row count and the summed height
						// is returned.
						m_TopRow = size.Height;
						top = true;
						return height;
					}
					else
					{
						// Backward search: a row matches when start < position ≤ end. From origin
						// 100 (TopRow 5) to position 45, row 2 is found and 40 is returned;
						// running off the start gives row 0 and pixel 0.
						for( row = m_TopRow-1; row >= 0; row-- )
						{
							delta = rowHeightAt(row);

							if( height-delta < position && height >= position )
							{
								m_TopRow = row;
								top = true;
								return height - delta;
							}
							height -= delta;
						}

						top = true;
						m_TopRow = 0;
						return 0;
					}
				}
				else
				{
					int width = origPoint.X;
					int delta;
					int col;
					if( width <= position )
					{
						for( col = m_LeftCol; col < size.Width || ExpandHorizontally; col++ )
						{
							delta = columnWidthAt(col);
							
							if( width <= position && width + delta > position )
							{
								m_LeftCol = col;
								top = true;
								return width;
							}
							width += delta;
						}

						m_LeftCol = size.Width;
						top = true;
						return width;
					}
					else
					{
						for( col = m_LeftCol-1; col >= 0; col-- )
						{
							delta = columnWidthAt(col);
							
							if( width-delta < position && width >= position )
							{
								m_LeftCol = col;
								top = true;
								return width - delta;
							}
							width -= delta;
						}

						top = true;
						m_LeftCol = 0;
						return 0;
					}
				}
			}
			finally
			{
				if( top )
					OnTopLeftChanged( EventArgs.Empty );
			}
		}
		#endregion
		/// <summary>
		/// Paints one cell: background, then the borders the format asks for, then the value as
		/// text or a check box inside the area left by the borders and the font-based indent.
		/// </summary>
		protected void drawCell( Graphics g, ICellFormat format, GaltaVan.Util.IGridCell elem, Rectangle rect )
		{
			int left = rect.X;
			int top = rect.Y;
			int right = rect.Right;
			int bottom = rect.Bottom;

			int left2 = left;
			int right2 = right;
			int top2 = top;
			int bottom2 = bottom;

			Brush back;
			// Without a format or element, the cell is filled with the dark system colour, inset
			// one pixel at left and top to leave room for the neighbouring grid lines.
			if (format == null || elem == null)
			{
				back = SystemBrushes.ControlDark;
				left += 1;
				top += 1;
			} else
				back = format.getPattern();

			Brush defBack;
			if ( back != null )
			{
				g.FillRectangle( back, left, top, right - left,
					  bottom - top );
				defBack = back;
			}
			else
			{
				// Without a pattern of its own, the cell gets the default pattern, inset one pixel
				// on every side.
				defBack = m_DefaultCellPattern;
				g.FillRectangle( defBack, left+1, top+1, right-left-2,
					bottom-top-2 );
			}

			if (format == null || elem == null)
				return;

			// Left and top borders sit on the first pixel column and row. Right and bottom borders
			// sit on the last ones, which OnPaint overlaps with the next cell.
			Pen brdr = format.getBorder( BorderSide.LEFT );
			if( brdr != null )
			{
				g.DrawLine( brdr, left, top,
					left, bottom );
				left2 += (int) (brdr.Width + MIN_BORDERWIDTH) / 2;
			}
			else
				left2 += 1;
			brdr = format.getBorder( BorderSide.TOP );
			if( brdr != null )
			{
				g.DrawLine( brdr, left, top,
					right, top );
				top2 += (int) (brdr.Width + MIN_BORDERWIDTH) / 2;
			}
			else
				top2 += 1;
			brdr = format.getBorder( BorderSide.RIGHT );
			// Right and bottom lines fall back to the default border pen only when the cell has no
			// pattern of its own, so default cells still get grid lines.
			if( brdr != null || (m_DefaultBrdr != null && back == null ) )
			{
				Pen defBrdr = brdr != null ? brdr : m_DefaultBrdr;
				g.DrawLine( defBrdr, right-1, top,
				  right-1, bottom );
				right2 -= (int) (defBrdr.Width + MIN_BORDERWIDTH) / 2;
			}
			else
				right2 -= 1;
			brdr = format.getBorder( BorderSide.BOTTOM );
			if( brdr != null || (m_DefaultBrdr != null && back == null ) )
			{
				Pen defBrdr = brdr != null ? brdr : m_DefaultBrdr;
				g.DrawLine( defBrdr, left, bottom-1,
					right, bottom-1 );
				bottom2 -= (int) (defBrdr.Width + MIN_BORDERWIDTH) / 2;
			}
			else
				bottom2 -= 1;

			if( elem != null )
			{
				Font font = format.getFont();
				if( font == null )
					font = Font;

				// The text area is further indented on both sides by one eighth of the font
				// height.
				int offset = getHorzSpacing( GetFontHeight( g, font ) );
				left2 += offset;
				right2 -= offset;

				Color clr = format.getTextColor();
				if( clr == Color.Transparent )
					clr = ForeColor;

				// A new text brush is made only when the colour differs from the last cell's
				// colour.
				if( clr != cachedTextColor )
				{
					cachedTextBrush = new SolidBrush( clr );
					cachedTextColor = clr;
				}

				Brush textBrush = cachedTextBrush;

				StringFormat strFormat = format.StringDrawFormat;
				switch( elem.getType() )
				{
					case GaltaVan.Util.CellType.CELL_FLOAT:
					{
						string formatStr = format.getFormatStr();

						GaltaVan.Util.CDouble val = (GaltaVan.Util.CDouble)elem.getData();
						if( val == null )
							break;
						string text = GaltaVan.Util.NumberConvert.DoubleToString( val.doubleValue(), formatStr );
						rect.Width -= 1;
						if( strFormat == null )
							strFormat = DefaultFloatStringDrawFormat;
						g.DrawString( text, font, textBrush, new Rectangle( left2, top2,
							right2 - left2, bottom2 - top2 ), strFormat );
						rect.Width += 1;
						break;
					}
					case GaltaVan.Util.CellType.CELL_BOOL:
					{
						GaltaVan.Util.CBoolean check = (GaltaVan.Util.CBoolean)elem.getData();
						ButtonState state = ButtonState.Normal;
						if( check != null )
							state |= check.booleanValue() ? ButtonState.Checked : 0;
						else
							state |= ButtonState.Inactive;
						// Centres a check box of checkSize, set in OnPaint, in the text area. A
						// null value is drawn as inactive.
						ControlPaint.DrawCheckBox( g, left2 + ((right2 - left2 - checkSize.Width)/2),
							top2 + ((bottom2 - top2 - checkSize.Height)/2),
							checkSize.Width, checkSize.Height, state );
						break;
					}
					case GaltaVan.Util.CellType.CELL_TIME:
					{
						GaltaVan.Util.CDouble val = (GaltaVan.Util.CDouble)elem.getData();
						if( val == null )
							break;
						
						if(UsingRelativeTime)
						{
							// Relative time is drawn as a number: the value minus the origin, in
							// the cell's format string.
							string text = GaltaVan.Util.NumberConvert.DoubleToString( val.doubleValue() - (double) RelativeTimeOrigin, format.getFormatStr() );
							rect.Width -= 1;
							if( strFormat == null )
								strFormat = DefaultRelativeTimeStringDrawFormat;						
							g.DrawString( text, font, textBrush, new Rectangle( left2, top2, right2-left2, bottom2-top2 ), strFormat );
							rect.Width += 1;
						}
						else
						{
							string text = GaltaVan.Util.TimeConvert.DoubleAbsTimeToString( val.doubleValue(), format.getTimeFormat() );
							if( strFormat == null )
								strFormat = DefaultAbsoluteTimeStringDrawFormat;							
							g.DrawString( text, font, textBrush, new Rectangle( left2, top2, right2 - left2, bottom2 - top2 ), strFormat );

						}
						
						break;
					}
					case GaltaVan.Util.CellType.CELL_STRING:
					{
						string val = (string)elem.getData();
						if( val == null )
							break;
						if( strFormat == null )
							strFormat = DefaultStringStringDrawFormat;
						g.DrawString( val, font, textBrush,  new Rectangle( left2, top2, right2 - left2, bottom2 - top2 ), strFormat );
						break;
					}
					default:
						break;
				}
			}
		}

		#region Overriden resize method
		protected override void OnResize(EventArgs e)
		{
			// With expansion, the number of extra columns and rows depends on how many fit on
			// screen, so the cached contents size is dropped.
			if( ExpandVertically || ExpandHorizontally )
				invalidateMatrixScreenSize();

			// Keeps the last row at the bottom of the view when FollowBottomRow is set and the
			// last row was visible at the last paint.
			if( m_FollowBottomRow && bottomRowVisible )
			{
				setBottomRow( getMatrixHeight()-1 );
			}

			base.OnResize (e);
		}
		#endregion

		/// <summary>
		/// Draws the selection frame by inverting the pixels between the outer rectangle grown by
		/// one pixel and the inner rectangle. While editing, the frame stops at the inner edge,
		/// where the editor begins; otherwise it reaches one pixel further in.
		/// </summary>
		protected void drawSelection( Graphics g )
		{
			if( selectedCell.Valid && !oneClickEdit )
			{
				Rectangle outerRect = getCellRect( selectedCell.X, selectedCell.Y, false );
				Rectangle innerRect = getCellRect( selectedCell.X, selectedCell.Y, true );

				IntPtr hdc = g.GetHdc();
				
				int left = outerRect.X - 1;
				int top = outerRect.Y - 1;
				int right = outerRect.Right + 1;
				int bottom = outerRect.Bottom + 1;

				int dwRop = DSTINVERT;

				int borderOffset = editCell != null ? 0 : 1;
				
				int innerLeft = innerRect.X + borderOffset;
				int innerTop = innerRect.Y + borderOffset;
				int innerRight = innerRect.Right - borderOffset;
				int innerBottom = innerRect.Bottom - borderOffset;

				// Four strips, for the top, left, right and bottom, so the inside of the cell is
				// not inverted.
				Gdi.PatBlt( hdc, left, top, right - left, innerTop - top,
					dwRop );
				Gdi.PatBlt( hdc, left, innerTop, innerLeft - left, 
					bottom - innerTop, dwRop );
				Gdi.PatBlt( hdc, innerRight, innerTop, right - innerRight, 
					bottom - innerTop, dwRop );
				Gdi.PatBlt( hdc, innerLeft, innerBottom, innerRight - innerLeft, 
					bottom - innerBottom, dwRop );
				
				g.ReleaseHdc( hdc );
			}
		}

		/// <summary>
		/// Painting used without a matrix or format provider, or in the designer. It draws
		/// default-sized header cells and grid lines over the default cell pattern up to the clip
		/// edges.
		/// </summary>
		private void paintEmpty( PaintEventArgs pe )
		{
			Rectangle rect = pe.ClipRectangle;
			int right = rect.Right;
			int bottom = pe.ClipRectangle.Bottom;
			
			Graphics g = pe.Graphics;
			
			Brush background = new SolidBrush( BackColor );
			
			Rectangle r = new Rectangle();
			r.X = m_RowHeaderWidth;
			r.Y = m_ColHeaderHeight;
			r.Width = right - r.X;
			r.Height = bottom - r.Y;
			
			g.FillRectangle( m_DefaultCellPattern, r );
			
			r.X = 0; r.Y = 0; r.Width = m_RowHeaderWidth; r.Height = m_ColHeaderHeight;
			g.FillRectangle( background, r );
			ControlPaint.DrawBorder3D( g, r, Border3DStyle.RaisedInner );
			
			r.X = m_RowHeaderWidth; r.Width = m_DefaultColWidth;
			while( r.X < right )
			{
				g.FillRectangle( background, r );
				ControlPaint.DrawBorder3D( g, r, Border3DStyle.RaisedInner );
				g.DrawLine( m_DefaultBrdr, r.Right, r.Bottom,
					r.Right, bottom );
				r.X += m_DefaultColWidth;
			}
			
			r.X = 0; r.Y = m_ColHeaderHeight; r.Width = m_RowHeaderWidth; r.Height = m_DefaultRowHeight;
			while( r.Y < bottom )
			{
				g.FillRectangle( background, r );
				ControlPaint.DrawBorder3D( g, r, Border3DStyle.RaisedInner );
				g.DrawLine( m_DefaultBrdr, r.Right, r.Bottom,
					right, r.Bottom );
				r.Y += m_DefaultRowHeight;
			}
		}

		#region Overriden paint method
		/// <summary>
		/// Paints the corner, the visible column and row headers, then every cell that meets the
		/// clip rectangle, then the selection frame. The matrix lock is held throughout. It also
		/// records gridRight, gridBottom and bottomRowVisible for later use.
		/// </summary>
		protected override void OnPaint( PaintEventArgs pe )
		{
			if( matrix != null && gridFormatProvider != null && !DesignMode )
			{
				DateTime currTime = DateTime.Now;
				Graphics g = pe.Graphics;
				checkSize = SystemInformation.MenuCheckSize;
				richText.setDefaultFont( Font );

				Size clientSize = ClientSize;

				Rectangle rect = new Rectangle();
				matrix.Lock();

				Size size = getMatrixSize();

				Rectangle clipRect = pe.ClipRectangle;
				int left = clipRect.X;
				int top = clipRect.Y;
				int right = clipRect.Right;
				int bottom = clipRect.Bottom;
				
				Brush backgroundBrush = new SolidBrush( BackColor );
				Brush foregroundBrush = new SolidBrush( ForeColor );

				Region clip = g.Clip;
				
				rect = new Rectangle(0,0,m_RowHeaderWidth,m_ColHeaderHeight);
				g.FillRectangle( backgroundBrush, rect );
				ControlPaint.DrawBorder3D( g, rect, Border3DStyle.RaisedInner );
				
				// Header sizes come from index -1, so a format provider can override the
				// ColHeaderHeight and RowHeaderWidth values.
				int rowHeaderWidth = columnWidthAt( -1 );
				int colHeaderHeight = rowHeightAt( -1 );
				
				if( top < colHeaderHeight )
				{
					rect.X = rowHeaderWidth;
					rect.Y = 0;
					rect.Height = colHeaderHeight;
					
					// Headers are walked from LeftCol until the clip's right edge. Columns left of
					// the clip are skipped but still advance the position.
					int i = m_LeftCol;
					while( rect.X < right )
					{
						rect.Width = columnWidthAt( i );
						if( rect.Right > left )
						{
							RichTextString str = RichTextString.FromRichString( matrix.ColHeaderAt( i ) );
							if( str.IsSourceRtf )
							{
								g.FillRectangle( backgroundBrush, rect);
								ControlPaint.DrawBorder3D( g, rect, Border3DStyle.RaisedInner );
								richText.clear();
								richText.setDefaultFont( Font );
								richText.BackColor = BackColor;
								richText.TextColor = ForeColor;
								richText.setText( str.Rtf, true );
								richText.draw( g, rect.X+2, rect.Y+2, rect.Width-4, rect.Width-4 );
							}
							else if( str.IsSourcePlainText )
							{
								g.FillRectangle( backgroundBrush, rect);
								ControlPaint.DrawBorder3D( g, rect, Border3DStyle.RaisedInner );
                                if (Enabled)
                                {
                                    g.DrawString(str.PlainText, Font, foregroundBrush,
                                        new Rectangle(
                                        rect.X, rect.Y + 2, rect.Width, rect.Height - 4),
                                        DefaultColumnHeaderFormat);
                                }
                                else
                                {
                                    ControlPaint.DrawStringDisabled(g, str.PlainText, Font, SystemColors.Control,
                                        new Rectangle(
                                        rect.X, rect.Y + 2, rect.Width, rect.Height - 4),
                                        DefaultColumnHeaderFormat);
                                }
							}
							else
								g.FillRectangle( SystemBrushes.ControlDark, rect );
						}
						rect.X += rect.Width;
						i++;
					}
				}
				
				// Row headers follow the same scheme downwards from TopRow within the clip.
				if( left < rowHeaderWidth )
				{
					rect.X = 0;
					rect.Y = colHeaderHeight;
					rect.Width = rowHeaderWidth;
					int i = m_TopRow;
					while( rect.Y < bottom )
					{
						rect.Height = rowHeightAt( i );
						if( rect.Bottom > top )
						{
							RichTextString str = 
								RichTextString.FromRichString(
								matrix.RowHeaderAt( i ) );
							if( str.IsSourceRtf )
							{
								g.FillRectangle( backgroundBrush, rect);
								ControlPaint.DrawBorder3D( g, rect, Border3DStyle.RaisedInner );
								richText.clear();
								richText.setDefaultFont( Font );
								richText.BackColor = BackColor;
								richText.TextColor = ForeColor;
								richText.setText( str.Rtf, true );
								richText.draw( g, rect.X+rect.Width/2, 
									rect.Y+2, 0, 0 );
							}
							else if( str.IsSourcePlainText )
							{
								g.FillRectangle( backgroundBrush, rect);
								ControlPaint.DrawBorder3D( g, rect, Border3DStyle.RaisedInner );
                                if (Enabled)
                                {
                                    g.DrawString(str.PlainText, Font, foregroundBrush,
                                        new Rectangle(
                                        rect.X, rect.Y + 2, rect.Width, rect.Height - 4),
                                        DefaultRowHeaderFormat);
                                }
                                else
                                {
                                    ControlPaint.DrawStringDisabled(g, str.PlainText, Font, SystemColors.Control,
                                        new Rectangle(
                                        rect.X, rect.Y + 2, rect.Width, rect.Height - 4),
                                        DefaultRowHeaderFormat);
                                }
							}
							else
								g.FillRectangle( SystemBrushes.ControlDark, rect );
						}
						rect.Y += rect.Height;
						i++;
					}
				}
				
				// gridRight and gridBottom start at the header edges and grow as rows and columns
				// are painted.
				gridBottom = colHeaderHeight;
				gridRight = rowHeaderWidth;
				rect.Y = gridBottom-1;
				int row = m_TopRow;
				while( rect.Y < bottom )
				{
					// Each cell rectangle starts one pixel earlier and is one pixel larger, so
					// neighbouring cells share their border line.
					rect.X = rowHeaderWidth-1;
					rect.Height = rowHeightAt( row );
					rect.Height += 1;

					int col = m_LeftCol;
					while( rect.X < right )
					{
						rect.Width = columnWidthAt( col );
						rect.Width += 1;
						
						if( rect.Right > left && rect.Bottom > top )
						{
							GaltaVan.Util.IGridCell elem = matrix.elementAt( col, row );
							ICellFormat format;
							// The cell being edited is drawn with its edit format.
							if( editCell != null && selectedCell.X == col && selectedCell.Y == row )
								format = gridFormatProvider.cellEditFormatAt( col, row );
							else
								format = gridFormatProvider.cellFormatAt( col, row );

							drawCell( g, format, elem, rect );
						}
						rect.X += rect.Width-1;
						
						// The right extent is recorded from the first painted row only.
						if( row == m_TopRow )
							gridRight = rect.X+1;
						col++;
					}
					rect.Y += rect.Height-1;
					gridBottom = rect.Y+1;
					row++;
				}
				
				drawSelection( g );

				// Remembered so that FollowBottomRow can tell whether the last row was in view.
				bottomRowVisible = getBottomRow() >= size.Height-1;
				matrix.Unlock();
				TimeSpan paintTime = (DateTime.Now-currTime);
			}
			else
				paintEmpty( pe );
		}
		#endregion

		#region Overriden lost focus method
		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus (e);
		}
		#region Event handlers for custom LostFocus behavior
		private void editCtrl_lostFocus( object source, EventArgs e )
		{
			// Any editor losing focus commits its value; endEdit relies on this.
			updateMatrixCell();
		}
		#endregion
		#endregion

		#region Overriden mouse event methods
		protected override void OnMouseDown(MouseEventArgs me)
		{
			// Focusing the grid first also commits any open edit, through the editor's LostFocus.
			Focus();
			if( me.Button == MouseButtons.Left && Control.ModifierKeys == Keys.None )
			{
				// Only an unmodified left click changes the selection. Header cells are excluded,
				// and clicks on them or outside the cells clear the selection.
				CellReference pos = cellAt( me.X, me.Y, false );

				if( pos.Valid )
				{
					// A second click on the selected cell opens it for editing.
					if( pos.Equals( selectedCell ) )
					{
						startEdit( null );
					}
					else
					{
						setSelectedCell( pos );
						if( oneClickEdit )
							startEdit( null );
					}
				}
				else
					setSelectedCell( new CellReference() );
			}
			base.OnMouseDown(me);
		}
		#endregion

		#region Overriden keyboard handling methods
		/// <summary>
		/// Shared by the grid and the editors' KeyPress. Ctrl+Enter ends the edit, Shift+Enter
		/// moves up, and Enter moves down. Tab moves right and Shift+Tab moves left, all with
		/// wrapping; handled keys are marked so they are not typed.
		/// </summary>
		private void handleKeyPress( KeyPressEventArgs ke )
		{
			int chr = (int)ke.KeyChar;
			if( chr == (int)Keys.Return || chr == (int)Keys.Tab )
			{
				if( chr == (int)Keys.Return )
				{
					Keys modifiers = Control.ModifierKeys;
					if( (modifiers & Keys.Control) != 0 )
					{
						endEdit();
					}
					else if( (modifiers & Keys.Shift) != 0 )
					{
						moveSelection( 0, -1, true );
					}
					else
					{
						moveSelection( 0, 1, true );
					}
					ke.Handled = true;
				}
				else
				{
					Keys modifiers = Control.ModifierKeys;
					if( (modifiers & Keys.Shift) != 0 )
					{
						moveSelection( -1, 0, true );
					}
					else
					{
						moveSelection( 1, 0, true );
					}
					ke.Handled = true;
				}
			}
		}

		protected override void OnKeyDown( KeyEventArgs ke )
		{
			base.OnKeyDown( ke );
			if( ke.Handled )
				return;

			
			// Arrow keys move without wrapping, and Home and End do nothing.
			switch( ke.KeyData )
			{
				case Keys.Left:
					moveSelection( -1, 0, false );
					ke.Handled = true;
					break;
				case Keys.Right:
					moveSelection( 1, 0, false );
					ke.Handled = true;
					break;
				case Keys.Up:
					moveSelection( 0, -1, false );
					ke.Handled = true;
					break;
				case Keys.Down:
					moveSelection( 0, 1, false );
					ke.Handled = true;
					break;
				case Keys.Next:
					// Page keys move the selection by the number of visible rows plus one. With
					// TopRow 10 and bottom row 14, Page Down moves 5 rows.
					moveSelection( 0, getBottomRow() - m_TopRow+1, false );
					ke.Handled = true;
					break;
				case Keys.Prior:
					moveSelection( 0, m_TopRow - getBottomRow()-1, false );
					ke.Handled = true;
					break;
				case Keys.End:
				case Keys.Home:
					break;
			}

		}

		protected override void OnKeyPress( KeyPressEventArgs ke )
		{
			// A character that is not a navigation key starts an edit. Passing ke makes startEdit
			// replay the character into the editor.
			handleKeyPress( ke );

			if( !ke.Handled )
			{
				startEdit( ke );
			}

			base.OnKeyPress( ke );
		}
		#endregion
		#region Overriden WndProc to block beep
		protected override void WndProc( ref System.Windows.Forms.Message msg )
		{
			// WM_GETDLGCODE is answered directly with the value 4, and the base window procedure
			// does not see it; all other messages go to the base.
			if( msg.Msg == WM_GETDLGCODE )
			{
				msg.Result = (IntPtr)4;
			}
			else
				base.WndProc( ref msg );
		}

		IntPtr lastCharWParam, lastCharLParam;
		public override bool PreProcessMessage(ref System.Windows.Forms.Message msg)
		{
			// Records the parameters of each WM_CHAR before it is dispatched, for SendLastCharMsg
			// to replay.
			if( msg.Msg == WM_CHAR )
			{
				lastCharWParam = msg.WParam;
				lastCharLParam = msg.LParam;
			}
			return base.PreProcessMessage (ref msg);
		}
		#endregion
		
		#region Editing controls
		#region Event handlers for process init key and custom edit event handling.
		private void editCtrl_valueChanged(object src, EventArgs e)
		{
			// Any change reported by an editor marks the edit as modified, so updateMatrixCell
			// commits it.
			editModified = true;
		}

		private void editCtrl_keyPress( object src, KeyPressEventArgs ke )
		{
			handleKeyPress( ke );
		}

		private void boolEdit_CheckedChanged(object sender, EventArgs e)
		{
			editModified = true;
		}

		private void stringEdit_TextChanged(object sender, EventArgs e)
		{
			editModified = true;
		}
		#endregion
		#endregion

		/// <summary>
		/// Size of the check boxes drawn in boolean cells, refreshed from
		/// SystemInformation.MenuCheckSize on each paint.
		/// </summary>
		private Size checkSize;
		private ICustomGridCellProvider customGridCellProvider;
		private EventHandler textChangeHandler;
		private System.EventHandler lostFocusHandler;
		private KeyPressEventHandler keyPressHandler;
		private Brush cachedTextBrush;
		/// <summary>
		/// Cell returned by matrix.startEdit for the open edit, or null when no edit is open; its
		/// type selects the editor.
		/// </summary>
		private GaltaVan.Util.IGridCell editCell = null;
		private bool editModified = false;
		private ICustomCellEditor customCellEditor = null;
		
		#region Matrix event listener class
		/// <summary>
		/// Receives matrix or format notifications and turns them into repaints of the affected
		/// pixel area or into re-layout. The format flag decides how header and size notifications
		/// are treated.
		/// </summary>
		private class Listener : IMatrixListener, GaltaVan.Util.IEventListener
		{
			private GridControl owner;
			private bool format;

			internal Listener( GridControl owner, bool format )
			{
				this.owner = owner;
				this.format = format;
			}

			public void dataChanged( int startRow,
				int startColumn,
				int nRows,
				int nColumns )
			{
				// A start index of -1 means "from the first visible column (or row) to the end of
				// the matrix".
				if( startColumn == -1 )
				{
					startColumn = owner.LeftCol;
					nColumns = owner.getMatrixWidth() - startColumn;
				}
				if( startRow == -1 )
				{
					startRow = owner.TopRow;
					nRows = owner.getMatrixHeight() - startRow;
				}

				int firstLeft = owner.RowHeaderWidth;
				int firstRight = owner.ColHeaderHeight;
				int width = 0;
				int height = 0;

				for( int i = owner.LeftCol; i < startColumn; i++ )
					firstLeft += owner.columnWidthAt( i );
				for( int i = startColumn; i < startColumn + nColumns; i++ )
					width += owner.columnWidthAt( i );
				for( int i = owner.TopRow; i < startRow; i++ )
					firstRight += owner.rowHeightAt( i );
				for( int i = startRow; i < startRow+nRows; i++ )
					height += owner.rowHeightAt( i );

				// The area is padded by 2 pixels on each side, so borders and the selection frame
				// around the changed cells are repainted. Starting at column 2 with LeftCol 0, a
				// 40-pixel header and 70-pixel columns gives x = 178.
				firstLeft -= 2;
				firstRight -= 2;
				width += 4;
				height += 4;

				owner.Invalidate(
					new Rectangle( firstLeft, firstRight,
					width, height ) );

			}

			/// <summary>
			/// For matrix notifications, only the header strip of the changed rows is repainted.
			/// </summary>
			public void rowHeaderChanged( int startRow, int nRows )
			{
				if( !format )
				{
					if( startRow == -1 )
					{
						startRow = owner.TopRow;
						nRows = owner.getMatrixHeight() - startRow;
					}

					int firstRight = owner.ColHeaderHeight;
					for( int i = owner.TopRow; i < startRow; i++ )
						firstRight += owner.rowHeightAt( i );
					int height = 0;
					for( int i = startRow; i < startRow+nRows; i++ )
						height += owner.rowHeightAt( i );

					owner.Invalidate(
						new Rectangle( 0, firstRight,
						owner.m_RowHeaderWidth, height ) );
				}
				else
				{
					// For format notifications, the whole layout is measured again: the pixel size
					// cache is dropped, the origin is recomputed and everything is repainted.
					owner.invalidateMatrixScreenSize();
					owner.updateDisplayOrigin();
					owner.Invalidate();
				}
			}

			public void columnHeaderChanged( int startColumn, int nColumns )
			{
				if( !format )
				{
					if( startColumn == -1 )
					{
						startColumn = owner.LeftCol;
						nColumns = owner.getMatrixWidth() - startColumn;
					}

					int firstLeft = owner.RowHeaderWidth;
					for( int i = owner.LeftCol; i < startColumn; i++ )
						firstLeft += owner.columnWidthAt( i );
					int width = 0;
					for( int i = startColumn; i < startColumn+nColumns; i++ )
						width += owner.columnWidthAt( i );

					owner.Invalidate(
						new Rectangle( firstLeft, 0,
						width, owner.ColHeaderHeight ) );
				}
				else
				{
					owner.invalidateMatrixScreenSize();
					owner.updateDisplayOrigin();
					owner.Invalidate();
				}
			}

			/// <summary>
			/// Ignored for the format listener. The cache is dropped between reading the old and
			/// new counts, so nothing happens when the size is unchanged.
			/// </summary>
			public void sizeChanged()
			{
				if( format )
					return;

				int oldHeight = owner.getMatrixHeight();
				int oldWidth = owner.getMatrixWidth();
				owner.InvalidateMatrixSize();
				int newHeight = owner.getMatrixHeight();
				int newWidth = owner.getMatrixWidth();

				if( oldWidth == newWidth && oldHeight == newHeight )
					return;

				// When TopRow or LeftCol now lies beyond the data, it is clamped to the last row
				// or column (0 when empty) and the whole grid is repainted.
				if( owner.TopRow >= newHeight || owner.LeftCol >= newWidth )
				{
					if( owner.TopRow >= newHeight )
						owner.TopRow = newHeight>0? newHeight - 1 : 0;
					if( owner.LeftCol >= newWidth )
						owner.LeftCol = newWidth>0 ? newWidth - 1 : 0;

					owner.Invalidate();
				}
				else
				{
					int right = owner.RowHeaderWidth;
					int bottom = owner.ColHeaderHeight;

					for( int i = owner.LeftCol; i < newWidth; i++ )
						right += owner.columnWidthAt( i );
					for( int j = owner.TopRow; j < newHeight; j++ )
						bottom += owner.rowHeightAt( j );

					Rectangle rect = new Rectangle();
					// Repaints the strip between the painted right edge and the new data edge.
					// gridRight 320 and a new edge of 390 give x 320 and width 70, and the same is
					// done vertically.
					if( right > owner.gridRight )
					{
						rect.X = owner.gridRight;
						rect.Width = right - owner.gridRight;
					}
					else
					{
						rect.X = right;
						rect.Width = owner.gridRight - right;
					}

					if( bottom > owner.gridBottom )
					{
						rect.Y = owner.gridBottom;
						rect.Height = bottom - owner.gridBottom;
					}
					else
					{
						rect.Y = bottom;
						rect.Height = owner.gridBottom - bottom;
					}

					// A change in row count widens the area to x = 0, so the row headers repaint;
					// a change in column count reaches y = 0 for the column headers.
					if( newHeight != oldHeight )
					{
						rect.Width += rect.X;
						rect.X = 0;
					}
					if( newWidth != oldWidth )
					{
						rect.Height += rect.Y;
						rect.Y = 0;
					}

					owner.Invalidate( rect );
				}

				// Keeps following the last row if it was visible at the last paint.
				if( owner.m_FollowBottomRow && owner.bottomRowVisible )
				{
					owner.setBottomRow( newHeight-1 );
				}

				// During a batched update the scrollbars are left alone.
				if( !owner.updating )
					owner.adjustScrollbars();
			}
		}
		#endregion

        /// <summary>
        /// Designer that hides the inherited Text property from the property grid and from designer
        /// serialization.
        /// </summary>
        internal class Designer : System.Windows.Forms.Design.ControlDesigner
        {
            protected override void PreFilterProperties(System.Collections.IDictionary properties)
            {
                base.PreFilterProperties(properties);


                properties["Text"] = TypeDescriptor.CreateProperty( typeof( GridControl ),
                    (PropertyDescriptor)properties["Text"],
                    new BrowsableAttribute(false),
                    new DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden));
            }
        }
	}
}
