using System;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

namespace GaltaVan.Util {
	/// <summary>
	/// Provides information about the stack trace of any running thread.
	/// </summary>
	/// <remarks>
	/// <para>The <see cref="ThreadSupervisor"/> has thread affinity, so that you should call it from only one thread.</para>
	/// <para>The "Exact" methods should fail only if the attempt to query the thread times out.</para>
	/// <para>The "Exact" methods have these special cases: 
	///     <list type="bullet">
	///       <item>If the thread is the current thread, it returns the exact answer.</item>
	///       <item>If the thread has completed, it fails, returning null, without timing out.</item>
	///     </list>
	/// </para>
	/// <para>The non-"Exact" methods also have these special cases:
	///     <list type="bullet">
	///       <item>If the exact method fails, and an approximate answer is known, it returns the approximate answer, inexactly.</item>
	///       <item>If the exact method fails, and an approximate answer is not known, it fails.</item>
	///     </list>
	/// </para>
	/// <para>By "approximate answer", the information is not inconsistent with what
	/// is known at this time.
	/// </para>
	/// </remarks>
	public class ThreadSupervisor {
		
		/// <summary>
		/// Guards s_threadHash, which every thread reaches through its own registration and
		/// lookups.
		/// </summary>
		private static readonly object s_syncRoot = new object();
		private static Dictionary<Thread, ThreadData> s_threadHash = new Dictionary<Thread, ThreadData>();
			private class ThreadData {
				
				internal ThreadData() {
					m_approxThreadID = CurrentThreadID;
				}

				/// <summary>
				/// Blocks with no timeout until the target thread answers from PollForQueries, or
				/// returns null at once when the thread is not inside a BeginWait/EndWait section.
				/// </summary>
				internal ThreadState AwaitState() {
					lock(m_syncRoot) {
						while(true) {
							if(m_isWaitingDepth == 0) {
								return null;
							}
							// Clears any stale answer, so only a state produced after this query
							// is returned.
							m_responseState = null;

							// Wait until response state is received.
							m_nStateWaiters++;
							Monitor.Wait(m_syncRoot);
							m_nStateWaiters--;

							// A pulse with no state loops back and checks the waiting depth again.
							if(m_responseState != null) {
								return m_responseState;
							}
						}
					}
				}
				
				internal ThreadState AwaitState(TimeSpan timeout) {
					lock(m_syncRoot) {
						// Cleared only once before the loop, so an answer that arrives between
						// waits is still seen.
						m_responseState = null;
						while(true) {
							// Wait until response state is received.
							m_nStateWaiters++;
							bool success = Monitor.Wait(m_syncRoot, timeout);
							m_nStateWaiters--;

							if(m_responseState != null) {
								return m_responseState;
							}
							// Monitor.Wait returns false on timeout; the loop then gives up and
							// returns null. Each wait restarts the full timeout.
							if(!success) {
								break;
							}
						}
						return null;
					}
				}

				internal void BeginWait() {
					lock(m_syncRoot) {
						m_isWaitingDepth++;
					}
				}

				/// <summary>
				/// Runs on the monitored thread itself, so the captured stack is that thread's own
				/// stack.
				/// </summary>
				internal void PollForQueries() {
					lock(m_syncRoot) {
						// Skips the stack capture when nobody is waiting.
						if(m_nStateWaiters == 0) {
							return;
						}
						if(m_responseState == null) {
							try {
								m_responseState = ThreadState.GetCurrentThreadState();
								Monitor.PulseAll(m_syncRoot);
							} catch(Exception) {
							}
						}
					}
				}

				internal void EndWait() {
					// Answers any waiting query first, so a waiter that started during the wait
					// section is not left blocking.
					PollForQueries();
					lock(m_syncRoot) {
						m_isWaitingDepth--;
					}
				}

				internal void EnterStack(StackTraceSample stack) {
					lock(m_syncRoot) {
						m_stackStack.Push(stack);
					}
				}

				internal void LeaveStack() {
					lock(m_syncRoot) {
						m_stackStack.Pop();
					}
				}

