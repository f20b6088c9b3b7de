/*
 * Defines static UICommand objects for starting or debugging the selected project, the selected
 * web project and the active project. Each is registered with UICommandManager under its own
 * string key when the class's static fields are first initialised.
 */
using GaltaVan.Diagnostics;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
	/// <summary>
	/// Instances carry no state, and the commands are reached through the static fields.
	/// </summary>
	public class VsUiCommand
	{
		public VsUiCommand()
		{

		}
        public static readonly UICommand StartSelectedProject = UICommandManager.AddCommand("vsStartSelectedProject");

        public static readonly UICommand DebugSelectedProject = UICommandManager.AddCommand("vsDebugSelectedProject");

        public static readonly UICommand StartSelectedWebProject = UICommandManager.AddCommand("vsStartSelectedWebProject");

        public static readonly UICommand DebugSelectedWebProject = UICommandManager.AddCommand("vsDebugSelectedWebProject");

        public static readonly UICommand StartProjectActive = UICommandManager.AddCommand("vsStartProjectActive");

    }
}
