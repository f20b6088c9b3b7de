namespace GaltaVan.Util.Event
{
	using System;
	using System.Collections;
	using System.Threading;

	/// <summary>
	/// Events are queued under a lock and handed to a reader thread through awaitEvent; Removed
	/// ends the stream and wakes a blocked reader.
	/// </summary>
	public class EventStream : ImmediateListener
	{
        internal object SyncRoot
        {
            get
            {
                return eventQueue;
            }
        }

		private Queue eventQueue = new Queue();
		private EventMulticaster source;
		private bool terminated = false;

		protected internal override void handleEvent(object _event)
		{
			if(terminated)
				return;

            // Cloning happens inside the lock, so a cloneable event is copied before it is queued;
            // if Clone throws, the event itself is queued instead.
            lock(eventQueue)
            {
                if(_event is ICloneable)
                {
                    try
                    {
                        _event = ((ICloneable) _event).Clone();
                    }
                    catch(Exception ex)
                    {
                        Unexpected.exception(ex);
                    }
                }

                this.eventQueue.Enqueue(_event);
                // Pulse wakes at most one waiter, which matches a single reader per stream.
                System.Threading.Monitor.Pulse(eventQueue);
            }

		}
		protected internal override void setMulticaster(EventMulticaster multicaster)
		{
			source = multicaster;
		}

		protected internal override bool wrapsListener(IEventListener listener)
		{
			return false;
		}

		protected internal override void Removed()
		{
            lock (eventQueue)
            {
                // Clearing the queue before the pulse makes the woken reader see an empty queue
                // and throw ThreadInterruptedException instead of returning an event.
                terminated = true;
                eventQueue.Clear();
                System.Threading.Monitor.Pulse(eventQueue);
            }
		}

		/**
		 * Returns the next event from this stream, blocks if necessary until the event available.
		 */
		public object awaitEvent()
		{
            lock(eventQueue)
            {
                // After termination every call throws at once, even when events are still queued.
                if (terminated)
                    throw new ThreadInterruptedException();
                else if (eventQueue.Count == 0)
                    System.Threading.Monitor.Wait(eventQueue);

                // The queue can still be empty after Wait returns when Removed cleared it, so that
                // case is treated as termination.
                if(eventQueue.Count == 0)
                    throw new ThreadInterruptedException();
                else
                {
                    object _event = eventQueue.Dequeue();

                    return _event;
                }
            }
		}

		/**
		 * Indicates if a call to <code>awaitEvent</code> would block the calling thread,
		 * <code>false</code> otherwise.
		 */
		public bool wouldBlock()
		{
            lock (eventQueue)
            {
                return eventQueue.Count == 0;
            }
		}

		/**
		 * The number of events waiting in this stream.
		 */
		public int PendingEventCount
		{
			get
			{
                lock (eventQueue)
                    return eventQueue.Count;
			}
		}

		/**
		 * Terminates this stream, an TerminationEvent will be
		 * added to the end of this stream after which no more events 
		 * will be inserted into this stream.
		 */
		public void terminateStream(bool wait)
		{
            // The wait argument is not used here; the termination event is queued after the
            // listener is removed, so it is the last event this stream accepts.
            lock (eventQueue)
            {
                if (source != null)
                    source.removeListener(this);

                handleEvent(terminate);
            }
		}

		public static readonly TerminationEvent terminate = new TerminationEvent();
	}

}