				internal StackTraceSample PeekStack() {
					lock(m_syncRoot) {
						if(m_stackStack.Count > 0) {
							return m_stackStack.Peek();
						} else {
							return null;
						}
					}
				}

				internal int ApproxThreadID {
					get {
						lock(m_syncRoot) {
							return m_approxThreadID;
						}
					}
				}
			
				private object m_syncRoot = new object();
				private int m_approxThreadID;
				private Stack<StackTraceSample> m_stackStack = new Stack<StackTraceSample>();
				private int m_isWaitingDepth;
				private int m_nStateWaiters;
				private ThreadState m_responseState;
			}

		[ThreadStatic]
		private static ThreadData ts_threadData;

		/// <summary>
		/// Registers the calling thread on first use; later calls read the thread-static field and
		/// skip the lock.
		/// </summary>
		private static ThreadData OurThreadData {
			get {
				ThreadData threadData = ts_threadData;
				if(threadData != null) {
					return threadData;
				}
					
				lock(s_syncRoot) {
					threadData = new ThreadData();
					ts_threadData = threadData;
					// Hook a finalizer that unregisters this thread.
					ts_threadFinalizer = new ThreadFinalizer();
					s_threadHash.Add(Thread.CurrentThread, threadData);
					return threadData;
				}
			}
		}

		private static ThreadData GetThreadData(Thread thread) {
			lock(s_syncRoot) {
				if(!s_threadHash.ContainsKey(thread)) {
					return null;
				} else {
					return s_threadHash[thread];
				}
			}
		}

		public static void BeginWait() {
			ThreadData threadData = OurThreadData;
			threadData.BeginWait();
		}

		public static void Poll() {
			ThreadData threadData = OurThreadData;
			threadData.PollForQueries();
		}

		public static void EndWait() {
			ThreadData threadData = OurThreadData;
			threadData.EndWait();
		}

		/// <summary>
		/// Records entry of active instrumentation.
		/// </summary>
		/// <param name="stack"></param>
		internal static void EnterStack(StackTraceSample stack) {
			ThreadData threadData = OurThreadData;
			threadData.EnterStack(stack);
		}

		/// <summary>
		/// Records exit of active instrumentation.
		/// </summary>
		internal static void LeaveStack() {
			ThreadData threadData = OurThreadData;
			threadData.LeaveStack();
		}
        [ThreadStatic]
        private static ThreadFinalizer ts_threadFinalizer;
			
		#region Supplementary data

		private class ThreadState {
			internal readonly int ThreadID;
			internal readonly StackTraceSample StackTrace;

			private ThreadState() {
				ThreadID = CurrentThreadID;
				// Skips the frames of this constructor and the polling calls, so the trace starts
				// at the monitored code.
				StackTrace = StackTraceSample.TraceCurrentStack(4);
			}

			internal static ThreadState GetCurrentThreadState() {
				return new ThreadState();
			}
		} // class ThreadState
		#endregion Supplementary data

        /// <summary>
        /// Captures the creating thread when it is built, so the finalizer removes the right key.
        /// </summary>
        private class ThreadFinalizer {
            private Thread m_thread = Thread.CurrentThread;

            ~ThreadFinalizer() {
                lock(s_syncRoot) {
                    s_threadHash.Remove(m_thread);
                }
            }
        }

		#region exact information

		private static ThreadState GetThreadState(Thread thread) {
			ThreadData stateQueue = GetThreadData(thread);
			if(stateQueue == null) {
				return null;
			}
			return stateQueue.AwaitState();
		}

		private static ThreadState GetThreadState(Thread thread, TimeSpan timeout) {
			ThreadData stateQueue = GetThreadData(thread);
			if(stateQueue == null) {
				return null;
			}
			return stateQueue.AwaitState(timeout);
		}

