using GaltaVan.Profiler;
using GaltaVan.Profiler.Settings.ViewModels;
using DevExpress.XtraEditors;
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

        // The same for the WinForms leak page: choosing "perform actions" is an edit and enables
        // the action check boxes.
        [Fact]
        public void MemLeakPageActionChoiceIsAnEdit()
        {
            var page = new GaltaVan.NetMemProfiler.MemLeakSettingsPage();
            page.Settings = new SessionSettings();
            page.ApplyChanges();

            Field(page, "performActionsRadioButton").Checked = true;
            Assert.True(page.IsModified);
            Assert.True(Field(page, "collectSnapshotCheckbox").Enabled);
        }

        private static CheckEdit Field(object page, string name)
        {
            return (CheckEdit)page.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(page);
        }
    }
}
