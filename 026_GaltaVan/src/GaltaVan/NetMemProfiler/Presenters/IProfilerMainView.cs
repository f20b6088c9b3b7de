/*
 * Main window contract: a status display with a cancel event, command bindings, layout save and
 * restore, and access to the start, tasks, summary and grid-tooltip sub-views.
 */
using System;

using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public interface IProfilerMainView : IUICommandProvider
    {
        void UpdateStatusInformation( ProfilerStatus status );

        event EventHandler StatusCancelClick;
        UICommandBindingCollection CommandBindings { get; }
        void SaveLayout();
        void RestoreLayout();

        IStartProfilingView StartProfilingView { get; }
        ITasksView TasksView { get; }
        ISummaryView SummaryView { get; }

        IInstanceDetailsToolTipView GridInstanceDetailsToolTipView { get; }
    }
}
