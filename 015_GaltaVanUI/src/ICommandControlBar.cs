namespace GaltaVan.UI
{
	/// <summary>
	/// A command bar added to a control by an <see cref="ICommandUIBuilder"/>.
	/// </summary>
	public interface ICommandControlBar
	{
		bool Visible { get; set; }
		bool HasPopup { get; }
	}
}
