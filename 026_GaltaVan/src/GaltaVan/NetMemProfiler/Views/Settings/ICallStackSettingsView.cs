/*
 * Declares a settings view contract with a settable CallStacksSettings object and ten independent
 * boolean properties, each readable and writable. The flags cover collecting JIT and unmanaged
 * stack traces and caller information, the three Disable options, collectibles support, the
 * allocation rejit workaround, NotOnStartup and ReflectionSettings. Nothing in the interface ties
 * any flag to the settings object, so an implementation decides how they relate.
 */
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.Views.Settings
{
  	public interface ICallStackSettingsView
    {
        GaltaVan.Profiler.CallStacksSettings CallStackSettings
        {
            get;
            set;
        }

        bool CollectJITStackTraces
        {
            get;
            set;
        }

        bool CollectUnmanagedStackTraces
        {
            get;
            set;
        }

        bool CollectCallerInfo
        {
            get;
            set;
        }

        bool DisableStackFastForward
        {
            get;
            set;
        }

        bool DisabledInternalProxyTypes
        {
            get;
            set;
        }

        bool DisableReportingAllocatorDeallocFunc
        {
            get;
            set;
        }

        bool EnableCollectiblesSupport
        {
            get;
            set;
        }

        bool AllocRejitWorkaroundSetting
        {
            get;
            set;
        }

        bool NotOnStartup
        {
            get;
            set;
        }

        bool ReflectionSettings
        {
            get;
            set;
        }
    }
}
