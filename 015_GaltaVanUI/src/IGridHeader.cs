/*
 * Header text for a grid, flagged as rich text or plain.
 */
namespace GaltaVan.UI
{
	public interface IGridHeader
	{
		bool isRTF();
		string getText();
	}
}
