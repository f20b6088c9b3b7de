using System;
using System.Collections.Generic;
using GaltaVan.Threading;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// The status messages of the running operations. The most recently added message that is
    /// still active is the one shown.
    /// </summary>
    public sealed class StatusMessageTracker
    {
        private readonly object syncRoot = new object();
        private readonly List<ActiveStatusMessage> messages = new List<ActiveStatusMessage>();

        /// <summary>
        /// Occurs when a message has been added or removed.
        /// </summary>
        public event EventHandler? MessagesChanged;

        /// <summary>
        /// The message to show; null when there is none.
        /// </summary>
        public ActiveStatusMessage? TopMessage
        {
            get
            {
                lock (this.syncRoot)
                {
                    return this.messages.Count > 0 ? this.messages[this.messages.Count - 1] : null;
                }
            }
        }

        public ActiveStatusMessage AddMessage(string message, StatusVisibility visibility)
        {
            return this.AddMessage(message, visibility, null);
        }

        /// <summary>
        /// Shows a message until the returned object is disposed.
        /// </summary>
        public ActiveStatusMessage AddMessage(string message, StatusVisibility visibility, OpInfo? activeOp)
        {
            var statusMessage = new ActiveStatusMessage(this, message, visibility, activeOp);
            lock (this.syncRoot)
            {
                this.messages.Add(statusMessage);
            }
            this.MessagesChanged?.Invoke(this, EventArgs.Empty);
            return statusMessage;
        }

        /// <summary>
        /// Removing a message that is no longer tracked does nothing.
        /// </summary>
        internal void RemoveMessage(ActiveStatusMessage message)
        {
            bool removed;
            lock (this.syncRoot)
            {
                removed = this.messages.Remove(message);
            }
            if (removed)
            {
                this.MessagesChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
