/*
 * Event data carrying an ActiveSessionState fixed at construction; its public constructor lets any
 * code create it.
 */
using System;

namespace GaltaVan.Profiler
{
    public class SessionStateEventArgs : EventArgs
    {
        private ActiveSessionState state;
        public SessionStateEventArgs(ActiveSessionState state)
        {
            this.state = state;
        }

        public ActiveSessionState State => state;
    }
}
