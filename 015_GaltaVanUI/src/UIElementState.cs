namespace GaltaVan.UI
{
	/// <summary>
	/// Header drawing maps these states to normal, hot or pressed.
	/// </summary>
	public enum UIElementState
	{
		Normal,
		Selected,
		Hover,
		Active,
		Pushed,
		Pulled,
		HoverSelected,
		Disabled
	}
}
