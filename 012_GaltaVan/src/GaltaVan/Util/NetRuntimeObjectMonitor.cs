/*
 * Adapts System.Threading.Monitor to MonitorBase: each operation forwards to the framework monitor
 * on MonitoredObject, which is a caller-supplied object or this instance itself.
 */
using System;
using System.Threading;

namespace GaltaVan.Util
{
    public class NetRuntimeObjectMonitor : MonitorBase
    {
        public readonly object MonitoredObject;

        public NetRuntimeObjectMonitor(object monitoredObject)
        {
            this.MonitoredObject = monitoredObject;
        }

        /// <summary>
        /// Uses itself as the lock object, so code that locks on this instance shares the same
        /// monitor.
        /// </summary>
        public NetRuntimeObjectMonitor()
        {
            this.MonitoredObject = this;
        }

        #region IMonitor Members

        public override MonitorLock Lock()
        {
            System.Threading.Monitor.Enter(MonitoredObject);
            return new MonitorLock (this);
        }

        /// <summary>
        /// Monitor.Exit throws SynchronizationLockException when the calling thread does not hold
        /// the monitor.
        /// </summary>
        internal override void Unlock()
        {
 	        System.Threading.Monitor.Exit(MonitoredObject);
        }

        public override void Pulse()
        {
            System.Threading.Monitor.Pulse(MonitoredObject);
        }

        public override void PulseAll()
        {
            System.Threading.Monitor.PulseAll(MonitoredObject);
        }

        public override void Wait()
        {
            System.Threading.Monitor.Wait(MonitoredObject);
        }

        public override bool Wait(int timeout)
        {
            return System.Threading.Monitor.Wait(MonitoredObject, timeout);
        }

        public override bool Wait(TimeSpan timeout)
        {
            return System.Threading.Monitor.Wait(MonitoredObject, timeout);
        }

        #endregion
    }
}
