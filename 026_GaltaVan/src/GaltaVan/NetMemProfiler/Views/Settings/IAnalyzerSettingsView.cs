/*
 * Declares a settings view contract exposing one settable collection of data collection rules.
 */
using System;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.Views.Settings
{
    public interface IAnalyzerSettingsView
    {
        GaltaVan.Profiler.Memory.DataCollectionRuleCollection DataCollectionRules
        {
            get;
            set;
        }
    }
}
