/*
 * Runs code on dedicated threads and on the thread pool so that an exception escaping the supplied
 * delegate goes to GaltaVan.Diagnostics.ExceptionManager.UnexpectedException instead of escaping
 * unhandled. ExceptionAwareThread builds its Thread around its own threadMethod, which calls the
 * stored ThreadStart, and its other members forward to that Thread. ThreadPoolTool wraps each
 * WaitCallback in a WaitCallbackWrapper whose Invoke does the same catching for pool work items.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace GaltaVan.Threading {
	/// <summary>
	/// ExceptionAwareThread is a simple wrapper around System.Threading.Thread
	/// which handles uncaugh exceptions.
	/// </summary>
	public sealed class ExceptionAwareThread {
		Thread thread;
		ThreadStart start;

		public ExceptionAwareThread(ThreadStart start) {
			this.start = start;
			// The thread runs threadMethod rather than start, so the catching surrounds the
			// caller's code; nothing runs until Start is called.
			thread = new Thread(new ThreadStart(threadMethod));
		}

		private void threadMethod() {
			// With a debugger attached no exception is caught, so the debugger stops where it is
			// thrown.
			if (Debugger.IsAttached) {
				start();
			} else {
				// A ThreadAbortException raised by Abort is caught on its own so that it is not
				// reported as unexpected.
				try {
					start();
				} catch (ThreadAbortException) {
				} catch(Exception e) {
					GaltaVan.Diagnostics.ExceptionManager.UnexpectedException(e);
				}
			}
		}

		public Thread Thread { get { return thread; } }

		public void Start() {
			thread.Start();
		}

		public void Join() {
			thread.Join();
		}

		public void Abort() {
			thread.Abort();
		}

		public void Abort(Object o) {
			thread.Abort(o);
		}

		public bool Join(TimeSpan t) {
			return thread.Join(t);
		}

		public bool Join(int l) {
			return thread.Join(l);
		}

		public void Interrupt() {
			thread.Interrupt();
		}

		public bool IsBackground { get { return thread.IsBackground; } set { thread.IsBackground=value; } }
		public bool IsAlive { get { return thread.IsAlive; } }
		public string Name { get { return thread.Name; } set { thread.Name=value; } }	
		public ThreadPriority Priority { get { return thread.Priority; } set { thread.Priority = value; } }
	}

	public class ThreadPoolTool {
		sealed class WaitCallbackWrapper {
			WaitCallback callback;

			internal WaitCallbackWrapper(WaitCallback callback) {
				this.callback = callback;
			}

			internal void Invoke(object state) {
				try {
					callback(state);
				} catch (Exception e) {
					GaltaVan.Diagnostics.ExceptionManager.UnexpectedException(e);
				}
			}
		}

		public static void QueueUserWorkItem(WaitCallback callback) {
			WaitCallbackWrapper wrapper = new WaitCallbackWrapper(callback);
			ThreadPool.QueueUserWorkItem(new WaitCallback(wrapper.Invoke));
		}

		public static void QueueUserWorkItem(WaitCallback callback, object state) {
			WaitCallbackWrapper wrapper = new WaitCallbackWrapper(callback);
			ThreadPool.QueueUserWorkItem(new WaitCallback(wrapper.Invoke), state);
		}
	}
}
