/*
 * Describes one entry of the recent sessions list: a display name, a session file path and an
 * optional command, each set only in a constructor.
 */
using System.Windows.Input;

namespace GaltaVan.NetMemProfiler.Presenters
{
	using GaltaVan.ComponentModel;

	public class RecentSessionFile : ObservableBase
	{
		public RecentSessionFile(ICommand command, string presentationName, string sessionFilePath)
		{
			Command = command;
			PresentationName = presentationName;
			SessionFilePath = sessionFilePath;
		}

		/// <summary>
		/// Leaves Command null. The start page builds all its entries this way, including the
		/// Browse entry with an empty path.
		/// </summary>
		public RecentSessionFile(string presentationName,  string sessionFilePath)
		{
			PresentationName = presentationName;
			SessionFilePath = sessionFilePath;
		}

		public ICommand Command { get; private set; }

		public string PresentationName { get; private set; }

		public string SessionFilePath { get; private set; }
	}
}
