/*
 * Event data carrying the ActiveSession given at construction; only code in the same assembly can
 * create it.
 */
using System;

namespace GaltaVan.Profiler
{
    public class SessionEventArgs : EventArgs
    {
        private ActiveSession session;
        internal SessionEventArgs(ActiveSession session)
        {
            this.session = session;
        }

        public ActiveSession Session => session;
    }
}
