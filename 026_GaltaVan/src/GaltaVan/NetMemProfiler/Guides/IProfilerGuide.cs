using System.Drawing;

using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Presenters;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.Guides
{
    /// <summary>
    /// A profiler guide offered on the start page and in the tasks pane. The guide creates the
    /// runner that leads the user through its steps in an active session.
    /// </summary>
    public interface IProfilerGuide
    {
        string Title { get; }

        FormattedText Description { get; }

        Image Image { get; }

        /// <summary>
        /// Gets whether the guide can be used when attaching to a running process.
        /// </summary>
        bool AllowAttach { get; }

        ProfilerGuideRunner CreateRunner(IProfilerMainPresenter mainPresenter);

        bool CanCreateRunner(ActiveSession session, out string errorString);

        /// <summary>
        /// Adjusts the settings of a session started for the guide to what the guide needs.
        /// </summary>
        void InitSettings(SessionSettings settings);
    }
}
