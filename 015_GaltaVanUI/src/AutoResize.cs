/*
 * Flags enum, so HORIZONTAL and VERTICAL combine into BOTH (3), while NONE is 0.
 */
using System;

namespace GaltaVan.UI
{
	[Flags]
	public enum AutoResize
	{
		NONE = 0,
		HORIZONTAL = 1,
		VERTICAL = 2,
		BOTH = HORIZONTAL | VERTICAL
	}
}
