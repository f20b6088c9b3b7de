using System;
using GaltaVan.Diagnostics;
using System.Threading;

namespace GaltaVan.Util {
	/// <summary>
	/// Timer class with exception handling.
	/// 
	/// Exceptions thrown by the timer callback, that inherits from system.excpetion will be forwarded
	/// the exception manages, where it by default will be logged. (Other types of exceptions, i.e.
	/// system.runtime.exceptionservices.* will not be caught.)
	/// </summary>
	public class TimerEx : IDisposable {
		private TimerCallback callback;
		private System.Threading.Timer actualTimer;

		/// <summary>
		/// Instantiates the timer exs.
		/// </summary>
		/// <param name="timerCallback"></param>
		public TimerEx(TimerCallback timerCallback) {
			// The timer created here is disabled (-1, -1) until Change is called.
			this.callback = timerCallback;
			this.actualTimer = new System.Threading.Timer(new TimerCallback(actualTimer_Callback), null, -1, -1);
		}

		public TimerEx(TimerCallback timerCallback, object state, int dueTime, int period) {
			this.callback = timerCallback;
			this.actualTimer = new System.Threading.Timer(new TimerCallback(actualTimer_Callback), state, dueTime, period);
		}

		public TimerEx(TimerCallback timerCallback, object state, long dueTime, long period) {
			this.callback = timerCallback;
			this.actualTimer = new System.Threading.Timer(new TimerCallback(actualTimer_Callback), state, dueTime, period);
		}

		public TimerEx(TimerCallback timerCallback, object state, TimeSpan dueTime, TimeSpan period) {
			this.callback = timerCallback;
			this.actualTimer = new System.Threading.Timer(new TimerCallback(actualTimer_Callback), state, dueTime, period);
		}

		public TimerEx(TimerCallback timerCallback, object state, uint dueTime, uint period) {
			this.callback = timerCallback;
			this.actualTimer = new System.Threading.Timer(new TimerCallback(actualTimer_Callback), state, dueTime, period);
		}

		#region Public members

		public void Change(int dueTime, int period) {
			actualTimer.Change(dueTime, period);
		}

		public void Change(long dueTime, long period) {
			actualTimer.Change(dueTime, period);
		}

		public void Change(TimeSpan dueTime, TimeSpan period) {
			actualTimer.Change(dueTime, period);
		}

		public void Change(uint dueTime, uint period) {
			actualTimer.Change(dueTime, period);
		}

		public void Dispose() {
			// The callback can still run once after disposal if it was already queued.
			actualTimer.Dispose();
		}

		#endregion

		#region Private members

		/// <summary>
		/// Every callback passes through here. Exceptions derived from System.Exception go to
		/// ExceptionManager instead of leaving the thread-pool thread.
		/// </summary>
		private void actualTimer_Callback(object state) {
			try {
				callback.Invoke(state);
			} catch (System.Exception ex) {
				ExceptionManager.UnexpectedException(ex);
			}
		}
		#endregion
	}
}
