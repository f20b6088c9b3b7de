#region Using directives

using System;
using System.Windows.Forms;

#endregion


namespace GaltaVan.UI
{
	/// <summary>
	/// 
	/// An instance <c>MatrixEvent</c> describes a change to to rows, columns
	/// or cells in a matrix.
	/// 
	/// There are four types of matrix events:
	/// <list type="bullet">
	///		<item>
	///		<term>DATA_CHANGED</term>
	///		<description>
	///		The values in a range of cells have changed. The cells are
	///		described by the startRow, startColumn, nRows and nColumns
	///		fields. If only specific columns or rows have changed, the
	///		startRow/-Column and nRows/-Columns fields can be used to
	///		specify the exact range. 
	///		</description>
	///		</item>
	///		
	///		<item>
	///		<term>ROWHEADER_CHANGED</term>
	///		<description>
	///		The row heading has changed for a given row or rows.
	///		Use the startRow and nRows fields to specify the 
	///		changed row or rows. 
	///		</description>
	///		</item>
	///
	///		<item>
	///		<term>COLUMNHEADER_CHANGED</term>
	///		<description>
	///		The column heading has changed for a given column or columns.
	///		Use the startColumn and nColumns fields to specify the 
	///		changed column or columns. 
	///		</description>
	///		</item>
	///
	///		<item>
	///		<term>SIZE_CHANGED</term>
	///		<description>
	///		The size of the matrix has changed. The id variable will
	///		contain the new dimension of the matrix and all 
	///		event fields can be ignored. 
	///		</description>
	///		</item>
	///	</list>
	///
	/// </summary>
    public sealed class MatrixEvent : ICloneable
    {
		/// The value in the data matrix have changed.
        public const int DATA_CHANGED = 0;

		/// The row headers have changed.
        public const int ROWHEADER_CHANGED = 1;

		/// The column headers have changed.
        public const int COLUMNHEADER_CHANGED = 2;

		/// The size of the matrix have changed.
        public const int SIZE_CHANGED = 3;

		/// The start row of the matrix area that changed.
        public int startRow;

		/// The start column of the matrix area that changed.
        public int startColumn;

		/// The number of rows of the matrix area that changed.
        public int nRows;

		/// The number of column of the matrix area that changed.
        public int nColumns;

		/// The type identifier of the change.
        public int idEvent;

        public MatrixEvent()
        {
        }


        public MatrixEvent(int idEvent, int startRow, int startColumn, int nRows, int nColumns)
        {
            this.idEvent = idEvent;
            this.startRow = startRow;
            this.startColumn = startColumn;
            this.nRows = nRows;
            this.nColumns = nColumns;
        }


        /// <summary>
        /// Puts start and num into the row fields only for ROWHEADER_CHANGED. Every other id,
        /// SIZE_CHANGED and DATA_CHANGED included, puts them into the column fields.
        /// </summary>
        public MatrixEvent(int idEvent, int start, int num)
        {
            this.idEvent = idEvent;

            if(idEvent == ROWHEADER_CHANGED)
            {
                this.startRow = start;
                this.nRows = num;
            }
            else
            {
                this.startColumn = start;
                this.nColumns = num;
            }
        }

        /// <summary>
        /// Copies all five public fields, so changing the clone leaves the original unchanged.
        /// </summary>
        public object Clone()
        {
            return new MatrixEvent(this.idEvent,
                this.startRow, this.startColumn, this.nRows, this.nColumns);
        }
    }
}
