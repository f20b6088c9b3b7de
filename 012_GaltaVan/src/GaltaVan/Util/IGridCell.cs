using System;

using GaltaVan.Util.Event;

namespace GaltaVan.Util
{
	/// <summary>
	/// Custom starts at 1000, which leaves room for built-in types after RichTextString.
	/// </summary>
	public enum CellType
	{	
		Unknown = -1,
		AbsoluteTime = 0,
		Float,
		Bool,
		String,
		RichTextString,	// Text with possible rich formatting

		Custom = 1000
	}

	/// <summary>
	/// One grid cell: its type tag and its data.
	/// </summary>
	public interface IGridCell
	{
		CellType getType();
		object getData();
	}

	/// <summary>
	/// A data grid with headers, editing, bundled update notifications and listeners. Lock and
	/// Unlock presumably bracket access.
	/// </summary>
	public interface IGridMatrix
	{
		void Lock();
		void Unlock();

		// The actual data - both for reading and setting values
		IGridCell elementAt(int x, int y);

		// Support for headers
		RichString ColHeaderAt(int x);
		/// <summary>
		/// Headers are indexed separately from the cells.
		/// </summary>
		RichString RowHeaderAt(int y);

		// Size of the matrix, not including ColHeaders and RowHeaders
		SizeI getSize();

		// The following bools denote whether it is possible to expand the use
		// the matrix in the horizontal/vertical direction
		bool getExpandHorizontally();
		/// <summary>
		/// Whether the grid can grow in each direction.
		/// </summary>
		bool getExpandVertically();

		// Edit a cell - i.e. take control of it
		IGridCell startEdit(int x, int y);
		// called when a cell is no longer being edited - called for cells outside the matrix to signal that the cell is
		// again released (i.e. the cell is no longer directly referenced by the holders).
		void endEdit(IGridCell cell);

		// The following two methods allows the event notifications to be bundled together by
		// collecting all events between startUpdate() and endUpdate() and firing them together.

		// returns false if there was already an update process in progress
		bool startUpdate();
		/// <summary>
		/// Must follow a startUpdate so the collected events are fired.
		/// </summary>
		void endUpdate();

		// Methods for updating views
		void AddMatrixListener( IEventListener listener );
		void RemoveMatrixListener( IEventListener listener );
	}

	/// <summary>
	/// Hash code of the object, as opposed to the wrapper's own GetHashCode.
	/// </summary>
	public interface IHashCodedObject
	{
		int GetObjectHashCode();
	}
}
