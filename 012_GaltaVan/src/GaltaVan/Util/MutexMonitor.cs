/*
 * Builds a reentrant mutex with Wait and Pulse on a briefly held CritSecMonitor and three events.
 * The critical section guards the owner, recursion depth and waiter counts; eventNext wakes a
 * thread in AcquireLock, eventPulse wakes a thread in Wait, and eventPulseHandled lets that thread
 * confirm so Pulse and PulseAll block until each pulse is taken. Lock waiters also retry every
 * second, so a missed eventNext only delays them. MutexMonitorStruct and MutexMonitorLock wrap the
 * monitor and its release in structs for using blocks.
 */
using System;
using System.Threading;

namespace GaltaVan.Util
{
    /// <summary>
    /// Summary description for MutexMonitor.
    /// </summary>
    public sealed class MutexMonitor : MonitorBase
    {
        #region AcquireLock
        /// <summary>
        /// Loops until the lock is free or already held by the caller, which raises the recursion
        /// depth; otherwise the thread counts itself in numWaitingForLock so Unlock knows to
        /// signal, and waits on eventNext up to 1000 ms before retrying.
        /// </summary>
        private void AcquireLock()
        {
            Thread callingThread = Thread.CurrentThread;
            bool calledHigher = false;
            bool isWaiting = false;
            int waitCount = 0;
            bool lockAcquired = false;
            while (!lockAcquired)
            {
                using (CritSecMonitorLock l = critSecMonitor.Lock())
                {
                    // Undoes the count added last round; the round adds it again if the lock is
                    // still held.
                    if (calledHigher)
                        numWaitingForLock--;
                    if (threadLockOwner == null || threadLockOwner == callingThread)
                    {
                        threadLockOwner = callingThread;
                        lockRecursionDepth++;
                        if (isWaiting)
                            ThreadSupervisor.EndWait();
                        lockAcquired = true;
                    }
                    else
                    {
                        #region Wait For Release
                        // The first round skips ThreadSupervisor; later rounds start one
                        // BeginWait, matched by EndWait on acquisition, and poll each round.
                        if (waitCount > 0)
                        {
                            if (!isWaiting)
                            {
                                ThreadSupervisor.BeginWait();
                                isWaiting = true;
                            }
                            ThreadSupervisor.Poll();
                            // The thirtieth wait, up to about 30 seconds in, posts a single hang
                            // report naming the owning thread.
                            if (waitCount == 30)
                            {
                                string details = "Waiting for mutex";
                                HangMonitor.PostHangReport(details, new Thread[] { threadLockOwner });
                            }
                        }
                        numWaitingForLock++;
                        calledHigher = true;
                        #endregion
                    }
                }

                if (!lockAcquired)
                {
                    eventNext.WaitOne(1000, false);
                    waitCount += 1;
                }
            }
        }
        #endregion

        #region Lock & Unlock
        public override MonitorLock Lock()
        {
            this.AcquireLock();
            return new MonitorLock(this);
        }
        public MutexMonitorLock Lock_()
        {
            this.AcquireLock();
            return new MutexMonitorLock(this);
        }
        /// <summary>
        /// Only the owner may unlock; each call removes one recursion level, and the last frees the
        /// lock and wakes one counted lock waiter.
        /// </summary>
        internal override void Unlock()
        {
            Thread callingThread = Thread.CurrentThread;
            using (CritSecMonitorLock l = critSecMonitor.Lock())
            {
                if (callingThread != threadLockOwner)
                    throw new InvalidOperationException("Cannot unlock a monitor that has not been locked");
                lockRecursionDepth--;
                // If we get a nesting depth of 0 => release all monitor resources
                if (lockRecursionDepth == 0)
                {
                    threadLockOwner = null;
                    if (numWaitingForLock > 0)
                        eventNext.Set();
                }
            }
        }
        #endregion

        #region Overrides of MonitorBase

        public override void Dispose()
        {
            base.Dispose();
            critSecMonitor.Dispose();
        }
        #endregion

