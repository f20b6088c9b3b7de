/*
 * Runs a five-step guide that finds the peak memory of a whole program run in a launched process
 * with full instance tracking. Sessions start with peak tracking on, so OnSessionAssigned normally
 * skips straight to running the program. When OnSessionStopped runs, the runner jumps to the
 * investigate step. ShowAfterStop keeps the guide in view so the user can open the snapshot
 * overview. Once the session has stopped, GetStepState leaves only that step usable.
 */
using System;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler;
using GaltaVan.NetMemProfiler;
using GaltaVan.Diagnostics;
using GaltaVan.Presenters;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Guides
{
    /// <summary>
    /// Guide for process peak memory usage..
    /// </summary>
    internal class ProcessPeakUsageGuide : ProfilerGuide
    {
        /// <summary>
        /// allowAttach is false, and CanCreateRunner also rejects attached sessions.
        /// </summary>
        internal ProcessPeakUsageGuide()
            : base("Investigate program peak memory usage", "Use this guide to investigate the peak memory usage of a program.", Properties.Resources.GuidedProfiling24, typeof(Runner), false)
        {

        }

        public override bool CanCreateRunner(ActiveSession session, out string errorString)
        {
            ArgumentChecker.NotNull(session, "session");
            // The checks and messages match the operation guide: attached sessions fail first,
            // then any tracking level other than Full.
            if (session.IsAttached)
            {
                errorString = "Cannot investigate peak memory usage in an attached process.";
                return false;
            }
            else if (session.InstanceTracking != InstanceTracking.Full)
            {
                errorString = "The peak memory usage investigation guide requires full instance tracking.";
                return false;
            }
            else
            {
                errorString = "";
                return true;
            }
        }

        public override void InitSettings(SessionSettings settings)
        {
            settings.InstanceTracking = InstanceTracking.Full;
            // Peak tracking is on from the start so peaks are tracked for the entire run.
            settings.TrackPeakMemory = true;
        }

        internal class Runner : ProfilerGuideRunner
        {
            private ProfilerGuideStep m_enablePeakTracking;
            private ProfilerGuideStep m_performOperation;
            private ProfilerGuideStep m_stopProfiling;
            private ProfilerGuideStep m_investigateSnapshot;
            private ProfilerGuideStep m_restartStep;

            internal Runner(IProfilerGuide guide, IProfilerMainPresenter mainPresenter)
                : base(guide, mainPresenter)
            {

                m_enablePeakTracking = new ProfilerGuideStep("1. Make sure that peak memory usage tracking is enabled.", "",
                    "Click to enable peak memory tracking",
                    WpfResources.CheckPeaksnapshotImageSmall);

                m_performOperation = new ProfilerGuideStep("2. Run the program",
                    "Run the program as normal. Data about peak memory usage will be stored each time a new memory usage peak is detected during a garbage collection.",
                    "");

                m_stopProfiling = new ProfilerGuideStep("3. Stop profiling",
                    "After finished running the program, stop the profiling session (or exit the profiled program). Peak memory usage previously stored will be collected as a peak snapshot. The peak snapshot include information about live instances after the garbage collection, instances collected,and unreachable instances after the collection.",
                    "Click to stop profiling",
                    WpfResources.StopProfilingImageSmall);

                m_investigateSnapshot = new ProfilerGuideStep("4. Use the Overview page to investigate the peak snapshot",
                     FormattedText.FromHtml("The total peak memory usage is presented in the <b>Total instances (before GC)</b> columns, the <b>Live instances</b> and <b>Live bytes</b> columns present information about live instances on the managed heap, after the garbage collection has been collected."),
                     FormattedText.FromHtml("Click to view the snapshot Overview page"));

                m_restartStep = new ProfilerGuideStep("Restart", "Restart the guide from the first step.",
                    "Click to restart the guide");

                // Index order: enable 0, run 1, stop 2, investigate 3, restart 4.
                InitSteps(new ProfilerGuideStep[] { m_enablePeakTracking, m_performOperation, m_stopProfiling, m_investigateSnapshot, m_restartStep });
            }

            private ProfilerMainPresenter MainPresenter
            {
                get
                {
                    return (ProfilerMainPresenter)base.MainPresenter;
                }
            }

            /// <summary>
            /// Keeps the guide shown after the session stops, so the investigate step stays
            /// reachable.
            /// </summary>
            public override bool ShowAfterStop
            {
                get
                {
                    return true;
                }
            }

            protected override void OnSessionStopped()
            {
                // Whenever the session stops, from any step, the guide lands on the investigate
                // step.
                this.GotoStep(m_investigateSnapshot);
            }

            public override GuideStepState GetStepState(ProfilerGuideStep step)
            {
                // Once the session has stopped, every step except investigate, Restart included,
                // is NotAvailable.
                if (this.Session.State == ActiveSessionState.Stopped && !object.ReferenceEquals(step, m_investigateSnapshot))
                    return GuideStepState.NotAvailable;

                ProfilerGuideStep curStep = CurrentStep;

                // Otherwise the rules match the operation guide: current step, the stop shortcut
                // while running the program, always-available Restart, then index comparison.
                // Example: with "Stop profiling" (2) current, enable (0) and run (1) are Completed
                // and investigate (3) is NotAvailable.
                if (object.ReferenceEquals(step, curStep))
                    return GuideStepState.Current;
                else if (object.ReferenceEquals(step, m_stopProfiling) && object.ReferenceEquals(curStep, m_performOperation))
                    return GuideStepState.Available;
                else if (object.ReferenceEquals(step, m_restartStep))
                    return GuideStepState.Available;

                int curI = this.AllSteps.IndexOf(curStep);
                int stepI = this.AllSteps.IndexOf(step);

                if (curI > stepI)
                    return GuideStepState.Completed;

                return GuideStepState.NotAvailable;
            }

            public override void HandleStepAction(ProfilerGuideStep step)
            {
                // Clicks are ignored while the main presenter reports an active task.
                if (MainPresenter.HasActiveTask)
                    return;

                GuideStepState state = GetStepState(step);
                if (state == GuideStepState.Current || state == GuideStepState.Available)
                {
                    if (object.ReferenceEquals(step, m_enablePeakTracking))
                    {
                        this.GotoStep(m_performOperation);
                        // Enables peak tracking in the live session in case it was off when the
                        // session was assigned.
                        this.Session.Settings.TrackPeakMemory = true;
                    }
                    else if (object.ReferenceEquals(step, m_performOperation))
                    {
                        this.GotoStep(m_stopProfiling);
                    }
                    else if (object.ReferenceEquals(step, m_stopProfiling))
                    {
                        // The stop is started without awaiting it, and the guide moves to
                        // investigate at once. OnSessionStopped later sends it to the same step.
                        MainPresenter.StopProfilerAsync(ProfilerStop.StopProfiling).Forget();
                        this.GotoStep(m_investigateSnapshot);
                    }
                    else if (object.ReferenceEquals(step, m_investigateSnapshot))
                    {
                        // Does not advance; each click re-activates the overview presenter.
                        MainPresenter.TypesAndResourcesPresenter.Activate();
                    }
                    else if (object.ReferenceEquals(step, m_restartStep) &&
                        this.Session.State == ActiveSessionState.Running)
                    {
                        this.GotoStep(m_enablePeakTracking);
                    }
                }
            }

            protected override void OnSessionAssigned()
            {
                base.OnSessionAssigned();

                // Skips the enable step when the session already tracks peaks, as it does after
                // InitSettings.
                if (Session.Settings.TrackPeakMemory)
                    this.GotoStep(m_performOperation);
                else
                {
                    this.GotoStep(m_enablePeakTracking);
                }
            }
        }

    }
}
