using GaltaVan.NetMemProfiler.Settings;
using GaltaVan.Profiler;
using Xunit;

namespace GaltaVan.Tests.Settings
{
    // The settings pages enable their options from the edited settings: they follow the
    // settings as they change, and a read-only page (settings of a running session) offers none.
    public class SettingsEditorRulesTests
    {
        /// <summary>
        /// The views only record what the editors set, so the rules can be checked without a
        /// window.
        /// </summary>
        private sealed class AppDomainThreadView : IAppDomainThreadSettingsView
        {
            public SessionSettings Settings { get; set; }
            public bool AppDomainThreadEnabled { get; set; }
        }

        private sealed class CallStacksView : ICallStacksSettingsView
        {
            public CallStacksSettings Settings { get; set; }
            public bool NativeStacksEnabled { get; set; }
            public bool MaxStackWalkEnabled { get; set; }
            public bool MaxStackNativeFramesEnabled { get; set; }
            public bool IncludeNativeEnabled { get; set; }
            public bool HookExportedEnabled { get; set; }
            public bool IncludeManagedEnabled { get; set; }
            public bool MaxStackDepthEnabled { get; set; }
            public bool ManagedEntryEnabled { get; set; }
            public bool StackReducerEnabled { get; set; }
            public bool StackReducerSettingsEnabled { get; set; }
        }

        [Fact]
        public void AppDomainAndThreadOptions_AreOffWithNativeProfilingOrWhenReadOnly()
        {
            var view = new AppDomainThreadView();
            var settings = new SessionSettings();
            var editor = new AppDomainThreadSettingsEditor(view) { Settings = settings };
            // Assigning Settings to the editor also hands the same object to the view.
            Assert.Same(settings, view.Settings);
            Assert.True(view.AppDomainThreadEnabled);

            // The editor follows changes made to the settings after assignment, with no need to
            // assign them again.
            settings.EnableNativeProfiling = true;
            Assert.False(view.AppDomainThreadEnabled);

            settings.EnableNativeProfiling = false;
            // Read-only wins: native profiling is off again, yet the option stays disabled.
            editor.IsReadOnly = true;
            Assert.False(view.AppDomainThreadEnabled);
        }

        [Fact]
        public void NativeStackOptions_FollowNativeStackWalking()
        {
            var view = new CallStacksView();
            var settings = new CallStacksSettings();
            var editor = new CallStacksSettingsEditor(view) { Settings = settings };
            Assert.True(view.NativeStacksEnabled);
            // While native stacks are not walked, the options that depend on the walk are off.
            Assert.False(view.MaxStackWalkEnabled || view.IncludeNativeEnabled || view.ManagedEntryEnabled);

            settings.PerformNativeStackWalk = true;
            Assert.True(view.MaxStackWalkEnabled && view.MaxStackNativeFramesEnabled && view.IncludeNativeEnabled && view.ManagedEntryEnabled);

            editor.IsReadOnly = true;
            // Read-only also turns off the options that were on a moment ago.
            Assert.False(view.NativeStacksEnabled || view.MaxStackWalkEnabled || view.StackReducerEnabled);
        }
    }
}
