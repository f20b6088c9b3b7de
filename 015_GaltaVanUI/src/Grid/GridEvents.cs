/*
 * Declares the handler delegate for row-range events, such as the row-height changes raised by
 * grid contents.
 */
using System.Security.Permissions;

namespace GaltaVan.UI.Grid
{
	#region RowRange events and delegates

	public delegate void RowRangeEventHandler(object sender, RowRangeEventArgs e);
	#endregion

} //GaltaVan.UI.Grid
