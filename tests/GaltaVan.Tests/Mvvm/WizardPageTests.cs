using System.ComponentModel;
using System.Collections.Generic;
using DevExpress.Mvvm.POCO;
using GaltaVan.ComponentModel;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.Wizards.ViewModels;
using Xunit;

namespace GaltaVan.Tests.Mvvm
{
    // A wizard page as the wizard presenter builds it (ViewModelSource): its rules run through
    // WizardPageViewModel.Validate and through the IDataErrorInfo lookups of the bound editors.
    public class WizardPageTests
    {
        [Fact]
        public void ResourcesPage_ChangeRaisesSettingsChanged_AndPageValidates()
        {
            // Created the way the presenter creates it, so the property setter behaves as it does
            // in the wizard.
            var page = ViewModelSource.Create<DefineResourcesViewModel>();
            int changes = 0;
            page.SettingsChanged += (s, e) => changes++;

            // One property change raises SettingsChanged once.
            page.EnableResourceTracker = true;

            Assert.Equal(1, changes);
            Assert.True(page.Validate());
            // A successful Validate also marks the page as validated.
            Assert.True(page.IsValidated);
        }

        [Fact]
        public void Help_ShowsThePageTopic_OnlyWhenAProviderIsSet()
        {
            var page = ViewModelSource.Create<DefineResourcesViewModel>();
            // With no HelpProvider, Help does nothing; only the call after the provider is set
            // records a topic.
            page.Help();

            var help = new RecordingHelp();
            page.HelpProvider = help;
            page.Help();

            Assert.Equal(new[] { "GaltaVan.NetMemProfiler.NativeResourcesTracker" }, help.Topics);
        }

        [Fact]
        public void FailedRule_FailsTheCommit_AndIsShownOnlyForItsProperty()
        {
            var page = new PathPage();
            var editors = (IDataErrorInfo)page;

            // Rules run only through Validate; an empty path fails it.
            Assert.False(page.Validate());
            Assert.Equal("A path must be given.", editors["Path"]);
            // Errors are looked up by the property name given to AddError, so another name gives
            // null.
            Assert.Null(editors["Other"]);

            page.Path = @"C:\app.exe";
            Assert.True(page.Validate());
            // A successful run clears the error of the earlier run.
            Assert.Null(editors["Path"]);
        }

        private sealed class PathPage : WizardPageViewModel
        {
            /// <summary>
            /// A field is enough here, since errors are keyed by the name string and not by a
            /// member.
            /// </summary>
            public string Path;

            public override void ValidateCore(ModelValidator validator)
            {
                if (string.IsNullOrEmpty(this.Path))
                    validator.AddError("Path", "A path must be given.");
            }
        }

        private sealed class RecordingHelp : IHelpProvider
        {
            public readonly List<string> Topics = new List<string>();

            /// <summary>
            /// Left empty, as the test only records topics.
            /// </summary>
            public void ShowHelpContents()
            {
            }

            public void ShowHelpTopic(string topicId)
            {
                this.Topics.Add(topicId);
            }
        }
    }
}
