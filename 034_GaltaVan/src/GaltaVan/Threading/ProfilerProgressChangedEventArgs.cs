using System;

namespace GaltaVan.Threading
{
    /// <summary>
    /// Carries the progress snapshot of a worker, and the user state of its operation.
    /// </summary>
    public class ProfilerProgressChangedEventArgs : EventArgs
    {
        public ProfilerProgressChangedEventArgs(ProfilerProgress progress, object userState)
        {
            Progress = progress;
            UserState = userState;
        }

        public ProfilerProgress Progress { get; }

        public object UserState { get; }
    }
}
