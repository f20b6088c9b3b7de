namespace GaltaVan.UI
{
	/// <summary>
	/// From fully transparent through to fully opaque.
	/// </summary>
	public enum Translucency
	{
		Transparent,
		Translucent,
		Opaque
	}
}
