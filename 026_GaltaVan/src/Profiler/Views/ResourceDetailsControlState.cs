/*
 * Holds the state CaptureViewState saves and RestoreViewState reads back: the compared resource,
 * its details source and the call stack selector's settings. It is empty when no resource was
 * captured.
 */
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace Profiler.Views
{
    public partial class ResourceDetailsControl
    {
        private sealed class ControlViewState : g.IInstanceSelection
        {
            internal GaltaVan.Profiler.Memory.ResourceTracker.ComparedResourceInfo ProfilerData;
            internal g.DetailsSource detailsSource;
            internal string sortField;
            internal bool hideZeroSortStacks;
            internal int stackDepth;
            internal int selectedIndex;

            public override bool IsEmpty
            {
                get => ProfilerData == null;
            }
        }
    }
}
