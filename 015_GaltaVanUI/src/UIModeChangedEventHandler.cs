namespace GaltaVan.UI
{
	/// <summary>
	/// Signature for UI mode changes.
	/// </summary>
	public delegate void UIModeChangedEventHandler(object source, UIModeChangedEventArgs e);
}
