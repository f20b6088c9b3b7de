/*
 * Adds interactive behavior on top of GridCore: selection and focus, hover and pressed feedback
 * for headers, column resizing by drag, header clicks that can sort, wheel scrolling and
 * one-at-a-time cell editing. Each mouse handler receives the GridArea the event came from. Move,
 * down and up go first to the active in-place editor when the pointer is inside its bounds;
 * otherwise the point is hit-tested into a HitElement. Header clicks and column resizes install an
 * IMouseCapturer on the area's ScreenInterface, which clears itself on mouse up. The hover and
 * pressed elements feed the header state methods, and BeginEdit sets the edit fields that EndEdit
 * or CancelEdit clear.
 */
namespace GaltaVan.UI.Grid
{
    using System;
    using System.Windows.Forms;
    using System.Drawing;

    using GaltaVan;
    using GaltaVan.UI;
    using GaltaVan.Drawing;

    public class GridEditorCore : GridCore
    {
        /// <summary>
        /// Current selected range, with null meaning nothing is selected. The Selection property
        /// raises the change event and repaints, but the FocusedCell setter writes this field
        /// directly.
        /// </summary>
        private IGridRange selection;
        /// <summary>
        /// Focused cell. The Selection setter clears it whenever a new range no longer contains it.
        /// </summary>
        private IGridCell focusedCell;
        /// <summary>
        /// Cell being edited. While currentEditor is non-null this must also be non-null, or
        /// EndEdit and CancelEdit throw.
        /// </summary>
        private IGridCell editCell;
        private IGridCellEditor currentEditor;
        /// <summary>
        /// Area whose CurrentEditor holds the in-place editor. The mouse handlers compare their
        /// area against it before routing events to the editor.
        /// </summary>
        private GridArea currentEditorArea;
        private EventHandler selectionChanged;

        /// <summary>
        /// Solid brushes built from the system highlight and highlight-text colors.
        /// </summary>
        internal HybridBrush selectionBrush =
            new HybridSolidBrush( System.Drawing.SystemColors.Highlight );
        internal HybridBrush selectionTextBrush =
            new HybridSolidBrush( System.Drawing.SystemColors.HighlightText );

        /// <summary>
        /// Header element under the pointer, and header element held down by a
        /// HeaderClickMouseCapturer. Both drive header drawing state, and a non-null pressed
        /// element overrides hover.
        /// </summary>
        private HitElement hoverElement;
        private HitElement pressedElement;
        /// <summary>
        /// What a click on a column header or a row header does; see OnColumnHeaderClicked and
        /// OnRowHeaderClicked.
        /// </summary>
        private HeaderClickAction columnClickAction;
        private HeaderClickAction rowClickAction;

        public event EventHandler SelectionChanged
        {
            add { selectionChanged += value; }
            remove { selectionChanged -= value; }
        }

        public HeaderClickAction ColumnClickAction
        {
            get { return columnClickAction; }
            set { columnClickAction = value; }
        }

        public HeaderClickAction RowClickAction
        {
            get { return rowClickAction; }
            set { rowClickAction = value; }
        }

        /// <summary>
        /// Raised only from the Selection setter, and only when the value actually changes.
        /// </summary>
        protected virtual void OnSelectionChanged( EventArgs e )
        {
            if ( selectionChanged != null )
                selectionChanged( this, e );
        }

