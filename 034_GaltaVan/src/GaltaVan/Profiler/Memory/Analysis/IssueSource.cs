using System;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Where an issue is found: an instance, or a type allocated at a call stack. Ignore rules are
    /// evaluated against it. An analyser keeps one and re-points it (<see cref="Init"/>) at each
    /// candidate, so that none is allocated per candidate.
    /// </summary>
    public sealed class IssueSource
    {
        private readonly ProfiledProcess process;

        private readonly CallStack callStack;

        public IssueSource(ProfiledProcess process, ProfilerComparison comparison)
        {
            if (process == null)
                throw new ArgumentNullException(nameof(process));

            this.process = process;
            this.callStack = new CallStack(process);
            this.TypeInstanceId = TypeInstanceId.Empty;
            this.Generation = -1;
        }

        /// <summary>
        /// The instance, or <see cref="GaltaVan.Profiler.Memory.TypeInstanceId.Empty"/> for a
        /// type and call stack source.
        /// </summary>
        public TypeInstanceId TypeInstanceId { get; private set; }

        public ManagedType Type { get; private set; }

        /// <summary>
        /// The allocation call stack; null when it is not known.
        /// </summary>
        public CallStack CallStack { get; private set; }

        /// <summary>
        /// The GC generation of the instance; -1 when not known.
        /// </summary>
        public int Generation { get; private set; }

        /// <summary>
        /// Points the source at the instances of <paramref name="type"/> allocated at
        /// <paramref name="callStackId"/>.
        /// </summary>
        public void Init(ManagedType type, CallStackId callStackId)
        {
            this.TypeInstanceId = TypeInstanceId.Empty;
            this.Type = type;
            this.callStack.SetCallStackId(callStackId);
            this.CallStack = this.callStack;
            this.Generation = -1;
        }

        /// <summary>
        /// Points the source at one instance: its type, allocation call stack and generation.
        /// </summary>
        internal void Init(TypeInstance instance)
        {
            this.Init(instance.ManagedType, instance.CallStack != null ? instance.CallStack.CallStackId : default(CallStackId));
            this.TypeInstanceId = instance.InstanceId;
            this.Generation = ProfilerComparison.GetGeneration(instance);
        }
    }
}
