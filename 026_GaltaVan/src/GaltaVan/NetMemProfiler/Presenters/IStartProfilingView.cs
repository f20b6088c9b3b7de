/*
 * Start-page contract. A presenter fills the page with recent session files and profiler guides
 * and enables each profiling type separately. User actions come back as click events carrying the
 * chosen profiling type, session path or guide. The view is IDisposable, so its owner must dispose
 * it.
 */
using GaltaVan.Profiler;
using System;
using System.Windows.Forms;

using GaltaVan.NetMemProfiler.Guides;
using GaltaVan.NetMemProfiler.ViewModels;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public interface IStartProfilingView : IProfilerView, IDisposable
    {
        event EventHandler<ProfilingTypeEventArgs> StartProfilingClick;
        void SetStartProfilingEnabled(ProfilingType profilingType, bool enabled);
        void SetRecentSessionFiles(RecentSessionFile[] sessionFiles);
        event EventHandler<SessionPathEventArgs> RecentSessionClick;

        void SetProfilerGuides(IProfilerGuide[] guides);
        event EventHandler<ProfilerGuideEventArgs> ProfilerGuideClick;

        string ProfilingTitle { get; set; }
        string ProductionProfilingTitle { get; set; }

        bool AllowVsProject { get; set; }

        StartProfilingPanel ActivePanel { get; set; }

        bool Visible { get; set; }
    }
}
