namespace GaltaVan.UI
{
	/// <summary>
	/// Handles and updates UI commands; each method returns true when it dealt with the command.
	/// </summary>
	public interface IUICommandListener
	{
		bool ProcessCommand(UICommand command, CommandState state);
		bool UpdateCommand(UICommand command, CommandUpdater updater);
	}
}
