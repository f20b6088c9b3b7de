using System;
using System.Diagnostics;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// Compared data of one set of instances (a type, a resource, ...) between the base snapshot
    /// and the compared snapshot. Instances of the compared snapshot are added, instances of the
    /// base snapshot are removed, so the delta is the change from the base snapshot.
    /// </summary>
    public abstract class ComparedInstanceSetInfo
    {
        private readonly string name;
        private readonly ComparedDataFlag infoFlags;

        private int liveInstances;
        private long liveBytes;
        private int deltaLiveInstances;
        private long deltaLiveBytes;

        protected ComparedInstanceSetInfo(string name, ComparedDataFlag infoFlags)
        {
            this.name = name;
            this.infoFlags = infoFlags;
        }

        public string Name
        {
            get { return this.name; }
        }

        public string FullName
        {
            get { return this.name; }
        }

        public ComparedDataFlag InfoFlags
        {
            get { return this.infoFlags; }
        }

        public int LiveInstancesCount
        {
            get { return this.liveInstances; }
        }

        public long LiveBytesCount
        {
            get { return this.liveBytes; }
        }

        public int DeltaLiveInstancesCount
        {
            get { return this.deltaLiveInstances; }
        }

        public long DeltaLiveBytesCount
        {
            get { return this.deltaLiveBytes; }
        }

        /// <summary>
        /// Adds instances of the compared snapshot.
        /// </summary>
        internal void AddResourceInstances(int nInstances, long instancesSize)
        {
            this.liveInstances += nInstances;
            this.liveBytes += instancesSize;
            this.deltaLiveInstances += nInstances;
            this.deltaLiveBytes += instancesSize;
            this.ValidateFlags();
        }

        /// <summary>
        /// Removes instances of the base snapshot: they count against the delta only.
        /// </summary>
        internal void RemoveResourceInstances(int nInstances, long instancesSize)
        {
            this.deltaLiveInstances -= nInstances;
            this.deltaLiveBytes -= instancesSize;
            this.ValidateFlags();
        }

        [Conditional("DEBUG")]
        protected void ValidateFlags()
        {
            Debug.Assert(this.liveInstances >= 0 && this.liveBytes >= 0, "Negative live data in " + this.name);
        }
    }
}
