using System;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// What the collector found out about the finalizer thread when a snapshot was collected:
    /// whether waiting for the pending finalizers timed out, or a single finalizer did.
    /// </summary>
    public class FinalizersInfo
    {
        public FinalizersInfo(bool finalizersTimedout, bool singleFinalizerTimedout)
        {
            this.FinalizersTimedout = finalizersTimedout;
            this.SingleFinalizerTimedout = singleFinalizerTimedout;
        }

        public bool FinalizersTimedout { get; private set; }

        public bool SingleFinalizerTimedout { get; private set; }
    }
}
