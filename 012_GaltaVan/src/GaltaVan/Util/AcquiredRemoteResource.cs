/*
 * Holds ownership of one resource on a remote lifetime manager and keeps it alive the same way as
 * AcquiredRemoteLock. A successful TryAcquire adds a weak reference to a static list, and a static
 * timer every 30 seconds sends each live entry an asynchronous KeepAlive. A false or failed
 * KeepAlive clears the ownership id and removes the entry at once, on the callback thread rather
 * than through a queue. Remote exceptions from TakeOwnership and Release are not caught here and
 * reach the caller.
 */
using System;
using System.Runtime.Serialization;
using System.Collections;
using System.Threading;
using System.Runtime.Remoting.Lifetime;

namespace GaltaVan.Util
{
	/// <summary>
    /// Serializable structure used to pass a lock to the client, 
    /// i.e. a MarshalbyRef cannot be used as the ClientSponsor might take too
    /// long to activate.
	/// </summary>
	[Serializable]
	public class AcquiredRemoteResource : IDisposable, ISerializable
    {
        /// <summary>
        /// Matches KeepAlive so the call can be started with BeginInvoke and finished with
        /// EndInvoke.
        /// </summary>
        delegate bool ResourceReleaseDelegate(int resourceId, int lifetimeManagerId);

        #region Data Fields

        RemoteResourceBase.RemoteResourceLifetimeManager lifetimeManager;
        ResourceReleaseDelegate keepAliveCallback;
        int resourceId;
        /// <summary>
        /// -1 means not owned; set by TakeOwnership and reset by Release or a refused keep-alive.
        /// </summary>
        int lifetimeManagerId;

        /// <summary>
        /// Milliseconds for both the timer's first delay and its period.
        /// </summary>
        const int keepAliveTimeQuanta = 30000;
        #endregion

        #region Construction

		internal AcquiredRemoteResource(RemoteResourceBase.RemoteResourceLifetimeManager lifetimeManager, int resourceId)
        {
            this.lifetimeManager = lifetimeManager;
            this.resourceId = resourceId;
            this.lifetimeManagerId = -1;
            this.keepAliveCallback = new ResourceReleaseDelegate(lifetimeManager.KeepAlive);
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Releases the resource.
        /// </summary>
        public void Release()
        {
            if (lifetimeManagerId != -1)
            {
                // If the remote Release throws, the id is not reset, so a later Release or Dispose
                // calls the manager again.
                lifetimeManager.Release(resourceId, lifetimeManagerId);
                lifetimeManagerId = -1;
            }
        }

        /// <summary>
        /// Acquires the resource on the remote resource manager.
        /// </summary>
        public bool TryAcquire()
        {
            // Exceptions from TakeOwnership propagate; a -1 result returns false with nothing
            // registered.
            lifetimeManagerId = lifetimeManager.TakeOwnership(resourceId);
            if (lifetimeManagerId != -1)
            {
                Register(this);
                return true;
            }
            return false;
        }

        #endregion
        #region Private Members

        internal void NotifyAlive()
        {
            // Called from the timer's locked callback, so it only starts the call; the result
            // arrives in KeepAliveCallbackCallback.
            keepAliveCallback.BeginInvoke(resourceId, lifetimeManagerId, new AsyncCallback(KeepAliveCallbackCallback), null);
        }

        private void KeepAliveCallbackCallback(IAsyncResult result)
        {
            bool keepAlive = false;
            try
            {
                // Any exception from EndInvoke is discarded and leaves keepAlive false, so a
                // failed call counts as a refusal.
                keepAlive = keepAliveCallback.EndInvoke(result);
            }
            catch (Exception)
            {
            }

            if (!keepAlive)
            {
                lifetimeManagerId = -1;
                // Unregister takes staticSyncRoot directly on this callback thread.
                Unregister(this);
            }
        }

        void IDisposable.Dispose()
        {
            Release();
        }

        /// <summary>
        /// Serializes the AcquiredRemoteResource
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("lifetimeManager", lifetimeManager);
            // Only the manager and resource id are serialized; the ownership id is left out.
            info.AddValue("resourceId", resourceId);
        }

        #region Static Members

        static void Register(AcquiredRemoteResource l)
        {
            lock (staticSyncRoot)
            {
                staticResources.Add(new WeakReference(l));
                // The timer starts only when the list goes from zero to one entry.
                if (staticResources.Count == 1)
                {
                    staticTimer.Change(keepAliveTimeQuanta, keepAliveTimeQuanta);
                }
            }
        }

        static void Unregister(AcquiredRemoteResource l)
        {
            lock (staticSyncRoot)
            {
                // Removes the first entry whose target is this instance; the timer stops once the
                // list is empty.
                for (int i = 0; i < staticResources.Count; i++)
                {
                    AcquiredRemoteResource lif = ((WeakReference)staticResources[i]).Target as AcquiredRemoteResource;
                    if (lif == l)
                    {
                        staticResources.RemoveAt(i);
                        break;
                    }
                }
                if (staticResources.Count == 0)
                    staticTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        static void TimerCallback(object state)
        {
            lock (staticSyncRoot)
            {
                int i = staticResources.Count;
                // Iterates backward so removing a collected entry does not skip the next one.
                while (--i >= 0)
                {
                    AcquiredRemoteResource l = ((WeakReference)staticResources[i]).Target as AcquiredRemoteResource;

                    if (l != null)
                        l.NotifyAlive();
                    else
                        staticResources.RemoveAt(i);
                }
            }
        }

        static object staticSyncRoot = new object();
        static ArrayList staticResources = new ArrayList();
        static Timer staticTimer = new Timer(new TimerCallback(TimerCallback),
            null, Timeout.Infinite, Timeout.Infinite);

        #endregion

        #endregion
    }
}