        public IGridRange Selection
        {
            get { return selection; }
            // Uses object.Equals, so assigning an equal range raises no event and repaints
            // nothing. Example: with focus on cell (2,5) and a new range covering row 7, focus is
            // cleared because row 7 does not contain the cell.
            set
            {
                if ( !object.Equals( value, selection ) )
                {
                    selection = value;
                    if ( focusedCell != null )
                    {
                        if ( selection == null || !selection.Contains( focusedCell ) )
                            focusedCell = null;
                    }

                    // Every area is repainted in full, not just the cells whose state changed.
                    OnSelectionChanged( EventArgs.Empty );
                    foreach ( GridArea area in GridAreas )
                        area.ScreenInterface.Invalidate();
                }
            }
        }
        public IGridCell FocusedCell
        {
            get { return focusedCell; }
            // A focused cell outside the current selection becomes the selection itself. This
            // writes the field rather than the Selection property, so no SelectionChanged is
            // raised and nothing is invalidated here. Null clears focus and leaves the selection
            // as it is.
            set
            {
                if ( value != null )
                {
                    if ( selection == null || !selection.Contains( value.ColumnIndex, value.RowIndex ) )
                        selection = value;
                }

                focusedCell = value;
            }
        }
        /// <summary>
        /// Pressed state wins. While any header is pressed, only that column's header reports
        /// Pushed and every other column header reports Normal, even one under the pointer.
        /// Hovering over a header or over its resize zone reports Hover; anything else falls back
        /// to the base state.
        /// </summary>
        public override UIElementState GetColumnHeaderState( int column )
        {
            if ( pressedElement != null )
            {
                if ( pressedElement.ElementType == ElementType.ColumnHeader
                    && pressedElement.Column == column )
                {
                    return UIElementState.Pushed;
                }
                else
                {
                    return UIElementState.Normal;
                }
            }

            if ( hoverElement != null )
            {
                if ( hoverElement.ElementType == ElementType.ColumnHeader
                    || hoverElement.ElementType == ElementType.ColumnResize )
                {
                    if ( hoverElement.Column == column )
                    {
                        return UIElementState.Hover;
                    }
                }
            }
            return base.GetColumnHeaderState( column );
        }

        /// <summary>
        /// Same rules as GetColumnHeaderState, applied to rows with RowHeader and RowResize.
        /// </summary>
        public override UIElementState GetRowHeaderState( int row )
        {
            if ( pressedElement != null )
            {
                if ( pressedElement.ElementType == ElementType.RowHeader
                    && pressedElement.Row == row )
                {
                    return UIElementState.Pushed;
                }
                else
                {
                    return UIElementState.Normal;
                }
            }

            if ( hoverElement != null )
            {
                if ( hoverElement.ElementType == ElementType.RowHeader
                    || hoverElement.ElementType == ElementType.RowResize )
                {
                    if ( hoverElement.Row == row )
                    {
                        return UIElementState.Hover;
                    }
                }
            }
            return base.GetRowHeaderState( row );
        }

        /// <summary>
        /// Focus outranks selection: a focused cell inside the selection reports Focused, not
        /// Selected.
        /// </summary>
        public override CellState GetCellState( int column, int row )
        {
            if ( focusedCell != null && focusedCell.ColumnIndex == column && focusedCell.RowIndex == row )
                return CellState.Focused;

            if ( selection != null && selection.Contains( column, row ) )
                return CellState.Selected;

            return CellState.Normal;
        }


        protected override void OnGridContentsChanged( EventArgs e )
        {
            base.OnGridContentsChanged( e );
        }

        #region Mouse Handling

        /// <summary>
        /// Repaints the header rectangle of the element in every area. Cell elements leave the
        /// rectangle empty so nothing is invalidated, and areas without a ScreenInterface are
        /// skipped.
        /// </summary>
        private void InvalidateHitElement( HitElement hitElement )
        {
            foreach ( GridArea area in GridAreas )
            {
                RectangleF invalidRect = new RectangleF();

                switch ( hitElement.ElementType )
                {
                    case ElementType.ColumnHeader:
                    case ElementType.ColumnResize:
                        invalidRect = area.GetColumnHeaderBounds( hitElement.Column );
                        break;
                    case ElementType.RowHeader:
                    case ElementType.RowResize:
                        invalidRect = area.GetRowHeaderBounds( hitElement.Row );
                        break;
                }

                if ( !invalidRect.IsEmpty && area.ScreenInterface != null )
                    area.ScreenInterface.Invalidate( invalidRect );
            }
        }

