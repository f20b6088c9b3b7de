using DevExpress.Mvvm.POCO;
using GaltaVan.NetMemProfiler.Wizards.ViewModels;
using GaltaVan.Profiler;
using Xunit;

namespace GaltaVan.Tests.ViewModels
{
    // The wizard's process selection pages (ProcessSelectionWizardPageViewModel and the attach,
    // import and service pages): the start info each page gives the wizard, and the edition check on
    // the processes a service may start.
    public class ProcessSelectionWizardPageTests
    {
        [Fact]
        public void ImportPage_GivesNoStartInfo_UntilADumpFileIsChosen()
        {
            var page = ImportDumpViewModel.Create(null);

            Assert.Null(page.CreateStartInfo());
            // Validation fails for as long as no dump file is chosen, in step with the null start
            // info.
            Assert.False(page.Validate());

            page.DumpFilePath = @"C:\dumps\app.dmp";
            var info = page.CreateStartInfo();

            Assert.Equal(ProfilingType.MemoryDumpImport, info.ProfilingType);
            Assert.Equal(@"C:\dumps\app.dmp", info.ProgramPath);
        }

        [Fact]
        public void AttachPage_AttachesThroughTheApi_OnlyWhenChosen()
        {
            var page = AttachToProcessViewModel.Create(null);
            Assert.Null(page.CreateStartInfo());

            // An id and a name are enough for a start info. Attaching without the API is the
            // default.
            page.ProcessId = 42;
            page.ProcessName = "app";
            Assert.Equal(AttachType.NoAPI, page.CreateStartInfo().AttachType);

            page.Settings.AttachUsingAPI = true;
            var info = page.CreateStartInfo();

            Assert.Equal(AttachType.UsingAPI, info.AttachType);
            Assert.Equal(42, info.ProcessId);
        }

        [Fact]
        public void ServicePage_OutsideProfessional_ProfilesOnlyTheServiceProcess()
        {
            // Precondition: this test only holds outside the Professional edition.
            Assert.NotEqual(ProfilerEdition.Professional, ProfilerSettings.Edition);

            var page = SelectServiceViewModel.Create(null);

            // Only the started service process may be profiled, so the process choice is hidden.
            Assert.Equal(AllowedProcess.OnlyStarted, page.AllowedProcesses);
            Assert.False(page.SelectProcessesVisible);
            // No service is chosen yet, so there is no start info.
            Assert.Null(page.CreateStartInfo());
        }
    }
}
