using System.Diagnostics;

namespace GaltaVan.Diagnostics
{
	/// <summary>
	/// Debugging aids for states that should not occur: in debug builds they stop in an attached
	/// debugger or report the failure; in other builds the calls are left out.
	/// </summary>
	public static class Debug
	{
		[Conditional("DEBUG")]
		public static void BreakFunc()
		{
			if (Debugger.IsAttached)
				Debugger.Break();
		}

		[Conditional("DEBUG")]
		public static void Fail(string message)
		{
			System.Diagnostics.Debug.Fail(message);
		}

		[Conditional("DEBUG")]
		public static void NotNull(object value, string name)
		{
			System.Diagnostics.Debug.Assert(value != null, name + " is null.");
		}
	}
}
