/*
 * Holds the process information, temporary file paths and launch action for one started process in
 * three settable fields; the empty constructor assigns nothing, so each stays null or default
 * until set.
 */
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.VsIntegration;
using GaltaVan.Profiler.VsIntegration.Serialization;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
    internal sealed class StartedProcessInfo
    {
        private GaltaVan.Diagnostics.ProcessInfo mProcessInfo;
        private string[] mTempFiles;
        private DbgLaunchAction mLaunchAction;

        public StartedProcessInfo()
        {
        }


        internal GaltaVan.Diagnostics.ProcessInfo ProcessInfo
        {
            get { return mProcessInfo; }
            set { mProcessInfo = value;}
        }

        /// <summary>
        /// The setter stores the array reference as given and the getter returns it, so callers
        /// share one array.
        /// </summary>
        internal string[] TemporaryFiles
        {
            get { return mTempFiles; }
            set { mTempFiles = value;}
        }

        internal DbgLaunchAction LaunchAction
        {
            get { return mLaunchAction; }
            set { mLaunchAction = value;}
        }
    }
}
