using System;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Carries a status message of the profiler.
    /// </summary>
    public class StatusMessageEventArgs : EventArgs
    {
        private readonly string message;

        public StatusMessageEventArgs(string message)
        {
            this.message = message;
        }

        public string Message
        {
            get { return this.message; }
        }
    }
}
