using System.Windows.Forms;
using GaltaVan.NetMemProfiler.Settings;
using GaltaVan.Profiler;
using Xunit;

namespace GaltaVan.Tests.VsIntegration
{
    // A Visual Studio option page edits a copy of the settings: the frame asks whether it is
    // dirty and, on Apply, the page writes only its own settings back.
    public class OptionPagesTests
    {
        [Fact]
        public void CallStacksPageAppliesItsEditsOnlyWhenApplied()
        {
            var settings = new SessionSettings();
            using (var page = new CallStacksSettingsPage())
            {
                page.Settings = settings;
                Assert.False(page.IsModified);

                // The checkbox is looked up by its control name, so renaming it breaks this test.
                var nativeStacks = (DevExpress.XtraEditors.CheckEdit)page.Controls.Find("nativeStacksCheckbox", true)[0];
                nativeStacks.Checked = !settings.CallStacksSettings.PerformNativeStackWalk;

                Assert.True(page.IsModified);
                // Until Apply, the edit stays in the page's copy and the settings passed in are
                // untouched.
                Assert.NotEqual(nativeStacks.Checked, settings.CallStacksSettings.PerformNativeStackWalk);

                page.ApplyChanges();

                Assert.Equal(nativeStacks.Checked, settings.CallStacksSettings.PerformNativeStackWalk);
                // Applying writes the copy back and clears the dirty state.
                Assert.False(page.IsModified);
            }
        }

        /// <summary>
        /// Exposes the page's edit copy, so settings can be changed without going through the
        /// controls.
        /// </summary>
        private sealed class SnapshotsPage : SnapshotsSettingsPage
        {
            internal SessionSettings Edited => this.EditSettings;
        }

        [Fact]
        public void SnapshotsPageAppliesTheAutoStopSettings()
        {
            var settings = new SessionSettings();
            using (var page = new SnapshotsPage())
            {
                page.Settings = settings;
                // These edits go to the copy. Only ApplyChanges writes them to the settings
                // object.
                page.Edited.AutoCollectSnapshots = true;
                page.Edited.AutoStopSession = true;
                page.Edited.AutoCollectStopCount = 5;

                page.ApplyChanges();

                Assert.True(settings.AutoStopSession);
                Assert.Equal(5, settings.AutoCollectStopCount);
            }
        }

        [Fact]
        public void GeneralPageCountsTheAppDomainTrackerAsAnEdit()
        {
            using (var page = new GeneralSettingsPage())
            {
                page.Settings = new SessionSettings();
                Assert.False(page.IsModified);

                var appDomains = (DevExpress.XtraEditors.CheckEdit)page.Controls.Find("enableAppDomainTrackerCheckBox", true)[0];
                // Toggles from whatever the default is, so the test does not depend on it.
                appDomains.Checked = !appDomains.Checked;

                Assert.True(page.IsModified);
            }
        }
    }
}