		/// <summary>
		/// Adds "..." to indicate that the stack sample may be stale.
		/// </summary>
		/// <param name="approxStack"></param>
		/// <returns></returns>
		private static StackTraceSample PrependDots(StackTraceSample approxStack) {
			// Builds a copy with a leading "..." line; the stored sample itself is left unchanged.
			string[] origLines = approxStack.StackLines;
			StringBuilder sb = new StringBuilder();
			sb.Append("   ...\r\n");
			for(int i = 0; i < origLines.Length; i++) {
				sb.Append(origLines[i] + "\r\n");
			}
			return new StackTraceSample(sb.ToString(), 0, false);
		}

		public static StackTraceSample GetApproximateStackTrace(Thread thread) {
			ThreadData stateQueue = GetThreadData(thread);
			if(stateQueue == null) {
				return null;
			}
			return stateQueue.PeekStack();
		}

		public static StackTraceSample GetExactThreadStackTrace(Thread thread) {
			// The current thread cannot poll for itself while it waits, so its stack is traced
			// directly.
			if(thread == Thread.CurrentThread) {
				return StackTraceSample.TraceCurrentStack(1);
			}
			ThreadState response = GetThreadState(thread);
			if(response == null) {
				return null;
			}
			return response.StackTrace;
		}

		public static StackTraceSample GetExactThreadStackTrace(Thread thread, TimeSpan timeout) {
			if(thread == Thread.CurrentThread) {
				return StackTraceSample.TraceCurrentStack(1);
			}
			ThreadState response = GetThreadState(thread, timeout);
			if(response == null) {
				return null;
			}
			return response.StackTrace;
		}

		/// <summary>
		/// Prefers the exact answer and falls back to the last entered instrumentation stack,
		/// marked with dots.
		/// </summary>
		public static StackTraceSample GetThreadStackTrace(Thread thread) {
			StackTraceSample exactInformation = GetExactThreadStackTrace(thread);
			if(exactInformation != null) {
				return exactInformation;
			}
			StackTraceSample approxInformation = GetApproximateStackTrace(thread);
			if(approxInformation != null) {
				return PrependDots(approxInformation);
			}
			return null;
		}

		public static StackTraceSample GetThreadStackTrace(Thread thread, TimeSpan timeout) {
			StackTraceSample exactInformation = GetExactThreadStackTrace(thread, timeout);
			if(exactInformation != null) {
				return exactInformation;
			}
			StackTraceSample approxInformation = GetApproximateStackTrace(thread);
			if(approxInformation != null) {
				return PrependDots(approxInformation);
			}
			return null;
		}
		#endregion exact

		private static int CurrentThreadID {
			get {
				return System.AppDomain.GetCurrentThreadId();
			}
		}

		/// <summary>
		/// The id recorded when the thread first registered; null if the thread never used the
		/// supervisor.
		/// </summary>
		public static int? GetApproximateThreadID(Thread thread) {
			if(thread == Thread.CurrentThread) {
				return CurrentThreadID;
			}

			ThreadData stateQueue = GetThreadData(thread);
			if(stateQueue == null) {
				return null;
			}

			return stateQueue.ApproxThreadID;
		}

		public static int? GetExactThreadID(Thread thread) {
			if(thread == Thread.CurrentThread) {
				return CurrentThreadID;
			}

			ThreadState response = GetThreadState(thread);
			if(response == null) {
				return null;
			}
			return response.ThreadID;
		}

		public static int? GetExactThreadID(Thread thread, TimeSpan timeout) {
			if(thread == Thread.CurrentThread) {
				return CurrentThreadID;
			}

			ThreadState response = GetThreadState(thread, timeout);
			if(response == null) {
				return null;
			}
			return response.ThreadID;
		}

		public static int? GetThreadID(Thread thread) {
			int? exactID = ThreadSupervisor.GetExactThreadID(thread);
			if(exactID != null) {
				return exactID;
			}
			return GetApproximateThreadID(thread);
		}

		public static int? GetThreadID(Thread thread, TimeSpan timeout) {
			int? exactID = ThreadSupervisor.GetExactThreadID(thread, timeout);
			if(exactID != null) {
				return exactID;
			}
			return GetApproximateThreadID(thread);
		}
	}

	class DebugException : Exception {
		public DebugException() {}
	}
}
