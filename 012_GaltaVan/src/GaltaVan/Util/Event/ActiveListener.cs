/*
 * Separates event delivery from the publisher. Incoming events are queued in an internal event
 * stream, and a thread-pool work item later drains them, handing each to the wrapped listener
 * through the stream's multicaster. A pending flag, guarded by the stream's lock, keeps at most
 * one drain job queued. Draining is scheduled only while the listener is enabled, and removal
 * stops the drain loop at its next check.
 */
using System;
using System.Threading;
using GaltaVan.Threading;

namespace GaltaVan.Util.Event {
	/// <summary>
	/// Listener based upon using threads internally.
	/// </summary>
	public class ActiveListener : ImmediateListener {
		private readonly IEventListener TrueListener;
        
        /// <summary>
        /// Set by Removed; the drain loop exits when it next checks its stop conditions.
        /// </summary>
        private bool shouldTerminate;
		private bool enabled;
		
		private Stream stream;

        private ThreadPoolEx.Wrapper callbackThreadPool_Work;

        /// <summary>
        /// True from the moment a drain job is queued until that job finds nothing left to do;
        /// guarded by SyncRoot.
        /// </summary>
        private bool isPollPending;
		        
		/// <summary>
		/// Instantiates an active listener.
		/// </summary>
		/// <param name="trueListener">The called listener.</param>
		public ActiveListener(IEventListener trueListener) {
			this.TrueListener = trueListener;			
			this.stream = new Stream(this);

            // The callback wrapper is built once and passed to every queued drain job.
            this.callbackThreadPool_Work = ThreadPoolEx.WrapCallback(new WaitCallback(this.threadPool_Work));
		}
		
		private object SyncRoot {
			get {
				return this.stream.SyncRoot;
			}
		}

        private void QueuePoll() {
            lock (SyncRoot) {
                // No job is queued if one is already pending or the listener is disabled; a
                // disabled listener keeps the event in the stream.
                if (this.isPollPending || !this.enabled) {
                    return;
                }

                this.isPollPending = true;

                ThreadPoolEx.UnsafeQueueUserWorkItem(this.callbackThreadPool_Work);               
            }
        }

		/// <summary>
		/// Enables or disables the listener.
		/// </summary>
		public bool Enabled {
			get {
				return this.enabled;
			}
			set {
				// Setting this to true does not queue a drain by itself; events already in the
				// stream are processed once the next event arrives.
				this.enabled = value;
			}
		}
		
		//* Implement abstract members of ImmediateListener
		protected internal override void handleEvent(object _event) {
			stream.handleEvent(_event);
            // The event is enqueued before polling, so the drain job that QueuePoll starts will
            // find it.
            this.QueuePoll();
		}

		protected internal override void setMulticaster(EventMulticaster multicaster) {
			stream.setMulticaster(multicaster);
		}
		
		protected internal override bool wrapsListener(IEventListener listener) {
			return stream.wrapsListener(listener);
		}

		protected internal override void Removed() {
			stream.Removed();
			this.shouldTerminate = true;
		}
		//*/End implement abstract members of ImmediateListener


        //* Private member functions
        private void threadPool_Work(object state)
        {
            while (true)
            {
                lock (SyncRoot)
                {
                    // Checked under the lock that events are queued under, so an event that arrives
                    // after an empty reading is picked up by the new QueuePoll that follows.
                    bool wouldBlock = this.stream.wouldBlock();
                    if (wouldBlock || !this.enabled || this.shouldTerminate)
                    {
                        this.isPollPending = false;
                        break;
                    }
                }

                try
                {
					object _event = this.stream.awaitEvent();
					this.stream.Multicaster.InternalCallListener(TrueListener, _event);					
                }
                catch (Exception e)
                {
					// A ThreadInterruptedException is dropped without logging; any other exception
					// is logged, and the loop goes on with the next event.
					if (!(e is ThreadInterruptedException))
					{
						dbgLogger.Error("Listener threw on event (unless the stream threw on get)", e);
					}
                }
            }
        }
        //*/End private member functions

        #region Private members
        private static readonly GaltaVan.Diagnostics.IDetailedLogger dbgLogger = GaltaVan.Diagnostics.LoggerManager.GetLogger(typeof(ActiveListener));
		#endregion

		#region Private types
		private class Stream : EventStream {
			private readonly ActiveListener Owner;
			EventMulticaster multicaster;

			internal Stream(ActiveListener owner) {
				this.Owner = owner;
			}

			internal EventMulticaster Multicaster {
				get {
					return this.multicaster;
				}
			}

			/// <summary>
			/// Keeps its own reference because the drain loop calls InternalCallListener on it; the
			/// base class is still informed.
			/// </summary>
			protected internal override void setMulticaster(EventMulticaster multicaster) {
				this.multicaster = multicaster;
				base.setMulticaster(multicaster);
			}
		}
		#endregion
	}
}
