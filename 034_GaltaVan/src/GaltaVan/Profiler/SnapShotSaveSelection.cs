using System;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// A snapshot chosen to be saved with a session: the name and comment to save it under, and
    /// whether its instance data is saved too.
    /// </summary>
    public class SnapShotSaveSelection
    {
        public SnapShotSaveSelection(SnapshotHeader snapshotHeader, string name, bool includeInstanceData)
            : this(snapshotHeader, name, snapshotHeader != null ? snapshotHeader.Comment : null, includeInstanceData)
        {
        }

        public SnapShotSaveSelection(SnapshotHeader snapshotHeader, string name, string comment, bool includeInstanceData)
        {
            if (snapshotHeader == null)
                throw new ArgumentNullException(nameof(snapshotHeader));
            this.SnapshotHeader = snapshotHeader;
            this.Name = name;
            this.Comment = comment;
            this.IncludeInstanceData = includeInstanceData;
        }

        public SnapshotHeader SnapshotHeader { get; }

        public string Name { get; }

        public string Comment { get; }

        public bool IncludeInstanceData { get; }
    }
}
