/*
 * Watches code regions for hangs and logs a report when one runs too long, and also declares
 * abstract monitor types with a struct wrapper and a disposable lock token. Each call to
 * CommenceDetection takes a pooled handle, pushes it on the calling thread's own stack and adds it
 * to a shared list; disposing the handle undoes both and returns it to the pool. A timer calls
 * TickDetections, which checks every active handle's elapsed time, and then drains a queue of
 * HangReports. m_syncRoot guards the list, the queue and the handle state. Reports are only queued
 * under the lock, and their slow formatting and logging run later, outside it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GaltaVan.Util.Collections;

namespace GaltaVan.Util
{
    public abstract class MonitorBase : IDisposable
    {
        public abstract MonitorLock Lock();

        /// <summary>
        /// This runs only if Dispose was never called, because Dispose suppresses finalization;
        /// since Dispose is virtual, a derived override is reached from the finalizer thread too.
        /// </summary>
        ~MonitorBase()
        {
            Dispose();
        }

        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        public abstract bool Wait(int timeout);
        /// <summary>
        /// The cast to int drops the fraction, so a span of 1.9 ms waits 1 ms.
        /// </summary>
        public virtual bool Wait(TimeSpan timeout)
        {
            return Wait((int)timeout.TotalMilliseconds);
        }

        public abstract void Wait();
        public abstract void Pulse();
        public abstract void PulseAll();

        internal abstract void Unlock();
    }

    public struct MonitorStruct
    {
        public readonly MonitorBase Monitor;

        public MonitorStruct(MonitorBase monitor)
        {
            this.Monitor = monitor;
        }

        public MonitorLock Lock()
        {
            return Monitor.Lock();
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

    /// <summary>
    /// Returned by Lock; its Dispose calls the monitor's Unlock, so each Lock should be matched by
    /// exactly one Dispose.
    /// </summary>
    public struct MonitorLock : IDisposable
    {
        readonly MonitorBase MonitorImpl;

        internal MonitorLock(MonitorBase monitor)
        {
            MonitorImpl = monitor;
        }

        public void Dispose()
        {
            MonitorImpl.Unlock();
        }
    }


	public class HangMonitor
	{
		private readonly object m_syncRoot = new object();
		private ObjectPool m_handlePool;

		LinkedList m_detections = new LinkedList( true );
		VanillaTimer m_timer = new VanillaTimer();

		bool m_monitorExecutionTime = true;

		/// <summary>
		/// This holds one list per thread of that thread's open detections in the order they began,
		/// so nested regions on one thread share a stack.
		/// </summary>
		[ThreadStatic]
		static System.Collections.Generic.List<DetectionHandle> ts_hangStack;

		private static readonly GaltaVan.Diagnostics.IDetailedLogger dbgLogger = GaltaVan.Diagnostics.LoggerManager.GetLogger( typeof( HangMonitor ) );
		private static readonly TimeSpan TimeOutHang = TimeSpan.FromSeconds( 5 );
		private static readonly TimeSpan TimeOutHangNonTopMost = TimeSpan.FromSeconds( 10 );

		internal static readonly HangMonitor Instance = new HangMonitor();

		Queue<HangReport> m_pendingHangReports = new Queue<HangReport>();

		/// <summary>
		/// The pool builds new handles through handlePool_CreateObject, and the timer created here
		/// with interval 1000 drives timer_Tick.
		/// </summary>
		internal HangMonitor() {
			m_handlePool = new ObjectPool( handlePool_CreateObject );

			m_timer = new VanillaTimer( timer_Tick, 1000 );
			m_timer.Enabled = true;
		}

		class DetectionHandle : IDisposable
		{
			readonly HangMonitor m_owner;
			List<DetectionHandle> m_hangStack = new List<DetectionHandle>();
			HangDetector m_hangDetector;
			Thread m_thread;
			string m_details;

			LinkedListEntry m_entry;

			StackTraceSample m_pushedStack;

			bool m_hasTickStart;
			TickCount m_tickStart;

			bool m_hasReportedTimeout;

			internal DetectionHandle( HangMonitor owner ) {
				m_owner = owner;
			}

			internal void Activate( HangDetector hangDetector, Thread thread, string details ) {
				m_hangDetector = hangDetector;
				m_thread = thread;
				m_details = details;

				// The handle joins the stack of the thread that activates it; Dispose later pops
				// that same list, even if the thread's ThreadStatic value has changed since.
				m_hangStack = ts_hangStack;
				if( m_hangStack == null ) {
					m_hangStack = new System.Collections.Generic.List<DetectionHandle>();
					ts_hangStack = m_hangStack;
				}
				m_hangStack.Add( this );

				if( m_hangDetector != null ) {
					m_pushedStack = m_hangDetector.TypicalWouldBeStackTrace;
					ThreadSupervisor.EnterStack( m_pushedStack );
				}

				// m_detections and the tick fields are read by the timer under this lock. If
				// monitoring is off, m_hasTickStart stays false, and the first Tick supplies the
				// start time.
				lock( m_owner.m_syncRoot ) {
					m_entry = m_owner.m_detections.AddFirst( this );
					m_hasTickStart = false;
					m_hasReportedTimeout = false;
					if( m_owner.m_monitorExecutionTime ) {
						m_tickStart = TickCount.Now;
						m_hasTickStart = true;
					}
				}
			}

			/// <summary>
			/// The newest detection on the thread is the last list item, so only the innermost
			/// region counts as topmost.
			/// </summary>
			bool IsStackTopMost {
				get {
					return ( object )m_hangStack[ m_hangStack.Count - 1 ] == ( object )this;
				}
			}

			private void ReportTimeout( string message ) {
				m_hasReportedTimeout = true;
				// A topmost timeout marks every handle on the thread's stack as reported, so the
				// enclosing regions do not post a second report for the same hang.
				if( IsStackTopMost ) {
					for( int i = 0; i < m_hangStack.Count; i++ ) {
						m_hangStack[ i ].m_hasReportedTimeout = true;
					}
				}
				StackTraceSample traceSample = null;
				if( traceSample == null && m_hangDetector != null ) {
					traceSample = m_hangDetector.TypicalWouldBeStackTrace;
				}


				if( m_details != null ) {
					message += " Details: \"" + m_details + "\".";
				}


				HangMonitor.PostHangReport( m_thread, traceSample, message, null );
			}

			public void Dispose() {
				lock( m_owner.m_syncRoot ) {
					// Even a region that the timer never flagged is reported here if it ran past
					// TimeOutHang, for example one disposed 7 seconds after it started.
					if( m_owner.m_monitorExecutionTime && !m_hasReportedTimeout ) {
						TimeSpan duration = TickCount.Now - m_tickStart;
						if( duration > HangMonitor.TimeOutHang ) {
							this.ReportTimeout( string.Format( "Max execution duration exceeded. Duration: {0}s", duration.TotalSeconds ) );
						}
					}
					// This removes the last stack item, not this handle, so handles on one thread
					// must be disposed in the reverse order of their creation.
					m_hangStack.RemoveAt( m_hangStack.Count - 1 );
					m_owner.m_detections.Remove( m_entry );
					m_owner.m_detections.Deallocate( m_entry );

					if( m_pushedStack != null ) {
						ThreadSupervisor.LeaveStack();
					}
					m_pushedStack = null;
					m_hangStack = null;
					m_entry = null;
					m_hangDetector = null;
					m_thread = null;
					m_details = null;
					m_owner.m_handlePool.returnObject( this );
				}
			}

			/// <summary>
			/// Called under the owner's lock from TickDetections. A handle reports at most once,
			/// because m_hasReportedTimeout is set on the first report and skips every later tick.
			/// </summary>
			internal void Tick( TickCount now ) {
				if( !m_hasTickStart ) {
					m_tickStart = now;
					m_hasTickStart = true;
					return;
				}
				if( m_hasReportedTimeout ) {
					return;
				}

				// The innermost region times out after 5 seconds and the outer ones after 10, so
				// an outer region that is only waiting on a slow inner one gets extra time.
				TimeSpan timeOut = IsStackTopMost ? TimeOutHang : TimeOutHangNonTopMost;

				TimeSpan duration = now - m_tickStart;
				if( duration > timeOut ) {
					this.ReportTimeout( "Hang detector timed out." );
				}
			}
		}


		/// <summary>
		/// The returned handle must be disposed on the same thread to end the detection; after
		/// Dispose it goes back to the pool and may be handed out again.
		/// </summary>
		internal IDisposable CommenceDetection( HangDetector hangDetector, string details ) {
			lock( m_syncRoot ) {
				DetectionHandle d = ( DetectionHandle )m_handlePool.getObject();

				Thread thread = System.Threading.Thread.CurrentThread;
				d.Activate( hangDetector, thread, details );

				return d;
			}
		}

		class HangReport
		{
			readonly Thread m_thread;
			readonly StackTraceSample m_suppliedStackTrace;
			readonly string m_message;
			readonly Thread[] m_blockingThreads;

			internal HangReport( Thread thread, StackTraceSample stackTrace, string message, Thread[] blockingThreads ) {
				m_thread = thread;
				m_suppliedStackTrace = stackTrace;
				m_message = message;
				if( blockingThreads != null ) {
					// The array is copied so that later changes to the caller's array do not alter
					// a report already in the queue.
					m_blockingThreads = ( System.Threading.Thread[] )blockingThreads.Clone();
				}
			}

			/// <summary>
			/// This gives, for example, [12{7}-"Worker"] for exact id 12, managed id 7 and name
			/// Worker, or [?12{7}] when only an approximate id is known.
			/// </summary>
			private static string GetThreadDescription( Thread thread ) {
				string str = "[";
				int? threadNo = ThreadSupervisor.GetExactThreadID( thread, TimeSpan.FromSeconds( 5 ) );
				if( threadNo.HasValue ) str += threadNo.Value;
				else {
					int? approximateThreadNo = ThreadSupervisor.GetApproximateThreadID( thread );
					if( approximateThreadNo.HasValue ) str += "?" + approximateThreadNo.Value;
				}

				int managedThreadID = thread.ManagedThreadId;
				str = str + "{" + managedThreadID + "}";

				string managedThreadName = thread.Name;
				if( managedThreadName != null ) {
					str = str + "-\"" + managedThreadName + "\"";
				}

				str += "]";
				return str;
			}

			private static string GetStackStrRep( StackTraceSample stack ) {
				System.Text.StringBuilder stackStrRep = new System.Text.StringBuilder();
				string[] stackLines = stack.StackLines;
				for( int i = 0; i < stackLines.Length; i++ ) {
					stackStrRep.Append( stackLines[ i ] + "\r\n" );
				}

				return stackStrRep.ToString();
			}

			/// <summary>
			/// A leading line ending in "..." is not counted, so ["...", "a", "b"] gives 2; two
			/// traces with equal counts are treated as carrying the same information.
			/// </summary>
			private int GetNumInformativeLines( StackTraceSample stack ) {
				string[] stackLines = stack.StackLines;
				if( stackLines.Length == 0 ) {
					return 0;
				} else if( stackLines[ 0 ].EndsWith( "..." ) ) {
					return stackLines.Length - 1;
				} else {
					return stackLines.Length;
				}
			}

			internal void Perform() {
                System.Text.StringBuilder message = new System.Text.StringBuilder();
				message.Append( "Thread " + GetThreadDescription( m_thread ) + " may be experiencing a lock up.\r\n" );
				if( m_message != null ) {
					message.Append( "Message: \"" + m_message + "\".\r\n" );
				}

				StackTraceSample threadStackTrace = ThreadSupervisor.GetThreadStackTrace( m_thread );
				bool printThreadStack = threadStackTrace != null;
				if( m_suppliedStackTrace != null ) {
					// If the supplied stack trace doesn't provide more information than
					// we already got, skip it.
					if( threadStackTrace != null && GetNumInformativeLines( threadStackTrace ) == GetNumInformativeLines( m_suppliedStackTrace ) ) {
						printThreadStack = false;
					}

					message.Append( "Detector approximate stack trace:\r\n" );
					string stackStr = GetStackStrRep( m_suppliedStackTrace );
					message.Append( stackStr );
				}

				if( threadStackTrace != null ) {
					if( printThreadStack ) {
						message.Append( "Stack trace:\r\n" );
						string stackStr = GetStackStrRep( threadStackTrace );
						message.Append( stackStr );
					}
				}

				if( m_blockingThreads != null && m_blockingThreads.Length > 0 ) {
					if( m_blockingThreads.Length > 1 ) {
						message.Append( "Blocking threads:" );
					} else {
						message.Append( "Blocking thread:" );
					}
					message.Append( "\r\n" );

					for( int i = 0; i < m_blockingThreads.Length; i++ ) {
						Thread blockingThread = m_blockingThreads[ i ];
						message.Append( "  Blocking thread #" + ( i + 1 ) + ": " + GetThreadDescription( blockingThread ) + "\r\n" );

						var stackTrace = ThreadSupervisor.GetThreadStackTrace( blockingThread, TimeSpan.FromSeconds( 5 ) );
						if( stackTrace != null ) {
							message.Append( "  Stack trace of blocking thread #" + ( i + 1 ) + ":\r\n" );
							string stackStr = GetStackStrRep( stackTrace );
							message.Append( stackStr );
						}
					}
				}

				dbgLogger.Error( message.ToString() );
			}
		}

		private void TickDetections() {
			lock( m_syncRoot ) {
				TickCount now = TickCount.Now;
				for( LinkedListEntry entry = m_detections.Head; entry != null; entry = entry.next ) {
					DetectionHandle handle = ( DetectionHandle )entry.Value;
					handle.Tick( now );
				}
			}
		}

		/// <summary>
		/// Each report is dequeued under the lock but performed outside it, because Perform can
		/// wait up to 5 seconds per stack trace, and holding the lock would stall CommenceDetection
		/// and Dispose on other threads.
		/// </summary>
		private void PerformQueuedHangReports() {
			while( true ) {
				HangReport hangReport;
				lock( m_syncRoot ) {
					if( m_pendingHangReports.Count == 0 ) {
						break;
					} else {
						hangReport = m_pendingHangReports.Dequeue();
					}
				}

				hangReport.Perform();
			}
		}

		private void timer_Tick( object sender, EventArgs e ) {
			TickDetections();
			PerformQueuedHangReports();
		}

		/// <summary>
		/// This only enqueues the report, and nothing is logged until the next timer tick drains
		/// the queue.
		/// </summary>
		public static void PostHangReport( Thread thread, StackTraceSample stackTrace, string message, Thread[] blockingThreads ) {
			lock( Instance.m_syncRoot ) {
				HangReport hangReport = new HangReport( thread, stackTrace, message, blockingThreads );
				Instance.m_pendingHangReports.Enqueue( hangReport );
			}
		}

		public static void PostHangReport( string message, Thread[] blockingThreads, int numStackLinesToSkip ) {
			// Adding one also skips the frame of this overload, so the two-argument overload
			// passes 1 to skip its own frame as well.
			StackTraceSample stackTrace = StackTraceSample.TraceCurrentStack( numStackLinesToSkip + 1 );

			PostHangReport( Thread.CurrentThread, stackTrace, message, blockingThreads );
		}

		public static void PostHangReport( string message, Thread[] blockingThreads ) {
			PostHangReport( message, blockingThreads, 1 );
		}

		private object handlePool_CreateObject() {
			return new DetectionHandle( this );
		}
	}

}
