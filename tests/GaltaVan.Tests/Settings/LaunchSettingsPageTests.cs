using DevExpress.XtraEditors;
using GaltaVan.NetMemProfiler.Settings;
using GaltaVan.Profiler;
using Xunit;

namespace GaltaVan.Tests.Settings
{
    // The launch page shows the type of the start info it is given, also a Visual Studio target
    // when solution items are not offered otherwise.
    public class LaunchSettingsPageTests
    {
        [Fact]
        public void SelectedSolutionTargetIsShownAsItself()
        {
            using (var page = new LaunchSettingsPage())
            {
                page.StartInfo = new ProfileProcessStartInfo { ProfilingType = ProfilingType.SelectedSolutionTarget };

                var combo = (ComboBoxEdit)page.Controls.Find("processTypeCombo", true)[0];
                Assert.Equal("Selected target of current Visual Studio project", combo.SelectedItem.ToString());
            }
        }

        [Fact]
        public void TypeStaysShownWhenSolutionItemsAreIncluded()
        {
            using (var page = new LaunchSettingsPage())
            {
                page.StartInfo = new ProfileProcessStartInfo { ProfilingType = ProfilingType.Application };
                page.IncludeSolutionItems = true;

                var combo = (ComboBoxEdit)page.Controls.Find("processTypeCombo", true)[0];
                Assert.Equal("Standalone application", combo.SelectedItem.ToString());
            }
        }
    }
}
