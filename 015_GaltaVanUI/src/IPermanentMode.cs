/*
 * UI mode that is told when a temporary mode takes over and when control returns from it.
 */
namespace GaltaVan.UI
{
	public interface IPermanentMode : IUIMode
	{
		void onEnterTemporaryMode(IUIMode temporaryMode);
		void onRestoreMode(IUIMode fromTemporaryMode);
	}
}