        /// <summary>
        /// Hit-tests in a fixed order: column header, then row header, then cell. Returns null for
        /// a null area or when nothing matches, and the index that does not apply is -1. The last 4
        /// units of a header become a resize zone unless the column or row is fixed. Example: for a
        /// column header spanning X 50 to 100, X 96 and above is ColumnResize.
        /// </summary>
        protected HitElement GetHitElement( GridArea area, PointF location )
        {
            if ( area != null )
            {
                int columnIndex = area.GetColumnHeaderAt( location );
                if ( columnIndex >= 0 )
                {
                    ElementType elementType = ElementType.ColumnHeader;

                    RectangleF columnRect = area.GetColumnHeaderBounds( columnIndex );
                    if ( location.X >= columnRect.Right - 4 )
                    {
                        IGridColumn column = this.GridContents.Columns[columnIndex];
                        if ( !column.FixedWidth )
                            elementType = ElementType.ColumnResize;
                    }

                    return new HitElement( elementType, columnIndex, -1 );
                }

                int rowIndex = area.GetRowHeaderAt( location );
                if ( rowIndex >= 0 )
                {
                    ElementType elementType = ElementType.RowHeader;

                    RectangleF rowRect = area.GetRowHeaderBounds( rowIndex );
                    if ( location.Y >= rowRect.Bottom - 4 )
                    {
                        IGridRow row = this.GridContents.Rows[rowIndex];
                        if ( !row.FixedHeight )
                            elementType = ElementType.RowResize;
                    }

                    return new HitElement( elementType, -1, rowIndex );
                }

                CellReference cellRef = area.GetCellAt( location );
                if ( cellRef.Valid )
                {
                    return new HitElement( ElementType.Cell,
                        cellRef.Column, cellRef.Row );
                }
            }

            return null;
        }

        /// <summary>
        /// GetHitElement never produces GridHeader; the other values say which part of the grid the
        /// pointer is over.
        /// </summary>
        protected enum ElementType
        {
            GridHeader,
            ColumnHeader,
            ColumnResize,
            RowHeader,
            RowResize,
            Cell
        }
        /// <summary>
        /// Immutable hit result. Value equality on type, column and row lets the capturer tell
        /// whether the pointer is still over the same header.
        /// </summary>
        protected class HitElement
        {
            private ElementType elementType;
            private int column;
            private int row;

            public HitElement( ElementType elementType, int column, int row )
            {
                this.elementType = elementType;
                this.column = column;
                this.row = row;
            }

            public ElementType ElementType
            {
                get { return this.elementType; }
            }
            public int Column
            {
                get { return column; }
            }

            public int Row
            {
                get { return row; }
            }

