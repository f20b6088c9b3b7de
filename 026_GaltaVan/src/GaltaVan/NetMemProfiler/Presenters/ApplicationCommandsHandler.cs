/*
 * Binds a profiler application to a UI command provider by holding both and subscribing to the
 * provider's command-processing and command-update events when constructed.
 */
using System.Windows;

using DevExpress.Xpf.Bars;

using GaltaVan.Diagnostics;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Presenters
{
	/// <summary>
	/// Handler that can be used to handle application level commands in the DevExpress architecture.
	/// </summary>
	public class ApplicationCommandsHandler
	{
		ProfilerApplication m_application;
		IUICommandProvider m_commandProvider;

		public ApplicationCommandsHandler(ProfilerApplication application, IUICommandProvider commandProvider)
		{
			ArgumentChecker.NotNull(application, "application");
			ArgumentChecker.NotNull(commandProvider, "commandProvider");

			m_application = application;
			m_commandProvider = commandProvider;

			// Subscribing stores delegates to this instance in the provider's events, so the
			// provider keeps this handler reachable for as long as the provider itself is
			// reachable.
			commandProvider.ProcessUICommand += commandProvider_ProcessUICommand;
			commandProvider.UpdateUICommand += commandProvider_UpdateUICommand;
		}

		private void commandProvider_UpdateUICommand(object source, UpdateUICommandEventArgs e)
		{
		}

		private void commandProvider_ProcessUICommand(object source, ProcessUICommandEventArgs e)
		{
		}
	}
}
