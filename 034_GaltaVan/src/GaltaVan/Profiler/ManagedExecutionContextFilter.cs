using GaltaVan.Profiler.Runtime;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Selects the profiled data of one process, or of one runtime in it. The empty filter selects
    /// everything.
    /// </summary>
    public sealed class ManagedExecutionContextFilter
    {
        public static readonly ManagedExecutionContextFilter Empty = new ManagedExecutionContextFilter(null, null);

        internal ManagedExecutionContextFilter(ProfiledProcess process, ManagedRuntime runtime)
        {
            this.Process = process;
            this.Runtime = runtime;
        }

        /// <summary>The selected process, or null when all are.</summary>
        public ProfiledProcess Process { get; }

        /// <summary>The selected runtime, or null when all runtimes of the process are.</summary>
        public ManagedRuntime Runtime { get; }

        public bool IsIncluded(ProfiledProcess process)
        {
            return this.Process == null || this.Process == process;
        }

        /// <summary>True when no process is selected, so the data of every process is.</summary>
        public bool AllProcessesIncluded
        {
            get { return this.Process == null; }
        }

        public bool IsIncluded(SessionProcessId processId)
        {
            return this.Process == null || this.Process.Id.Equals(processId);
        }

        /// <summary>
        /// With a runtime selected, data of another runtime, or of no runtime, is left out.
        /// </summary>
        public bool IsIncluded(ManagedRuntime runtime)
        {
            return this.Runtime == null || this.Runtime == runtime;
        }

        public bool Include(ManagedRuntime runtime)
        {
            return this.IsIncluded(runtime);
        }
    }
}
