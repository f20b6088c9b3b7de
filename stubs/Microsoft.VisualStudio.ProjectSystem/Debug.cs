// Stand-in for Visual Studio's project system debugging contracts (launch profiles, launch settings and the providers that turn a profile into debug targets). Visual Studio is the host that implements them.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.ProjectSystem.Debug
{
    /// <summary>One entry of a project's launchSettings.</summary>
    public interface ILaunchProfile
    {
        string Name { get; }
        string CommandName { get; }
        string ExecutablePath { get; }
        string CommandLineArgs { get; }
        string WorkingDirectory { get; }
        bool LaunchBrowser { get; }
        string LaunchUrl { get; }
        ImmutableDictionary<string, string> EnvironmentVariables { get; }
        ImmutableDictionary<string, object> OtherSettings { get; }
    }

    public interface ILaunchSettings
    {
        ILaunchProfile ActiveProfile { get; }
    }

    public interface ILaunchSettingsProvider
    {
        /// <summary>The first settings read, or null when none arrive within timeout milliseconds.</summary>
        Task<ILaunchSettings> WaitForFirstSnapshot(int timeout);
    }
}

namespace Microsoft.VisualStudio.ProjectSystem.VS.Debug
{
    using Microsoft.VisualStudio.ProjectSystem.Debug;

    [Flags]
    public enum DebugLaunchOptions
    {
        NoDebug = 0x4,
        AttachToProcess = 0x1000
    }

    /// <summary>How a debug target is started.</summary>
    public enum DebugLaunchOperation
    {
    }

    /// <summary>One debug target that a launch provider asks the debugger to start.</summary>
    public interface IDebugLaunchSettings
    {
        IList<Guid> AdditionalDebugEngines { get; }
        VsAppPackageLaunchInfo AppPackageLaunchInfo { get; }
        string Arguments { get; }
        string CurrentDirectory { get; }
        IDictionary<string, string> Environment { get; }
        string Executable { get; }
        Guid LaunchDebugEngineGuid { get; }
        DebugLaunchOperation LaunchOperation { get; }
        DebugLaunchOptions LaunchOptions { get; }
        string Options { get; }
        string PortName { get; }
        Guid PortSupplierGuid { get; }
        int ProcessId { get; }
        Guid ProcessLanguageGuid { get; }
        IVsHierarchy Project { get; }
        string RemoteMachine { get; }
        bool SendToOutputWindow { get; }
        IntPtr StandardErrorHandle { get; }
        IntPtr StandardInputHandle { get; }
        IntPtr StandardOutputHandle { get; }
        object Unknown { get; }
    }

    public interface IDebugProfileLaunchTargetsProvider
    {
        bool SupportsProfile(ILaunchProfile profile);
        Task OnBeforeLaunchAsync(DebugLaunchOptions launchOptions, ILaunchProfile profile);
        Task<IReadOnlyList<IDebugLaunchSettings>> QueryDebugTargetsAsync(DebugLaunchOptions launchOptions, ILaunchProfile profile);
        Task OnAfterLaunchAsync(DebugLaunchOptions launchOptions, ILaunchProfile profile);
    }

    public interface IDebugProfileLaunchTargetsProvider2
    {
        Task<IReadOnlyList<IDebugLaunchSettings>> QueryDebugTargetsForDebugLaunchAsync(DebugLaunchOptions launchOptions, ILaunchProfile profile);
    }
}
