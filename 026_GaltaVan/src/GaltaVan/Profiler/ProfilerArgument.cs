namespace GaltaVan.Profiler
{
    /// <summary>
    /// Command-line argument names. The members take implicit values in declaration order, so
    /// inserting or reordering a member changes the value of every member after it.
    /// </summary>
    enum ProfilerArgument
    {
        Open,                   // Open UI - text
        NoUI,
        DelayCleanup,           // No cleanup of allocations until snapshot is taken, ussed for leaktracing - text
        RootIdentification,     // Enables root identification - number
        DisableInlining,        // Forces disabling of inlining that might hide indicidual function calls - text
        DisposeTracker,         // Enables dispose tracking - number
        NativeProfiling,        // Enables native profiling - text
        HeapUtil,               // Enables HeapUtilities (heap walking) - text
        CollectRealtime,        // Collect realtime data - number
        MaxCollectedMemory,     // MaxCollectedMemory - number, bytes
        MaxUncollectedMemory,   // MaxUncollectedMemory - number, bytes
        SessionPrompt,          // Forces session prompt, can be used with other session options - text
        SessionFolder,          // Startup session folder - text
        SessionFile,            // Startup session file - text
        MemLeakPrompt,          // Prompt for mem leak action - text
        MemLeakCollect,         // Collect mem leaks and exit - text
        MemLeakStartUI,         // Start UI even when mem leaks are collected and there are no new - Text
        MemLeakStopSession,     // Stop profiling session - Text
        ASP,                    // Starts an ASP.NET session with startup options (STARTUP, STARTUP:SESSION)
        Service,                // Starts an service
        Program,                // Starts an program
        CollectCallStacks,      // Call stacks collector type
        MemLeakSuspend,
        AutoSaveSnapshots,
        IncludeInstanceData,    // Whether instance data is collected
        AllowSessionSelect,     // Whether argument prompt may be suppressed by prompt request flag in the agent
        MaxSoftwareSnapshots,
        LoadDebugSymbols,       // Wheter project assembly debug information should be loaded or not.
        EnableLogging,          // Enable singature logging.
        EnableLowTrust,
        DebugMode,              // Enable debug mode, without check for existing profiler agent
        Project,                // Sets the project.
        AutoCollect,
        SaveProject,            // If a temporary project is used, it's saved with the default name for temporary project (profiler.ds) 
        ResourceTracker,        // Atomically enable resource tracking
        ReturnPassthrough,      // Record return for passed through calls. (Only applicable for JIT/Appdomain)
        HeapWalk,               // Force heap walking even if probably not needed
        AppDomainTracker,       // Atomically enable AppDomainTracker
        ThreadTracker,          // Atomically enable ThreadTracker
        ShadowSymbols,          // Enable shadow symbols. Used for Dispose Tracker for 2.0 and 3.0 or for decorated functions.
        PGO,                    // Enable native profile guided optimization
        AppDataPath,            // Change the path for the profiler application data path
        BasePath,               // Change the path for the profiler base path
        CallbackBasePath,       // Change the path for the callbacks
        CollectAndExit,         // Take an snapshot and return exit
        Attach,                 // Attach the profiler to running process
        DbgAttach,              // Used to wait for debugger attach
        Install,                // Commands the profiler to perform a non-permanent install of itself 
        LocalInstall,           // Use local install
        TemporaryInstall,       // Use temporary install scope
        ProfilingLevel,         // Whether the profiler should be started in realtime mode, only or with intrumentation and full instance tracking
        InstanceTracking,       // Whether instance tracking is enabled or not
        PeakSnapshot,
        PeakSnapshotTreshold,
        InstallAndRegister,     // Same as Install plus adding application settings
        ControlPanel,           // Opens the control panel
        Release,
        Import,                 // Imports profiler data
        Help,
        WorkingDir,
        SilverlightXap,
        SilverlighOob,
        SilverlightUrl,
        RemoteService,          // Opens the specified remote service
        RemoteAgentPort,        // Specifies the remote agent port
        AppPools,               // Show/work with IIS application pools
        ProcessSelection,
        ProfilingType,          // Profiling Type
        MsBuildLogFormat,       // ms-build output.
        AttachType,             // Attach type
        Property,               // External key/value
        TestAssemblies,         // Test Assemblies to profile
        ToolPath,               // Path to NetMemProfileTest.exe.
        Architecture,           // CPU Architecture to use.
        TestFramework,          // Test Framework to use.
        SessionEnd,             // Start Session end
        NmpCorePath,            // Override path to NmpCore
        OutOfProc,              // Whether out-of-proc profiling is enabled or not
        PackageDirectory,       // Overrides the package directory location
        ProfilerId,             // Sets the profile Id
        TestCaseSessionFile,     // Test run case session file, with format: "{0}\{1} - {2}.s# memprofiler".
                                    //      {0}: Test run path
                                    //      {1}: Test fixture name (class name)
                                    //      {2}: Test case name (method name)
        TestSessionFile,        // Test run session file, with format: "{0}\Test Run #- {1}.s# memprofiler"
                                    //      {1}: Test run starttime
        TestSessionFileEvent    // Defines when the session file should be written. Values: Fixture, Case, or Run 
    }
}
