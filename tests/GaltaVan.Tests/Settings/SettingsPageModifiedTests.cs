using GaltaVan.Profiler;
using GaltaVan.Profiler.Settings.ViewModels;
using Xunit;

namespace GaltaVan.Tests.Settings
{
    // The settings dialog enables Apply from the pages' Changed event: loading settings into a
    // page must not count as an edit, an edit of a field must (and updates what the page derives
    // from it).
    public class SettingsPageModifiedTests
    {
        [Fact]
        public void OnlyFieldEditsMarkThePageModified()
        {
            var page = MemoryLeakViewModel.Create();
            int changed = 0;
            page.Changed += (s, e) => changed++;

            page.Settings = new SessionSettings();
            Assert.Equal(0, changed);
            Assert.False(page.IsModified);

            page.Settings.MemLeakAction = MemoryLeakAction.PerformActions;
            Assert.Equal(1, changed);
            Assert.True(page.IsModified);
            // What the page derives from the settings follows the edit.
            Assert.True(page.AreActionsEnabled);
        }
    }
}
