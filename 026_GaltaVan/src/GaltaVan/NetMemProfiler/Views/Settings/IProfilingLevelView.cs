/*
 * Declares an internal contract for a profiling level with a use-project-settings flag, a settable
 * project and a change event. ServicePicker implements it by forwarding to an embedded panel.
 */
using System;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.Views.Settings
{
    internal interface IProfilingLevelView
    {
        ProfilingLevel ProfilingLevel
        {
            get;
            set;
        }

        bool UseProjectSettings
        {
            get;
            set;
        }

        ProfilerProject Project
        {
            get;
            set;
        }

        event EventHandler ProfilingLevelChanged;
    }
}
