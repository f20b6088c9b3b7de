using GaltaVan.Diagnostics;
using GaltaVan.Profiler;

namespace ProfilerSessions
{
    /// <summary>
    /// One start of a running session: its start info, the launcher that starts it, how far the
    /// start has come and the process it started. Changed only under the session's lock of its
    /// entries.
    /// </summary>
    internal sealed class ProcessEntry
    {
        internal ProcessEntry(ProfileProcessStartInfo startInfo, ProcessLauncher launcher)
        {
            this.StartInfo = startInfo;
            this.Launcher = launcher;
        }

        internal ProfileProcessStartInfo StartInfo { get; }

        internal ProcessLauncher Launcher { get; }

        internal ProcessState State { get; set; }

        /// <summary>
        /// The process started; null until it has started, and for a start that gives none.
        /// </summary>
        internal ProcessInfo ProcessInfo { get; set; }
    }
}
