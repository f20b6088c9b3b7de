using System.ComponentModel;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Raised when an application that allows a single running process is already running; a
    /// handler cancels the start by setting Cancel.
    /// </summary>
    public class SingleProcessApplicationRunningEventArgs : CancelEventArgs
    {
        private readonly string processName;

        public SingleProcessApplicationRunningEventArgs(string processName)
        {
            this.processName = processName;
        }

        public string ProcessName
        {
            get { return this.processName; }
        }
    }
}
