/*
 * Broadcasts matrix change notifications to matrix listeners. Each public notifier packs a row and
 * column range into a new MatrixEvent, tags it with an event id and passes it to the inherited
 * callListeners. callListener is the override that unpacks one such event for one listener and
 * calls the matching IMatrixListener method.
 */
using GaltaVan.Util;
using GaltaVan.Util.Event;

namespace GaltaVan.UI
{
	public class MatrixMulticaster : EventMulticaster
	{
		/// <summary>
		/// Stored only through the constructor and setter and read back through the getter; nothing
		/// else in this class reads it.
		/// </summary>
		private bool useSynchronEvents;
		public MatrixMulticaster()
		{
		}

		public MatrixMulticaster(bool useSynchronEvents)
		{
			this.useSynchronEvents = useSynchronEvents;
		}

		public void setUseSynchronEvents(bool value)
		{
			useSynchronEvents = value;
		}

		public bool getUseSynchronEvents()
		{
			return useSynchronEvents;
		}

		/// <summary>
		/// Both casts throw InvalidCastException if a listener is not an IMatrixListener or the
		/// event is not a MatrixEvent. An idEvent that matches no case is silently ignored. The
		/// result is always null.
		/// </summary>
		protected override object callListener(IEventListener listener, object e)
		{
			IMatrixListener mx = (IMatrixListener)listener;
			MatrixEvent mxe = (MatrixEvent)e;

			// Invoke the underlying callback
			switch (mxe.idEvent)
			{
				case MatrixEvent.DATA_CHANGED:
					mx.dataChanged(mxe.startRow, mxe.startColumn,
						mxe.nRows, mxe.nColumns);
					break;
				case MatrixEvent.COLUMNHEADER_CHANGED:
					mx.columnHeaderChanged(mxe.startColumn, mxe.nColumns);
					break;
				case MatrixEvent.ROWHEADER_CHANGED:
					mx.rowHeaderChanged(mxe.startRow, mxe.nRows);
					break;
				case MatrixEvent.SIZE_CHANGED:
					mx.sizeChanged();
					break;
			}

			return null;
		}

        /// <summary>
        /// Narrows the inherited callListeners to MatrixEvent so the notifiers below pass typed
        /// events, and makes it reachable from the rest of the assembly.
        /// </summary>
        protected internal void callListeners(MatrixEvent me)
        {
            base.callListeners(me);
        }

        public void rowHeaderChanged(int startRow, int nRows)
		{
			MatrixEvent mx = new MatrixEvent();
			mx.idEvent = MatrixEvent.ROWHEADER_CHANGED;
			mx.startRow = startRow;
			mx.nRows = nRows;
            callListeners(mx);
		}

		public void columnHeaderChanged(int startCol, int nCols)
		{
			MatrixEvent mx = new MatrixEvent();
			mx.idEvent = MatrixEvent.COLUMNHEADER_CHANGED;
			mx.startColumn = startCol;
			mx.nColumns = nCols;
            callListeners(mx);
		}

		public void dataChanged(int startRow, int startColumn, int nRows,
			int nColumns)
		{
			MatrixEvent mx = new MatrixEvent();
			mx.idEvent = MatrixEvent.DATA_CHANGED;
			mx.startRow = startRow;
			mx.nRows = nRows;
			mx.startColumn = startColumn;
			mx.nColumns = nColumns;
            callListeners(mx);
		}

		/// <summary>
		/// A size event carries no range, so its row and column fields keep their default values.
		/// </summary>
		public void sizeChanged()
		{
			MatrixEvent mx = new MatrixEvent();
			mx.idEvent = MatrixEvent.SIZE_CHANGED;
            callListeners(mx);
		}
	}
}
