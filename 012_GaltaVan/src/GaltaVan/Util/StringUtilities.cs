using System;

namespace GaltaVan.Util
{
	/// <summary>
	/// String helpers.
	/// </summary>
	public static class StringUtilities
	{
		/// <summary>
		/// Compares two strings ignoring case, culture-independently; two nulls are equal.
		/// </summary>
		public static bool equalsIgnoreCase(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}
	}
}
