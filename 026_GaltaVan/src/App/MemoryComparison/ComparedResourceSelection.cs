/*
 * Tracks the focused compared resource and the set of selected unmanaged resources in a memory
 * comparison, and keeps both in line with ComparisonModel. Outside changes go through
 * ApplySelection, and the SelectedResource setter uses it too. ApplySelection detects what
 * changed, checks the focused resource against the model, stores and prunes the set, then raises
 * SelectionChanged once. RefreshSelection re-resolves the same state after the model or session
 * changes. Call-stack and instance selection, and reading or restoring selection state, are
 * forwarded to the main presenter's ResourceInstancesBrowser.
 */
using System;
using System.Collections.Generic;
using E;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace App.MemoryComparison
{
    /// <summary>
    /// Keeps track of the selected compared resource and the set of selected resources.
    /// </summary>
    public partial class ComparedResourceSelection : SelectionBase, IResourceSelection, IPresenterSource, IDisposable
    {
        public event EventHandler SelectionChanged;

        private void OnSelectionChanged(EventArgs e)
        {
            this.RaiseEvent(SelectionChanged, e);
        }

        /// <summary>
        /// Brings the stored selection up to date with the current comparison and raises
        /// SelectionChanged at most once, whether the resource, the set or both were affected.
        /// </summary>
        protected internal override void RefreshSelection()
        {
            bool resourceChanged = false;
            // Pruning comes first so the resource set no longer holds resources that the model can
            // no longer compare.
            bool resourcesChanged = RemoveMissingResources();

            if (m_selectedResource != null)
            {
                if (this.LoadedSessionInfo != null)
                {
                    // The focused resource is looked up again by its GUID in the loaded session
                    // and mapped to the model's current compared object, so an outdated
                    // ComparedResourceInfo is not kept.
                    UnmanagedResource resource = this.LoadedSessionInfo.GetResource(m_selectedResource.Resource.ResourceGuid);
                    m_selectedResource = ComparisonModel.GetComparedResource(resource);
                }
                else
                {
                    m_selectedResource = null;
                }
                // Set whenever a resource was focused, even if the lookup returned the same
                // object, so listeners always re-read a refreshed focus.
                resourceChanged = true;
            }

            if (resourceChanged || resourcesChanged)
                this.RaiseEvent(SelectionChanged, EventArgs.Empty);
        }

        /// <summary>
        /// Keeps only the resources for which ComparisonModel.GetComparedResource returns non-null
        /// and reports whether any were dropped; for example [A, B, C] with B unknown becomes [A,
        /// C] and returns true.
        /// </summary>
        private bool RemoveMissingResources()
        {
            bool removed = false;
            List<UnmanagedResource> remaining = new List<UnmanagedResource>(m_selectedResources.Count);

            for (int i = 0; i < m_selectedResources.Count; i++)
            {
                if (ComparisonModel.GetComparedResource(m_selectedResources[i]) != null)
                    remaining.Add(m_selectedResources[i]);
                else
                    removed = true;
            }

            // The set is replaced only when something was removed, so an unchanged set keeps its
            // identity; an emptied set becomes UnmanagedResourceSet.Empty.
            if (removed)
            {
                if (remaining.Count == 0)
                    m_selectedResources = UnmanagedResourceSet.Empty;
                else
                    m_selectedResources = new UnmanagedResourceSet(remaining);
            }

            return removed;
        }

        public ComparedResourceInfo SelectedResource
        {
            get { return m_selectedResource; }
            // Passing null as the set means assigning this property also clears a non-empty
            // resource set.
            set { ApplySelection(value, null); }
        }

        public void ApplySelection(ComparedResourceInfo resource, UnmanagedResourceSet resources)
        {
            bool resourcesChanged = false;
            // A null set counts as zero resources, so null and an empty current set are treated as
            // equal and no change is flagged.
            int count = resources != null ? resources.Count : 0;

            if (resources != m_selectedResources)
            {
                // With equal counts the sets are compared item by item by reference; for example
                // [A, B] against [A, C] flags a change at index 1. When both counts are zero the
                // loop never reads the null argument.
                if (count == m_selectedResources.Count)
                {
                    for (int i = 0; i < m_selectedResources.Count; i++)
                    {
                        if (resources[i] != m_selectedResources[i])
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
                // The focused resource must be the very object the model returns for its
                // underlying resource; the check runs before any field is written, so a throw
                // leaves the selection untouched.
                if (resource != null)
                {
                    ComparedResourceInfo currentResource = ComparisonModel.GetComparedResource(resource.Resource);
                    if (currentResource != resource)
                        throw new ArgumentException("The assigned SelectedResource is not part of the current comparison.");
                }

                m_selectedResource = resource;

                if (resourcesChanged)
                {
                    // The set stored is the result of Clone on the argument rather than the
                    // argument itself; an empty or null argument is stored as
                    // UnmanagedResourceSet.Empty.
                    if (resources != null && resources.Count > 0)
                        m_selectedResources = resources.Clone();
                    else
                        m_selectedResources = UnmanagedResourceSet.Empty;

                    // The new set is pruned against the model before listeners are told, so
                    // SelectedResources never shows resources outside the comparison.
                    RemoveMissingResources();
                }

                OnSelectionChanged(EventArgs.Empty);
            }
        }

        public UnmanagedResourceSet SelectedResources
        {
            get { return m_selectedResources; }
        }

        /// <summary>
        /// Call-stack, instance and selection-state requests are passed on to the
        /// ResourceInstancesBrowser; this class keeps no state of its own for them.
        /// </summary>
        public void SelectCallStack(GaltaVan.Profiler.CallStack callStack, int frameIndex)
        {
            MainPresenter.ResourceInstancesBrowser.SelectCallStack(callStack, frameIndex);
        }

        public void SelectInstances(ResourceInstanceId[] instanceIds)
        {
            MainPresenter.ResourceInstancesBrowser.SelectInstances(instanceIds);
        }

        public void SelectInstancesWhere(Predicate<ResourceInstanceBase> predicate)
        {
            MainPresenter.ResourceInstancesBrowser.SelectInstancesWhere(predicate);
        }

        public override void SetSelectionState(SelectionState state)
        {
            MainPresenter.ResourceInstancesBrowser.SetSelectionState(state);
        }

        public override SelectionState GetSelectionState()
        {
            return MainPresenter.ResourceInstancesBrowser.GetSelectionState();
        }
    }
}
