/*
 * Keeps the currently selected compared resource and a list of selected resource instances, and
 * raises SelectedResourceChanged when either one changes. SetSelection accepts only a resource
 * object that belongs to the current comparison. RefreshComparison runs after the comparison
 * changes: it removes instances that are no longer in the model and looks up the selected resource
 * again. Selecting call stacks or instances and saving or restoring view state are passed on to
 * the owner's resource details presenter.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Metadata.Native;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory.ResourceTracker;

using g;

namespace Profiler.Views
{
    public class ComparedResourceSelection : PresenterBase, IComparedResourceSelection, IComparisonView, IDisposable
    {
        private ComparedResourceInfo m_selectedResource;
        private DetailsSource m_selectedResourceInstances = DetailsSource.Empty;

        public event EventHandler SelectedResourceChanged;

        private void OnSelectedResourceChanged(EventArgs eventArgs)
        {
            RaiseEvent(SelectedResourceChanged, eventArgs);
        }

        /// <summary>
        /// Prunes the instance list first, then looks the selected resource up again by its GUID in
        /// the shared state and maps it into the current comparison. It becomes null when there is
        /// no shared state. A selected resource always triggers the event, because the object may
        /// have been replaced even when the same resource is still selected.
        /// </summary>
        protected internal override void RefreshComparison()
        {
            bool refresh = false;
            bool resourcesChanged = EnsureSelectedResourceInstancesAreInCurrentModel();
            if (m_selectedResource != null)
            {
                if (SharedState != null)
                {
                    UnmanagedResource resource = SharedState.GetResource(m_selectedResource.Resource.ResourceGuid);
                    m_selectedResource = profileModel.GetComparedResource(resource);
                }
                else
                    m_selectedResource = null;

                refresh = true;
            }

            if (refresh || resourcesChanged)
            {
                RaiseEvent(SelectedResourceChanged, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Keeps only the instances the profile model still knows. A new list is built only if
        /// something was dropped, and Empty is used when nothing is left. Returns whether the list
        /// changed.
        /// </summary>
        private bool EnsureSelectedResourceInstancesAreInCurrentModel()
        {
            bool model2SelChanged = false;
            var finalResources = new List<UnmanagedResource>(m_selectedResourceInstances.Count);
            for (int resIndex = 0; resIndex < m_selectedResourceInstances.Count; resIndex++)
            {
                if (profileModel.GetComparedResource(m_selectedResourceInstances[resIndex]) != null)
                {
                    finalResources.Add(m_selectedResourceInstances[resIndex]);
                }
                else
                    model2SelChanged = true;
            }

            if (model2SelChanged)
            {
                if (finalResources.Count == 0)
                    m_selectedResourceInstances = DetailsSource.Empty;
                else
                    m_selectedResourceInstances = new DetailsSource(finalResources);
            }
            return model2SelChanged;
        }

        public ComparedResourceInfo SelectedResource
        {
            get { return m_selectedResource; }
            set { SetSelection(value, null); }
        }

        /// <summary>
        /// A null list counts as empty, so it is equal to an Empty current list. Lists of the same
        /// length are compared item by item. An assigned resource must be the same object the
        /// comparison returns for it, otherwise ArgumentException is thrown before any field is
        /// changed. A changed instance list is stored read-only and then pruned to the current
        /// model before the event is raised.
        /// </summary>
        public void SetSelection(ComparedResourceInfo selectedResource, DetailsSource selectedResourceInstances)
        {
            bool changed = false;
            int nNewResourceInstances = selectedResourceInstances != null ? selectedResourceInstances.Count : 0;
            if (selectedResourceInstances != m_selectedResourceInstances)
            {
                if (nNewResourceInstances != m_selectedResourceInstances.Count)
                {
                    changed = true;
                }
                else
                {
                    for (int i = 0; i < m_selectedResourceInstances.Count; i++)
                    {
                        if (selectedResourceInstances[i] != m_selectedResourceInstances[i])
                            changed = true;
                    }
                }
            }

            if (selectedResource != m_selectedResource || changed)
            {
                if (selectedResource != null)
                {
                    ComparedResourceInfo selectedResource2 = profileModel.GetComparedResource(selectedResource.Resource);
                    if (selectedResource2 != selectedResource)
                        throw new ArgumentException("The assigned SelectedResource is not part of the current comparison.");
                }

                m_selectedResource = selectedResource;

                if (changed)
                {
                    if (selectedResourceInstances != null && selectedResourceInstances.Count > 0)
                        m_selectedResourceInstances = selectedResourceInstances.AsReadOnly();
                    else
                        m_selectedResourceInstances = DetailsSource.Empty;

                    EnsureSelectedResourceInstancesAreInCurrentModel();
                }

                OnSelectedResourceChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Never null: when nothing is selected this returns DetailsSource.Empty.
        /// </summary>
        public DetailsSource Resources
        {
            get { return m_selectedResourceInstances; }
        }

        public void SelectCallStack(CallStack callStack, int depth)
        {
            Owner.ResourceDetails.SelectCallStack(callStack, depth);
        }

        public void SelectInstancesById(ResourceInstanceId[] instanceIds)
        {
            Owner.ResourceDetails.SelectInstancesById(instanceIds);
        }

        public void SelectInstancesByFilter(Predicate<ResourceInstanceBase> filter)
        {
            Owner.ResourceDetails.SelectInstancesByFilter(filter);
        }

        public override void ApplyViewState(IInstanceSelection state)
        {
            Owner.ResourceDetails.ApplyViewState(state);
        }

        public override IInstanceSelection CaptureViewState()
        {
            return Owner.ResourceDetails.CaptureViewState();
        }
    }
}
