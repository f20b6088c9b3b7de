/*
 * Collects actions queued from any thread and runs them together on one dispatcher, at most one
 * batch per MinimumDelay unless InvokeActions forces a run sooner. hasPendingInvoke marks a batch
 * as scheduled by timer or BeginInvoke, and hasPendingDirectInvoke marks a BeginInvoke as already
 * posted, so a flush does not post a second one. Both flags are cleared only after the queue
 * drains.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace GaltaVan.Services
{
	public class ThrottledUpdater
	{
		/// <summary>
		/// A null dispatcher means the constructing thread's dispatcher, and the timer ticks on it
		/// too.
		/// </summary>
		public ThrottledUpdater(Dispatcher dispatcher = null)
		{
			this.dispatcher = dispatcher ?? Dispatcher.CurrentDispatcher;

			this.timer = new DispatcherTimer(DispatcherPriority.Normal, this.dispatcher);
			this.timer.Tick += Timer_Tick;
		}

		public TimeSpan MinimumDelay { get; set; } = TimeSpan.FromMilliseconds(200);

		/// <summary>
		/// Does nothing when nothing is scheduled or a direct run is already posted; otherwise it
		/// cancels the timer and posts the drain immediately.
		/// </summary>
		public void InvokeActions()
		{
			bool invokeNow = false;

			lock (this.syncRoot)
			{
				if (this.hasPendingInvoke && !this.hasPendingDirectInvoke)
				{
					this.hasPendingDirectInvoke = true;
					invokeNow = true;
				}
			}

			if (invokeNow)
			{
				this.timer.Stop();
				this.dispatcher.BeginInvoke(new Action(this.InvokeQueuedActions));
			}
		}

		public void QueueAction(Action action)
		{
			bool startInvoke = false;
			TimeSpan delayTime = TimeSpan.Zero;
			lock (this.syncRoot)
			{
				this.queuedActions.Enqueue(action);

				if (!this.hasPendingInvoke)
				{
					this.hasPendingInvoke = true;
					startInvoke = true;

					// Example: with a MinimumDelay of 200 ms and a last run 150 ms ago, the timer
					// waits 50 ms; after 250 ms the delay is negative and the drain is posted at
					// once. The very first call has no previous run, so it always runs directly.
					var elapsed = DateTime.UtcNow - this.timeLastInvoke;
					delayTime = this.MinimumDelay - elapsed;
					if (delayTime <= TimeSpan.Zero)
					{
						this.hasPendingDirectInvoke = true;
					}
				}
			}

			if (startInvoke)
			{
				if (delayTime <= TimeSpan.Zero)
				{
					this.dispatcher.BeginInvoke(new Action(this.InvokeQueuedActions));
				}
				else
				{
					this.timer.Interval = delayTime;
					this.timer.Start();
				}
			}
		}

		/// <summary>
		/// Actions are taken one at a time and run outside the lock, so an action may queue more
		/// work and it runs in the same drain.
		/// </summary>
		private void InvokeQueuedActions()
		{
			while (true)
			{
				Action action = null;

				lock (this.syncRoot)
				{
					if (this.queuedActions.Count > 0)
					{
						action = this.queuedActions.Dequeue();
					}
					else
					{
						this.timeLastInvoke = DateTime.UtcNow;
						this.hasPendingInvoke = false;
						this.hasPendingDirectInvoke = false;
						break;
					}
				}

				if (action != null)
				{
					action.Invoke();
				}
			}
		}

		/// <summary>
		/// Stopped first so each timer start yields a single tick.
		/// </summary>
		private void Timer_Tick(object sender, EventArgs e)
		{
			this.timer.Stop();
			this.InvokeQueuedActions();
		}

		private readonly Queue<Action> queuedActions = new Queue<Action>();
		private readonly object syncRoot = new object();
		private readonly Dispatcher dispatcher;
		private readonly DispatcherTimer timer;
		private DateTime timeLastInvoke;
		private bool hasPendingInvoke;
		private bool hasPendingDirectInvoke;
	}
}
