using System;
using GaltaVan.Threading;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// A status message shown while it is active. Disposing it removes it from its tracker.
    /// </summary>
    public sealed class ActiveStatusMessage : IDisposable
    {
        private readonly StatusMessageTracker tracker;

        internal ActiveStatusMessage(StatusMessageTracker tracker, string message, StatusVisibility visibility, OpInfo? activeOp)
        {
            this.tracker = tracker;
            this.Message = message;
            this.Visibility = visibility;
            this.ActiveOp = activeOp;
        }

        public string Message { get; }

        public StatusVisibility Visibility { get; }

        /// <summary>
        /// The operation the message is about, which the user may cancel; null when there is none.
        /// </summary>
        public OpInfo? ActiveOp { get; }

        public void Dispose()
        {
            this.tracker.RemoveMessage(this);
        }
    }
}
