namespace GaltaVan.Profiler.Settings.ViewModels
{
    /// <summary>
    /// Wraps a ProfilingType for display; ToString supplies the label shown in the list.
    /// </summary>
    public class ProfilingProcessTypeItem
    {
        internal ProfilingProcessTypeItem(ProfilingType profilingType)
        {
            ProfilingType = profilingType;
        }

        public ProfilingType ProfilingType { get; }

        public override string ToString()
        {
            switch (ProfilingType)
            {
                case ProfilingType.NotProfiled:
                    return "None (settings only project)";
                // The IIS Express and IIS kinds share one label.
                case ProfilingType.IISExpressService:
                case ProfilingType.IISExpressAppHost:
                case ProfilingType.IISService:
                    return "ASP.NET application";
                case ProfilingType.Standalone:
                    return "Standalone application";
                case ProfilingType.WindowsService:
                    return "Windows Service";
                case ProfilingType.Silverlight:
                    return "Silverlight application";
                case ProfilingType.WPFBrowser:
                    return "WPF Browser Application";
                case ProfilingType.VSCurrentProject:
                    return "Startup target of current Visual Studio project";
                case ProfilingType.VSCurrentProjectTarget:
                    return "Selected target of current Visual Studio project";
                case ProfilingType.UniversalAppLive:
                    return "Windows app";
                case ProfilingType.UnitTest:
                    return "Unit tests";
                // Any value not listed here, including values added to the enum later, shows as
                // "Unknown".
                default:
                    return "Unknown";
            }
        }
    }
}
