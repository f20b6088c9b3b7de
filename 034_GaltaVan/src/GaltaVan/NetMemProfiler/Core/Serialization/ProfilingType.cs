using System;

using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

using System.Xml.Serialization;
using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization
{
    /// <summary>
    /// Specifies the type of profiling - typically the type of the profiled application.
    /// </summary>
    public enum ProfilingType
    {
        /// <summary>
        /// No set profiling type.
        /// </summary>
        None = 0,
        
        /// <summary>
        /// A local application, either started from this instance of The .NET Memory Profiler or from another
        /// process (such as Visual Studio).
        /// </summary>
        Application = 1,
        
        /// <summary>
        /// A Windows service (not supported in all editions).
        /// </summary>
        Service = 2,
        
        /// <summary>
        /// A hosted web application running in Internet Information Services (IIS) (not supported in all editions).
        /// </summary>
        IIS = 3,
        /// <summary>
        /// A web application running in Visual Studio's lightweight development web server (not supported in all editions).
        /// </summary>
        WebDevServer = 4,

        /// <summary>
        /// A Silverlight application (not supported in all editions).
        /// </summary>
        Silverlight = 5,

        /// <summary>
        /// A locally running .NET process that is attached to (not supported in all editions).
        /// </summary>
        Attach = 6,

        /// <summary>
        /// A Windows Presentation Framework (WPF) browser application (.xbap) (not supported in all editions).
        /// </summary>
        WpfBrowserApplication = 7,

        /// <summary>
        /// Analysis of a memory dump (only supported in Enterprise edition).
        /// </summary>
        MemoryDumpImport = 8,

        /// <summary>
        /// Profiling an application defined as the startup project in a Visual Studio solution.
        /// </summary>
        StartupSolutionTarget = 9,

        /// <summary>
        /// Profiling an application or project defined as the selected startup target in a Visual Studio solution.
        /// </summary>
        SelectedSolutionTarget = 10,

        /// <summary>
        /// A web application running in IIS Express (not supported in all editions).
        /// </summary>
        IISExpress = 11,

        /// <summary>
        /// A Windows Store application (not supported in all editions).
        /// </summary>
        WinStoreApp = 12,

        /// <summary>
        /// Requires a separate profiler remote agent on another machine.
        /// This for example enables profiling of applications running on iOS devices, and Windows 10 UWP applications
        /// running on other machines without The .NET Memory Profiler installed.
        /// Some functionality may be limited.
        /// </summary>
        Remote = 13,

        /// <summary>
        /// Executes unit tests in an application.
        /// </summary>
        TestRunner = 14,

        /// <summary>
        /// A Cloud services (Azure) project running in an emulating compute emulator.
        /// </summary>
        AzureComputeEmulator = 15,
        
        /// <summary>
        /// Reserved for future use.
        /// </summary>
        UnitTest = 16,

        /// <summary>
        /// Profiling the currently loaded Visual Studio project (only supported by extension).
        /// </summary>
        VisualStudioProject = 17
    }
}
