/*
 * Declares delegate types for element notifications and element set notifications.
 */
using GaltaVan.Util;

namespace GaltaVan.Util
{
	public delegate void ElementEventHandler(object source, ElementEventArgs e);

	public delegate void ElementSetEventHandler(object source, ElementSetEventArgs e);
}
