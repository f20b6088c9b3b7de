using System;

namespace GaltaVan.Profiler.Runtime
{
    /// <summary>
    /// An AppDomain of the profiled process, known by the id the profiler gave it and its name.
    /// </summary>
    public class ManagedAppDomain
    {
        private readonly uint id;
        private readonly string name;

        internal ManagedAppDomain(uint id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public uint Id
        {
            get { return this.id; }
        }

        public string Name
        {
            get { return this.name; }
        }

        public override string ToString()
        {
            return this.name;
        }
    }
}
