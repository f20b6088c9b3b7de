/*
 * Holds a service controller, whether that service was running, and a flag for whether it was
 * restarted.
 */
using System.ServiceProcess;

namespace GaltaVan.Profiler {
    internal class ServiceRestartInfo {
        /// <summary>
        /// The constructor does not set this, so it starts as false.
        /// </summary>
        internal bool Restarted;

        internal ServiceController Service;

        internal bool WasRunning;

        internal ServiceRestartInfo( ServiceController service,
                    bool wasRunning )
        {
            this.Service = service;
            this.WasRunning = wasRunning;
        }
    }
}
