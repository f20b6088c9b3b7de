using System;

namespace GaltaVan.Threading
{
    /// <summary>
    /// Carries the progress snapshot of an operation whose progress has changed.
    /// </summary>
    public class OpProgressChangedEventArgs : EventArgs
    {
        public OpProgressChangedEventArgs(OpProgress progress)
        {
            Progress = progress;
        }

        public OpProgress Progress { get; }
    }
}
