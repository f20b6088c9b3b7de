/*
 * UI mode lifecycle: it is entered with the previous mode, left with the next one, and asked
 * whether a mode change is allowed now.
 */
namespace GaltaVan.UI
{
	public interface IUIMode
	{
		void onEnterMode(IUIMode previousMode);
		void onLeaveMode(IUIMode newMode);
		bool canChangeMode();
	}
}
