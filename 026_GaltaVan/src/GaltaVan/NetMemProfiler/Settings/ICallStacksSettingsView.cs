/*
 * Call-stack settings page: it holds a CallStacksSettings object and one Enabled flag per option,
 * so a presenter can switch single options on or off without touching the settings themselves.
 */
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.Settings
{
    public interface ICallStacksSettingsView
    {
        CallStacksSettings Settings { get; set; }

        bool NativeStacksEnabled { get; set; }

        bool MaxStackWalkEnabled { get; set; }

        bool MaxStackNativeFramesEnabled { get; set; }

        bool IncludeNativeEnabled { get; set; }

        bool HookExportedEnabled { get; set; }

        bool IncludeManagedEnabled { get; set; }

        bool MaxStackDepthEnabled { get; set; }
        
        bool ManagedEntryEnabled { get; set; }

        bool StackReducerEnabled { get; set; }

        bool StackReducerSettingsEnabled { get; set; }
    }
}
