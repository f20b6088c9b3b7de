namespace GaltaVan.VistaHelper
{
	using System;
	using System.Diagnostics;
	using System.IO;

	/// <summary>
	/// Tells whether the system is Windows Vista or later. IsReallyVista reads the version of
	/// kernel32.dll itself, so a compatibility mode that reports an older system is seen through.
	/// </summary>
	internal static class VistaTools
	{
		internal static bool IsVista()
		{
			OperatingSystem os = Environment.OSVersion;
			return os.Platform == PlatformID.Win32NT && os.Version.Major >= 6;
		}

		internal static bool IsReallyVista()
		{
			if( Environment.OSVersion.Platform != PlatformID.Win32NT )
				return false;

			string kernelPath = Path.Combine( Environment.SystemDirectory, "kernel32.dll" );
			return File.Exists( kernelPath ) && FileVersionInfo.GetVersionInfo( kernelPath ).FileMajorPart >= 6;
		}
	}
}
