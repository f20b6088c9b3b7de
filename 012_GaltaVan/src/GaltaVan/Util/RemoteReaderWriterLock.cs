/*
 * Grants reader and writer locks to remote holders without blocking: the acquire calls return null
 * instead of waiting, and each granted lock is a LockData with an increasing id. Holders work
 * through RemoteLockLifetimeManager, which refreshes, claims or releases a lock by lock id and
 * owner id under the shared syncRoot. While any lock is held, the manager is added as a sponsor
 * and the instance sits weakly in the static allLocks list. A timer over that list runs every 10
 * seconds and frees locks not kept alive for more than 60 seconds. LocksReleased and
 * LockStateChanged are raised after syncRoot is left.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GaltaVan.Diagnostics;
using System.Collections;

namespace GaltaVan.Util
{
	#region LocksReleasedEventArgs

	/// <summary>
	/// Carries the extra data of each lock freed in one release or expiry pass, plus the lock state
	/// measured right after it.
	/// </summary>
	public class LocksReleasedEventArgs : EventArgs
	{
		private ReaderWriterLockState lockState;
		private object[] lockDatas;

		public LocksReleasedEventArgs(object[] lockDatas, ReaderWriterLockState lockState)
		{
			this.lockState = lockState;
			this.lockDatas = lockDatas;
		}

		public object[] LockDatas
		{
			get { return lockDatas; }
		}

		public ReaderWriterLockState LockState
		{
			get { return lockState; }
		}
	}

	#endregion
	#region LockStateEventArgs

	public class LockStateEventArgs : EventArgs
	{
		private ReaderWriterLockState lockState;

		public LockStateEventArgs(ReaderWriterLockState lockState)
		{
			this.lockState = lockState;
		}

		public ReaderWriterLockState LockState
		{
			get { return lockState; }
		}
	}

	#endregion

	public class RemoteReaderWriterLock
	{
		#region Static fields

		// Timer interval in seconds
		private const int TimerInterval = 10;
		/// <summary>
		/// Seconds since the last KeepAlive after which the timer frees a lock. Because the timer
		/// fires every 10 seconds, a lock lapses somewhere between 60 and about 70 seconds after
		/// its last keep-alive.
		/// </summary>
		private const int LockTimeOut = 60;
		/// <summary>
		/// lastLockId and lastOwnerId start at these values and are pre-incremented, so the first
		/// lock id and the first owner id are both 0.
		/// </summary>
		internal const int InvalidLockId = -1;
		internal const int InvalidOwnerId = -1;

		private static IDetailedLogger dbgLogger = LoggerManager.GetLogger(typeof(RemoteReaderWriterLock));

		/// <summary>
		/// Weak references to each instance currently holding a lock. The shared timer runs only
		/// while this list is non-empty.
		/// </summary>
		private static ArrayList allLocks = new ArrayList();
		/// <summary>
		/// Created with due time and period Timeout.Infinite, so it stays idle until Add starts it.
		/// </summary>
		private static TimerEx timer = new TimerEx(new TimerCallback(timer_TimerCallback), null, Timeout.Infinite, Timeout.Infinite);
		#endregion

		#region Nested types
		public sealed class RemoteLockLifetimeManager : ServerSponsoredMbrObject
		{
			private RemoteReaderWriterLock owner;

			internal RemoteLockLifetimeManager(RemoteReaderWriterLock owner)
			{
				this.owner = owner;
			}

			/// <summary>
			/// A fresh lock has owner id -1, so a holder that never called TakeOwnership keeps it
			/// alive by passing InvalidOwnerId. False means the id is unknown, for example because
			/// the lock expired, or that the lock has another owner.
			/// </summary>
			public bool KeepAlive(int acquiredLockId, int ownerId)
			{
				lock(owner.syncRoot)
				{
					LockData lockData = owner.FindLockData(acquiredLockId);
					if (lockData != null && lockData.ownerId == ownerId)
					{
						lockData.lastTimeAlive = TickCount.Now;
						return true;
					}
					else
					{
						return false;
					}
				}
			}

			/// <summary>
			/// Any caller that knows the lock id can claim it. Each call issues a new owner id, so
			/// KeepAlive and Release made with an earlier owner id then fail.
			/// </summary>
			public int TakeOwnership(int acquiredLockId)
			{
				lock(owner.syncRoot)
				{
					LockData lockData = owner.FindLockData(acquiredLockId);
					if (lockData != null)
					{
						lockData.ownerId = ++owner.lastOwnerId;
						return lockData.ownerId;
					}
					else
					{
						return InvalidOwnerId;
					}
				}
			}

			/// <summary>
			/// A mismatched lock id or owner id changes nothing and raises nothing.
			/// LockStateChanged fires only when this release left no lock at all, and both events
			/// run outside syncRoot.
			/// </summary>
			public void Release(int acquiredLockId, int ownerId)
			{
				bool removedSponsor = false;
				bool removedLock = false;
				ReaderWriterLockState currentState;
				object lockData = null;
				lock(owner.syncRoot)
				{
					LockData myLockData = owner.FindLockData(acquiredLockId);
					if (myLockData != null && myLockData.ownerId == ownerId)
					{
						if (myLockData == owner.writerLock)
						{
							owner.writerLock = null;
							removedLock = true;
							lockData = myLockData.additionalLockData;
						}
						else
						{
							owner.readerLocks.Remove(myLockData);
							removedLock = true;
							lockData = myLockData.additionalLockData;
						}
						if (owner.LockState == ReaderWriterLockState.NoLock)
						{
							removedSponsor = true;
							ServerSponsoredMbrObject.RemoveSponsor(this);
						}
					}
					currentState = owner.LockState; 
				}

				if (removedLock)
				{
					owner.OnLocksReleased(new LocksReleasedEventArgs(new object[] { lockData }, currentState));
				}
				if (removedSponsor)
				{
					owner.OnLockStateChanged(new LockStateEventArgs(ReaderWriterLockState.NoLock));
				}
			}
		}

		private class LockData
		{
			internal int lockId;
			internal int ownerId;
			internal object additionalLockData;
			internal TickCount lastTimeAlive;

			internal LockData(int lockId, object additionalLockData)
			{
				this.lockId = lockId;
				this.additionalLockData = additionalLockData;
				lastTimeAlive = TickCount.Now;
				ownerId = InvalidOwnerId;
			}
		}

		#endregion

		#region Fields
		private RemoteLockLifetimeManager lifetimeManager;
		private LockData writerLock;
		private int lastLockId = InvalidLockId;
		private int lastOwnerId = InvalidOwnerId;

		private bool isAdded;

		private object syncRoot = new object();
		private ArrayList readerLocks = new ArrayList();
		#endregion

		#region Events

		/// <summary>
		/// Handlers are added and removed under syncRoot. The volatile field is read once into a
		/// local before invoking, so a concurrent removal cannot null it between the check and the
		/// call.
		/// </summary>
		private volatile LockStateEventHandler lockStateChanged;
		public event LockStateEventHandler LockStateChanged
		{
			add
			{
				lock(syncRoot)
				{
					lockStateChanged += value;
				}
			}
			remove
			{
				lock (syncRoot)
				{
					lockStateChanged -= value;
				}
			}
		}

		private volatile LocksReleasedEventHandler locksReleased;
		public event LocksReleasedEventHandler LocksReleased
		{
			add
			{
				lock(syncRoot)
				{
					locksReleased += value;
				}
			}
			remove
			{
				lock(syncRoot)
				{
					locksReleased -= value;
				}
			}
		}

		#endregion

		public RemoteReaderWriterLock()
		{
			lifetimeManager = new RemoteLockLifetimeManager(this);
		}

		/// <summary>
		/// Derived from the held locks rather than stored: a writer wins, then any reader, and
		/// otherwise the state is NoLock.
		/// </summary>
		public ReaderWriterLockState LockState
		{
			get
			{
				lock(syncRoot)
				{
					if (writerLock != null)
					{
						return ReaderWriterLockState.WriteLock;
					}
					else if (readerLocks.Count > 0)
					{
						return ReaderWriterLockState.ReadLock;
					}
					else
					{
						return ReaderWriterLockState.NoLock;
					}
				}
			}
		}

		private void OnLocksReleased(LocksReleasedEventArgs e)
		{
			LocksReleasedEventHandler temp = locksReleased; // multiple thread issues
			if (temp != null)
			{
				temp(this, e);
			}
		}

		private void OnLockStateChanged(LockStateEventArgs e)
		{
			lock(syncRoot)
			{
				// The state is recomputed here rather than taken from e, so registration in
				// allLocks follows the actual holdings even if they changed after the event was
				// built.
				bool shouldBeAdded = (LockState != ReaderWriterLockState.NoLock);
				if (shouldBeAdded != isAdded)
				{
					if (shouldBeAdded)
					{
						Add(this);
					}
					else
					{
						Remove(this);
					}
					isAdded = shouldBeAdded;
				}
			}

			LockStateEventHandler temp = lockStateChanged; // multiple thread issues
			if (temp != null)
			{
				temp(this, e);
			}
		}

		public object SyncRoot
		{
			get { return syncRoot; }
		}

		/// <summary>
		/// Returns null without waiting while a writer holds the lock. Any number of readers may
		/// share it, and only the first reader adds the sponsor and raises LockStateChanged.
		/// </summary>
		public AcquiredRemoteLock AcquireReaderLock(object lockData)
		{
			AcquiredRemoteLock acquiredLock = null;
			bool serverSponsorizeLifetime = false;
			LockData lockInfo;
			lock(syncRoot)
			{
				if (writerLock == null)
				{
					if (LockState == ReaderWriterLockState.NoLock)
					{
						ServerSponsoredMbrObject.AddSponsor(lifetimeManager);
						serverSponsorizeLifetime = true;
					}
					lockInfo = new LockData(++lastLockId, lockData);
					readerLocks.Add(lockInfo);
					acquiredLock = new AcquiredRemoteLock(lifetimeManager, lockInfo.lockId);
				}
			}

			if (serverSponsorizeLifetime)
			{
				OnLockStateChanged(new LockStateEventArgs(ReaderWriterLockState.ReadLock));
			}
			
			return acquiredLock;
		}

		public AcquiredRemoteLock AcquireReaderLock()
		{
			return AcquireReaderLock(null);
		}

		public AcquiredRemoteLock AcquireWriterLock(object lockData)
		{
			AcquiredRemoteLock acquiredLock = null;
			lock(syncRoot)
			{
				// A writer is granted only when nothing at all is held; otherwise the result is
				// null.
				if (writerLock == null && readerLocks.Count == 0)
				{
					ServerSponsoredMbrObject.AddSponsor(lifetimeManager);
					writerLock = new LockData(++lastLockId, lockData);
					acquiredLock = new AcquiredRemoteLock(lifetimeManager, writerLock.lockId);
				}
			}

			if (acquiredLock != null)
			{
				OnLockStateChanged(new LockStateEventArgs(ReaderWriterLockState.WriteLock));
			}

			return acquiredLock;
		}

		public AcquiredRemoteLock AcquireWriterLock()
		{
			return AcquireWriterLock(null);
		}

		/// <summary>
		/// Client side is responsible for locking syncRoot.
		/// </summary>
		private LockData FindLockData(int lockId)
		{
			if (writerLock != null && writerLock.lockId == lockId)
			{
				return writerLock;
			}
			else
			{
				for (int i = 0; i < readerLocks.Count; i++)
				{
					LockData lockData = (LockData) readerLocks[i];
					if (lockData.lockId == lockId)
					{
						return lockData;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Clean-up method called when a lock that had no client sponsor.
		/// So, we can release the lock.
		/// </summary>
		private bool ReleaseLeftOver(LockData lockData, TickCount currTime)
		{
			// Returns true only when it removed the lock, so the caller can collect its extra
			// data. A null argument, as for an absent writer, yields false.
			if (lockData != null)
			{
				if ((currTime - lockData.lastTimeAlive).TotalSeconds > LockTimeOut)
				{
					if (lockData == writerLock)
					{
						writerLock = null;
					}
					else
					{
						readerLocks.Remove(lockData);
					}
					return true;
				}
			}
			return false;
		}

		private void ReleaseLeftOvers()
		{
			bool removedSponsor = false;
			ReaderWriterLockState currLockState;
			ArrayList removedLocks = null;
			lock(syncRoot)
			{
				ReaderWriterLockState prevLockState = LockState;
				TickCount currTime = TickCount.Now;
				// An expired writer is released here, and its lock data is added to
				// removedLocks.
				LockData expiredWriter = writerLock;
				if (ReleaseLeftOver(expiredWriter, currTime))
				{
					removedLocks = new ArrayList();
					removedLocks.Add(expiredWriter.additionalLockData);
				}
				int i = readerLocks.Count;
				// Walks backwards so that removing an expired reader does not shift the readers
				// still to be visited.
				while (--i >= 0)
				{
					LockData lockData = (LockData) readerLocks[i];
					if (ReleaseLeftOver(lockData, currTime))
					{
						if (removedLocks == null)
						{
							removedLocks = new ArrayList();
						}
						removedLocks.Add(lockData.additionalLockData);
					}
				}
				currLockState = LockState;
				// Any change of state, such as ReadLock to NoLock, raises LockStateChanged below.
				// The sponsor is dropped when nothing is left.
				if (currLockState != prevLockState)
				{
					removedSponsor = true;
					if (currLockState == ReaderWriterLockState.NoLock)
					{
						ServerSponsoredMbrObject.RemoveSponsor(lifetimeManager);
					}
					else if (prevLockState == ReaderWriterLockState.NoLock)
					{
						ServerSponsoredMbrObject.AddSponsor(lifetimeManager);
					}
				}
			}

			if (removedLocks != null)
			{
				OnLocksReleased(new LocksReleasedEventArgs(removedLocks.ToArray(), currLockState));
			}
			if (removedSponsor)
			{
				OnLockStateChanged(new LockStateEventArgs(currLockState));
			}
		}		

		public object[] GetAllLocksData()
		{
			ArrayList allLockData;
			lock (syncRoot)
			{
				// Snapshot taken under syncRoot: the writer's data comes first, then the readers'
				// data in acquisition order, and null extra data is included as null.
				allLockData = new ArrayList();
				if (writerLock != null)
				{
					allLockData.Add(writerLock.additionalLockData);
				}
				foreach (LockData lockData in readerLocks)
				{
					allLockData.Add(lockData.additionalLockData);
				}				
				return allLockData.ToArray();
			}
		}

		private static void Add(RemoteReaderWriterLock rwLock)
		{
			lock (allLocks.SyncRoot)
			{
				allLocks.Add(new WeakReference(rwLock));
				if (allLocks.Count == 1)
				{
					// Started when the first instance registers; TimerInterval * 1000 turns 10
					// seconds into 10000 milliseconds.
					timer.Change(TimerInterval * 1000, TimerInterval * 1000);
				}
			}
		}

		private static void Remove(RemoteReaderWriterLock rwLock)
		{
			lock (allLocks.SyncRoot)
			{
				bool found = false;
				for (int i = 0; i < allLocks.Count; i++)
				{
					// Matches by identity through the weak reference. The timer is stopped only if
					// an entry was actually removed and the list is now empty.
					if (rwLock == (RemoteReaderWriterLock) ((WeakReference) allLocks[i]).Target)
					{
						allLocks.RemoveAt(i);
						found = true;
						break;
					}
				}
				
				if (found && allLocks.Count == 0)
				{
					timer.Change(Timeout.Infinite, Timeout.Infinite);
				}
			}
		}

		private static void timer_TimerCallback(object state)
		{
			RemoteReaderWriterLock[] rwLocks;
			lock(allLocks.SyncRoot)
			{
				rwLocks = new RemoteReaderWriterLock[allLocks.Count];
				int i = allLocks.Count;
				while (--i >= 0)
				{
					rwLocks[i] = ((WeakReference) allLocks[i]).Target as RemoteReaderWriterLock;
					if (rwLocks[i] == null)
					{	// locks are weak references, so if client doesn't hold a reference to the lock, it will be GC'ed.
						allLocks.RemoveAt(i);
					}
				}
			}
				
			// ReleaseLeftOvers runs after allLocks.SyncRoot is left. It takes syncRoot and may
			// reach Remove, which takes allLocks.SyncRoot, so holding both here would reverse that
			// order.
			for (int j = 0; j < rwLocks.Length; j++)
			{
				if (rwLocks[j] != null)
				{
					rwLocks[j].ReleaseLeftOvers();
				}
			}
		}
	}
}
