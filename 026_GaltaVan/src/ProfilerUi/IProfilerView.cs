/*
 * Extends the global-namespace IProfilerView with command display, show and hide, command
 * bindings, and start page, summary and status accessors.
 */
using GaltaVan.UI;

using j;

namespace ProfilerUi
{
    public interface IProfilerView : global::IProfilerView
    {
        void ShowCommand(ProfilingCommand command);

        UICommandBindingCollection Commands { get; }

        void ShowView();

        void HideView();

        StartPagePresenterBase Navigator { get; }

        SummaryPresenterBase Toolbar { get; }

        StatusBinderBase Status { get; }
    }
}
