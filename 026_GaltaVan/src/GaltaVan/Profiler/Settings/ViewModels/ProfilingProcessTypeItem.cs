/*
 * Wraps a ProfilingType so that a list of profiling process types can show a readable label, which
 * ToString produces.
 */
namespace GaltaVan.Profiler.Settings.ViewModels
{
    public class ProfilingProcessTypeItem
    {
        internal ProfilingProcessTypeItem(ProfilingType profilingType)
        {
            ProfilingType = profilingType;
        }

        /// <summary>
        /// Set once at construction and never changed afterwards.
        /// </summary>
        public ProfilingType ProfilingType { get; }

        public override string ToString()
        {
            // Several values share one label: IISExpress, WebDevServer and IIS all read as an
            // ASP.NET application. Any value not listed here reads as Unknown.
            switch (ProfilingType)
            {
                case ProfilingType.None:
                    return "None (settings only project)";
                case ProfilingType.IISExpress:
                case ProfilingType.WebDevServer:
                case ProfilingType.IIS:
                    return "ASP.NET application";
                case ProfilingType.Application:
                    return "Standalone application";
                case ProfilingType.Service:
                    return "Windows Service";
                case ProfilingType.Silverlight:
                    return "Silverlight application";
                case ProfilingType.WpfBrowserApplication:
                    return "WPF Browser Application";
                case ProfilingType.StartupSolutionTarget:
                    return "Startup target of current Visual Studio project";
                case ProfilingType.SelectedSolutionTarget:
                    return "Selected target of current Visual Studio project";
                case ProfilingType.WinStoreApp:
                    return "Windows app";
                case ProfilingType.UnitTest:
                    return "Unit tests";
                default:
                    return "Unknown";
            }
        }
    }
}
