using System;
using System.Globalization;

namespace GaltaVan.Util
{
	/// <summary>
	/// Tells a LocaleChangeListener that the culture in use has changed.
	/// </summary>
	public class LocaleChangeEvent : EventArgs
	{
		public LocaleChangeEvent(CultureInfo culture)
		{
			this.Culture = culture;
		}

		public CultureInfo Culture { get; }
	}
}
