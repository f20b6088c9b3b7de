/*
 * Drives a seven-step click-through guide that captures the peak memory of one operation the user
 * performs in a launched, not attached, process. InitSettings starts sessions with full instance
 * tracking and peak tracking off. The runner then walks the user through resetting any old peak
 * snapshot, turning peak tracking on, performing the operation and collecting the peak snapshot.
 * GetStepState derives each step's state from its position relative to CurrentStep.
 * HandleStepAction moves CurrentStep forward with GotoStep and calls into the session and main
 * presenter. OnSessionAssigned sets the first step.
 */
using System;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler;
using GaltaVan.NetMemProfiler;
using GaltaVan.Diagnostics;
using GaltaVan.Presenters;

namespace GaltaVan.NetMemProfiler.Guides
{
    /// <summary>
    /// Guide for finding the peak memory of a single operation.
    /// </summary>
    internal class OpPeakUsageGuide : ProfilerGuide
    {
        /// <summary>
        /// allowAttach is false, which matches the attached-process rejection in CanCreateRunner.
        /// </summary>
        internal OpPeakUsageGuide()
            : base("Investigate operation peak memory usage", "Use this guide to investigate the peak memory usage of an operation, such as opening and closing a document, or requesting a set of ASP.NET pages.", Properties.Resources.GuidedProfiling24, typeof(Runner), false)
        {
        }

        public override bool CanCreateRunner(ActiveSession session, out string errorString)
        {
            // The attached check comes first, so an attached session reports that error even when
            // its tracking is also insufficient.
            ArgumentChecker.NotNull(session, "session");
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
            ArgumentChecker.NotNull(settings, "settings");

            settings.InstanceTracking = InstanceTracking.Full;
            // Peak tracking stays off here and is switched on in the live session only at step 3.
            settings.TrackPeakMemory = false;
        }

        internal class Runner : ProfilerGuideRunner
        {
            /// <summary>
            /// The steps are listed in display order. GetStepState compares their positions in
            /// AllSteps.
            /// </summary>
            private ProfilerGuideStep m_prepareOperation;
            private ProfilerGuideStep m_resetPeakSnapshot;
            private ProfilerGuideStep m_enablePeakTracking;
            private ProfilerGuideStep m_performOperation;
            private ProfilerGuideStep m_collectPeak;
            private ProfilerGuideStep m_investigateSnapshot;
            private ProfilerGuideStep m_restartStep;

            internal Runner(IProfilerGuide guide, IProfilerMainPresenter mainPresenter)
                : base(guide, mainPresenter)
            {

                m_prepareOperation = new ProfilerGuideStep("1. Prepare the operation",
                    "Prepare the operation for which peak memory usage is being investigated, without actually performing the operation.",
                    "Click when you have prepared the operation");

                m_resetPeakSnapshot = new ProfilerGuideStep("2. Reset peak snapshot (if any exists)",
                    "Resetting the peak snapshot will remove any previous information about other memory usage peaks.",
                    "Click here to reset peak snapshot",
                    WpfResources.DeletePeakImageSmall);

                m_enablePeakTracking = new ProfilerGuideStep("3. Enable peak memory tracking",
                    "After enabling the peak memory tracker, extensive memory usage data will be stored each time a memory usage peak is reached.",
                    "Click to enable peak memory tracking",
                    WpfResources.CheckPeaksnapshotImageSmall);

                m_performOperation = new ProfilerGuideStep("4. Perform the operation", "", "Click when you have performed the operation");

                m_collectPeak = new ProfilerGuideStep("5. Collect peak memory snapshot",
                    "The peak memory snapshot will contain data about the peak memory usage. Peak memory usage data is collected when the .NET runtime performs a garbage collection. The peak snapshot include information about live instances after the garbage collection, instances collected,and unreachable instances after the collection.",
                    "Click to collect the peak memory snapshot",
                    WpfResources.CollectSnapshotImageSmall);

                m_investigateSnapshot = new ProfilerGuideStep("6. Use the Overview page to investigate the peak snapshot",
                     FormattedText.FromHtml("The total peak memory usage is presented in the <b>Total instances (before GC)</b> columns, the <b>Live instances</b> and <b>Live bytes</b> columns present information about live instances on the managed heap, after the garbage collection has been collected."),
                     FormattedText.FromHtml("Click to view the snapshot Overview page"));

                m_restartStep = new ProfilerGuideStep("Restart", "Restart the guide from the first step.",
                    "Click to restart the guide");

                // This array order sets the step indices: prepare is 0, reset 1, enable 2, perform
                // 3, collect 4, investigate 5 and restart 6.
                InitSteps(new ProfilerGuideStep[] { m_prepareOperation, m_resetPeakSnapshot, m_enablePeakTracking, m_performOperation, m_collectPeak, m_investigateSnapshot, m_restartStep });
            }

