using System;
using Microsoft.Win32;

namespace GaltaVan.Profiler
{
	/// <summary>
	/// Finds the tools that come with the installed build tools and development environments.
	/// </summary>
	internal static class VisualStudioInstance
	{
		/// <summary>
		/// The folder of the newest registered MSBuild, or "" when none is registered.
		/// </summary>
		internal static string FindMSBuildFolderPath()
		{
			using (var toolsVersions = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\MSBuild\ToolsVersions"))
			{
				if (toolsVersions == null)
					return string.Empty;

				Version bestVersion = null;
				string bestPath = string.Empty;
				foreach (string name in toolsVersions.GetSubKeyNames())
				{
					Version version;
					if (!Version.TryParse(name, out version) || (bestVersion != null && version <= bestVersion))
						continue;

					using (var key = toolsVersions.OpenSubKey(name))
					{
						var path = key?.GetValue("MSBuildToolsPath") as string;
						if (!string.IsNullOrEmpty(path))
						{
							bestVersion = version;
							bestPath = path;
						}
					}
				}

				return bestPath;
			}
		}
	}
}
