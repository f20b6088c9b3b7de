/*
 * Enums describing how a profiled process is found and started: its kind, connect action, allowed
 * processes, filter mode, profiling target, attach method, Silverlight start mode, web server
 * version and unit test framework. Each enum's 0 member is the value a default-initialized field
 * holds.
 */
namespace GaltaVan.Profiler.VsIntegration.Serialization
{
    public enum ProcessType
    {
        Any = 0,
        Unmanaged = 1,
        Managed = 2,
        Silverlight = 3,
    }

    public enum ProfilerConnectAction
    {
        None = 0,
        RequestUrl = 1,
        RunProgram = 2
    }

    public enum AllowedProcess
    {
        FirstManaged = 0,
        OnlyStarted = 1,
        All = 2,
    }

    public enum ProcessFilterType
    {
        Include = 0,
        Exclude = 1,
    }

    public enum ProfilingType
    {
        None = 0,
        Application = 1,
        Service = 2,
        IIS = 3,
        WebDevServer = 4,
        Silverlight = 5,
        Attach = 6,
        WpfBrowserApplication = 7,
        MemoryDumpImport = 8,
        StartupSolutionTarget = 9,
        SelectedSolutionTarget = 10,
        IISExpress = 11,
        WinStoreApp = 12,
        Remote = 13,
        TestRunner = 14,
        AzureComputeEmulator = 15,
        UnitTest = 16,
        VisualStudioProject = 17,
    }

    public enum AttachType
    {
        UsingAPI = 0,
        NoAPI = 1,
    }

    /// <summary>
    /// Only the first member is numbered; the rest count up from it, so
    /// OutOfBrowserApplicationPackage is 1 and IIS is 5.
    /// </summary>
    public enum SilverlightStartType
    {
        ApplicationPackage = 0,
        OutOfBrowserApplicationPackage,
        WebDevServer,
        RequestUrl,
        IISExpress,
        IIS,
    }

    public enum WebDevVersion
    {
        /// <summary>
        /// The numbers are indexes, not version numbers: Version4 has the value 1.
        /// </summary>
        Version2 = 0,
        Version4 = 1,
    }

    public enum UnitTestFramework
    {
        VsTest = 0,
        NUnit = 1,
        XUnit = 2,
        DotNetCore = 3,
        Custom = 4
    }
}
