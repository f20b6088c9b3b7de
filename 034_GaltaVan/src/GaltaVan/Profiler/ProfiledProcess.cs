using System;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// A process profiled in a session, known by its header. It tracks the process' pending peak
    /// snapshot: set when the peak memory grows, collected once, reset when the peak is reset.
    /// </summary>
    public class ProfiledProcess
    {
        public ProfiledProcess(ProfilerSession session, ProcessHeader header)
        {
            if (session == null)
                throw new ArgumentNullException(nameof(session));
            if (header == null)
                throw new ArgumentNullException(nameof(header));
            this.Session = session;
            this.Header = header;
        }

        public event EventHandler RealTimeDataChanged;

        public ProfilerSession Session { get; }

        public ProcessHeader Header { get; }

        public SessionProcessId Id
        {
            get { return this.Header.ProcessId; }
        }

        public PeakSnapshotInfo PeakSnapshot { get; set; }

        /// <summary>
        /// True once the collection of the current peak snapshot has begun.
        /// </summary>
        public bool IsPeakSnapshotCollected { get; private set; }

        public void BeginPeakSnapshotCollection()
        {
            this.IsPeakSnapshotCollected = true;
        }

        public void ResetPeakSnapshot(PeakSnapshotInfo peakSnapshot)
        {
            this.PeakSnapshot = peakSnapshot;
            this.IsPeakSnapshotCollected = false;
        }

        protected virtual void OnRealTimeDataChanged()
        {
            this.RealTimeDataChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
