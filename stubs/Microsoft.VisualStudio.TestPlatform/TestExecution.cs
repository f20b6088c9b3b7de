// Stand-in for Visual Studio's test window engine: the execution context keeps the launcher that starts the test executor process, which the profiler swaps for its own. Visual Studio is the host; without it no executor is started.
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.TestPlatform.ObjectModel;

namespace Microsoft.VisualStudio.TestPlatform.ObjectModel.Client
{
    public interface ITestExecutorLauncher
    {
        /// <summary>Starts a test executor process and returns its process id.</summary>
        int LaunchTestExecutor(FrameworkVersion frameworkVersion, Architecture architecture, IDictionary<string, string> environmentVariables);

        /// <summary>Whether a running executor must be restarted for these settings.</summary>
        bool RestartRequired(FrameworkVersion frameworkVersion, Architecture architecture, IDictionary<string, string> environmentVariables);
    }
}

namespace Microsoft.VisualStudio.TestPlatform.Core
{
    using Microsoft.VisualStudio.TestPlatform.ObjectModel.Client;
    using Microsoft.VisualStudio.TestPlatform.Utilities;

    public class TestExecutionContext
    {
        // Read and replaced by reflection from the profiler, which puts its own launcher here.
        private static ITestExecutorLauncher s_defaultTestExecutionLauncher = new DefaultTestExecutorLauncher();
    }
}

namespace Microsoft.VisualStudio.TestPlatform.Utilities
{
    using Microsoft.VisualStudio.TestPlatform.ObjectModel.Client;

    /// <summary>The launcher Visual Studio uses by default. Visual Studio's executor isn't here, so none is started.</summary>
    public class DefaultTestExecutorLauncher : ITestExecutorLauncher
    {
        private IDictionary<string, string> lastEnvironment;

        public int LaunchTestExecutor(FrameworkVersion frameworkVersion, Architecture architecture, IDictionary<string, string> environmentVariables)
        {
            lastEnvironment = environmentVariables;
            throw new InvalidOperationException("No test executor can be started: Visual Studio's test window host is not present.");
        }

        /// <summary>A restart is needed when the environment differs from the one last launched with.</summary>
        public bool RestartRequired(FrameworkVersion frameworkVersion, Architecture architecture, IDictionary<string, string> environmentVariables)
        {
            if (lastEnvironment == null || environmentVariables == null)
                return lastEnvironment != environmentVariables;
            if (lastEnvironment.Count != environmentVariables.Count)
                return true;
            foreach (var pair in environmentVariables)
            {
                string value;
                if (!lastEnvironment.TryGetValue(pair.Key, out value) || value != pair.Value)
                    return true;
            }
            return false;
        }
    }
}
