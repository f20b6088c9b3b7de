/*
 * Tasks view that raises snapshot, stop, real-time, guide activation and step click events. The
 * presenter feeds it the available guides, a guide runner and per-step state updates, and turns
 * real-time on or off.
 */
using System;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public interface ITasksView : IProfilerView
    {
        event EventHandler CollectSnapshotClick;
        bool Visible { get; set; }

        event EventHandler StopProfilingClick;

        event EventHandler ShowRealTimeClick;

        bool EnableRealTime { get; set; }

        void SetAvailableGuides(Guides.IProfilerGuide[] guideItems);

        void SetGuideRunner(Guides.ProfilerGuideRunner guideRunner);

        void UpdateStepState(Guides.ProfilerGuideStep step, Guides.GuideStepState state);

        event EventHandler<GuideEventArgs> GuideActivated;

        event EventHandler<GuideEventArgs> GuideDeactivated;

        event EventHandler<GuideStepEventArgs> StepClick;
    }
}
