namespace GaltaVan.UI.Ext
{
	/// <summary>
	/// Ternary raster operation codes passed to PatBlt and BitBlt.
	/// </summary>
	internal static class Win32Rop
	{
		internal const int PatCopy = 0x00F00021;
		internal const int SrcAnd = 0x008800C6;
		internal const int SrcPaint = 0x00EE0086;
	}
}
