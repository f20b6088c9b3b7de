/*
 * Exposes the selected compared resource and the comparison snapshot, and forwards call-stack
 * additions, instance removals and view-state save and restore to the tracker held by trackerHost.
 * No tracking is done here; each of these members hands its arguments straight to
 * trackerHost.Tracker.
 */
using System;

using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace App.Views
{
    public partial class ResourceTrackerView : ComparisonPresenter, IResourceTrackerPresenter, IBrowserPresenter, IDisposable
    {
        public event EventHandler Changed2;

        private void OnChanged2(EventArgs e)
        {
            // Raising goes through the base RaiseEvent helper rather than invoking Changed2
            // directly.
            RaiseEvent(Changed2, e);
        }

        public ComparedResourceInfo Changed
        {
            get { return currentResource; }
            // Setting the value selects the resource through SelectResource with a null second
            // argument, so it does not store currentResource directly.
            set { SelectResource(value, null); }
        }

        public IComparisonSnapshot ComparisonSnapshot
        {
            get { return comparisonSnapshot; }
        }

        public void AddCallStack(CallStack callStack, int count)
        {
            trackerHost.Tracker.AddCallStack(callStack, count);
        }

        public void RemoveInstances(ResourceInstanceId[] instanceIds)
        {
            trackerHost.Tracker.RemoveInstances(instanceIds);
        }

        public void RemoveInstances(Predicate<ResourceInstanceBase> match)
        {
            trackerHost.Tracker.RemoveInstances(match);
        }

        public override void ApplyViewState(ParentPresenter viewState)
        {
            // View state is stored and restored by the tracker, so CreateViewState and
            // ApplyViewState must stay paired through the same trackerHost.
            trackerHost.Tracker.ApplyViewState(viewState);
        }

        public override ParentPresenter CreateViewState()
        {
            return trackerHost.Tracker.CreateViewState();
        }
    }
}
