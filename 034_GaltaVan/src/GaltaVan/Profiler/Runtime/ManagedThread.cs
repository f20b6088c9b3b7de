using System;

namespace GaltaVan.Profiler.Runtime
{
    /// <summary>
    /// A managed thread of the profiled process: the id the profiler gave it, the id of its OS
    /// thread and its name (null or empty for an unnamed thread).
    /// </summary>
    public class ManagedThread
    {
        private readonly uint id;
        private readonly int osThreadId;
        private readonly string name;

        internal ManagedThread(uint id, int osThreadId, string name)
        {
            this.id = id;
            this.osThreadId = osThreadId;
            this.name = name;
        }

        public uint Id
        {
            get { return this.id; }
        }

        public int OsThreadId
        {
            get { return this.osThreadId; }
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
