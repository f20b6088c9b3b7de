/*
 * Keeps a lock granted by a remote lifetime manager alive from the client side. TakeOwnership gets
 * an owner id and registers the instance, as a weak reference, in a shared list. A timer runs
 * every 30 seconds only while that list is non-empty. Each tick sends a keep-alive for every live
 * entry, and a failed keep-alive clears ownership and unregisters the lock. Release, also called
 * by Dispose, returns the lock and resets the owner id.
 */
using System;
using System.Threading;
using System.Collections;
using GaltaVan.Diagnostics;

namespace GaltaVan.Util
{
	[Serializable]
	public sealed class AquiredRemoteLock : IDisposable, System.Runtime.Serialization.ISerializable
	{
		static private object syncRoot = new object();
		static private ArrayList remoteLocks = new ArrayList();
		/// <summary>
		/// Created disabled; Add arms it when the first lock is registered and Remove disarms it
		/// once the list is empty.
		/// </summary>
		static private Timer timer = new Timer( new TimerCallback( timer_TimerCallback ), null, Timeout.Infinite, Timeout.Infinite );

		const int TimerInterval = 30000; // 30 seconds.

		/// <summary>
		/// When true, remoting exceptions from Release and TakeOwnership are swallowed, while other
		/// exceptions are still rethrown.
		/// </summary>
		public static bool SilentRemotingExceptions = true;
		
		private RemoteReaderWriterLock.RemoteLockLifetimeManager lifetimeManager;

		delegate bool KeepAliveDelegate( int aquiredLockId, int ownerId );
		private KeepAliveDelegate kad;
		private int aquiredLockId;
		private int ownerId;

		internal AquiredRemoteLock( RemoteReaderWriterLock.RemoteLockLifetimeManager lifetimeManager, int aquiredLockId )
		{
			this.lifetimeManager = lifetimeManager;
			this.aquiredLockId = aquiredLockId;
			// An owner id of -1 means not owned, so Release does nothing until TakeOwnership
			// stores a real id.
			this.ownerId = -1;
			this.kad = new KeepAliveDelegate( lifetimeManager.KeepAlive );
		}

		private AquiredRemoteLock( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
		{
			this.lifetimeManager = (RemoteReaderWriterLock.RemoteLockLifetimeManager)info.GetValue( "lifetimeManager", typeof(RemoteReaderWriterLock.RemoteLockLifetimeManager) );
			this.aquiredLockId = info.GetInt32( "lockId" );
			// Only the manager and lock id are serialized, so a deserialized copy starts unowned
			// and must call TakeOwnership again.
			this.ownerId = -1;
			this.kad = new KeepAliveDelegate( lifetimeManager.KeepAlive );
		}

		public void Release()
		{
			if( ownerId != -1 )
			{
				try
				{
					try
					{
						lifetimeManager.Release( aquiredLockId, ownerId );
					}
					catch( Exception e )
					{
						if( !SilentRemotingExceptions || !ExceptionManager.IsRemotingException( e ) )
							throw;
					}
				}
				finally
				{
					// Resetting in finally marks the lock released even when the remote call
					// throws.
					this.ownerId = -1;
				}
			}
		}

		public bool TakeOwnership()
		{
			try
			{
				this.ownerId = lifetimeManager.TakeOwnership( aquiredLockId );
				// A -1 reply means ownership was refused, so nothing is registered and false is
				// returned.
				if( ownerId != -1 )
				{
					Add( this );
					return true;
				}
			}
			catch( Exception e )
			{
				if( !SilentRemotingExceptions || !ExceptionManager.IsRemotingException( e ) )
					throw;
			}

			return false;
		}

		internal void NotifyAlive()
		{
			// Asynchronous, so the timer callback does not wait on the remote call while it holds
			// syncRoot.
			this.kad.BeginInvoke( aquiredLockId, ownerId, new AsyncCallback( this.KeepAliveCallback ), null );
		}

		private void RemoveSelf( object state )
		{
			Remove( this );
		}

		private void KeepAliveCallback( IAsyncResult asyncResult )
		{
			bool ok = false;
			try
			{
				// Any exception from the remote call counts the same as a false reply.
				ok = this.kad.EndInvoke( asyncResult );
			}
			catch( Exception )
			{
			}
			if( !ok )
			{
				ownerId = -1;
				// Can't call the Remove method directly without causing a 
				// deadlock.
				ThreadPool.QueueUserWorkItem( new WaitCallback( RemoveSelf ) );
			}
		}

		#region IDisposable Members

		void IDisposable.Dispose()
		{
			Release();
		}

		#endregion

		#region ISerializable Members

		void System.Runtime.Serialization.ISerializable.GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			info.AddValue( "lifetimeManager", this.lifetimeManager );
			info.AddValue( "lockId", aquiredLockId );
		}

		#endregion

		#region Static methods

		private static void Add( AquiredRemoteLock remoteLock )
		{
			lock( syncRoot )
			{
				// A weak reference lets an unreferenced lock be collected, and the timer then
				// drops its entry.
				remoteLocks.Add( new WeakReference( remoteLock ) );
				if( remoteLocks.Count == 1 )
				{
					timer.Change( TimerInterval, TimerInterval );
				}
			}
		}

		private static void Remove( AquiredRemoteLock remoteLock )
		{
			lock( syncRoot )
			{
				for( int i = 0; i < remoteLocks.Count; i++ )
				{
					AquiredRemoteLock rl = ((WeakReference)remoteLocks[i]).Target as AquiredRemoteLock;
					if( rl == remoteLock )
					{
						remoteLocks.RemoveAt( i );
						break;
					}
				}
				if( remoteLocks.Count == 0 )
				{
					timer.Change( Timeout.Infinite, Timeout.Infinite );
				}
			}
		}

		private static void timer_TimerCallback( object state )
		{
			lock( syncRoot )
			{
				int i = remoteLocks.Count;
				// Walking backwards keeps RemoveAt from shifting entries that are still to be
				// visited.
				while( --i >= 0 )
				{
					AquiredRemoteLock rl = ((WeakReference)remoteLocks[i]).Target as AquiredRemoteLock;
					if( rl != null )
					{
						rl.NotifyAlive();
					}
					else
					{
						remoteLocks.RemoveAt( i );
					}
				}
			}
		}

		#endregion
	}
}
