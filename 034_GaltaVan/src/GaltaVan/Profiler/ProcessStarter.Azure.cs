/*
 * Starts the Azure compute emulator under the profiler by running external tools in a fixed
 * sequence. MSBuild packages the project, then csrun shuts down any running emulator, optionally
 * starts the storage emulator, and finally runs the package. Each step is a child operation, and
 * CreateStartProgress registers them in the same order that StartProcessAsync starts them.
 * WaitForExit polls each blocking tool run so that cancellation is checked. The csrun path comes
 * from the emulator install path in the registry, and a flag set after launch lets DisposeStop
 * shut the emulator down on non-interactive stops.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

namespace GaltaVan.Profiler
{
	partial class ProcessStarter
	{
		internal class AzureComputeEmulatorStarter : ProcessStarter
		{
			/// <summary>
			/// Set only once the csrun /run launch has been issued; DisposeStop shuts the emulator
			/// down only when this is true.
			/// </summary>
			private bool computeEmulatorStarted;

			internal AzureComputeEmulatorStarter(AzureComputeEmulatorStartInfo startInfo) : base(startInfo)
			{
			}

		    private static readonly OpId OpIdShutdownDevFabric = new OpId("ShutdownDevfabric");
			private static readonly OpId OpIdStartStorageEmulator = new OpId("StartStorageEmulator");
			private static readonly OpId OpIdStartDevFabric = new OpId("StartDevfabric");
			private static readonly OpId OpIdPackageAzure = new OpId("PackageAzure");

			/// <summary>
			/// The cast holds because the only constructor accepts an AzureComputeEmulatorStartInfo
			/// and passes it to the base.
			/// </summary>
			new internal AzureComputeEmulatorStartInfo StartInfo
			{
				get { return (AzureComputeEmulatorStartInfo)base.StartInfo; }
			}

		    protected override Task StartProcessAsync(bool resourceTrackerEnabled, OpInfoToken opInfo)
		    {
		        string msBuildPath = VisualStudioInstance.FindMSBuildFolderPath();
		        // Both tool paths are checked before any step runs, so a missing tool fails
		        // without packaging or shutting anything down.
		        if (string.IsNullOrEmpty(msBuildPath))
		            throw new ProfilerException("Cannot start profiling Azure Computer emulator, since MSBuild was not found.");

		        string csrunExePath = GetCsRunExePath();
		        if (string.IsNullOrEmpty(csrunExePath))
		            throw new ProfilerException("Cannot start profiling Azure Computer emulator, since Azure Compute Emulator (csrun.exe) was not found.");

		        opInfo.StartChildOp(OpIdPackageAzure, "Prepare Azure package for compute emulator.", ProgressType.Unknown);

		        msBuildPath = Path.Combine(msBuildPath, "msbuild.exe");
		        AzureComputeEmulatorStartInfo startInfo = this.StartInfo;
		        // EscapeArgument backslash-escapes the quotes inside each value before the value
		        // is wrapped in double quotes; the package is built for the compute emulator with
		        // the given configuration and platform.
		        string args = string.Format(CultureInfo.InvariantCulture, "\"{0}\" /t:\"{1}\" /p:PackageForComputeEmulator=true /p:Configuration=\"{2}\" /p:Platform=\"{3}\"",
		            EscapeArgument(startInfo.SolutionPath), EscapeArgument(startInfo.ProjectName), EscapeArgument(startInfo.Configuration), EscapeArgument(startInfo.Platform));

		        var procStartInfo = new ProcessStartInfo(msBuildPath, args);
		        procStartInfo.UseShellExecute = false;
		        procStartInfo.CreateNoWindow = true;

		        using (Process p = Process.Start(procStartInfo))
		        {
		            WaitForExit(p, opInfo);
		            // A non-zero MSBuild exit code stops the start before the running emulator is
		            // touched.
		            if (p.ExitCode != 0)
		                throw new ProfilerException("Failed to prepare Azure package for compute emulator.");
		        }

		        // First shut down any running compute emulator.
		        opInfo.StartChildOp(OpIdShutdownDevFabric, "Shutting down compute emulator.", ProgressType.Unknown);
		        var procInfo = new ProcessStartInfo(csrunExePath, "/devfabric:shutdown");
		        procInfo.UseShellExecute = false;
		        procInfo.CreateNoWindow = true;

		        using (Process p = Process.Start(procInfo))
		        {
		            WaitForExit(p, opInfo);
		            if (p.ExitCode != 0)
		                throw new ProfilerException("Failed to shut down compute emulator.");
		        }

		        if (this.StartInfo.StartStorageEmulator)
		        {
		            opInfo.StartChildOp(OpIdStartStorageEmulator, "Starting development storage emulator.", ProgressType.Unknown);

		            var storageInfo = new ProcessStartInfo(csrunExePath, "/devstore:start");
		            storageInfo.UseShellExecute = false;
		            storageInfo.CreateNoWindow = true;
		            using (Process p = Process.Start(storageInfo))
		            {
		                WaitForExit(p, opInfo);
		                if (p.ExitCode != 0)
		                    throw new ProfilerException("Failed to start storage emulator.");
		            }
		        }

		        // Under the full emulator outside IIS Express the IIS profiling is started before
		        // csrun, so it is in place when the role starts.
		        if (startInfo.UseFullEmulator && !startInfo.UseIisExpress)
		        {
		            StartIisProfiling();
		        }

		        opInfo.StartChildOp(OpIdStartDevFabric, "Starting Azure compute emulator.", ProgressType.Unknown);

		        string serviceConfigPath = startInfo.ProjectFolder;
		        // With ProjectFolder C:\p, ProjectOutputPath bin and Configuration Release,
		        // cscfgPath is C:\p\bin\ServiceConfiguration.cscfg and csxPath is
		        // C:\p\csx\Release.
		        string cscfgPath = Path.Combine(Path.Combine(serviceConfigPath, startInfo.ProjectOutputPath), "ServiceConfiguration.cscfg");
		        string csxPath = Path.Combine(serviceConfigPath, "csx\\" + startInfo.Configuration);

		        ProcessStartInfo procStartInfo2 = new ProcessStartInfo(csrunExePath);
		        // Produces /run with the quoted csx and cscfg paths separated by a semicolon,
		        // followed by the optional emulator switches and /launchbrowser.
		        string args2 = string.Format(CultureInfo.InvariantCulture, "/run:\"{0}\";\"{1}\"", csxPath, cscfgPath);
		        if (startInfo.UseFullEmulator)
		        {
		            args2 += " /usefullemulator";
		        }

		        if (startInfo.UseIisExpress)
		        {
		            args2 += " /useiisexpress";
		        }

		        args2 += " /launchbrowser";
		        procStartInfo2.Arguments = args2;
		        procStartInfo2.UseShellExecute = false;
		        procStartInfo2.CreateNoWindow = true;

		        // Unlike the tool runs above, this launch is not followed by WaitForExit.
		        this.StartProcessFromStartInfo(procStartInfo2, ProcessType.Managed);
		        this.computeEmulatorStarted = true;
		        // The returned task is already complete and has a null result.
		        return Task.FromResult<ProcessInfo>(null);
		    }

		    /// <summary>
		    /// Child ops are added in the order StartProcessAsync starts them, with the storage and
		    /// IIS steps added under the same conditions.
		    /// </summary>
		    internal override void CreateStartProgress(OpInfoToken progress)
		    {
		        progress.AddChildOp(OpIdPackageAzure);
				progress.AddChildOp(OpIdShutdownDevFabric);
				if (this.StartInfo.StartStorageEmulator)
					progress.AddChildOp(OpIdStartStorageEmulator);
				// This condition matches the one guarding StartIisProfiling in
				// StartProcessAsync.
				if (this.StartInfo.UseFullEmulator && !this.StartInfo.UseIisExpress)
				{
					AddIisStartProgress(progress, GetIisStartOptions());
				}
		        progress.AddChildOp(OpIdStartDevFabric);
			}

            internal override void DisposeStop(bool isInteractive, OpInfoToken progress)
		    {
		        base.DisposeStop(isInteractive, progress);
		        // The emulator is left running for interactive stops, or when it was never
		        // launched.
		        if (this.computeEmulatorStarted && !isInteractive)
		        {
		            progress.StartChildOp("Shutting down compute emulator.", ProgressType.Unknown);
		            string csrunExePath = GetCsRunExePath();
		            // Without a csrun path the shutdown is skipped silently, whereas at start a
		            // missing path throws.
		            if (string.IsNullOrEmpty(csrunExePath))
		                return;

		            ProcessStartInfo procStartInfo = new ProcessStartInfo(csrunExePath, "/devfabric:shutdown");
		            procStartInfo.UseShellExecute = false;
		            procStartInfo.CreateNoWindow = true;

		            // The shutdown exit code is not checked here, unlike at start.
		            using (Process p = Process.Start(procStartInfo))
		            {
		                WaitForExit(p, progress);
		            }
		        }
		    }

            internal override void CreateStopProgress(OpInfoToken progress)
		    {
		        progress.AddChildOp(OpIdShutdownDevFabric);
			}

		    /// <summary>
		    /// Polls every 500 ms and checks for cancellation before each look at HasExited, rather
		    /// than blocking on the process.
		    /// </summary>
		    private static void WaitForExit(Process process, OpInfoToken progress)
		    {
		        for (;;)
		        {
		            progress.CheckCancelled();
		            if (process.HasExited)
		                break;

		            Thread.Sleep(500);
		        }
		    }

		    private static string EscapeArgument(string value)
		    {
		        // Backslash-escapes double quotes, so a"b becomes a\"b; null is returned as null.
		        return value != null ? value.Replace("\"", "\\\"") : value;
		    }

		    private static string GetCsRunExePath()
		    {
		        string sdkPath = FindAzureSdkFolderPath();
		        if (!string.IsNullOrEmpty(sdkPath))
		            return Path.Combine(sdkPath, @"Emulator\csrun.exe");

		        // An empty string means not found, and callers test for it with
		        // string.IsNullOrEmpty.
		        return string.Empty;
		    }

		    private static string FindAzureSdkFolderPath()
		    {
		        // Reads the InstallPath value under the emulator's HKLM key; a missing key, a
		        // non-string value or an empty value each give an empty string.
		        using (var lockedKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows Azure Emulator"))
		        {
		            if (lockedKey != null)
		            {
		                string path = lockedKey.GetValue("InstallPath") as string;
		                if (!string.IsNullOrEmpty(path))
		                    return path;
		            }
		        }
		        return string.Empty;
		    }
		}
	}
}
