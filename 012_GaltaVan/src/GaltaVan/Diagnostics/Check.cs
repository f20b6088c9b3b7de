using System;
using System.Collections;

namespace GaltaVan.Diagnostics
{
	/// <summary>
	/// Checks of the values a method is given; each throws when its check fails.
	/// </summary>
	public static class Check
	{
		public static void ArgumentNotNull(object value, string name)
		{
			if (value == null)
				throw new ArgumentNullException(name);
		}

		/// <summary>
		/// A null collection throws ArgumentNullException, an empty one ArgumentException.
		/// </summary>
		public static void ArgumentNotNullOrEmpty(ICollection value, string name)
		{
			ArgumentNotNull(value, name);
			if (value.Count == 0)
				throw new ArgumentException("The collection may not be empty.", name);
		}

		public static void Require(object value, string name)
		{
			ArgumentNotNull(value, name);
		}

		public static void RequireNotNull(object value, string name)
		{
			ArgumentNotNull(value, name);
		}
	}
}
