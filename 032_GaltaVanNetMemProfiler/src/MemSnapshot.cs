/*
 * Holds an integer snapshot id and frees the matching native snapshot exactly once, through
 * Dispose or else the finalizer. Id 0 means empty, a positive id is live, and -1 means released.
 */
using System;

namespace GaltaVan.NetMemProfiler
{
    [System.Security.SecuritySafeCritical]
    public class MemSnapshot : IDisposable
    {
        /// <summary>
        /// Uses id 0, so Init turns off its finalizer and it never calls the native release.
        /// </summary>
        public static readonly MemSnapshot Empty = new MemSnapshot(EmptySnapshotId);

        int snapshotId;

        private const int EmptySnapshotId = 0;

        internal MemSnapshot()
        {

        }

        internal MemSnapshot(int snapshotId)
        {
            this.Init(snapshotId);
        }

        /// <summary>
        /// Lets an instance built by the parameterless constructor receive its id later.
        /// </summary>
        internal void Init(int snapshotId)
        {
            this.snapshotId = snapshotId;
            if(snapshotId == EmptySnapshotId)
                GC.SuppressFinalize(this);
        }

        private const int ReleasedSnapshotId = -1;

        [System.Security.SecuritySafeCritical]
        ~MemSnapshot()
        {
            // Only positive ids are released, so empty or already released instances are skipped.
            if (snapshotId > 0)
            {
                UnsafeNativeMethods.ReleaseSnapShot(snapshotId);
                snapshotId = ReleasedSnapshotId;
            }
        }

        internal int SnapshotId { get => snapshotId; }

        public bool IsEmpty { get => snapshotId == EmptySnapshotId; }
        internal bool IsValid { get => snapshotId > 0; }
        public bool IsDisposed { get => this.SnapshotId == ReleasedSnapshotId; }

        [System.Security.SecuritySafeCritical]
        public void Dispose()
        {
            if (snapshotId > 0)
            {
                UnsafeNativeMethods.ReleaseSnapShot(snapshotId);
                // Setting -1 makes a repeated Dispose do nothing and makes IsDisposed report true.
                snapshotId = ReleasedSnapshotId;
                GC.SuppressFinalize(this);
            }
        }
    }
}
