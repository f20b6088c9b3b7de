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

                var nativeStacks = (DevExpress.XtraEditors.CheckEdit)page.Controls.Find("nativeStacksCheckbox", true)[0];
                nativeStacks.Checked = !settings.CallStacksSettings.PerformNativeStackWalk;

                Assert.True(page.IsModified);
                Assert.NotEqual(nativeStacks.Checked, settings.CallStacksSettings.PerformNativeStackWalk);

                page.ApplyChanges();

                Assert.Equal(nativeStacks.Checked, settings.CallStacksSettings.PerformNativeStackWalk);
                Assert.False(page.IsModified);
            }
        }
    }
}
