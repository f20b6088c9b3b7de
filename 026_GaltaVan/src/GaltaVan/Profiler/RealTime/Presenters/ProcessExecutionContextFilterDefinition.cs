using System;

namespace GaltaVan.Profiler.RealTime.Presenters
{
    /// <summary>
    /// The stored form of a <see cref="ManagedExecutionContextFilter"/> for one process: the
    /// process is kept by its id, so that the filter can be resolved again in a loaded session.
    /// </summary>
    public sealed class ProcessExecutionContextFilterDefinition : IEquatable<ProcessExecutionContextFilterDefinition>
    {
        internal ProcessExecutionContextFilterDefinition(GaltaVan.NetMemProfiler.Core.Serialization.RealTime.ProcessExecutionContextFilterDefinition serializationFilterDefinition)
        {
            this.ProcessId = new SessionProcessId(serializationFilterDefinition.ProcessId);
        }

        public ProcessExecutionContextFilterDefinition(ManagedExecutionContextFilter filter)
        {
            if (filter.Process == null)
                throw new ArgumentException("The filter selects no process.", nameof(filter));

            this.ProcessId = filter.Process.Id;
        }

        public SessionProcessId ProcessId { get; }

        /// <summary>
        /// The filter of <paramref name="process"/>, which must be the process this definition was
        /// made for; a wrong process throws only when <paramref name="throwOnError"/> is set, else
        /// the empty filter is returned.
        /// </summary>
        public ManagedExecutionContextFilter Resolve(ProfiledProcess process, bool throwOnError)
        {
            if (process == null || process.Id != this.ProcessId)
            {
                if (throwOnError)
                    throw new ArgumentException("The process does not match the filter definition.", nameof(process));
                return ManagedExecutionContextFilter.Empty;
            }

            return new ManagedExecutionContextFilter(process, null);
        }

        internal GaltaVan.NetMemProfiler.Core.Serialization.RealTime.ProcessExecutionContextFilterDefinition ToSerializationDefinition()
        {
            return new GaltaVan.NetMemProfiler.Core.Serialization.RealTime.ProcessExecutionContextFilterDefinition
            {
                ProcessId = this.ProcessId.ToValue()
            };
        }

        public bool Equals(ProcessExecutionContextFilterDefinition other)
        {
            return other != null && other.ProcessId == this.ProcessId;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as ProcessExecutionContextFilterDefinition);
        }

        public override int GetHashCode()
        {
            return this.ProcessId.GetHashCode();
        }
    }
}
