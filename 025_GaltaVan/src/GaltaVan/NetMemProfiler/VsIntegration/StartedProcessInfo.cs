/*
 * Plain mutable holder grouping a ProcessInfo, a string array of temporary files and a
 * DbgLaunchAction.
 */
using System;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
    class StartedProcessInfo
    {
        public StartedProcessInfo()
        {
        }

        internal GaltaVan.Diagnostics.ProcessInfo ProcessInfo { get; set; }

        /// <summary>
        /// Stays null until a caller assigns it, since nothing here sets it.
        /// </summary>
        internal String[] TemporaryFiles { get; set; }

        internal DbgLaunchAction LaunchAction { get; set; }
    }
}
