/*
 * Profiling target kinds numbered implicitly from None at 0 to ManualLogging at 19. Inserting a
 * member renumbers every later one.
 */
namespace GaltaVan.Profiler
{
    public enum ProfilingType
	{
        None,
        Application,
        Service,
        IIS,
        WebDevServer,
        Silverlight,
		Attach,
		WpfBrowserApplication,
		MemoryDumpImport,
		StartupSolutionTarget,
		SelectedSolutionTarget,
		IISExpress,
		WinStoreApp,
        Remote,
		TestRunner,
		AzureComputeEmulator,
		UnitTest,
		VisualStudioProject,
		VisualStudioSolution,
		ManualLogging,
	}

}
