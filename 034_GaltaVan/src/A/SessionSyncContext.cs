/*
 * Groups a session's SyncData, a VP state and an int-keyed dictionary of AV entries into one
 * object so they can be passed around together.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;

namespace A
{
    internal class SessionSyncContext
    {
        internal readonly GaltaVan.Profiler.Remote.SessionSyncData SyncData;

        /// <summary>
        /// The only field that is not readonly, so holders of the context can replace the state
        /// after construction.
        /// </summary>
        internal VP State;

        internal readonly IDictionary<int, AV> Entries;

        internal SessionSyncContext(GaltaVan.Profiler.Remote.SessionSyncData syncData, VP state, IDictionary<int, AV> entries)
        {
            this.SyncData = syncData;
            this.State = state;
            // Stores the caller's dictionary reference, so later changes by either side are seen
            // by both.
            this.Entries = entries;
        }
    }
}
