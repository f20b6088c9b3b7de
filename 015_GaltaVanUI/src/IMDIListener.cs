/*
 * Receives MDI activation and deactivation notifications.
 */
namespace GaltaVan.UI
{
	public interface IMDIListener
	{
		void onMDIActivate();

		void onMDIDeactivate();
	}
}
