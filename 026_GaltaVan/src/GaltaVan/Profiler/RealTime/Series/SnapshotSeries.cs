/*
 * Turns the session file's snapshot headers into a series of snapshot names, timed in seconds from
 * session start. Only snapshots that touch a process the filter includes are kept. A
 * SnapshotsChanged event marks the data changed, and the next update rebuilds the whole list if
 * ChangeCount has moved since the last rebuild.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Profiler;

namespace GaltaVan.Profiler.RealTime.Series
{
    internal class SnapshotSeries : TimedRealTimeSeries<string>
    {
        private readonly ProfilerSession session;

        private readonly List<TimedSample<string>> values = new List<TimedSample<string>>();

        /// <summary>
        /// -1 differs from the initial ChangeCount of zero, so the first update always rebuilds.
        /// </summary>
        private int changeCountLastUpdate = -1;

        private readonly object syncRoot = new object();

        internal SnapshotSeries(ProfilerSession session, ManagedExecutionContextFilter filter, RealTimeSeriesLock bufferLock = null)
            : base(bufferLock)
        {
            this.session = session;
            this.Filter = filter;
            // Subscribed here and removed in OnReleased, so a released series no longer reacts to
            // snapshot changes.
            session.SessionFile.SnapshotsChanged += SessionFile_SnapshotsChanged;
        }

        internal ManagedExecutionContextFilter Filter { get; }


        protected override void OnReleased()
        {
            session.SessionFile.SnapshotsChanged -= SessionFile_SnapshotsChanged;
            base.OnReleased();
        }


        public override int UpdatedCount => this.values.Count;

        public override string GetInterpolatedValue(double time, TimedSample<string> lowSample, TimedSample<string> highSample)
        {
            // Snapshot names are discrete labels; asking for a value between two of them throws
            // NotSupportedException.
            throw new NotSupportedException();
        }

        public override TimedSample<string> GetUpdatedSample(int index)
            => values[index];

        protected override bool UpdateCore(bool allowStopOnPendingWrite)
        {
            lock (syncRoot)
            {
                if (changeCountLastUpdate != this.ChangeCount)
                {
                    var sessionStartTime = session.SessionFile.SessionStartTime;
                    values.Clear();
                    // Without a session start time the list stays empty, yet the rebuild is still
                    // recorded as done.
                    if (sessionStartTime.HasValue)
                    {
                        foreach (var snapshotHeader in session.SessionFile.GetSnapshotHeaders())
                        {
                            // A snapshot passes when all processes are included or at least one of
                            // its own processes is; a snapshot with no processes passes only in
                            // the first case.
                            bool allowed = this.Filter.AllProcessesIncluded;
                            if (!allowed)
                            {
                                foreach (var process in snapshotHeader.Processes)
                                {
                                    if (this.Filter.IsIncluded(process.ProcessId))
                                    {
                                        allowed = true;
                                        break;
                                    }
                                }
                            }

                            if (allowed)
                            {
                                values.Add(
                                    new TimedSample<string>(
                                        (snapshotHeader.SnapshotTime - sessionStartTime.Value).TotalSeconds,
                                        snapshotHeader.Name));
                            }
                        }
                    }

                    changeCountLastUpdate = this.ChangeCount;
                }
            }

            // Always reports success, so the base marks the series updated after every call.
            return true;
        }

        private void SessionFile_SnapshotsChanged(object sender, EventArgs e)
        {
            this.RaiseDataChanged(RealTimeSeriesChangeType.Changed);
        }
    }
}