            /// <summary>
            /// Requires an exact type match. The resize zone of the same column counts as a
            /// different element because its type differs.
            /// </summary>
            public override bool Equals( object obj )
            {
                if ( obj != null && obj.GetType() == GetType() )
                {
                    HitElement hitElementObj = (HitElement)obj;
                    return elementType == hitElementObj.elementType
                        && row == hitElementObj.row
                        && column == hitElementObj.column;
                }
                else
                {
                    return false;
                }
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// Follows a left press on a column header until release. Constructing it marks the header
        /// as pressed, which also clears hover.
        /// </summary>
        private class HeaderClickMouseCapturer : IMouseCapturer
        {
            private GridEditorCore owner;
            private GridArea area;
            private HitElement headerHitElement;

            internal HeaderClickMouseCapturer( GridEditorCore owner, GridArea area, HitElement headerHitElement )
            {
                this.owner = owner;
                this.area = area;
                this.headerHitElement = headerHitElement;

                owner.PressedElement = headerHitElement;
            }

            #region IMouseCapturer Members

            /// <summary>
            /// Leaving the header clears both pressed and hover, and moving back over it presses it
            /// again.
            /// </summary>
            public void OnMouseMove( FloatMouseEventArgs e )
            {
                HitElement hitElement =
                    owner.GetHitElement( area, new PointF( e.X, e.Y ) );

                if ( headerHitElement.Equals( hitElement ) )
                    owner.PressedElement = headerHitElement;
                else
                {
                    owner.PressedElement = null;
                    owner.HoverElement = null;
                }
            }

            public void OnMouseDown( FloatMouseEventArgs e )
            {
            }

            /// <summary>
            /// The click is raised only when the button is released over the same header element,
            /// so releasing elsewhere cancels it. Either way, pressed state is cleared and capture
            /// released.
            /// </summary>
            public void OnMouseUp( FloatMouseEventArgs e )
            {
                HitElement hitElement =
                    owner.GetHitElement( area, new PointF( e.X, e.Y ) );

                if ( headerHitElement.Equals( hitElement ) )
                {
                    if ( headerHitElement.ElementType == ElementType.ColumnHeader )
                        owner.OnColumnHeaderClicked( new HeaderClickEventArgs( headerHitElement.Column ) );
                    else if ( headerHitElement.ElementType == ElementType.RowHeader )
                        owner.OnRowHeaderClicked( new HeaderClickEventArgs( headerHitElement.Row ) );
                }

                owner.PressedElement = null;
                area.ScreenInterface.MouseCapturer = null;
            }

            #endregion
        }

        /// <summary>
        /// Drag-resizes a column: new width equals the original width plus the horizontal distance
        /// from the press point. Width 80 pressed at X 200 gives 110 at X 230 and 50 at X 170.
        /// </summary>
        private class ColumnResizeMouseCapturer : IMouseCapturer
        {
            private GridArea area;
            private IGridColumn column;

            private float orgMouseX;
            private float orgWidth;

            internal ColumnResizeMouseCapturer( GridArea area, IGridColumn column, float orgMouseX )
            {
                this.area = area;
                this.column = column;
                this.orgMouseX = orgMouseX;

                orgWidth = column.Width;
            }

            #region IMouseCapturer Members

            /// <summary>
            /// Update is requested so the area redraws while the drag is in progress, when the area
            /// has a screen.
            /// </summary>
            public void OnMouseMove( FloatMouseEventArgs e )
            {
                float newValue = e.X - orgMouseX + orgWidth;
                column.Width = newValue;

                if ( area.ScreenInterface != null )
                    area.ScreenInterface.Update();
            }

            public void OnMouseDown( FloatMouseEventArgs e )
            {
            }

            /// <summary>
            /// Applies the final width with the same formula, then releases capture.
            /// </summary>
            public void OnMouseUp( FloatMouseEventArgs e )
            {
                float newValue = e.X - orgMouseX + orgWidth;
                column.Width = newValue;

                area.ScreenInterface.MouseCapturer = null;
            }

            #endregion
        }

        /// <summary>
        /// Invalidates both the old and the new element so the old highlight is erased and the new
        /// one drawn. Assigning the same element still repaints it.
        /// </summary>
        private HitElement HoverElement
        {
            get { return hoverElement; }
            set
            {
                if ( hoverElement != null )
                    InvalidateHitElement( hoverElement );

                hoverElement = value;

                if ( hoverElement != null )
                    InvalidateHitElement( hoverElement );
            }
        }

        /// <summary>
        /// A non-null press clears hover first, so the header shows only the pushed look.
        /// </summary>
        private HitElement PressedElement
        {
            get { return pressedElement; }
            set
            {
                if ( hoverElement != null && value != null )
                    this.HoverElement = null;

                if ( pressedElement != null )
                    InvalidateHitElement( pressedElement );

                pressedElement = value;

                if ( pressedElement != null )
                    InvalidateHitElement( pressedElement );
            }
        }

        /// <summary>
        /// Select does nothing here. Sort runs only if GridContents implements
        /// ISortableGridContents and reports the column as sortable, using that column's default
        /// sort.
        /// </summary>
        protected virtual void OnColumnHeaderClicked( HeaderClickEventArgs e )
        {
            switch ( columnClickAction )
            {
                case HeaderClickAction.Select:
                    break;
                case HeaderClickAction.Sort:
                    ISortableGridContents sortable =
                        this.GridContents as ISortableGridContents;
                    if ( sortable != null )
                    {
                        if ( sortable.CanSortColumn( e.Index ) )
                        {
                            SortColumn( e.Index,
                                sortable.GetDefaultColumnSort( e.Index ), true, true );
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Same as OnColumnHeaderClicked, using the row sort members.
        /// </summary>
        protected virtual void OnRowHeaderClicked( HeaderClickEventArgs e )
        {
            switch ( rowClickAction )
            {
                case HeaderClickAction.Select:
                    break;
                case HeaderClickAction.Sort:
                    ISortableGridContents sortable =
                        this.GridContents as ISortableGridContents;
                    if ( sortable != null )
                    {
                        if ( sortable.CanSortRow( e.Index ) )
                        {
                            SortRow( e.Index, sortable.GetDefaultRowSort( e.Index ),
                                true, true );
                        }
                    }
                    break;
            }
        }

        #endregion

        #region Cell Editing

        /// <summary>
        /// Only one cell is edited at a time; starting on another cell commits the current edit
        /// through EndEdit. The cell's own BeginEdit can refuse, and then nothing happens. Editors
        /// that are not in-place are cancelled straight away and are not kept in
        /// currentEditor.
        /// </summary>
        public void BeginEdit( GridArea gridArea, IGridCell cell, FloatMouseEventArgs e )
        {
            // Both arguments are required, while e may be null when editing starts without a mouse
            // press.
            if ( gridArea == null || cell == null )
                throw new ArgumentNullException( "Cannot supply null arguments to BeginEdit" );

            // Reopening the same cell is a no-op. Any other open edit is committed through
            // EndEdit, the same path as an explicit commit.
            if ( editCell != null )
            {
                if ( editCell.Equals( cell ) )
                    return;  // Edit is already open on the correct cell

                EndEdit();
            }

            if ( cell.BeginEdit() )
            {
                editCell = cell;

                IGridCellViewer viewer = cell.Viewer;
                // The cell's viewer chooses the editor. If it returns null, editCell stays set
                // with no currentEditor, and EndEdit and CancelEdit then leave it untouched.
                currentEditor = viewer.GetCellEditor( editCell );
                if ( currentEditor != null )
                {
                    // Each editor change is written into the cell as it happens, through
                    // currentEditor_ValueChanged.
                    currentEditor.ValueChanged += new EventHandler( this.currentEditor_ValueChanged );

                    if ( currentEditor is IGridCellInPlaceEditor )
                    {
                        IGridCellInPlaceEditor inPlaceEditor = (IGridCellInPlaceEditor)currentEditor;
                        // The editor is placed over the cell's bounds in this area's coordinates
                        // and attached to that area's screen before it is activated.
                        RectangleF bounds = gridArea.GetCellBounds( cell.ColumnIndex, cell.RowIndex );
                        inPlaceEditor.Bounds = bounds;
                        inPlaceEditor.ScreenInterface = gridArea.ScreenInterface;
                        inPlaceEditor.Active = true;

                        // Remembering the area lets EndEdit and CancelEdit detach the editor from
                        // the right area and limits mouse routing to it.
                        gridArea.CurrentEditor = inPlaceEditor;
                        currentEditorArea = gridArea;

                        // The press that started the edit is passed on so the editor receives it
                        // too.
                        if ( e != null )
                            inPlaceEditor.OnMouseDown( e );
                    }
                    else
                    {
                        editCell.CancelEdit();
                        editCell = null;
                        // Removing with a new delegate works because delegates compare equal by
                        // target and method.
                        currentEditor.ValueChanged -= new EventHandler( this.currentEditor_ValueChanged );
                        currentEditor = null;
                    }
                }
            }
        }

        /// <summary>
        /// Commits the edit, doing nothing when there is no editor. The in-place editor is detached
        /// from its area first. If it was modified, its value and cell type are copied into the
        /// cell before the cell's EndEdit; otherwise the cell's CancelEdit runs. For other editors,
        /// only the fields are cleared.
        /// </summary>
        public void EndEdit()
        {
            if ( currentEditor != null )
            {
                // An editor never exists without an edited cell; breaking this is reported rather
                // than ignored.
                if ( editCell == null )
                    throw new InvalidOperationException( "Unexpected null editCell" );

                if ( currentEditor is IGridCellInPlaceEditor )
                {
                    currentEditorArea.CurrentEditor = null;

                    IGridCellInPlaceEditor inPlaceEditor = (IGridCellInPlaceEditor)currentEditor;

                    if ( inPlaceEditor.Modified )
                    {
                        editCell.Value = inPlaceEditor.CellValue;
                        editCell.CellType = inPlaceEditor.CellType;
                        editCell.EndEdit();
                    }
                    else
                    {
                        editCell.CancelEdit();
                    }

                    inPlaceEditor.Active = false;
                }

                editCell = null;
                currentEditor = null;
            }
        }

        /// <summary>
        /// Discards the edit. No value is copied from the editor, the cell's CancelEdit runs, and
        /// an in-place editor is detached and deactivated.
        /// </summary>
        public void CancelEdit()
        {
            if ( currentEditor != null )
            {
                if ( editCell == null )
                    throw new InvalidOperationException( "Unexpected null editCell" );

                if ( currentEditor is IGridCellInPlaceEditor )
                {
                    currentEditorArea.CurrentEditor = null;

                    IGridCellInPlaceEditor inPlaceEditor =
                        (IGridCellInPlaceEditor)currentEditor;

                    editCell.CancelEdit();
                    inPlaceEditor.Active = false;
                }

                editCell = null;
                currentEditor = null;
            }
        }

        #endregion

        #region Mouse Event Handling

        protected virtual void OnMouseEnter()
        {
        }

        /// <summary>
        /// Clearing hover removes any header highlight once the pointer leaves.
        /// </summary>
        protected virtual void OnMouseLeave()
        {
            this.HoverElement = null;
        }

        /// <summary>
        /// Moves inside the active in-place editor belong to it and skip hover tracking. Otherwise
        /// hover is recomputed on each move. The cursor shows VSplit over a column resize zone,
        /// HSplit over a row resize zone, and the default elsewhere.
        /// </summary>
        public virtual void OnMouseMove( GridArea gridArea, FloatMouseEventArgs e )
        {
            if ( currentEditorArea == gridArea && currentEditor is IGridCellInPlaceEditor )
            {
                IGridCellInPlaceEditor inPlaceEditor = (IGridCellInPlaceEditor)currentEditor;
                if ( inPlaceEditor.Bounds.Contains( e.X, e.Y ) )
                {
                    inPlaceEditor.OnMouseMove( e );
                    return;
                }
            }

            this.HoverElement = GetHitElement( gridArea, new PointF( e.X, e.Y ) );
            if ( this.HoverElement != null )
            {
                switch ( HoverElement.ElementType )
                {
                    case ElementType.ColumnResize:
                        gridArea.ScreenInterface.Cursor = Cursors.VSplit;
                        break;
                    case ElementType.RowResize:
                        gridArea.ScreenInterface.Cursor = Cursors.HSplit;
                        break;
                    default:
                        gridArea.ScreenInterface.Cursor = Cursors.Default;
                        break;
                }
            }
            else
            {
                gridArea.ScreenInterface.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Apart from editor routing, only the left button acts. RowResize has no case, so pressing
        /// a row edge does nothing.
        /// </summary>
        public virtual void OnMouseDown( GridArea gridArea, FloatMouseEventArgs e )
        {
            if ( currentEditorArea == gridArea && currentEditor is IGridCellInPlaceEditor )
            {
                IGridCellInPlaceEditor inPlaceEditor = (IGridCellInPlaceEditor)currentEditor;
                if ( inPlaceEditor.Bounds.Contains( e.X, e.Y ) )
                {
                    inPlaceEditor.OnMouseDown( e );
                    return;
                }
            }

            HitElement hitElement = this.GetHitElement( gridArea, new PointF( e.X, e.Y ) );

            if ( hitElement != null && e.Button == MouseButtons.Left )
            {
                switch ( hitElement.ElementType )
                {
                    case ElementType.ColumnHeader:
                        // Column header clicks are deferred to the capturer and fire on release.
                        gridArea.ScreenInterface.MouseCapturer =
                            new HeaderClickMouseCapturer( this, gridArea, hitElement );
                        break;
                    case ElementType.RowHeader:
                        // Row header clicks fire immediately on press, with no pressed state.
                        this.OnRowHeaderClicked( new HeaderClickEventArgs( hitElement.Row ) );
                        break;
                    case ElementType.ColumnResize:
                        IGridColumn column = this.GridContents.Columns[hitElement.Column];
                        gridArea.ScreenInterface.MouseCapturer =
                            new ColumnResizeMouseCapturer( gridArea, column, e.X );
                        break;
                    case ElementType.Cell:
                        // The range follows option priority: FullRowSelect before
                        // FullColumnSelect, otherwise the single cell.
                        IGridRange range = null;
                        if ( this.FullRowSelect )
                            range = this.GridContents.Rows[hitElement.Row].Cells;
                        else if ( this.FullColumnSelect )
                            range = this.GridContents.Columns[hitElement.Column].Cells;
                        else
                            range = this.GridContents.Cells[hitElement.Column, hitElement.Row];
                        IGridCell gridCell = this.GridContents.Cells[hitElement.Column, hitElement.Row];
                        // The order is BeginEdit, then FocusedCell, then Selection. With
                        // FullRowSelect and a click on editable cell (2,5): the editor opens and
                        // focus moves to (2,5), possibly making that cell the selection for a
                        // moment. Then Selection becomes row 5, which contains the focused cell,
                        // so focus survives and SelectionChanged fires. A non-editable cell is
                        // selected but left unfocused.
                        if ( gridCell.AllowEdit )
                        {
                            this.BeginEdit( gridArea, gridCell, e );
                            this.FocusedCell = gridCell;
                        }
                        else
                            this.FocusedCell = null;

                        this.Selection = range;
                        break;
                }
            }
        }

        /// <summary>
        /// Only forwards releases inside the active in-place editor; nothing else is done here.
        /// </summary>
        public virtual void OnMouseUp( GridArea gridArea, FloatMouseEventArgs e )
        {
            if ( currentEditorArea == gridArea && currentEditor is IGridCellInPlaceEditor )
            {
                IGridCellInPlaceEditor inPlaceEditor = (IGridCellInPlaceEditor)currentEditor;
                if ( inPlaceEditor.Bounds.Contains( e.X, e.Y ) )
                {
                    inPlaceEditor.OnMouseUp( e );
                    return;
                }
            }
        }

        public virtual void OnMouse()
        {
        }

        /// <summary>
        /// Scrolls rows by lines = Delta × system scroll lines / 120, using integer division. With
        /// 3 lines, Delta 120 moves the top row up 3, Delta -120 moves it down 3, and Delta 30
        /// gives 90/120 = 0, so nothing moves. The row is clamped to 0..RowCount-1, which yields -1
        /// when RowCount is 0. The column is kept, and AdjustLastRow is then called on the area.
        /// </summary>
        public virtual void OnMouseWheel( GridArea gridArea, FloatMouseEventArgs e )
        {
            if ( gridArea != null )
            {
                CellReference topLeftCell = gridArea.TopLeftCell;
                int lines = e.Delta * System.Windows.Forms.SystemInformation.MouseWheelScrollLines / 120;

                int row = topLeftCell.Row - lines;
                if ( row < 0 )
                    row = 0;

                if ( row >= this.GridContents.RowCount )
                    row = this.GridContents.RowCount - 1;

                gridArea.TopLeftCell = new CellReference( topLeftCell.Column, row );
                gridArea.AdjustLastRow();
            }
        }

        public virtual void OnMouseEnter( GridArea gridArea, System.EventArgs e )
        {
        }

        public virtual void OnMouseLeave( GridArea gridArea, System.EventArgs e )
        {
            this.HoverElement = null;
        }

        public virtual void OnDoubleClick( GridArea gridArea, System.EventArgs e )
        {
        }

        #endregion

        #region Event Trampolines

        /// <summary>
        /// Copies the editor's value and cell type into the edited cell on every reported change,
        /// and ignores the change when no cell is being edited.
        /// </summary>
        private void currentEditor_ValueChanged( object sender, EventArgs e )
        {
            if ( editCell != null )
            {
                editCell.Value = ( (IGridCellEditor)sender ).CellValue;
                editCell.CellType = ( (IGridCellEditor)sender ).CellType;
            }
        }

        #endregion

    }

    /// <summary>
    /// Index is a column index for column header clicks and a row index for row header clicks.
    /// </summary>
    public class HeaderClickEventArgs : EventArgs
    {
        private int index;

        public HeaderClickEventArgs( int index )
        {
            this.index = index;
        }

        public int Index
        {
            get { return index; }
        }
    }
}
