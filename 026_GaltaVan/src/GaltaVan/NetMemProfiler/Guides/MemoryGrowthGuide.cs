/*
 * Registers a guided-profiling entry for continuous memory growth that has no working steps. Its
 * runner holds one placeholder step whose state is always NotAvailable. The guide may be used on
 * attached processes and on any session whose instance tracking is not None, and it asks new
 * sessions for full tracking.
 */
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Presenters;

namespace GaltaVan.NetMemProfiler.Guides
{
    /// <summary>
    /// Guide for investigating continuous memory growth in a running program.
    /// </summary>
    internal class MemoryGrowthGuide : ProfilerGuide
    {

        /// <summary>
        /// The final base argument, true, is allowAttach. The HTML description goes to the base
        /// constructor overload that takes FormattedText and an image.
        /// </summary>
        internal MemoryGrowthGuide()
            : base("Investigate continuous memory growth (not yet implemented)", FormattedText.FromHtml("Use this guide to investigate memory growth in a program where it is not possible to focus on a specific operation. If it is possible to focus on a specific operation, use the <b>Investigate memory leaks</b> guide instead."), Properties.Resources.GuidedProfiling24, typeof(Runner), true)
        {

        }

        /// <summary>
        /// Only tracking level None is rejected, so limited tracking passes even though
        /// InitSettings requests Full for new sessions.
        /// </summary>
        public override bool CanCreateRunner(ActiveSession session, out string errorString)
        {
            if (session.InstanceTracking == InstanceTracking.None)
            {
                errorString = "The continuous memory growth investigation guide requires at least limited instance tracking.";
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
        }

        internal class Runner : ProfilerGuideRunner
        {
            private ProfilerGuideStep m_notImplementedStep;

            internal Runner(IProfilerGuide guide, IProfilerMainPresenter mainPresenter)
                : base(guide, mainPresenter)
            {
                m_notImplementedStep = new ProfilerGuideStep("Not yet implemented)");
                this.InitSteps(new ProfilerGuideStep[] { m_notImplementedStep });
            }

            private ProfilerMainPresenter MainPresenter
            {
                get
                {
                    return (ProfilerMainPresenter)base.MainPresenter;
                }
            }

            /// <summary>
            /// Every step, the placeholder included, reports NotAvailable, so no step is ever
            /// Current or Available.
            /// </summary>
            public override GuideStepState GetStepState(ProfilerGuideStep step)
            {
                return GuideStepState.NotAvailable;
            }
        }
    }
}
