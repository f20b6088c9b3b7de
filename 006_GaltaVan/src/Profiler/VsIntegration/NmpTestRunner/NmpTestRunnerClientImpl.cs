/*
 * Routes test executor launches through a launcher that adds CLR profiler environment variables.
 * On first use it loads two test platform assemblies from the host executable's folder. It then
 * replaces a private static launcher field of TestExecutionContext by reflection, keeping the
 * previous value. Later UpdateEnvironment calls store the profiler class id and pipe name in
 * ProfilerTestExecutorLauncher and switch the field between it and the saved default. Launches and
 * restart checks both pass through GetEnvironmentVariables, so they see the same variables.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

using Microsoft.VisualStudio.TestPlatform.Core;
using Microsoft.VisualStudio.TestPlatform.ObjectModel;
using Microsoft.VisualStudio.TestPlatform.ObjectModel.Client;
using Microsoft.VisualStudio.TestPlatform.Utilities;

using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.VsIntegration.NmpTestRunner;

namespace GaltaVan.Profiler.VsIntegration.NmpTestRunner
{
    using FrameworkVersion = Microsoft.VisualStudio.TestPlatform.ObjectModel.FrameworkVersion;

    public class NmpTestRunnerClientImpl : NmpTestRunnerClient
    {
        private static readonly ILogger DbgLogger = LoggerManager.GetLogger("-GaltaVan.Profiler.VsIntegration.NmpTestRunner.NmpTestRunnerClientImpl");

        public NmpTestRunnerClientImpl()
        {
        }

        public override void UpdateEnvironment(Guid clsId, String pipeName)
        {
            if (!s_assembliesLoaded)
            {
                var processesPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                // Both loads run before UpdateEnvironmentCore, whose body uses types from these
                // assemblies; s_assembliesLoaded limits them to the first call.
                Assembly.LoadFrom(Path.Combine(processesPath, @"COMMONEXTENSIONS\MICROSOFT\TESTWINDOW\Microsoft.VisualStudio.TestPlatform.Core.dll"));
                Assembly.LoadFrom(Path.Combine(processesPath, @"COMMONEXTENSIONS\MICROSOFT\TESTWINDOW\Microsoft.VisualStudio.TestPlatform.Utilities.dll"));
                s_assembliesLoaded = true;
            }

            UpdateEnvironmentCore(clsId, pipeName);
        }

        static String s_pipeName = String.Empty;

        static Guid s_clsId;

        /// <summary>
        /// These statics are shared by all instances: InitLauncher sets them once and every later
        /// UpdateEnvironmentCore call reuses them.
        /// </summary>
        static bool s_launcherInitialized;
        static System.Reflection.FieldInfo s_launcherField;
        static ITestExecutorLauncher s_defaultLauncher;
        static ProfilerTestExecutorLauncher s_profilerLauncher;
        static bool s_assembliesLoaded;

        private static void InitLauncher()
        {
            if (!s_launcherInitialized)
            {
                // This flag is set before the lookup, so a missing field is searched for only once
                // and every later call skips the swap.
                s_launcherInitialized = true;
                s_launcherField = typeof(TestExecutionContext).GetField("s_defaultTestExecutionLauncher", BindingFlags.NonPublic | BindingFlags.Static);
                if (s_launcherField != null)
                {
                    s_profilerLauncher = new ProfilerTestExecutorLauncher();
                    // The launcher in place before the swap is kept so it can be restored when the
                    // class id or pipe name is cleared.
                    s_defaultLauncher = s_launcherField.GetValue(null) as ITestExecutorLauncher;
                    s_launcherField.SetValue(null, s_profilerLauncher);
                    
                    NmpTestRunnerClient.StopExecutionEngine();
                }
            }

            if (s_launcherField != null)
            {
                s_launcherField.GetValue(null);
            }
        }

        private static void UpdateEnvironmentCore(Guid clsId, string pipeName)
        {
            InitLauncher();

            if (s_launcherField != null)
            {
                // The field is swapped again only when either value changes. The statics start as
                // Guid.Empty and an empty string, so a first call with those values changes
                // nothing. That leaves the profiler launcher from InitLauncher installed, and its
                // empty settings make it pass environment variables through unchanged.
                if (s_clsId != clsId || s_pipeName != pipeName)
                {
                    s_pipeName = pipeName ?? string.Empty;
                    s_clsId = clsId;
                    if (clsId == Guid.Empty || string.IsNullOrEmpty(pipeName))
                    {
                        s_profilerLauncher.UpdateEnvironment(Guid.Empty, String.Empty);
                        s_launcherField.SetValue(null, s_defaultLauncher);
                    }
                    else
                    {
                        s_profilerLauncher.UpdateEnvironment(clsId, pipeName);
                        s_launcherField.SetValue(null, s_profilerLauncher);
                    }
                }
            }
        }
    }

    public class ProfilerTestExecutorLauncher : DefaultTestExecutorLauncher, ITestExecutorLauncher
    {
        private Guid clsId;
        private string pipeName;

        internal void UpdateEnvironment(Guid clsId, string pipeName)
        {
            this.clsId = clsId;
            this.pipeName = pipeName;
        }

        private IDictionary<string, string> GetEnvironmentVariables(IDictionary<string, string> environmentVariables)
        {
            var result = environmentVariables;
            // With no class id or no pipe name, the caller's dictionary, possibly null, is
            // returned as is.
            if (this.clsId != Guid.Empty && !string.IsNullOrEmpty(this.pipeName))
            {
                var includeProfilerVars = true;
                // An empty-string key in the caller's variables turns the profiler variables off
                // for this launch.
                if (environmentVariables != null && environmentVariables.ContainsKey(string.Empty))
                {
                    includeProfilerVars = false;
                }

                if (includeProfilerVars)
                {
                    // Copying leaves the caller's dictionary unmodified; Add throws
                    // ArgumentException if the caller already set one of the five keys below.
                    result = new Dictionary<string, string>();
                    if (environmentVariables != null)
                    {
                        foreach (KeyValuePair<string, string> kvp in environmentVariables)
                        {
                            result.Add(kvp.Key, kvp.Value);
                        }
                    }

                    // Format "B" writes the class id inside braces; the id and the enable flag go
                    // under both the .NET Framework and .NET Core variable names.
                    result.Add("COR_PROFILER", clsId.ToString("B"));
                    result.Add("CORECLR_PROFILER", clsId.ToString("B"));
                    result.Add("NETProfiler_PipeName", this.pipeName);
                    result.Add("CORECLR_ENABLE_PROFILING", "1");
                    result.Add("Cor_Enable_Profiling", "1");
                }
            }

            return result;
        }

        int ITestExecutorLauncher.LaunchTestExecutor(FrameworkVersion frameworkVersion, Architecture architecture, IDictionary<string, string> environmentVariables)
        {
            var envVars = this.GetEnvironmentVariables(environmentVariables);
            return base.LaunchTestExecutor(frameworkVersion, architecture, envVars);
        }

        /// <summary>
        /// Restart checks receive the same rewritten variables as LaunchTestExecutor.
        /// </summary>
        bool ITestExecutorLauncher.RestartRequired(FrameworkVersion frameworkVersion, Architecture architecture, IDictionary<string, string> environmentVariables)
        {
            var envVars = this.GetEnvironmentVariables(environmentVariables);
            return base.RestartRequired(frameworkVersion, architecture, envVars);
        }
    }

}
