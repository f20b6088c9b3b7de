namespace GaltaVan.WinInterop
{
	/// <summary>
	/// Mapping modes for SetMapMode.
	/// </summary>
	internal enum MM
	{
		MM_TEXT = 1,
		MM_ANISOTROPIC = 8
	}
}
