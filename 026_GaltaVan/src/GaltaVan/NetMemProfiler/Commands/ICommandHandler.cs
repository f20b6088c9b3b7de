using System.ComponentModel.Design;
using System.Threading.Tasks;

using GaltaVan.Mvvm;

namespace GaltaVan.NetMemProfiler.Commands
{
	/// <summary>
	/// Runs the host's menu commands for one window, or for the application when no window has
	/// the focus.
	/// </summary>
	internal interface ICommandHandler
	{
		bool IsSupported(CommandID commandID);

		/// <summary>
		/// Queues the command; the task ends when it has run.
		/// </summary>
		Task PostCommand(CommandID commandID);

		/// <summary>
		/// Whether the command is enabled, null when it is unknown here; commandData gives its
		/// text and checked state.
		/// </summary>
		bool? QueryCommandStatus(CommandID commandID, out NewCommandData commandData);
	}
}
