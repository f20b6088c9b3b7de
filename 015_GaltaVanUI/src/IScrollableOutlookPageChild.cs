namespace GaltaVan.UI
{
	/// <summary>
	/// Marks the single child of an outlook tab page that may be taller than the page and is then
	/// scrolled rather than fitted.
	/// </summary>
	public interface IScrollableOutlookPageChild
	{
	}
}
