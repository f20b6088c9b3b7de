using System;

namespace GaltaVan.Profiler
{
	/// <summary>
	/// Looks up the system's special folders.
	/// </summary>
	internal static class FolderUtility
	{
		/// <summary>
		/// The path of folder, or "" where this system has none.
		/// </summary>
		internal static string GetFolderPath(Environment.SpecialFolder folder)
		{
			return Environment.GetFolderPath(folder);
		}
	}
}
