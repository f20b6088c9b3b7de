/*
 * Starts and stops flashing, optionally flashing the parent as well.
 */
namespace GaltaVan.UI
{
	public interface IFlashControl
	{
		void BeginFlash(bool flashParent);
		void EndFlash();
	}
}
