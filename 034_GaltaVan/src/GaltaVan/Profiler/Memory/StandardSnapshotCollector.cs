/*
 * Collects snapshots into a ProfilerComparison. BeginCollectSnapshot sets a flag and calls II, and
 * the write methods require that flag and the comparison's active session BB. WriteSnapshot reads
 * streams into the instance map SB, runs weighted progress steps in order, saves data through MZ,
 * finalizes SB and passes the info to OB.R. EndCollectSnapshot clears the flag and either calls II
 * or restores the previous snapshot before CW compares the two.
 */
using System;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory
{
    internal class StandardSnapshotCollector : DIN
    {
        private ProfilerComparison comparison;

        private bool isCollecting;

        internal StandardSnapshotCollector(ProfilerComparison comparison)
        {
            this.comparison = comparison;
        }

        /// <summary>
        /// Static ids, so that the same objects are passed to AddChildOp here and to StartChildOp
        /// later, matching the registered weights.
        /// </summary>
        internal static readonly OpId FinalizingSnapshotCollectionOp = new OpId("FinalizingSnapshotCollection");

        internal static readonly OpId RestorePreviousSnapshotOp = new OpId("RestorePreviousSnapshot");

        internal override void BeginCollectSnapshot()
        {
            // A second Begin without an End throws; only EndCollectSnapshot clears the flag,
            // including after a failed write.
            if (this.isCollecting)
                throw new InvalidOperationException("BeginCollectSnapshot must be followed by a call to EndCollectSnapshot");
            this.isCollecting = true;
            this.comparison.II();
        }

        internal override void AddChildOps(OpInfoToken opToken, long weight, bool restorePrevious)
        {
            // The base's child operations come first, then finalizing, then restore only when
            // restorePrevious is set; each step shares the same weight.
            base.AddChildOps(opToken, weight, restorePrevious);
            opToken.AddChildOp(StandardSnapshotCollector.FinalizingSnapshotCollectionOp, weight);
            if (restorePrevious)
                opToken.AddChildOp(RestorePreviousSnapshotOp, weight);
        }

        internal override void WriteSnapshot(SnapshotStreamData snapshotData, OpInfoToken opToken)
        {
            if (!this.isCollecting)
                throw new InvalidOperationException("BeginCollectSnapshot must be called before WriteSnapshot");
            var session = this.comparison.BB;
            var snapshot = snapshotData.Snapshot;
            // The snapshot must belong to the comparison's active session, or the data would be
            // read into the wrong session.
            if (session == null || snapshot.GM != session)
            {
                throw new InvalidOperationException("Snapshot streams must be read into the active session of the SnapshotData");
            }
            var process = snapshot.DM;
            opToken.StartChildOp(DIN.W, "Reading snapshot data", false);
            var instanceMap = this.comparison.SB;
            var info = snapshotData.Info;
            // The single stream stays open through T, the reachability steps, O, writing and
            // finalizing, and is disposed only afterwards.
            using (System.IO.FileStream stream = snapshotData.Streams.L(PCN.W))
            {
                this.T(process, instanceMap, snapshotData.Streams, stream, snapshot, snapshotData.Version);
                opToken.StartChildOp(DIN.A, "Investigating reachable instances", false);
                var reachableInstances = snapshotData.Snapshot.QM;
                instanceMap.XY(reachableInstances);
                instanceMap.AY(snapshot.EB());
                this.O(snapshotData.Streams, stream, this.comparison.SB, snapshotData.Snapshot);
                opToken.StartChildOp(DIN.L, "Saving temporary snapshot data", false);
                // Each writer is created on the session file and disposed right after its one
                // write.
                using (var writer = new MZ(session, session.SessionFile, session.KL.Q))
                {
                    writer.E(snapshotData.Snapshot, instanceMap, info);
                }
                opToken.StartChildOp(FinalizingSnapshotCollectionOp, "Finalizing snapshot collection", false);
                this.comparison.SB.EY(opToken);
            }
            // The info is passed on after the stream is closed; the same Info was given to the
            // writer above.
            this.comparison.OB.R(snapshotData.Info);
        }

        internal override void WriteProcessSnapshot(ProcessSnapshotHeader header, CG cg, KJN references, OpInfoToken opToken)
        {
            if (!this.isCollecting)
                throw new InvalidOperationException("BeginCollectSnapshot must be called before WriteSnapshot");
            var session = this.comparison.BB;
            if (session == null)
                throw new InvalidOperationException("Snapshot streams must be read into the active session.");
            // The target process is looked up in the active session by the header's ProcessId.
            var process = session.GetProcess(header.ProcessId);
            var instanceMap = this.comparison.SB;
            using (var writer = new MZ(session, session.SessionFile, session.KL.Q))
            {
                writer.F(process, header, cg, instanceMap, references, opToken);
            }
        }

        internal override void EndCollectSnapshot(GZ current, GZ previous, OpInfoToken opToken)
        {
            // Cleared first, so every path out lets a new Begin succeed.
            this.isCollecting = false;
            if (current != null)
            {
                // GZ.N is handled like null: the comparison is reset through II and nothing is
                // restored.
                if (current == GZ.N)
                {
                    this.comparison.II();
                    return;
                }
                // Restoring happens only for a real previous snapshot; for example, a previous of
                // null leads straight to CW(current, GZ.N).
                if (previous != null && previous != GZ.N)
                {
                    opToken.StartChildOp(RestorePreviousSnapshotOp, "Restoring previous snapshot", ProgressType.Unknown, false);
                    this.RestoreSnapshot(previous, opToken);
                }
                // The null-coalescing operator ensures that CW never receives null for the
                // previous snapshot.
                this.comparison.CW(current, previous ?? GZ.N, opToken);
                return;
            }
            this.comparison.II();
        }

        /// <summary>
        /// Reloads the snapshot through its own session's KL.T with the comparison's SB and OB, and
        /// returns GZ.N for null or GZ.N input.
        /// </summary>
        private GZ RestoreSnapshot(GZ snapshot, OpInfoToken opToken)
        {
            if (snapshot != null && snapshot != GZ.N)
            {
                snapshot.GM.KL.T(snapshot, null, this.comparison.SB, this.comparison.OB, opToken);
                return snapshot;
            }
            return GZ.N;
        }
    }
}
