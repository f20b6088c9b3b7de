/*
 * Derives an internal calendar type from the standard Gregorian calendar.
 */
using System.Globalization;

namespace GaltaVan.Util
{
	internal class InternalCalendar : System.Globalization.GregorianCalendar
	{
		private long _getTimeInMillis()
		{
			return 0;
		}

		private void _setTimeInMillis(long timeInMillis)
		{
		}
	}

}
