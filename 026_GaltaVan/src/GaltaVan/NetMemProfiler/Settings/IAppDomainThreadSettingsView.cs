/*
 * Exposes session settings and a flag that enables the app-domain/thread settings.
 */
using System.Runtime.CompilerServices;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.Settings
{
    public interface IAppDomainThreadSettingsView
    {
        SessionSettings Settings { get; set; }

        bool AppDomainThreadEnabled { get; set; }
    }
}
