namespace GaltaVan.Profiler
{
	/// <summary>
	/// The install state of a Windows Installer component (msi.h).
	/// </summary>
	internal enum INSTALLSTATE
	{
		INSTALLSTATE_LOCAL = 3,
		INSTALLSTATE_SOURCE = 4
	}
}
