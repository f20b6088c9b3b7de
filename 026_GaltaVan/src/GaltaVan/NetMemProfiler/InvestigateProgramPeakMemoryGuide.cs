/*
 * Guides the user through capturing the peak memory of a whole program run, ending with a peak
 * snapshot taken when profiling stops. The outer guide checks and configures the session, and the
 * nested state class sequences the steps. A step advances either when the user clicks it or when
 * OnProfilingStopped moves straight to the investigation step. After the session stops, only the
 * investigation step stays usable. OnActivated skips the enable step when peak tracking is already
 * on, which ConfigureSession arranges for new sessions.
 */
using System;
using System.Drawing;

using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler
{
	internal sealed class InvestigateProgramPeakMemoryGuide : HelpAssistantGuide
	{
		internal InvestigateProgramPeakMemoryGuide()
			: base("Investigate program peak memory usage",
				"Use this guide to investigate the peak memory usage of a program.",
				Images16.PeakMemory,
				typeof(InvestigateProgramPeakMemoryGuideState),
				false)
		{
		}

		/// <summary>
		/// Same checks as the operation guide: attached sessions are refused first, then anything
		/// short of full instance tracking.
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
			// Unlike the operation guide, tracking is on from launch, so peaks are recorded over
			// the entire run.
			settings.TrackPeakMemory = true;
		}

		internal sealed class InvestigateProgramPeakMemoryGuideState : HelpAssistantGuideState
		{
			GuideOperation opEnablePeakTracking;
			GuideOperation opRunProgram;
			GuideOperation opStopProfiling;
			GuideOperation opInvestigatePeak;
			GuideOperation opRestart;

			internal InvestigateProgramPeakMemoryGuideState(GuideStateManager manager, HelpAssistantGuide guide)
				: base(manager, guide)
			{
				opEnablePeakTracking = new GuideOperation("1. Make sure that peak memory usage tracking is enabled.",
					"",
					"Click to enable peak memory tracking", Images16.TrackPeakMemory);

				opRunProgram = new GuideOperation("2. Run the program",
					"Run the program as normal. Data about peak memory usage will be stored each time a new memory usage peak is detected during a garbage collection.",
					"");

				opStopProfiling = new GuideOperation("3. Stop profiling",
					"After finished running the program, stop the profiling session (or exit the profiled program). Peak memory usage previously stored will be collected as a peak snapshot. The peak snapshot include information about live instances after the garbage collection, instances collected," +
					"and unreachable instances after the collection.",
					"Click to stop profiling", Images16.StopProfiling);

				opInvestigatePeak = new GuideOperation("4. Use the Overview page to investigate the peak snapshot", 
					GaltaVan.Presenters.FormattedText.FromDxHtml("The total peak memory usage is presented in the <b>Total instances (before GC)</b> columns, the <b>Live instances</b> and <b>Live bytes</b> columns present information about live instances on the managed heap, after the garbage collection has been collected."),
					GaltaVan.Presenters.FormattedText.FromDxHtml("Click to view the snapshot Overview page"),
					(Image)null);

				opRestart = new GuideOperation("Restart", "Restart the guide from the first step.",
					"Click to restart the guide");

				Operations = new GuideOperation[] { opEnablePeakTracking, opRunProgram, opStopProfiling,
					opInvestigatePeak,
					opRestart};
			}

			private ProfilerController Controller
			{
				get
				{
					return ((ProfilerController)(this.HelpAgent));
				}
			}

			/// <summary>
			/// Overridden to return true unconditionally, whatever the session state.
			/// </summary>
			public override bool IsActive
			{
				get
				{
					return true;
				}
			}

			/// <summary>
			/// Stopping by any route, including the profiled program exiting, jumps the guide to
			/// the investigation step.
			/// </summary>
			protected override void OnProfilingStopped()
			{
				this.CurrentOperation = opInvestigatePeak;
			}

			public override OperationState GetOperationState(GuideOperation op)
			{
				// This check comes before the Current check, so once stopped even Restart and the
				// current step report NotActive, leaving step 4 as the only clickable step.
				if (this.ActiveSession.State == ActiveSessionState.Stopped &&
					op != opInvestigatePeak)
				{
					// Only the investigation remains after profiling has stopped
					return OperationState.NotActive;
				}

				GuideOperation opCurrent = CurrentOperation;

				if (op == opCurrent)
				{
					// Current operation
					return OperationState.Current;
				}
				else if (op == opStopProfiling && opCurrent == opRunProgram)
				{
					// Profiling can be stopped while the program is running
					return OperationState.Active;
				}
				else if (op == opRestart)
				{
					// The restart operation is always active
					return OperationState.Active;
				}
				else
				{
					// Example: with step 3 current (index 2), step 2 (index 1) is Completed and
					// step 4 (index 3) is NotActive.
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
				if (opState == OperationState.Current || opState == OperationState.Active)
				{
					GuideOperation opCurrent = CurrentOperation;
					if (op == opEnablePeakTracking)
					{
						this.CurrentOperation = opRunProgram;
						this.ActiveSession.Settings.TrackPeakMemory = true;
					}
					else if (op == opRunProgram)
					{
						this.CurrentOperation = opStopProfiling;
					}
					else if (op == opStopProfiling)
					{
						// The stop asks for the peak snapshot to be collected. The guide then sets
						// the investigation step itself, and OnProfilingStopped may set the same
						// step again.
						Controller.Stop(StopAction.CollectPeakSnapshot);
						this.CurrentOperation = opInvestigatePeak;
					}
					else if (op == opInvestigatePeak)
					{
						Controller.GuideWindow.NavigateOverviewPage();
					}
					else if (op == opRestart)
					{
						// Restart only takes effect while the session is still profiling, since
						// tracking can no longer be enabled for a stopped run.
						if (this.ActiveSession.State == ActiveSessionState.Profiling)
						{
							this.CurrentOperation = opEnablePeakTracking;
						}
					}
				}
			}

			protected override void OnActivated()
			{
				base.OnActivated();
				// With tracking already enabled, step 1 is skipped and it counts as completed
				// because it lies before the run step.
				if (this.ActiveSession.Settings.TrackPeakMemory)
				{
					this.CurrentOperation = opRunProgram;
				}
				else
				{
					this.CurrentOperation = opEnablePeakTracking;
				}
			}
		}
	}
}
