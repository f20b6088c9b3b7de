namespace A
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Snapshot selector item wrapping a process snapshot header.
    /// </summary>
    public class RF : IDisposable
    {
        /// <summary>
        /// Snapshot selector
        /// </summary>
        GaltaVan.NetMemProfiler.Presenters.SnapshotSelector selector;

        /// <summary>
        /// Process Header
        /// </summary>
        GaltaVan.Profiler.ProcessSnapshotHeader header;

        /// <summary>
        /// Prefix the name with the session file name.
        /// </summary>
        bool showSessionName;

        /// <summary>
        /// Creates the item.
        /// </summary>
        /// <param name="selector">Snapshot selector</param>
        /// <param name="header">Process snapshot header</param>
        /// <param name="showSessionName">Prefix the name with the session file name</param>
        internal RF(GaltaVan.NetMemProfiler.Presenters.SnapshotSelector selector, GaltaVan.Profiler.ProcessSnapshotHeader header, bool showSessionName)
        {
            this.selector = selector;
            this.header = header;
            this.showSessionName = showSessionName;

            // Only non-empty headers get a listener, and Dispose checks the same condition, so
            // subscribe and unsubscribe stay paired.
            if(!header.IsEmpty)
                this.header.Snapshot.PropertyChanged += OnSnapshotPropertyChanged;
        }

        /// <summary>
        /// Update.
        /// </summary>
        private void OnSnapshotPropertyChanged(object sender, PropertyChangedEventArgs e)
            { this.selector.UpdateSnapShotCombos(); }

        /// <summary>
        /// Format.
        /// </summary>
        public override string ToString()
        {
            // Name is read before the empty check, so Snapshot must be non-null even for an empty
            // header.
            string format = "{0}"; string name = this.header.Snapshot.Name;
            // A snapshot with no session file falls back to the bare name, e.g. "Snap 1" rather
            // than "Run: Snap 1".
            if(showSessionName && this.header.Snapshot.SessionFile != null)
                name = this.header.Snapshot.SessionFile.NameWithoutExtension + ": " + this.header.Snapshot.Name;
            // The empty check runs last so "Empty" replaces any session prefix set above.
            if(this.header.Snapshot.HeaderType == GaltaVan.Profiler.SnapShotHeaderType.Empty)
                 name = "Empty";
            return string.Format(format, name);
        }

        /// <summary>
        /// Process.
        /// </summary>
        public GaltaVan.Profiler.ProcessSnapshotHeader R
        {
            get { return header; }
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            // Detaching the handler stops the snapshot from keeping this item and its selector
            // reachable, and stops refreshes after disposal.
            if (!header.IsEmpty)
                header.Snapshot.PropertyChanged -= OnSnapshotPropertyChanged;
        }
    }
}