        #region MonitorBase Members
        #region Wait, Pulse, and PulseAll
        /// <summary>
        /// Releases the lock fully whatever its depth and restores the depth after reacquiring, so
        /// a thread three levels deep returns at depth 3. The pulse waiter is counted before the
        /// lock is freed, so a Pulse from the next owner sees it.
        /// </summary>
        public override bool Wait(int timeout)
        {
            Thread callingThread = Thread.CurrentThread;
            int savedLockRecursionDepth;
            bool signaled;
            using (CritSecMonitorLock l = critSecMonitor.Lock())
            {
                if (threadLockOwner != callingThread)
                    throw new InvalidOperationException("Lock must be owned when performing a Wait");
                savedLockRecursionDepth = lockRecursionDepth;
                lockRecursionDepth = 0;
                threadLockOwner = null;
                numWaitingForPulse++;
                if (numWaitingForLock > 0)
                    eventNext.Set();
            }

            if (timeout < 0)
                signaled = eventPulse.WaitOne();
            else
                signaled = eventPulse.WaitOne(timeout, false);

            using (CritSecMonitorLock l = critSecMonitor.Lock())
            {
                numWaitingForPulse--;
                // A pulse sent just as the wait timed out is taken here, so it does not stay set.
                if (!signaled)
                    signaled = eventPulse.WaitOne(0, false);
                // Confirms receipt so the pulsing thread, blocked on eventPulseHandled, can go on.
                if (signaled)
                    eventPulseHandled.Set();
            }

            // Reacquiring comes after the confirmation because the pulsing thread still holds the
            // lock while it waits for it; AcquireLock sets depth 1, which the saved depth then
            // replaces.
            this.AcquireLock();
            lockRecursionDepth = savedLockRecursionDepth;
            return signaled;
        }
        public override bool Wait(TimeSpan timeout)
        {
            return this.Wait((int)timeout.TotalMilliseconds);
        }
        public override void Wait()
        {
            this.Wait(Timeout.Infinite);
        }

        /// <summary>
        /// Sets eventPulse only when a waiter is counted and blocks until it confirms, so one Pulse
        /// wakes at most one waiter and a Pulse with no waiters is lost.
        /// </summary>
        public override void Pulse()
        {
            Thread callingThread = Thread.CurrentThread;
            if (threadLockOwner != callingThread)
                throw new InvalidOperationException("Lock must be owned when performing a Pulse");

            bool pulseSent = false;
            using (CritSecMonitorLock l = critSecMonitor.Lock())
            {
                if (numWaitingForPulse > 0)
                {
                    pulseSent = true;
                    eventPulse.Set();
                }
            }

            if (pulseSent)
                eventPulseHandled.WaitOne();
        }

        public override void PulseAll()
        {
            Thread callingThread = Thread.CurrentThread;
            int numToPulse;
            using (CritSecMonitorLock l = critSecMonitor.Lock())
            {
                if (threadLockOwner != callingThread)
                    throw new InvalidOperationException("Lock must be owned when performing a Pulse");
                numToPulse = numWaitingForPulse;
            }

            // Pulses one at a time. Each Set is made while a waiter is still counted, since a
            // waiter that timed out meanwhile confirms nothing, and is confirmed before the next.
            for (int i = 0; i < numToPulse; i++)
            {
                using (CritSecMonitorLock l = critSecMonitor.Lock())
                {
                    if (numWaitingForPulse == 0)
                        break;
                    eventPulse.Set();
                }
                eventPulseHandled.WaitOne();
            }
        }
        #endregion
        #endregion

        #region Cache
        CritSecMonitor critSecMonitor = CritSecMonitor.CreateEventBased();
        private readonly IWaitableEvent eventNext = CreateAutoResetEvent(false);
        private readonly IWaitableEvent eventPulse = CreateAutoResetEvent(false);
        private readonly IWaitableEvent eventPulseHandled = CreateAutoResetEvent(false);

        private static IWaitableEvent CreateAutoResetEvent(bool initialState)
        {
            return new FastAutoResetEvent(initialState);
        }
        #region Lock and recursion state
        // Used for Locking.
        private Thread threadLockOwner;
        private int lockRecursionDepth;
        // Used for Pulsing.
        private int numWaitingForLock;
        private int numWaitingForPulse;
        #endregion
        #endregion
    }

    /// <summary>
    /// Forwards every call to Monitor; a default struct has a null Monitor, so instances come from
    /// Create.
    /// </summary>
    public struct MutexMonitorStruct
    {
        public readonly MutexMonitor Monitor;
        private MutexMonitorStruct(MutexMonitor monitor)
        {
            this.Monitor = monitor;
        }

        public static MutexMonitorStruct Create()
        {
            MutexMonitor monitor = new MutexMonitor();
            return new MutexMonitorStruct(monitor);
        }

        public MutexMonitorLock Lock()
        {
            return Monitor.Lock_();
        }
        
        public bool Wait(int timeout)
        {
            return Monitor.Wait(timeout);
        }

        public bool Wait(TimeSpan timeout)
        {
            return Monitor.Wait(timeout);
        }

        public void Wait()
        {
            Monitor.Wait();
        }
        public void Pulse()
        {
            Monitor.Pulse();
        }

        public void PulseAll()
        {
            Monitor.PulseAll();
        }
    }

    public struct MutexMonitorLock : IDisposable
    {
        readonly MutexMonitor MutexMonitor;

        internal MutexMonitorLock(MutexMonitor mutexMonitor)
        {
            this.MutexMonitor = mutexMonitor;
        }

        /// <summary>
        /// Releases one recursion level; disposing the same lock twice releases two.
        /// </summary>
        public void Dispose()
        {
            MutexMonitor.Unlock();
        }
    }
}
