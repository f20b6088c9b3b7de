/*
 * Wraps a System.Threading.Timer so the user callback runs inside OnTimer, which hands any
 * exception it throws to ExceptionManager.UnexpectedException instead of letting it escape on the
 * timer's thread-pool thread. Every constructor stores the callback and builds the inner timer
 * with OnTimer as its target. Change and Dispose pass straight through to that inner timer.
 */
using System;
using System.Threading;

using GaltaVan.Diagnostics;

namespace k{
	public class ExceptionSafeTimer : IDisposable{
		#region Constructors

		public ExceptionSafeTimer(TimerCallback callback){
			this.callback = callback;
			// A due time and period of -1 leave the timer stopped, so it fires only after a Change
			// call sets a real due time.
			timer = new Timer(new TimerCallback(OnTimer),null,-1,-1);
		}
		public ExceptionSafeTimer(TimerCallback callback,object state,int dueTime,int period){
			this.callback = callback;
			timer = new Timer(new TimerCallback(this.OnTimer),state,dueTime,period);
		}
		public ExceptionSafeTimer(TimerCallback callback,object state,long dueTime,long period){
			this.callback = callback;
			timer = new Timer(new TimerCallback(this.OnTimer),state,dueTime,period);
		}
		public ExceptionSafeTimer(TimerCallback callback,object state,TimeSpan dueTime,TimeSpan period){
			this.callback = callback;
			timer = new Timer(new TimerCallback(this.OnTimer),state,dueTime,period);
		}
		public ExceptionSafeTimer(TimerCallback callback,object state,UInt32 dueTime,UInt32 period){
			this.callback = callback;
			timer = new Timer(new TimerCallback(this.OnTimer),state,dueTime,period);
		}

		#endregion
		#region Functions

		public void Change(int dueTime,int period){
			timer.Change(dueTime,period);
		}
		public void Change(long dueTime,long period){
			timer.Change(dueTime,period);
		}
		public void Change(TimeSpan dueTime,TimeSpan period){
			timer.Change(dueTime,period);
		}
		public void Change(uint dueTime,uint period){
			timer.Change(dueTime,period);
		}

		public void Dispose(){
			timer.Dispose();
		}

		#endregion

		#region Internals

		private void OnTimer(Object state){
			// An exception left unhandled on a timer thread would end the process, so catching it
			// here keeps later ticks running.
			try{
				callback(state);
			} catch(Exception e){
				ExceptionManager.UnexpectedException(e);
			}
		}

		#endregion

		#region Private

		private TimerCallback callback;
		private Timer timer;

		internal static char[] GP;

		#endregion
	}
}
