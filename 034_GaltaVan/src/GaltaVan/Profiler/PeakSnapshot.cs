/*
 * Holds the readings and allocation data captured at a profiler peak, passed in once through the
 * constructor and exposed through getters. The counts, byte totals, time and process id stay fixed
 * after construction. Only the three allocation-related references can be released later:
 * ClearAllocations drops all three, disposing the live index, and ClearAndGetVerifierMsss hands
 * the verifier list over to its caller.
 */
using System;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// A snapshot of a peak.
    /// Used to provide a profiler independent data structure that
    /// can be transferred between processes and put independently on 
    /// other Computer.
    /// </summary>
    public class PeakSnapshot
    {
        internal static byte[] s_buffer;
        private DateTime time;
        private long totalBytesCount;
        private long liveBytesCount;
        private AllocationList allAllocations;
        private AllocationIndex liveAllocationIndex;
        private VerifierMssList verifierMsss;
        private int callStackLimit;
        private uint liveAllocationsCount;
        private uint totalAllocationsCount;
        private int processId;

        /// <summary>
        /// Both allocation counts are uint and sit next to each other, so callers must pass the
        /// total count before the live count; the compiler cannot catch the two being swapped.
        /// </summary>
        internal PeakSnapshot( DateTime time, long totalBytesCount, long liveBytesCount, AllocationList allocations,
            AllocationIndex liveAllocationIndex, VerifierMssList verifierMsss, int callStackLimit,
            uint totalAllocationsCount, uint liveAllocationsCount, int processId )
        {
            this.time = time;
            this.totalBytesCount = totalBytesCount;
            this.liveBytesCount = liveBytesCount;
            this.allAllocations = allocations;
            this.liveAllocationIndex = liveAllocationIndex;
            this.verifierMsss = verifierMsss;
            this.totalAllocationsCount = totalAllocationsCount;
            this.callStackLimit = callStackLimit;
            this.liveAllocationsCount = liveAllocationsCount;
            this.processId = processId;
        }

        public DateTime Time
        {
            get { return time; }
        }

        public long TotalBytesCount
        {
            get { return totalBytesCount; }
        }

        public long LiveBytesCount
        {
            get { return liveBytesCount; }
        }

        internal AllocationList Allocations
        {
            get { return allAllocations; }
        }

        internal AllocationIndex LiveAllocationIndex
        {
            get { return liveAllocationIndex; }
        }

        internal VerifierMssList VerifierMsss
        {
            get { return verifierMsss; }
        }

        internal int CallStackLimit
        {
            get { return callStackLimit; }
        }

        /// <summary>
        /// Gets the number of total allocations of
        /// the peak snapshot.
        /// </summary>
        internal uint TotalAllocationsCount
        {
            get { return totalAllocationsCount; }
        }

        /// <summary>
        /// Gets the number of live allocations of
        /// the peak snapshot.
        /// </summary>
        internal uint LiveAllocationsCount
        {
            get { return liveAllocationsCount; }
        }

        /// <summary>
        /// Gets the process id of the profiled application.
        /// </summary>
        internal int ProcessId
        {
            get { return processId; }
        }

        /// <summary>
        /// Disposes the live index before dropping it, since it is the one member here that is
        /// disposable; the null check lets the method be called again after an earlier clear.
        /// </summary>
        internal void ClearAllocations()
        {
            this.allAllocations = null;

            if( liveAllocationIndex != null )
                liveAllocationIndex.Dispose();
            this.liveAllocationIndex = null;

            this.verifierMsss = null;
        }

        /// <summary>
        /// Transfers the list to the caller: the snapshot keeps no reference, so a second call
        /// returns null.
        /// </summary>
        internal VerifierMssList ClearAndGetVerifierMsss()
        {
            VerifierMssList res = verifierMsss;
            verifierMsss = null;

            return res;
        }
    }
}
