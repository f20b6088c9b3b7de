using A;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// What a session that follows a profiling run elsewhere (NNS) does with the data it downloads:
    /// it attaches the download's session data (AttachSessionData), reads its snapshots (SnapshotImporter), then tells its
    /// snapshots' listeners (OnSnapshotsRead) and closes data that no later download follows (ReleaseFinalData).
    /// </summary>
    public abstract partial class ActiveSession
    {
        private SnapshotImporter snapshotImporter;
        private MU attachedData;
        private bool attachedDataFinal;

        /// <summary>
        /// Reads the snapshot data of a download into the session's snapshots.
        /// </summary>
        internal SnapshotImporter SnapshotImporter
        {
            get
            {
                if (this.snapshotImporter == null)
                    this.snapshotImporter = new SnapshotImporter(this);
                return this.snapshotImporter;
            }
        }

        /// <summary>
        /// The session data attached last (AttachSessionData); its types are those the snapshot streams refer to.
        /// </summary>
        internal MU AttachedData
        {
            get { return this.attachedData; }
        }

        /// <summary>
        /// Attaches the session data of a download; the session owns it from now on. With
        /// replace, the data attached before is disposed. Final tells that no download follows (the
        /// one after the session stopped): ReleaseFinalData then closes the data.
        /// </summary>
        internal void AttachSessionData(MU sessionData, bool final, bool replace)
        {
            MU previous = this.attachedData;
            this.attachedData = sessionData;
            this.attachedDataFinal = final;
            if (replace && previous != null && previous != sessionData)
                previous.Dispose();
        }

        /// <summary>
        /// Tells the listeners of the session's snapshots that their data has been read.
        /// </summary>
        internal void OnSnapshotsRead()
        {
            this.SessionFile.OnSnapshotsChanged();
        }

        /// <summary>
        /// The downloaded data has been applied: data that no download follows is closed.
        /// </summary>
        internal void ReleaseFinalData()
        {
            if (this.attachedDataFinal && this.attachedData != null)
            {
                this.attachedData.Dispose();
                this.attachedData = null;
            }
        }

        /// <summary>
        /// The snapshot headers changed (added, renamed or commented): the session has changes
        /// not yet saved.
        /// </summary>
        internal void MarkModified()
        {
            this.IsModified = true;
        }

        /// <summary>
        /// Takes the session flags from the settings that the profiling run reported (a remote
        /// session is created before it knows them); returns the instance tracking.
        /// </summary>
        internal InstanceTracking ApplyReportedSettings()
        {
            SessionSettings settings = this.Settings;
            this.InstanceTracking = settings.InstanceTracking;
            this.TrackHeapUtilization = settings.TrackHeapUtilization;
            this.DisposeTrackerEnabled = settings.EnableDisposeTracker;
            this.ResourceTrackerEnabled = settings.EnableResourceTracker;
            this.CollectRealTime = settings.CollectRealTime;
            this.InstanceAddressesIncluded = settings.IncludeInstanceAddress;
            this.AppDomainThreadTracking = settings.AppDomainThreadTracking;
            return this.InstanceTracking;
        }
    }
}
