using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.Views.Settings
{
    /// <summary>
    /// View editing session settings as one SessionSettings object.
    /// </summary>
    public interface IAppSettingsView
    {
        /// <summary>
        /// Gets or sets ProfilerSession.Settings
        /// </summary>
        /// <value>An instance of GaltaVan.Profiler.SessionSettings</value>
        GaltaVan.Profiler.SessionSettings Settings
        {
            get;
            set;
        }

        /// <summary>
        /// Controls whether the view is shown in temporary contexts.
        /// </summary>
        bool VisibleInTemp
        {
            get;
            set;
        }
  
    }
}
