/*
 * Delivers events either directly or by marshalling them through an optional ISynchronizeInvoke,
 * and lets each thread hold back its own events. Suspend and Resume keep a per-thread count in
 * thread-local storage allocated for each invoker. While that count is above zero, RaiseEvent
 * queues events, and the Resume that brings the count back to zero delivers the queue in the order
 * the events were raised. RaiseEventDirect and the Invoke methods ignore suspension. Suspend and
 * Resume must be paired on the same thread, because one thread cannot see another thread's count.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Threading;

namespace GaltaVan.Util
{
	public class EventInvoker
	{
		private ISynchronizeInvoke m_syncInvoker;
		/// <summary>
		/// Slot for this invoker's per-thread ThreadData; two invokers used on one thread keep
		/// separate counts and queues.
		/// </summary>
		private LocalDataStoreSlot m_dataSlot;

		private sealed class PendingEvent
		{
			internal Delegate m_eventHandler;
			internal object m_sender;
			internal EventArgs m_eventArgs;

			internal PendingEvent( Delegate eventHandler, object sender, EventArgs eventArgs )
			{
				this.m_eventHandler = eventHandler;
				this.m_sender = sender;
				this.m_eventArgs = eventArgs;
			}
		}

		private sealed class ThreadData
		{
			internal ArrayList m_pendingEvents;
			internal int m_suspendCount;
			internal bool m_isResuming;
		}

		public EventInvoker( ISynchronizeInvoke syncInvoker )
		{
			m_syncInvoker = syncInvoker;
			m_dataSlot = Thread.AllocateDataSlot();
		}

		public EventInvoker() : this((ISynchronizeInvoke)null)
		{
		}
		
		public bool InvokeRequired
		{
			get
			{
				return this.m_syncInvoker != null && this.m_syncInvoker.InvokeRequired;
			}
		}
		
		/// <summary>
		/// Without a synchronizing object the method runs synchronously on the calling thread, so
		/// this call then returns only after the method finishes.
		/// </summary>
		public void BeginInvoke(Delegate method, object[] args)
		{
			if( this.m_syncInvoker != null )
			{
				this.m_syncInvoker.BeginInvoke(method, args);
			}
			else
			{
				method.DynamicInvoke(args);
			}
		}
		
		public object Invoke(Delegate method, object[] args)
		{
			if( this.m_syncInvoker != null )
			{
				return this.m_syncInvoker.Invoke(method,args);
			}
			else
			{
				return method.DynamicInvoke(args);
			}
		}

		public void Suspend()
		{
			ThreadData threadData = GetThreadData();
			threadData.m_suspendCount++;
		}

		private ThreadData GetThreadData()
		{
			ThreadData res = (ThreadData) Thread.GetData( this.m_dataSlot );
			if( res == null ) 
			{
				res = new ThreadData();
				Thread.SetData(this.m_dataSlot, res);
			}
			return res;
		}

		/// <summary>
		/// Calling Resume more often than Suspend throws. m_isResuming keeps a handler that
		/// suspends and resumes during the flush from starting a nested flush. Events that handler
		/// queues land in the same list and are picked up by the loop below.
		/// </summary>
		public void Resume()
		{
			ThreadData threadData = GetThreadData();
			if( threadData.m_suspendCount == 0 )
			{
				throw new InvalidOperationException("Mismatched suspend/resume calls.");
			}

			threadData.m_suspendCount--;
			if( threadData.m_suspendCount == 0 && ! threadData.m_isResuming )
			{
				threadData.m_isResuming = true;
				try
				{
					ArrayList pendingEvents = threadData.m_pendingEvents;
					if( pendingEvents != null )
					{
						if( this.m_syncInvoker != null && this.m_syncInvoker.InvokeRequired )
						{
							// The queue is copied and cleared before posting, so each pending
							// event is handed to the synchronizing object once and in order.
							PendingEvent[] pendingEventsArray = (PendingEvent[])pendingEvents.ToArray(typeof(PendingEvent));
							pendingEvents.Clear();
							foreach( PendingEvent pendingEvent in pendingEventsArray )
							{
								this.m_syncInvoker.BeginInvoke( pendingEvent.m_eventHandler, new object[]{ pendingEvent.m_sender, pendingEvent.m_eventArgs} );
							}
						}	
						else
						{
							while( pendingEvents.Count > 0 )
							{
								PendingEvent pendingEvent = (PendingEvent) pendingEvents[0];
								pendingEvents.RemoveAt(0);
								// Plain EventHandler delegates are called directly; other delegate
								// types go through DynamicInvoke with sender and args.
								EventHandler asEventHandler = pendingEvent.m_eventHandler as EventHandler;
								if( asEventHandler != null )
								{
									asEventHandler( pendingEvent.m_sender, pendingEvent.m_eventArgs );
								}
								else
								{
									pendingEvent.m_eventHandler.DynamicInvoke( new object[]{ pendingEvent.m_sender, pendingEvent.m_eventArgs} );
								}
							}
						}
					}
				}
				finally
				{
					threadData.m_isResuming = false;
				}
			}
		}

		public void RaiseEvent(Delegate method, object sender, EventArgs eventArgs)
		{
			if( method == null )
				return;

			ThreadData threadData = GetThreadData();
			if( threadData.m_suspendCount == 0 )
			{
				if( this.m_syncInvoker != null && this.m_syncInvoker.InvokeRequired )
				{
					this.m_syncInvoker.BeginInvoke( method, new object[]{ sender, eventArgs} );
				}
				else
				{
					EventHandler eventHandler =	method as EventHandler;
					if( eventHandler != null )
					{
						eventHandler( sender, eventArgs );
					}
					else
					{
						method.DynamicInvoke( new object[]{ sender, eventArgs} );
					}
				}
			}
			else
			{
				if( threadData.m_pendingEvents == null )
					threadData.m_pendingEvents = new ArrayList();
				threadData.m_pendingEvents.Add( new PendingEvent(method, sender, eventArgs) );
			}
		}

		public void RaiseEventDirect(Delegate method, object sender, EventArgs eventArgs)
		{
			if( method == null )
				return;

			if( this.m_syncInvoker != null && this.m_syncInvoker.InvokeRequired )
			{
				this.m_syncInvoker.BeginInvoke( method, new object[]{ sender, eventArgs} );
			}
			else
			{
				EventHandler eventHandler =	method as EventHandler;
				if( eventHandler != null )
				{
					eventHandler( sender, eventArgs );
				}
				else
				{
					method.DynamicInvoke( new object[]{ sender, eventArgs} );
				}
			}
		}
	}
}
