/*
 * Holds ownership of one lock on a remote lifetime manager and keeps that ownership alive from the
 * client side. TryAcquire asks the manager for ownership and, on an id other than -1, adds this
 * instance as a weak reference to a static list. A static timer fires every 30 seconds and calls
 * NotifyAlive on each live entry, which sends KeepAlive to the manager without waiting. A false or
 * failed answer clears the id and queues removal from the list. Release or Dispose hands the lock
 * back.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Remoting.Lifetime;
using System.Collections;
using System.Threading;

using GaltaVan.Diagnostics;

namespace GaltaVan.Util
{
	/// <summary>
	/// Serializable structure used to pass a lock to the client, 
	/// i.e. a MarshalbyRef cannot be used as the ClientSponsor might take too
	/// long to activate.
	/// </summary>
	[Serializable]
	public sealed class AcquiredRemoteLock : IDisposable, ISerializable
    {
        /// <summary>
        /// Matches the manager's KeepAlive signature so the call can be started with BeginInvoke
        /// and completed with EndInvoke instead of blocking the timer thread.
        /// </summary>
        delegate bool LockReleaseDelegate(int lockId, int lifetimeManagerId);

        #region Data Fields

        RemoteReaderWriterLock.RemoteLockLifetimeManager lifetimeManager;
        LockReleaseDelegate keepAliveCallback;
        int lockId;
        /// <summary>
        /// Ownership id from TakeOwnership; -1 means the lock is not held, and Release, Dispose and
        /// the keep-alive failure path all test or reset it.
        /// </summary>
        int lifetimeManagerId;

        /// <summary>
        /// Shared by all instances: raised per NotifyAlive and lowered per completed KeepAlive, so
        /// the logged value is the number of keep-alive calls still outstanding.
        /// </summary>
        static int keepAliveCounter;
        /// <summary>
        /// Milliseconds used as both the timer's first delay and its period.
        /// </summary>
        const int keepAliveTimeQuanta = 30000;

        static IDetailedLogger logger = LoggerManager.GetLogger(typeof(AcquiredRemoteLock));

        #endregion

        #region Construction

        internal AcquiredRemoteLock(RemoteReaderWriterLock.RemoteLockLifetimeManager lifetimeManager, int lockId)
        {
            this.lifetimeManager = lifetimeManager;
            this.lockId = lockId;
            this.lifetimeManagerId = -1;
            this.keepAliveCallback = new LockReleaseDelegate(lifetimeManager.KeepAlive);
        }
        #endregion

        #region Public Members

        /// <summary>
        /// When true, remoting exceptions raised while acquiring or releasing
        /// the lock are suppressed instead of rethrown. AcquiredRemoteLock should
        /// normally be used in a using-statement so Dispose is called when 
        /// exiting the using-statement.
        /// </summary>
        public static bool SuppressRemotingExceptions = true;

        /// <summary>
        /// Releases the lock on the remote lifetime manager.
        /// </summary>
        public void Release()
        {
            if (lifetimeManagerId != -1)
            {
                try
                {
                    lifetimeManager.Release(lockId, lifetimeManagerId);
                }
                catch (Exception ex)
                {
                    // Rethrows unless suppression is on and the failure is a remoting exception.
                    if (!SuppressRemotingExceptions || !ExceptionManager.IsRemotingException(ex))
                        throw;
                }
                finally
                {
                    // Runs even when the remote call throws, so a second Release or Dispose does
                    // not call the manager again.
                    lifetimeManagerId = -1;
                }
            }
        }

        /// <summary>
        /// Locks the remote lifetime manager.
        /// </summary>
        public bool TryAcquire()
        {
            try
            {
                // A -1 result means ownership was not granted; the method then falls through to
                // return false with no keep-alive registered.
                lifetimeManagerId = lifetimeManager.TakeOwnership(lockId);
                if (lifetimeManagerId != -1)
                {
                    RegisterKeepAlive(this);
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (!SuppressRemotingExceptions || !ExceptionManager.IsRemotingException(ex))
                    throw;
            }

            // Also reached after a suppressed remoting exception; the id then keeps the value it
            // had before the call, since the assignment never ran.
            return false;
        }
        #endregion
        #region Private Members

        internal void NotifyAlive()
        {
            int itemNo = System.Threading.Interlocked.Increment(ref keepAliveCounter);
            logger.Info("NotifyAlive called, invokeCount=" + itemNo);
            // This runs under staticSyncRoot from TimerCallback, so it must not block; the answer
            // is handled in KeepAliveCallbackCallback on a thread-pool thread.
            keepAliveCallback.BeginInvoke(lockId, lifetimeManagerId, new AsyncCallback(KeepAliveCallbackCallback), null);
        }

        private void ReleaseCompleted(object state)
        {
            UnregisterKeepAlive(this);
        }

        private void KeepAliveCallbackCallback(IAsyncResult result)
        {
            bool keepAlive = false;
            int itemNo = System.Threading.Interlocked.Decrement(ref keepAliveCounter);
            logger.Info("KeepAliveCallback called, invokeCount=" + itemNo);
            try
            {
                // EndInvoke rethrows any exception from KeepAlive; it is logged and keepAlive
                // stays false, so a failed call is handled like a refusal.
                keepAlive = keepAliveCallback.EndInvoke(result);
            }
            catch (Exception ex)
            {
                logger.Warn("Failed to call EndInvoke", ex);
            }

            if (!keepAlive)
            {
                logger.Info("Queuing release of AcquiredRemoteLock");
                // Make sure that Dispose knows that the lock has already been released.
                lifetimeManagerId = -1;
                // Queue the unregistration of the keep-alive timer to avoid
                // deadlocks due to the sponzored thread holding a lock
                AsyncAccumulator.WaitCallback(new WaitCallback(ReleaseCompleted));
            }
        }

        void IDisposable.Dispose()
        {
            Release();
        }

        /// <summary>
        /// Serializes the AcquiredRemoteLock
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the manager and lock id are written; the ownership id is left out of the
            // serialized data.
            info.AddValue("lifetimeManager", lifetimeManager);
            info.AddValue("lockId", lockId);
        }

        #region Static Members

        static void RegisterKeepAlive(AcquiredRemoteLock l)
        {
            lock (staticSyncRoot)
            {
                staticLocks.Add(new WeakReference(l));
                // The timer is started only when the list goes from zero to one entry; later
                // registrations reuse the running timer.
                if (staticLocks.Count == 1)
                {
                    staticTimer.Change(keepAliveTimeQuanta, keepAliveTimeQuanta);
                }
            }
        }

        static void UnregisterKeepAlive(AcquiredRemoteLock l)
        {
            lock (staticSyncRoot)
            {
                // Targets are compared by reference and only the first match is removed; entries
                // whose target was collected give null and never match.
                for (int i = 0; i < staticLocks.Count; i++)
                {
                    AcquiredRemoteLock lif = ((WeakReference)staticLocks[i]).Target as AcquiredRemoteLock;
                    if (lif == l)
                    {
                        staticLocks.RemoveAt(i);
                        break;
                    }
                }
                if (staticLocks.Count == 0)
                    staticTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        static void TimerCallback(object state)
        {
            lock (staticSyncRoot)
            {
                int i = staticLocks.Count;
                // Walks backward so RemoveAt does not shift entries still to be visited; locks
                // dropped without Release are pruned here once collected.
                while (--i >= 0)
                {
                    AcquiredRemoteLock l = ((WeakReference)staticLocks[i]).Target as AcquiredRemoteLock;

                    if (l != null)
                        l.NotifyAlive();
                    else
                        staticLocks.RemoveAt(i);
                }
            }
        }

        static object staticSyncRoot = new object();
        static ArrayList staticLocks = new ArrayList();
#pragma warning disable 414 // Disable unused variable warning
        static Timer staticTimer = new Timer(new TimerCallback(TimerCallback),
            null, Timeout.Infinite, Timeout.Infinite);
#pragma warning restore 414
        #endregion

        #endregion

    }
}
