/*
 * Receives a callback when its owner is shown and another when it is hidden.
 */
namespace GaltaVan.UI
{
	public interface IDisplayStateListener
	{
		void OnShow();
		void OnHide();
	}
}
