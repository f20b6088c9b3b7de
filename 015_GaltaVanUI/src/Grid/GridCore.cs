namespace GaltaVan.UI.Grid
{
    using System;
    using System.Collections;
    using System.Globalization;

    using GaltaVan;
    using GaltaVan.Util;

    /// <summary>
    /// What all areas of one grid share: the contents, the header and selection options, the
    /// culture used for cell values, and sorting. Each GridArea registers itself with AddGridArea
    /// and follows GridContentsChanged.
    /// </summary>
    public class GridCore
    {
        private IGridContents gridContents;
        private readonly ArrayList gridAreas = new ArrayList();
        private bool showRowHeader = true;
        private bool showColumnHeader = true;
        private bool fullRowSelect;
        private bool fullColumnSelect;
        private CultureInfo cultureInfo = CultureInfo.CurrentCulture;

        public event EventHandler GridContentsChanged;
        public event EventHandler ColumnSortChanged;
        public event EventHandler RowSortChanged;

        public IGridContents GridContents
        {
            get { return gridContents; }
            set
            {
                if ( value != gridContents )
                {
                    gridContents = value;
                    OnGridContentsChanged( EventArgs.Empty );
                }
            }
        }

        /// <summary>
        /// The registered areas, in the order they were added.
        /// </summary>
        public ICollection GridAreas
        {
            get { return gridAreas; }
        }

        public void AddGridArea( GridArea gridArea )
        {
            gridAreas.Add( gridArea );
        }

        /// <summary>
        /// The header options change the layout of every area, so each is repainted.
        /// </summary>
        public bool ShowRowHeader
        {
            get { return showRowHeader; }
            set
            {
                if ( value != showRowHeader )
                {
                    showRowHeader = value;
                    InvalidateAreas();
                }
            }
        }

        public bool ShowColumnHeader
        {
            get { return showColumnHeader; }
            set
            {
                if ( value != showColumnHeader )
                {
                    showColumnHeader = value;
                    InvalidateAreas();
                }
            }
        }

        public bool FullRowSelect
        {
            get { return fullRowSelect; }
            set { fullRowSelect = value; }
        }

        public bool FullColumnSelect
        {
            get { return fullColumnSelect; }
            set { fullColumnSelect = value; }
        }

        public CultureInfo CultureInfo
        {
            get { return cultureInfo; }
            set { cultureInfo = value; }
        }

        public virtual CellState GetCellState( int column, int row )
        {
            return CellState.Normal;
        }

        public virtual UIElementState GetColumnHeaderState( int column )
        {
            return UIElementState.Normal;
        }

        public virtual UIElementState GetRowHeaderState( int row )
        {
            return UIElementState.Normal;
        }

        /// <summary>
        /// Sorts the contents by one column. With toggleIfSorted a column that is already sorted
        /// is sorted the other way instead of by the given direction. Contents that cannot be
        /// sorted are left as they are.
        /// </summary>
        public void SortColumn( int column, SortDirection direction, bool toggleIfSorted, bool raiseEvent )
        {
            ISortableGridContents sortable = gridContents as ISortableGridContents;
            if ( sortable == null || !sortable.CanSortColumn( column ) )
                return;

            if ( toggleIfSorted )
                direction = Toggle( sortable.GetColumnSort( column ), direction );

            sortable.SortColumns( new SortEntry[] { new SortEntry( column, direction ) } );
            if ( raiseEvent && ColumnSortChanged != null )
                ColumnSortChanged( this, EventArgs.Empty );
        }

        /// <summary>
        /// The row counterpart of SortColumn.
        /// </summary>
        public void SortRow( int row, SortDirection direction, bool toggleIfSorted, bool raiseEvent )
        {
            ISortableGridContents sortable = gridContents as ISortableGridContents;
            if ( sortable == null || !sortable.CanSortRow( row ) )
                return;

            if ( toggleIfSorted )
                direction = Toggle( sortable.GetRowSort( row ), direction );

            sortable.SortRows( new SortEntry[] { new SortEntry( row, direction ) } );
            if ( raiseEvent && RowSortChanged != null )
                RowSortChanged( this, EventArgs.Empty );
        }

        protected virtual void OnGridContentsChanged( EventArgs e )
        {
            if ( GridContentsChanged != null )
                GridContentsChanged( this, e );
        }

        private static SortDirection Toggle( SortDirection current, SortDirection direction )
        {
            switch ( current )
            {
                case SortDirection.Ascending:
                    return SortDirection.Descending;
                case SortDirection.Descending:
                    return SortDirection.Ascending;
                default:
                    return direction;
            }
        }

        private void InvalidateAreas()
        {
            foreach ( GridArea area in gridAreas )
            {
                if ( area.ScreenInterface != null )
                    area.ScreenInterface.Invalidate();
            }
        }
    }
}
