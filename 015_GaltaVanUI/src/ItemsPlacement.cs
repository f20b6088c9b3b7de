namespace GaltaVan.UI
{
	/// <summary>
	/// Where the items of an items command are shown.
	/// </summary>
	public enum ItemsPlacement
	{
		Menu,
		SubMenu,
		List,
		MenuAndList
	}
}
