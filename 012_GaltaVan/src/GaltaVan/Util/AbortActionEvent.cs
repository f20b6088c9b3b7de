namespace GaltaVan.Util
{
    using System;
    using System.Threading;
    using System.Collections;

    /// <summary>
    /// Lets a wait on a monitor be broken off: Abort sets the handle and pulses every monitor that
    /// is being waited on through WaitForMonitor.
    /// </summary>
    public class AbortActionEvent : IDisposable
    {
        /// <summary>
        /// Shared across all instances and keyed by monitor, so waiters on the same monitor from
        /// different abort events share one MonitorWaiter and its abort flag.
        /// </summary>
        private static ArrayList monitorWaiters = new ArrayList();
        private ManualResetEvent abortEvent;
        volatile bool isAborted;
        ArrayList monitorsToPulseOnAbort;
        object syncRoot = new object();

        /// <summary>
        /// Create a new AbortActionEvent.
        /// </summary>
        /// <remarks>
        /// The event is initially set to non-aborted.
        /// </remarks>
        public AbortActionEvent()
        {
        }


        /// <summary>
        /// Retrieves the OS wait handle used for non-blocking waiting on action events.
        /// </summary>
        /// <remarks>
        /// Do no call <see cref="WaitHandle.Close"/> on the WaitHandle. That is done
        /// internally in the <see cref="Dispose"/> method.
        /// 
        /// <para>The WaitHandle is set if <see cref="Abort"/> is called or if the event
        /// if aborted.</para>
        /// </remarks>
        /// <seealso cref="WaitHandle"/>
        public WaitHandle WaitHandle
        {
            get
            {
                lock (syncRoot)
                {
                    // The handle is created lazily and starts signalled if Abort already ran, so a
                    // late caller still sees the abort.
                    if (abortEvent == null)
                        abortEvent = new ManualResetEvent(isAborted);

                    return abortEvent;
                }
            }
        }

        /// <summary>
        /// Scans from the end; with removeAll false only the most recent entry for the monitor is
        /// removed, matching one WaitForMonitor call.
        /// </summary>
        private bool RemoveMonitor(object m, bool removeAll)
        {
            bool removed = false;

            // Usually, there is only one monitor left that should be removed
            // so there's no need to optimize the search.
            if (monitorsToPulseOnAbort != null)
            {
                int i = monitorsToPulseOnAbort.Count;
                while ((i = i - 1) >= 0)
                {
                    if (monitorsToPulseOnAbort[i] == m)
                    {
                        monitorsToPulseOnAbort.RemoveAt(i);

                        // A single monitor may be wrapped by multiple AbortActionEvents
                        // so if removeAll is set the event is removed from all the events.
                        removed = true;
                        if (!removeAll)
                            break;
                    }
                }
            }

            return removed;
        }

        private static MonitorWaiter AddMonitorWaiter(object monitor)
        {
            lock (monitorWaiters.SyncRoot)
            {
                for (int i = 0; i < monitorWaiters.Count; i++)
                {
                    MonitorWaiter waiter = (MonitorWaiter)monitorWaiters[i];
                    if (waiter.Monitor == monitor)
                    {
                        waiter.AddWaiter();
                        return waiter;
                    }
                }

                MonitorWaiter newWaiter = new MonitorWaiter(monitor);
                monitorWaiters.Add(newWaiter);
                return newWaiter;
            }
        }


        /// <summary>
        /// Counts waiters down; the entry is dropped only when the last waiter on that monitor has
        /// left.
        /// </summary>
        private static void ReleaseMonitorWaiter(object monitor)
        {
            lock(monitorWaiters.SyncRoot)
            {
                for(int i = 0; i < monitorWaiters.Count; i++)
                {
                    MonitorWaiter waiter = (MonitorWaiter) monitorWaiters[i];
                    if(waiter.Monitor == monitor)
                    {
                        if (waiter.ReleaseWaiter())
                        {
                            monitorWaiters.RemoveAt(i);
                        }

                        return;
                    }
                }
            }
        }

        private static MonitorWaiter RemoveMonitorWaiter(object monitor)
        {
            lock(monitorWaiters.SyncRoot)
            {
                for(int i = 0; i < monitorWaiters.Count; i++)
                {
                    MonitorWaiter waiter = (MonitorWaiter) monitorWaiters[i];
                    if(waiter.Monitor == monitor)
                    {
                        monitorWaiters.RemoveAt(i);
                        return waiter;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Sets the event to aborted.
        /// </summary>
        /// <remarks>
        /// This method will, if defined, set the <see cref="WaitHandle"/> as well as
        /// abort any waiting by calling <see cref="System.Threading.Monitor.PulseAll(object)"/>.
        ///	</remarks>
        public void Abort()
        {
            // The monitor list is copied under syncRoot and pulsed outside it, so each monitor
            // lock is taken before syncRoot, the same order waiters use.
            object[] monitors = null;
            lock (syncRoot)
            {
                if (isAborted)
                    return;

                isAborted = true;
                if (abortEvent != null)
                    abortEvent.Set();

                if (monitorsToPulseOnAbort != null
                    && monitorsToPulseOnAbort.Count > 0)
                {
                    monitors = monitorsToPulseOnAbort.ToArray();
                }
            }

            if (monitors != null)
            {
                int i = monitors.Length;
                while ((i = i - 1) >= 0)
                {
                    object monitor = monitors[i];
                    lock (monitor)
                    {
                        lock (syncRoot)
                        {
                            // The check is made again under both locks because a waiter may
                            // already have removed its monitor after the copy was taken.
                            if (RemoveMonitor(monitor, true))
                            {
                                // Marking the shared waiter as aborted lets waiters that use other
                                // abort events on this monitor tell an abort pulse from a real one
                                // and go back to waiting.
                                MonitorWaiter waiter = RemoveMonitorWaiter(monitor);
                                if(waiter != null)
                                    waiter.Abort();
                                
                                Monitor.PulseAll(monitor);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Waits for a monitor to be pulsed or for the event to be aborted.
        /// </summary>
        /// <param name="abortEvent">The <see cref="AbortActionEvent"/> that functions as Abort event, or null if there is no abort event.</param>
        /// <param name="monitor">The monitor to wait for</param>
        /// <param name="millisecTimeout">The amount of msec the wait until timeout.</param>
        /// <returns>A <see cref="MonitorWaitResult"/> giving the result of the wait.</returns>
        public static MonitorWaitResult WaitForMonitor(AbortActionEvent abortEvent, object monitor, int millisecTimeout)
        {
            // The caller must hold the monitor lock, as Monitor.Wait requires. A timeout of -1
            // waits forever.
            bool res;
            // The loop repeats only when the wake came from another abort event's PulseAll on the
            // same monitor; the wait then starts over with the full timeout.
            while (true)
            {
                if (abortEvent != null)
                {
                    lock (abortEvent.syncRoot)
                    {
                        if (abortEvent.isAborted)
                            return MonitorWaitResult.Abort;

                        // The monitor is registered before waiting so that an Abort after this
                        // point pulses it; an Abort before it is caught by the isAborted check
                        // above.
                        if (abortEvent.monitorsToPulseOnAbort == null)
                            abortEvent.monitorsToPulseOnAbort = new ArrayList();
                        abortEvent.monitorsToPulseOnAbort.Add(monitor);
                    }
                }

                MonitorWaiter waiter = AddMonitorWaiter(monitor);

                res = Monitor.Wait(monitor, millisecTimeout);

                // An aborted waiter has already been taken out of the shared list, so releasing by
                // monitor would count down a newer entry instead.
                if (!waiter.IsAborted)
                    ReleaseMonitorWaiter(monitor);

                if (abortEvent != null)
                {
                    lock (abortEvent.syncRoot)
                    {
                        if (abortEvent.isAborted)
                            return MonitorWaitResult.Abort;

                        // Waking for a real pulse or a timeout removes this call's registration; a
                        // wake caused by another event's abort leaves it, and the loop adds
                        // another.
                        if (!waiter.IsAborted)
                        {
                            abortEvent.RemoveMonitor(monitor, false);

                            return res ? MonitorWaitResult.Success : MonitorWaitResult.Timeout;
                        }
                    } // syncRoot lock
                }
                else if(!waiter.IsAborted)
                    break;
            } // outer loop

            return res ? MonitorWaitResult.Success : MonitorWaitResult.Timeout;
        }

        /// <summary>
        /// Waits for a monitor to be pulsed or for the event to be aborted.
        /// </summary>
        /// <param name="abortEvent">The <see cref="AbortActionEvent"/> that functions as Abort event, or null if there is no abort event.</param>
        /// <param name="monitor">The monitor to wait for</param>
        /// <returns>A <see cref="MonitorWaitResult"/> giving the result of the wait.</returns>
        public static MonitorWaitResult WaitForMonitor(AbortActionEvent abortEvent, object monitor)
        {
            return WaitForMonitor(abortEvent, monitor, -1);
        }

        /// <summary>
        /// Waits for a monitor to be pulsed or for the abort event to be set.
        /// </summary>
        /// <param name="monitor">The monitor to wait for.</param>
        /// <param name="millisecTimeout">The amount of msec the wait until timeout.</param>
        /// <returns></returns>
        public static MonitorWaitResult WaitForMonitor(object monitor, int millisecTimeout)
        {
            return WaitForMonitor(null, monitor, millisecTimeout);
        }

        /// <summary>
        /// Waits for a monitor to be pulsed or for the event to be aborted.
        /// </summary>
        /// <param name="monitor">The monitor to wait for</param>
        public static MonitorWaitResult WaitForMonitor(object monitor)
        {
            return WaitForMonitor(null, monitor, -1);
        }

        /// <summary>
        /// Gives if the event is aborted.
        /// </summary>
        /// <seealso cref="Abort"/>
        public bool IsAborted
        {
            get { return isAborted; }
        }

        /// <summary>
        /// Releases the resources allocated by this event.
        /// </summary>
        public void Dispose()
        {
            // Only the wait handle is released; the abort flag stays, and a later WaitHandle call
            // makes a fresh, signalled handle.
            lock (syncRoot)
            {
                if (abortEvent != null)
                {
                    abortEvent.Close();
                    abortEvent = null;
                }
            }
        }

        #region MonitorWaiter class

        sealed class MonitorWaiter
        {
            object monitor;
            bool isAborted;
            int nWaiters;

            internal MonitorWaiter(object monitor)
            {
                this.monitor = monitor;
                this.nWaiters = 1;
            }

            internal object Monitor
            {
                get { return monitor; }
            }

            internal void Abort()
            {
                isAborted = true;
            }

            internal bool IsAborted
            {
                get { return isAborted; }
            }

            internal void AddWaiter()
            {
                nWaiters++;
            }

            internal bool ReleaseWaiter()
            {
                nWaiters--;

                return nWaiters == 0;
            }
        }

        #endregion
    }
}
