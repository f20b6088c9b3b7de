/*
 * Keeps the selected compared resource and a companion resource list consistent with the current
 * comparison. SetSelectedResource validates and stores a new selection, and
 * OnComparedSnapshotsChanged re-resolves the selection and prunes the list, with both reporting
 * changes through one ComparisonChanged event. RemoveMissingResources is the shared pruning step,
 * and the remaining members forward call stack tracking, instance hiding and view state to the
 * main presenter's resources presenter.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory.ResourceTracker;
using j;

namespace ProfilerUi
{
    public partial class ResourceComparisonSelection : BasePresenter, IResourceSelection
    {
        public event EventHandler ComparisonChanged;

        private void OnComparisonChanged(EventArgs e)
        {
            RaiseEvent(ComparisonChanged, e);
        }

        /// <summary>
        /// A selected resource is looked up again by GUID in the current snapshot and mapped into
        /// the new comparison. The event is raised even when the result is the same object, and
        /// with no snapshot the selection is cleared. ComparisonChanged fires at most once for both
        /// changes.
        /// </summary>
        protected internal override void OnComparedSnapshotsChanged()
        {
            bool resourceChanged = false;
            bool resourcesChanged = RemoveMissingResources();
            if (m_selectedResource != null)
            {
                if (Snapshot != null)
                {
                    UnmanagedResource resource = Snapshot.GetResource(m_selectedResource.Resource.ResourceGuid);
                    m_selectedResource = Comparison.GetComparedResource(resource);
                }
                else
                {
                    m_selectedResource = null;
                }
                resourceChanged = true;
            }

            if (resourceChanged || resourcesChanged)
                RaiseEvent(ComparisonChanged, EventArgs.Empty);
        }

        /// <summary>
        /// Keeps, in order, only the resources the comparison still resolves. m_resources is
        /// replaced only when at least one was dropped, using the shared Empty list when none
        /// remain.
        /// </summary>
        private bool RemoveMissingResources()
        {
            bool removed = false;
            List<UnmanagedResource> remaining = new List<UnmanagedResource>(m_resources.Count);
            for (int i = 0; i < m_resources.Count; i++)
            {
                if (Comparison.GetComparedResource(m_resources[i]) != null)
                    remaining.Add(m_resources[i]);
                else
                    removed = true;
            }

            if (removed)
            {
                if (remaining.Count == 0)
                    m_resources = UnmanagedResourceList.Empty;
                else
                    m_resources = new UnmanagedResourceList(remaining);
            }

            return removed;
        }

        public ComparedResourceInfo SelectedResource
        {
            get { return m_selectedResource; }
            // The property passes a null list, which counts as a change when the current list is
            // not empty.
            set { SetSelectedResource(value, null); }
        }

        /// <summary>
        /// The lists count as changed when their counts differ or any position differs by !=, and a
        /// null list counts as empty. A resource that is not the comparison's own object throws
        /// ArgumentException before any state changes. A changed list is stored from
        /// resources.Copy() and then pruned.
        /// </summary>
        public void SetSelectedResource(ComparedResourceInfo resource, UnmanagedResourceList resources)
        {
            bool resourcesChanged = false;
            int count = resources != null ? resources.Count : 0;
            if (resources != m_resources)
            {
                if (count == m_resources.Count)
                {
                    for (int i = 0; i < m_resources.Count; i++)
                    {
                        if (resources[i] != m_resources[i])
                            resourcesChanged = true;
                    }
                }
                else
                {
                    resourcesChanged = true;
                }
            }

            if (resource != m_selectedResource || resourcesChanged)
            {
                if (resource != null)
                {
                    ComparedResourceInfo comparedResource = Comparison.GetComparedResource(resource.Resource);
                    if (comparedResource != resource)
                        throw new ArgumentException("The assigned SelectedResource is not part of the current comparison.");
                }

                m_selectedResource = resource;
                if (resourcesChanged)
                {
                    if (resources != null && resources.Count > 0)
                        m_resources = resources.Copy();
                    else
                        m_resources = UnmanagedResourceList.Empty;
                    RemoveMissingResources();
                }

                OnComparisonChanged(EventArgs.Empty);
            }
        }

        public UnmanagedResourceList Resources
        {
            get { return m_resources; }
        }

        public void TrackCallStack(CallStack callStack, int index)
        {
            m_mainPresenter.ResourcesPresenter.TrackCallStack(callStack, index);
        }

        public void HideInstancesById(ResourceInstanceId[] instanceIds)
        {
            m_mainPresenter.ResourcesPresenter.HideInstances(instanceIds);
        }

        public void HideInstancesMatching(Predicate<ResourceInstanceBase> match)
        {
            m_mainPresenter.ResourcesPresenter.HideInstances(match);
        }

        public override void SetViewState(ViewState state)
        {
            m_mainPresenter.ResourcesPresenter.SetViewState(state);
        }

        public override ViewState GetViewState()
        {
            return m_mainPresenter.ResourcesPresenter.GetViewState();
        }
    }
}
