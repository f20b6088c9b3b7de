/*
 * Groups three values for a started process (a ProcessInfo, an array of temporary file paths and a
 * DbgLaunchAction) in plain settable properties with no logic, so callers fill them in and read
 * them back.
 */
#region Using directives

using GaltaVan.Diagnostics;

#endregion

namespace GaltaVan.NetMemProfiler.VsIntegration
{
    internal sealed class StartedProcessInfo
    {
        private ProcessInfo processInfo;

        private string[] temporaryFiles;

        private DbgLaunchAction launchAction;

        internal ProcessInfo ProcessInfo
        {
            get { return processInfo; }
            set { processInfo = value; }
        }

        internal string[] TemporaryFiles
        {
            get { return temporaryFiles; }
            // The setter stores the array reference itself, so later changes to that array show
            // here; null is kept as given.
            set { temporaryFiles = value; }
        }

        internal DbgLaunchAction LaunchAction
        {
            get { return launchAction; }
            set { launchAction = value; }
        }
    }
}
