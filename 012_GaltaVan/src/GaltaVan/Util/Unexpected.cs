using System;
using GaltaVan.Diagnostics;

namespace GaltaVan.Util
{
	/// <summary>
	/// Forwards unexpected exceptions to the exception manager.
	/// </summary>
	public sealed class Unexpected {

		public static void exception(Exception e)
		{
			// Only forwards; what happens to e is decided entirely by ExceptionManager.
			ExceptionManager.UnexpectedException(e);
		}
	}
}
