using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace GaltaVan.Util
{
	/// <summary>
	/// The base class for a remote resource. This class cannot be instantiated
	/// directly, use the <see cref="RemoteResource"/> class instead.
	/// </summary>
	/// <remarks>This class is typically used when the remote resource must inherit from 
	/// a certain class.</remarks>
	public abstract class RemoteResourceBase
	{
		/// <summary>
		/// Ids start at this value and are pre-incremented, so the first acquired resource gets id
		/// 0 and -1 never names a live entry.
		/// </summary>
		internal const int InvalidAcquiredResourceId = -1;
		
		/// <summary>
		/// A data entry keeps this owner id until TakeOwnership runs, so KeepAlive and Release with
		/// a real owner id fail on it until then.
		/// </summary>
		internal const int InvalidOwnerId = -1;
		
		private int lastAcquiredResourceId = InvalidAcquiredResourceId;
		private int lastOwnerId = InvalidOwnerId;

		/// <summary>
		/// Holds the sponsored remote object that clients call; it is sponsored only while at least
		/// one resource is acquired.
		/// </summary>
		private RemoteResourceLifetimeManager lifetimeManager;

		private const int TimerInterval = 10; // Unit is seconds
		private const int ResourceTimeOut = 60; // Unit is seconds

		/// <summary>
		/// Holds weak references, so a resource that becomes unreachable is dropped by the timer
		/// callback without an explicit Remove.
		/// </summary>
		private static ArrayList allResources = new ArrayList();
		/// <summary>
		/// Created stopped (due time and period -1); Add starts it when the first active resource
		/// registers and Remove stops it after the last one leaves.
		/// </summary>
		private static TimerEx timer = new TimerEx(new TimerCallback(timer_TimerCallback), null, -1, -1);

		private bool isActive;

		private object syncRoot = new object();

		private ArrayList acquiredResources = new ArrayList();

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		protected RemoteResourceBase()
		{
			lifetimeManager = new RemoteResourceLifetimeManager(this);
		}

		/// <summary>
		/// A public class to satisfy the general lifetime manager requirements.
		/// Do not use this class, use the <see cref="RemoteResourceBase"/> class instead.
		/// </summary>
        [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
		public sealed class RemoteResourceLifetimeManager : ServerSponsoredMbrObject
		{
			private RemoteResourceBase owner;

			internal RemoteResourceLifetimeManager(RemoteResourceBase owner)
			{
				this.owner = owner;
			}

			/// <summary>
			/// Refreshes the timestamp only when the caller presents the owner id last handed out,
			/// so a stale owner cannot keep an entry alive.
			/// </summary>
			public bool KeepAlive(int acquiredResourceId, int ownerId)
			{
				lock (owner.syncRoot)
				{
					AcquiredResourceData data = owner.FindResourceData(acquiredResourceId);
					if (data != null && data.ownerId == ownerId)
					{
						data.lastTimeAlive = TickCount.Now;
						return true;
					}
					return false;
				}
			}


			/// <summary>
			/// Each call hands out a fresh owner id and replaces the previous one, so only the
			/// latest taker can keep alive or release the entry.
			/// </summary>
			public int TakeOwnership(int acquiredResourceId)
			{
				lock (owner.syncRoot)
				{
					AcquiredResourceData data = owner.FindResourceData(acquiredResourceId);
					if (data != null)
					{
						data.ownerId = ++owner.lastOwnerId;
						return data.ownerId;
					}
					return InvalidOwnerId;
				}
			}

			public void Release(int acquiredResourceId, int ownerId)
			{
				owner.ReleaseAcquiredResource(acquiredResourceId, ownerId);
			}
		}

		protected sealed class AcquiredResourceData
		{
			internal int acquiredResourceId;
			internal int ownerId;
			internal object additionalLockData;
			internal TickCount lastTimeAlive;

			internal AcquiredResourceData(int acquiredResourceId, object additionalLockData)
			{
				this.acquiredResourceId = acquiredResourceId;
				this.additionalLockData = additionalLockData;
				this.lastTimeAlive = TickCount.Now;
				this.ownerId = InvalidOwnerId;
			}
		}

		/// <summary>
		/// Linear scan; the caller must hold syncRoot. Returns null when the id is unknown or
		/// already released.
		/// </summary>
		private AcquiredResourceData FindResourceData(int acquiredResourceId)
		{
			for (int i = 0; i < acquiredResources.Count; i++)
			{
				AcquiredResourceData data = acquiredResources[i] as AcquiredResourceData;
				if (data.acquiredResourceId == acquiredResourceId)
				{
					return data;
				}
			}

			return null;
		}

		protected bool IsAcquired
		{
			get
			{
				lock (syncRoot)
				{
					return acquiredResources.Count > 0;
				}
			}
		}

		protected int AcquiredResourceCount
		{
			get 
			{ 
				// Locks this rather than syncRoot, so it does not serialize with the other members
				// that read acquiredResources.
				lock (this)
				{
					return acquiredResources.Count;
				}
			}
		}

		public object SyncRoot
		{
			get { return syncRoot; }
		}

		protected virtual bool CanAcquire()
		{
			return true;
		}

		protected virtual void OnAcquiredResourcesReleased()
		{
		}


		/// <summary>
		/// Registers with the timer and the sponsor only on a transition between zero and some
		/// acquired entries; repeated calls with no change do nothing.
		/// </summary>
		protected virtual void OnAcquiredChanged()
		{

			lock (syncRoot)
			{
				bool isAcquired = this.IsAcquired;
				if (isAcquired != isActive)
				{
					isActive = isAcquired;
					if (isActive)
					{
						Add(this);
						ServerSponsoredMbrObject.AddSponsor(lifetimeManager);
					}
					else
					{
						Remove(this);
						ServerSponsoredMbrObject.RemoveSponsor(lifetimeManager);
					}
				}
			}
		}

		/// <summary>
		/// Returns null when CanAcquire refuses. OnAcquiredChanged runs outside the lock only for
		/// the acquisition that raised the count from zero.
		/// </summary>
		protected AcquiredRemoteResource DoAcquireRemoteResource()
		{
			AcquiredRemoteResource resource = null;
			bool changedIsAcquired = false;

			lock (syncRoot)
			{
				if (CanAcquire())
				{
					// Checked before the add, so only the first acquisition after an empty period
					// flags a change.
					changedIsAcquired = acquiredResources.Count == 0;
					AcquiredResourceData data = new AcquiredResourceData(++lastAcquiredResourceId, null);
					acquiredResources.Add(data);
					resource = new AcquiredRemoteResource(lifetimeManager, data.acquiredResourceId);
				}
			}

			if (changedIsAcquired)
			{
				OnAcquiredChanged();
			}
			return resource;
		}

		/// <summary>
		/// Caller must hold syncRoot. An entry expires when more than ResourceTimeOut seconds pass
		/// without KeepAlive; with a 10 s timer, release happens about 60 to 70 s after the last
		/// check-in.
		/// </summary>
		private bool ReleaseLeftOver(AcquiredResourceData resData, TickCount currTime)
		{
			if (resData != null)
			{
				if ((currTime - resData.lastTimeAlive).TotalSeconds > ResourceTimeOut)
				{
					acquiredResources.Remove(resData);
					return true;
				}
			}

			return false;
		}

		private void ReleaseLeftOvers()
		{
			bool isReleasedChanged = false;
			bool released = false;

			lock (syncRoot)
			{
				TickCount currTime = TickCount.Now;
				// Walks backwards so removing an entry does not shift the ones still to be
				// visited.
				int i = acquiredResources.Count;
				while (--i >= 0)
				{
					AcquiredResourceData resData = acquiredResources[i] as AcquiredResourceData;
					released |= ReleaseLeftOver(resData, currTime);
				}

				// Flags a change only when this sweep both removed something and emptied the list.
				if (acquiredResources.Count == 0)
				{
					if (released)
					{
						isReleasedChanged = true;
					}
				}
			}

			// Callbacks run after the lock is released, so handlers see the updated list without
			// running under syncRoot.
			if (released)
			{
				OnAcquiredResourcesReleased();
			}

			if (isReleasedChanged)
			{
				OnAcquiredChanged();
			}
		}

		/// <summary>
		/// Silently ignores an unknown id or a mismatched owner id, so a second release of the same
		/// entry has no effect.
		/// </summary>
		private void ReleaseAcquiredResource(int acquiredResourceId, int ownerId)
		{
			bool released = false;
			bool isReleasedChanged = false;

			lock (syncRoot)
			{
				AcquiredResourceData resData = FindResourceData(acquiredResourceId);
				if (resData != null && resData.ownerId == ownerId)
				{
					released = true;
					acquiredResources.Remove(resData);

					if (acquiredResources.Count == 0)
					{
						isReleasedChanged = true;
					}
				}
			}

			if (released)
			{
				OnAcquiredResourcesReleased();
			}

			if (isReleasedChanged)
			{
				OnAcquiredChanged();
			}
		}

		private static void Add(RemoteResourceBase resource)
		{
			lock (allResources.SyncRoot)
			{
				allResources.Add(new WeakReference(resource));
				// Starts the 10 s periodic sweep only when the first resource registers.
				if (allResources.Count == 1)
				{
					timer.Change(TimerInterval * 1000, TimerInterval * 1000);
				}
			}
		}

		private static void Remove(RemoteResourceBase resource)
		{
			lock (allResources.SyncRoot)
			{
				bool removedlastOne = false;
				for (int i = 0; i < allResources.Count; i++)
				{
					if (resource == (allResources[i] as WeakReference).Target)
					{
						allResources.RemoveAt(i);
						// Set when a match was found, not only when the list became empty; the
						// count test below decides whether the timer stops.
						removedlastOne = true;
						break;
					}
				}

				if (removedlastOne && allResources.Count == 0)
				{
					timer.Change(-1, -1);
				}
			}
		}

		/// <summary>
		/// Copies live targets under the list lock and sweeps afterwards, so a resource's own lock
		/// is never taken while allResources is locked.
		/// </summary>
		private static void timer_TimerCallback(object state)
		{
			RemoteResourceBase[] staticResources;
			lock (allResources.SyncRoot)
			{
				staticResources = new RemoteResourceBase[allResources.Count];

				int i = allResources.Count;
				while (--i >= 0)
				{
					staticResources[i] = (allResources[i] as WeakReference).Target as RemoteResourceBase;
					if (staticResources[i] == null)
					{
						// Dead weak references are pruned here, going backwards so indices stay
						// valid.
						allResources.RemoveAt(i);
					}
				}
			}

			for (int i = 0; i < staticResources.Length; i++)
			{
				if (staticResources[i] != null)
				{
					staticResources[i].ReleaseLeftOvers();
				}
			}
		}
	}

	/// <summary>
	/// The base class for a remote resource that supports acquisition by more than one client.
	/// </summary>
	/// <remarks>
	/// 	<para>Use this class when a remote resource should be exposed to remote clients and when
	/// it is not possible use the <see cref="RemoteResourceBase"/> class directly.</para>
	/// 	<para>A client can acquire access with the <see cref="Acquire"/> method.</para>
	/// 	<para>The is no way to explicitly release access of a <see cref="RemoteResource"/>, it will be
	/// released automatically when the client releases it or, if the client is terminated, 
	/// after a certain time-out (60 seconds). To continuously let the remote resource know that the client is alive,
	/// the client must access at least one property for the <see cref="AcquiredRemoteResource"/> object
	/// once a minute.</para>
	/// 	<para>A <see cref="RemoteResource"/> object can be acquired by several different clients and consumed 
	/// as soon as one of the clients acquired it.</para>
	/// </remarks>
	public class RemoteResource : RemoteResourceBase
	{
		private int maxAcquireCount;
		private volatile EventHandler acquiredChanged;

		/// <summary>
		/// Raised when the resource has been (re)acquried after a period with no
		/// acquired resources or when all acquired instances have been 
		/// released after a period with at least one acquired resource.
		/// </summary>
		public event EventHandler AcquiredChanged
		{
			add
			{
				lock (SyncRoot)
				{
					acquiredChanged += value;
				}
			}
			remove
			{
				lock (SyncRoot)
				{
					acquiredChanged -= value;
				}
			}
		}

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="maxAcquireCount">The maximum number of acquired owners.</param>
		public RemoteResource(int maxAcquireCount)
		{
			// Zero or negative blocks every Acquire, because CanAcquire compares the current count
			// against this limit.
			this.maxAcquireCount = maxAcquireCount;
		}

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public RemoteResource()
			: this(int.MaxValue)
		{
		}

		/// <summary>
		/// Determines whether this remote resource has been acquired.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if the resource has been acquired; otherwise, <c>false</c>.
		/// </value>
		public bool IsAcquired
		{
			get { return base.IsAcquired; }
		}

		protected override bool CanAcquire()
		{
			return this.AcquiredResourceCount < maxAcquireCount;
		}

		/// <summary>
		/// Acquires access to the remote resource.
		/// </summary>
		/// <returns>A reference to the <see cref="AcquiredRemoteResource"/>.</returns>
		public AcquiredRemoteResource Acquire()
		{
			return DoAcquireRemoteResource();
		}

		/// <summary>
		/// Base handling runs first, so the timer and sponsor are updated before handlers are told.
		/// </summary>
		protected override void OnAcquiredChanged()
		{
			base.OnAcquiredChanged();

			// Copies the delegate so a concurrent unsubscribe cannot null it between the check and
			// the call.
			EventHandler handler = acquiredChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
