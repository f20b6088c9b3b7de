/*
 * Carries one collected snapshot to a collector: its time, id, size and format version, the GZ
 * snapshot, its YCN streams and PYN info. Release and TakeInfo clear the references, after which
 * the matching properties return null.
 */
using System;

namespace GaltaVan.Profiler.Memory
{
    internal class SnapshotStreamData
    {
        private DateTime time;

        private long id, size;

        private int version;

        private GZ snapshot;

        private YCN streams;

        private PYN info;

        internal SnapshotStreamData(DateTime time, long id, long size, GZ snapshot, YCN streams, PYN info, int version)
        {
            this.time = time;
            this.id = id;
            this.size = size;
            this.snapshot = snapshot;
            this.streams = streams;
            this.info = info;
            this.version = version;
        }

        public DateTime Time
        {
            get { return this.time; }
        }

        public long Id
        {
            get { return this.id; }
        }

        public long Size
        {
            get { return this.size; }
        }

        internal GZ Snapshot
        {
            get { return this.snapshot; }
        }

        internal YCN Streams
        {
            get { return this.streams; }
        }

        internal PYN Info
        {
            get { return this.info; }
        }

        internal int Version
        {
            get { return this.version; }
        }

        /// <summary>
        /// Disposes the streams and drops all references; a second call finds streams null and
        /// disposes nothing.
        /// </summary>
        internal void Release()
        {
            this.snapshot = null;
            if (this.streams != null)
                this.streams.Dispose();
            this.streams = null;
            this.info = null;
        }

        /// <summary>
        /// Hands the info to the caller and clears it, so only the first call gets it and a later
        /// Release has nothing left to drop.
        /// </summary>
        internal PYN TakeInfo()
        {
            PYN result = this.info;
            this.info = null;
            return result;
        }
    }
}
