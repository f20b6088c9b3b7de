/*
 * Converts serialized profiler start-info objects into the profiler's runtime start-info types.
 * ToProfileProcessStartInfo picks the target class from the input's runtime type, constructs it,
 * and copies fields between BeginInit and EndInit. The CopyFrom overloads do the copying; the
 * Azure overload first runs the base copy. Missing strings become empty strings, and numeric enums
 * are cast across directly except one that is mapped by name.
 */
namespace A
{
    using System;
    using PSI = GaltaVan.Profiler.VsIntegration.Serialization.ProfileProcessStartInfo;
    using AZS = GaltaVan.Profiler.VsIntegration.Serialization.AzureComputeEmulatorStartInfo;
    using VSPI = GaltaVan.Profiler.VsIntegration.Serialization.VsProjectProfileProcessStartInfo;
    using PSI_ = GaltaVan.Profiler.ProfileProcessStartInfo;
    using GaltaVan.Profiler;

    internal static class ProfileProcessStartInfoSerializer
    {
        /// <summary>
        /// The two subclasses are tested before the exact base type; the base branch needs an exact
        /// type match, so any other subclass, or null, throws NotImplementedException.
        /// </summary>
        internal static GaltaVan.Profiler.ProfileProcessStartInfo ToProfileProcessStartInfo(PSI  resultInfo)
        {
            if (resultInfo is AZS azureStartInfo)
            {
                var el = new GaltaVan.Profiler.AzureComputeEmulatorStartInfo(azureStartInfo.ProjectName);
                el.BeginInit();
                CopyFrom(el, azureStartInfo);
                el.EndInit();

                return el;
            }
            else if (resultInfo is VSPI vsProjectStartInfo)
            {
                // Missing nullable flags default to false.
                var el = new VsProjectProfileProcessStartInfo(vsProjectStartInfo.Project,
                        vsProjectStartInfo.IsDotNetCore ?? false, vsProjectStartInfo.CanDeploy ?? false);
                el.BeginInit();
                // resultInfo is typed as the base class here, so the base CopyFrom overload runs.
                CopyFrom(el, resultInfo);
                el.EndInit();
                return el;
            }
            else if( typeof(PSI) .Equals( resultInfo?.GetType()))
            {
                var el = new PSI_();
                el.BeginInit();
                CopyFrom(el, resultInfo);
                el.EndInit();
                return el;
            }
            else
            {
                throw new NotImplementedException($"Unknown ProfileProcessStartInfo type '{resultInfo?.GetType()}'");
            }
        }

        internal static void CopyFrom(this PSI_ info, PSI resultInfo)
        {
            info.ProfilingType = (ProfilingType)resultInfo.ProfilingType;
            info.ConnectAction = (ProfilerConnectAction)resultInfo.ConnectAction;
            // A non-empty Program takes precedence over ProgramPath; if both are missing the
            // result is "".
            info.ProgramPath = !string.IsNullOrEmpty(resultInfo.Program) ? resultInfo.Program : resultInfo.ProgramPath ?? "";
            info.ProgramArguments = resultInfo.ProgramArguments ?? "";
            info.WorkingDirectory = resultInfo.WorkingDirectory ?? "";
            info.ServiceName = resultInfo.ServiceName ?? "";
            info.WebPort = resultInfo.WebPort;
            info.ProcessId = resultInfo.ProcessId;
#pragma warning disable CS0612 // Type or member is obsolete
            info.AttachType = (AttachType)resultInfo.AttachType;
#pragma warning restore CS0612 // Type or member is obsolete
            info.ProcessName = resultInfo.ProcessName ?? "";
            // An empty version becomes null; a malformed one makes the Version constructor throw.
            info.AttachRuntimeVersion = string.IsNullOrEmpty(resultInfo.AttachRuntimeVersion) ? null :
                new Version(resultInfo.AttachRuntimeVersion);
#pragma warning disable CS0612 // Type or member is obsolete
            // When no WebDevVersion is present, the target keeps its existing value.
            if (resultInfo.WebDevVersion.HasValue)
                info.WebDevVersion = (WebDevVersion)resultInfo.WebDevVersion.Value;
#pragma warning restore CS0612 // Type or member is obsolete
            info.VirtualPath = resultInfo.VirtualPath ?? "";
            info.RequestUrl = resultInfo.RequestUrl ?? "";
            info.Site = resultInfo.Site ?? string.Empty;


            // Relies on ProfilingType having been copied first, at the start of this method.
            if (info.ProfilingType == ProfilingType.WinStoreApp)
            {
                var helper = new WinStoreHelper(ProfilerFolders.ExecutablePath);
                info.WinStoreApp = helper.GetAppFromId(resultInfo.WinStorePackageId, resultInfo.WinStoreAppUserModelId);
            }

            info.IISExpressAppPool = resultInfo.IISExpressAppPool ?? "";
            info.IISExpressConfig = resultInfo.IISExpressConfig ?? "";
            info.RunAs64Bit = resultInfo.RunAs64Bit;
            info.RunInIsolation = resultInfo.RunInIsolation;
            info.PassThroughExitCode = resultInfo.PassThroughExitCode;
            info.ToolPath = resultInfo.ToolPath ?? "";
            info.IsDotNetCore = resultInfo.IsDotNetCore ?? false;
            if (resultInfo.ConnectStartInfo != null)
            {
                // Only four properties of the connect start info are copied into a new
                // ProcessStartInfo.
                info.ConnectStartInfo = new System.Diagnostics.ProcessStartInfo();
                info.ConnectStartInfo.FileName = resultInfo.ConnectStartInfo.FileName;
                info.ConnectStartInfo.Arguments = resultInfo.ConnectStartInfo.Arguments;
                info.ConnectStartInfo.WorkingDirectory = resultInfo.ConnectStartInfo.WorkingDirectory;
                info.ConnectStartInfo.UseShellExecute = resultInfo.ConnectStartInfo.UseShellExecute;
            }

            // The two enums order their members differently, so they are mapped by name.
            info.AllowedProcesses = (AllowedProcess)Enum.Parse(typeof(AllowedProcess), resultInfo.AllowedProcesses.ToString());
            info.AllowedAppPoolNames = resultInfo.AllowedAppPoolNames;
            info.TestFramework = (UnitTestFramework)resultInfo.TestFramework;
        }

        /// <summary>
        /// Copies the base fields first and then the Azure-specific project settings.
        /// </summary>
        internal static void CopyFrom(this GaltaVan.Profiler.AzureComputeEmulatorStartInfo info, AZS resultInfo)
        {
            PSI_ base_info = info;
            CopyFrom(base_info, resultInfo);
            info.ProjectName = resultInfo.ProjectName;
            info.ProjectFolder = resultInfo.ProjectFolder;
            info.ProjectOutputPath = resultInfo.ProjectOutputPath;
            info.ServiceConfiguration = resultInfo.ServiceConfiguration;
            info.Configuration = resultInfo.Configuration;
            info.Platform = resultInfo.Platform;
            info.UseFullEmulator = resultInfo.UseFullEmulator;
            info.UseIisExpress = resultInfo.UseIisExpress;
            info.StartStorageEmulator = resultInfo.StartStorageEmulator;
        }

    }
}
