using System;
using GaltaVan.Diagnostics;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Follows the operations of a session (start, stop, snapshot): BeginOperation, where an
    /// operation is begun, keeps the session busy until the operation ends; EnterOperation, on the
    /// thread that does the operation's work, logs that work as one scope.
    /// </summary>
    internal sealed class OperationTracker
    {
        private static readonly ILogger Log = LoggerManager.GetLogger(typeof(OperationTracker));

        private readonly ActiveSession session;

        internal OperationTracker(ActiveSession session)
        {
            this.session = session;
        }

        internal IDisposable BeginOperation()
        {
            return this.session.EnterBusy();
        }

        internal IDisposable EnterOperation()
        {
            return Logger.LogScope(Log, "Session operation");
        }
    }
}
