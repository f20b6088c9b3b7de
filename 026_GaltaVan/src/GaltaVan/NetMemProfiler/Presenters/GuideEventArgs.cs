/*
 * Two event-argument classes: one carries a profiler guide, the other a single guide step, and
 * each holds its value in a readonly field set once by its constructor.
 */
using System;

using GaltaVan.NetMemProfiler.Guides;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public class GuideEventArgs : EventArgs
    {
        public readonly IProfilerGuide Guide;

        public GuideEventArgs(IProfilerGuide guide)
        {
            this.Guide = guide;
        }
    }

    public class GuideStepEventArgs : EventArgs
    {
        public readonly ProfilerGuideStep Step;

        public GuideStepEventArgs(ProfilerGuideStep step)
        {
            this.Step = step;
        }
    }
}
