/*
 * Walks the user through measuring the memory peak of one repeatable operation within a launched,
 * fully tracked profiling session. The outer guide decides whether it can start and sets up the
 * session, and the nested state class drives a fixed sequence of steps. Each click on a step that
 * is current or active runs that step's action and then moves CurrentOperation forward.
 * GetOperationState derives each step's display state from where it sits in Operations relative to
 * the current step. Peak tracking is left off at session start and switched on only at step 3, so
 * peaks reached while the operation is being prepared are not recorded.
 */
using System;
using System.Drawing;

using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler
{
	internal sealed class InvestigateOperationPeakMemoryGuide : HelpAssistantGuide
	{
		internal InvestigateOperationPeakMemoryGuide()
			: base("Investigate operation peak memory usage",
				"Use this guide to investigate the peak memory usage of an operation, such as opening and closing a document, or requesting a set of ASP.NET pages.",
				Images16.PeakMemory,
				typeof(InvestigateOperationPeakMemoryGuideState),
				false)
		{
		}

		/// <summary>
		/// The attached check runs first, so an attached session without full tracking reports the
		/// attached message. On success error is set to an empty string rather than null.
		/// </summary>
		public override bool CanStart(ActiveSession session, out string error)
		{
			if (session.IsAttached)
			{
				error = "Cannot investigate peak memory usage in an attached process.";
				return false;
			}
			if (session.InstanceTracking != InstanceTracking.Full)
			{
				error = "The peak memory usage investigation guide requires full instance tracking.";
				return false;
			}
			error = "";
			return true;
		}

		public override void ConfigureSession(SessionSettings settings)
		{
			settings.InstanceTracking = InstanceTracking.Full;
			// Tracking starts off here; step 3 turns it on just before the operation is performed.
			settings.TrackPeakMemory = false;
		}

		internal sealed class InvestigateOperationPeakMemoryGuideState : HelpAssistantGuideState
		{
			private GuideOperation opPrepareOperation;
			private GuideOperation opEnableSnapshot;
			private GuideOperation opEnablePeakTracking;
			private GuideOperation opPerformOperation;
			private GuideOperation opCollectPeak;
			private GuideOperation opInvestigatePeak;
			private GuideOperation opRestart;

			internal InvestigateOperationPeakMemoryGuideState(GuideStateManager manager, HelpAssistantGuide guide)
				: base(manager, guide)
			{
				opPrepareOperation = new GuideOperation("1. Prepare the operation",
					"Prepare the operation for which peak memory usage is being investigated, without actually performing the operation.",
					"Click when you have prepared the operation");

				opEnableSnapshot = new GuideOperation("2. Reset peak snapshot (if any exists)",
					"Resetting the peak snapshot will remove any previous information about other memory usage peaks.",
					"Click here to reset peak snapshot",
					Images16.SnapshotClear);

				opEnablePeakTracking = new GuideOperation("3. Enable peak memory tracking",
					"After enabling the peak memory tracker, extensive memory usage data will be stored each time a memory usage peak is reached.",
					"Click to enable peak memory tracking", Images16.TrackPeakMemory);

				opPerformOperation = new GuideOperation("4. Perform the operation",
								"",
					"Click when you have performed the operation");

				opCollectPeak = new GuideOperation("5. Collect peak memory snapshot",
					"The peak memory snapshot will contain data about the peak memory usage. Peak memory usage data is collected when the .NET runtime performs a garbage collection. The peak snapshot include information about live instances after the garbage collection, instances collected," +
					"and unreachable instances after the collection.",
					"Click to collect the peak memory snapshot",
					Images16.PeakSnapshot);

				opInvestigatePeak = new GuideOperation("6. Use the Overview page to investigate the peak snapshot",
					GaltaVan.Presenters.FormattedText.FromDxHtml("The total peak memory usage is presented in the <b>Total instances (before GC)</b> columns, the <b>Live instances</b> and <b>Live bytes</b> columns present information about live instances on the managed heap, after the garbage collection has been collected."),
					GaltaVan.Presenters.FormattedText.FromDxHtml("Click to view the snapshot Overview page"),
					(Image)null);

				opRestart = new GuideOperation("Restart", "Restart the guide from the first step.",
					"Click to restart the guide");

				// The order of this array decides which steps count as completed or not yet active
				// in GetOperationState, so new steps must go in sequence order. Restart stays last
				// and gets its own case there.
				Operations = new GuideOperation[] { opPrepareOperation, opEnableSnapshot, opEnablePeakTracking, opPerformOperation, opCollectPeak, 
					opInvestigatePeak, opRestart };
			}

			/// <summary>
			/// HelpAgent is cast directly, so a help agent that is not a ProfilerController throws
			/// InvalidCastException on first use.
			/// </summary>
			private ProfilerController Controller
			{
				get
				{
					return (ProfilerController)(this.HelpAgent);
				}
			}

			public override OperationState GetOperationState(GuideOperation op)
			{
				GuideOperation opCurrent = CurrentOperation;

				if (op == opCurrent)
				{
					// Current operation
					return OperationState.Current;
				}
				else if (op == opCollectPeak && opCurrent == opPerformOperation)
				{
					// Allow collecting the peak snapshot while the operation is being performed
					return OperationState.Active;
				}
				else if (op == opRestart)
				{
					// The restart operation is always active
					return OperationState.Active;
				}
				else
				{
					// Example: with step 3 current (index 2), step 1 (index 0) gives 2 > 0 and is
					// Completed, while step 5 (index 4) is NotActive.
					int presentPos = Operations.IndexOf(opCurrent);
					int opPos = Operations.IndexOf(op);
					if (presentPos > opPos)
					{
						// An operation before the current completed
						return OperationState.Completed;
					}
					else
					{
						// An operation after the current opertion is not yet active
						return OperationState.NotActive;
					}
				}
			}

			public override void OnOperationClicked(GuideOperation op)
			{
				OperationState opState = GetOperationState(op);
				// Clicks on completed or not-yet-active steps are ignored, so the steps can only
				// be run forward in order.
				if (opState == OperationState.Current || opState == OperationState.Active)
				{
					GuideOperation opCurrent = CurrentOperation;
					if (op == opPrepareOperation)
					{
						this.CurrentOperation = opEnableSnapshot;
					}
					else if (op == opEnableSnapshot)
					{
						this.CurrentOperation = opEnablePeakTracking;
						this.ActiveSession.ResetPeakSnapshot();
					}
					else if (op == opEnablePeakTracking)
					{
						this.CurrentOperation = opPerformOperation;
						this.ActiveSession.Settings.TrackPeakMemory = true;
					}
					else if (op == opPerformOperation)
					{
						this.CurrentOperation = opCollectPeak;
					}
					else if (op == opCollectPeak)
					{
						// The snapshot is collected before the guide advances, so the
						// investigation step only becomes current after collection has been
						// requested.
						Controller.CollectMemorySnapshot();
						this.CurrentOperation = opInvestigatePeak;
					}
					else if (op == opInvestigatePeak)
					{
						// CurrentOperation is not changed, so this step stays current and can be
						// clicked again to reopen the Overview page.
						Controller.GuideWindow.NavigateOverviewPage();
					}
					else if (op == opRestart)
					{
						// Only moves back to step 1 and leaves TrackPeakMemory on. The peak
						// snapshot is cleared again only when step 2 is clicked.
						this.CurrentOperation = opPrepareOperation;
					}
				}
			}

			protected override void OnActivated()
			{
				base.OnActivated();
				// Each activation starts over at step 1, whatever step was reached before.
				this.CurrentOperation = opPrepareOperation;
			}
		}
	}
}
