/*
 * Mirrors the progress of one or more AsyncOp operations onto a ProgressView. Operations come in
 * through Add or the Operation setter, and each is subscribed to for progress, completion and
 * pending changes; a completed operation removes itself. With one operation its progress is shown
 * directly; with several, UpdateProgress averages their percentages, joins their descriptions and
 * marks the view passive only when all are pending. The view's Cancel event cancels every tracked
 * operation, and ProfileNow prioritizes the first pending one.
 */
using System;
using System.Collections.Generic;
using System.Text;

using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Threading;
using GaltaVan.Util;

namespace GaltaVan.NetMemProfiler
{
	#region Non-generic utility class(es)
	internal sealed class ProgressUpdater
	{
		private readonly IList<AsyncOp> operations = new List<AsyncOp>();
		private readonly bool showText;
		private ProgressView progressView;

		internal ProgressUpdater(ProgressView progressView, bool showText)
		{
			Debug.NotNull(progressView, "progressView");
			
			this.progressView = progressView;
			this.showText = showText;

			progressView.Cancel += OnViewCancel;
			progressView.ProfileNow += OnViewProfileNow;

			// Starts with the view inactive, since no operation is tracked yet.
			UpdateSubview(null);
		}

		private void OnViewCancel(object sender, EventArgs e)
		{
			foreach (AsyncOp operation in operations)
			{
				operation.Cancel();
			}
		}

		private void OnViewProfileNow(object sender, EventArgs e)
		{
			foreach (AsyncOp operation in operations)
			{
				if (operation.IsPending)
				{
					operation.Prioritize();
					// Only the first pending operation in list order is prioritized.
					break;
				}
			}
		}

		public AsyncOp Operation
		{
			get
			{
				// Null both when empty and when several operations are tracked, so with two
				// operations, assigning either of them still clears the list and re-adds that one.
				if (operations.Count != 1)
					return null;
				return operations[0];
			}
			set
			{
				if (Operation != value)
				{
					// Clear unsubscribes without touching the view, so the null branch must
					// deactivate it explicitly; Add refreshes it through UpdateProgress.
					Clear();

					if (value != null)
					{
						Add(value);
					}
					else
					{
						UpdateSubview(null);
					}
				}
			}
		}

		private bool isPassive;
		public bool IsPassive
		{
			get { return isPassive; }
			set
			{
				if (isPassive != value)
				{
					isPassive = value;
					progressView.IsPassive = value;
				}
			}
		}

		public void Add(AsyncOp operation)
		{
			Debug.NotNull(operation, "operation");

			operations.Add(operation);
			operation.ProgressChanged += OnOperationProgressChanged;
			operation.Completed += OnOperationCompleted;
			operation.PendingChanged += OnPendingChanged;

			UpdateProgress();
		}

		public void Remove(AsyncOp operation)
		{
			// Removing an operation not in the list, including a null from the cast in
			// OnOperationCompleted, does nothing.
			if (operations.Remove(operation))
			{
				operation.ProgressChanged -= OnOperationProgressChanged;
				operation.Completed -= OnOperationCompleted;
				operation.PendingChanged -= OnPendingChanged;

				UpdateProgress();
			}
		}

		public void Clear()
		{
			foreach (AsyncOp operation in operations)
			{
				operation.ProgressChanged -= OnOperationProgressChanged;
				operation.Completed -= OnOperationCompleted;
				operation.PendingChanged -= OnPendingChanged;
			}

			operations.Clear();
		}
		
		private void UpdateSubview(ProfilerProgress prog)
		{
			if (prog != null)
			{
				// Indeterminate progress passes a null percentage instead of a number.
				progressView.SetPercentage(prog.ProgressType != ProgressType.Indeterminate ? prog.ProgressPercentage : new int?());
				if (showText)
					progressView.SetText(prog.WorkDescription);
				progressView.IsActive = true;
			}
			else
			{
				progressView.IsActive = false;
			}
		}

		private void UpdateProgress()
		{
			if (operations.Count > 0)
			{
				int totalProgress = 0;
				bool anyIndeterminates = false;
				bool allPending = true;
				StringBuilder workText = new StringBuilder();

				ProfilerProgress prog;
				foreach (AsyncOp operation in operations)
				{
					prog = operation.CurrentProgress;
					if (prog.ProgressType != ProgressType.Indeterminate)
					{
						totalProgress += prog.ProgressPercentage;
					}
					else
					{
						anyIndeterminates = true;
					}

					if (showText && prog.WorkDescription.Length > 0)
					{
						if (workText.Length > 0)
							workText.Append(Environment.NewLine);

						workText.Append(prog.WorkDescription);
					}

					if (!operation.IsPending)
						allPending = false;
				}

				// Percentages are averaged with integer division, e.g. 50 and 75 give 62; one
				// indeterminate operation makes the whole percentage null.
				progressView.SetPercentage(!anyIndeterminates ? totalProgress / operations.Count : new int?());

				if (showText)
					progressView.SetText(workText.ToString());

				progressView.SetPassive(allPending);
				progressView.IsActive = true;
			}
			else
			{
				progressView.IsActive = false;
			}
		}

		private void OnOperationCompleted(object sender, OperationCompletedEventArgs e)
		{
			Remove(sender as AsyncOp);
		}

		private void OnOperationProgressChanged(object sender, ProfilerProgressChangedEventArgs e)
		{
			// With one operation the event's own progress is shown directly, skipping the full
			// recalculation and the passive update; events from other senders are ignored in that
			// case.
			if (operations.Count == 1)
			{
				if (sender == operations[0])
					UpdateSubview(e.Progress);
			}
			else
				UpdateProgress();
		}

		private void OnPendingChanged(object sender, EventArgs e)
		{
			UpdateProgress();
		}

		#endregion
	}
}
