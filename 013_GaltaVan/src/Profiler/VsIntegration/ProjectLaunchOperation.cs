namespace GaltaVan.Profiler.VsIntegration
{
    /// <summary>
    /// How the debugger starts the project; the values are those of the debug target's dlo field
    /// (DEBUG_LAUNCH_OPERATION and _DEBUG_LAUNCH_OPERATION4).
    /// </summary>
    public enum ProjectLaunchOperation
    {
        AlreadyRunning = 0,
        CreateProcess = 1,
        Custom = 2,
        LaunchByWebServer = 3,
        AppPackageDebug = 7,
        AttachToSuspendedLaunchProcess = 8
    }
}
