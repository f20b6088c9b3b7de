/*
 * Five border drawing styles for controls, from none to sunken.
 */
using System;

namespace GaltaVan.UI
{
	public enum ControlBorderStyle
	{
		None,
		Single,
		SunkenSingle,
		Raised,
		Sunken
	}
}