            private ProfilerMainPresenter MainPresenter
            {
                get
                {
                    return (ProfilerMainPresenter)base.MainPresenter;
                }
            }

            /// <summary>
            /// The checks run in this order: the current step; then the collect-peak shortcut while
            /// "Perform the operation" is current; then Restart, which is always available. Any
            /// other step is Completed if it lies before the current step and NotAvailable
            /// otherwise. Example: with enable-tracking current (index 2), prepare (0) is Completed
            /// and perform (3) is NotAvailable.
            /// </summary>
            public override GuideStepState GetStepState(ProfilerGuideStep step)
            {
                ProfilerGuideStep curStep = CurrentStep;

                if (object.ReferenceEquals(step, curStep))
                    return GuideStepState.Current;
                else if (object.ReferenceEquals(step, m_collectPeak) && object.ReferenceEquals(curStep, m_performOperation))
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
                GuideStepState state = GetStepState(step);
                // Clicks on Completed or NotAvailable steps are ignored.
                if (state == GuideStepState.Current || state == GuideStepState.Available)
                {
                    if (object.ReferenceEquals(step, m_prepareOperation))
                    {
                        this.GotoStep(m_resetPeakSnapshot);
                    }
                    else if (object.ReferenceEquals(step, m_resetPeakSnapshot))
                    {
                        // The guide advances before the reset. With no session assigned, the reset
                        // is skipped but the step still advances.
                        this.GotoStep(m_enablePeakTracking);
                        if (Session != null)
                            Session.ResetPeakSnapshot();
                    }
                    else if (object.ReferenceEquals(step, m_enablePeakTracking))
                    {
                        this.GotoStep(m_performOperation);
                        // Turns on peak recording in the live session's settings. With no session,
                        // only the step changes.
                        if (Session != null)
                            Session.Settings.TrackPeakMemory = true;
                    }
                    else if (object.ReferenceEquals(step, m_performOperation))
                    {
                        this.GotoStep(m_collectPeak);
                    }
                    else if (object.ReferenceEquals(step, m_collectPeak))
                    {
                        // The peak snapshot is requested before the guide moves to the investigate
                        // step.
                        MainPresenter.CollectPeakSnapshot();
                        this.GotoStep(m_investigateSnapshot);
                    }
                    else if (object.ReferenceEquals(step, m_investigateSnapshot))
                    {
                        // The investigate step does not advance; each click activates the overview
                        // presenter again.
                        MainPresenter.TypesAndResourcesPresenter.Activate();
                    }
                    else if (object.ReferenceEquals(step, m_restartStep))
                    {
                        // Restart only changes the current step. Session settings such as
                        // TrackPeakMemory keep their values.
                        this.GotoStep(m_prepareOperation);
                    }
                }
            }

            protected override void OnSessionAssigned()
            {
                base.OnSessionAssigned();

                // Each newly assigned session starts the guide at the prepare step.
                this.GotoStep(m_prepareOperation);
            }
        }
    }
}
