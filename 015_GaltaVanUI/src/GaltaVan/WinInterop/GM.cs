namespace GaltaVan.WinInterop
{
	/// <summary>
	/// Graphics modes for SetGraphicsMode; world transforms only apply in GM_ADVANCED.
	/// </summary>
	internal enum GM
	{
		GM_COMPATIBLE = 1,
		GM_ADVANCED = 2
	}
}
