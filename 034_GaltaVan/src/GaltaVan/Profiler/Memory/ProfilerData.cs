namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The instance data of a snapshot as the path searches read it: the profiled process that
    /// knows the runtime types, and the instances with their references and referrers.
    /// </summary>
    internal sealed class ProfilerData
    {
        private readonly ProfiledProcess process;
        private readonly InstanceSnapshot snapshot;

        internal ProfilerData(ProfiledProcess process, InstanceSnapshot snapshot)
        {
            this.process = process;
            this.snapshot = snapshot;
        }

        public ProfiledProcess Process
        {
            get { return this.process; }
        }

        internal InstanceSnapshot Snapshot
        {
            get { return this.snapshot; }
        }

        /// <summary>
        /// The accessor of an instance; one of an id that the snapshot doesn't hold has no data.
        /// </summary>
        public TypeInstanceAccessor GetTypeInstance(TypeInstanceId instanceId)
        {
            return new TypeInstanceAccessor(instanceId, this.snapshot.GetTypeInstance(instanceId));
        }
    }
}
