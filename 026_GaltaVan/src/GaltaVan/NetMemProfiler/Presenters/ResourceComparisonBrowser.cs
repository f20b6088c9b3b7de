/*
 * Holds the selection of the resource comparison browser: one primary ComparedResourceInfo and a
 * collection of unmanaged resources. Both are kept consistent with the MainPresenter's current
 * comparison, and a single SelectedResourcesChanged event covers any change. SetSelectedResources
 * is the path that changes the selection. ComparisonChanged re-resolves the primary entry through
 * the session and prunes the collection after the comparison is rebuilt. The remaining members
 * forward call-stack selection, instance selection and view state to the resources view.
 */
namespace GaltaVan.NetMemProfiler.Presenters
{
    public partial class ResourceComparisonBrowser : ProfilerBrowser, IResourceComparisonBrowser,
        GaltaVan.NetMemProfiler.Presenters.IPreferenceController, System.IDisposable
    {
        /// <summary>
        /// Gets the currently selected resource in the comparison.
        /// </summary>
        /// <value>
        /// The selected resource if any; otherwise <see langword="null"/> if no resource is selected.
        /// </value>
        public GaltaVan.Profiler.Memory.ResourceTracker.ComparedResourceInfo SelectedResource
        {
            get { return m_selectedResource; }
            // Passing null as the collection clears a non-empty multi-selection, because the
            // counts then differ.
            set { this.SetSelectedResources(value, null); }
        }

        /// <summary>
        /// Raised when the current selected resource changes.
        /// </summary>
        public event System.EventHandler SelectedResourcesChanged;

        private void RaiseSelectedResourcesChanged(System.EventArgs e)
        {
            this.RaiseEvent(this.SelectedResourcesChanged, e);
        }

        protected internal override void ComparisonChanged()
        {
            bool resourceChanged = false;
            // Pruning runs first so that dropped resources alone still raise the event.
            bool selectionChanged = UpdateSelectedResources();
            if (m_selectedResource != null)
            {
                if (m_session != null)
                {
                    // The entry is rebuilt by looking up the resource by GUID in the session and
                    // then its compared entry, and whatever GetComparedResource returns is stored.
                    // resourceChanged is set whenever something was selected, even if the same
                    // object comes back.
                    GaltaVan.Metadata.Native.UnmanagedResource resource = m_session.GetResource(m_selectedResource.Resource.ResourceGuid);
                    m_selectedResource = MainPresenter.GetComparedResource(resource);
                }
                else
                {
                    m_selectedResource = null;
                }
                resourceChanged = true;
            }

            if (resourceChanged || selectionChanged)
                this.RaiseEvent(this.SelectedResourcesChanged, System.EventArgs.Empty);
        }

        /// <summary>
        /// Keeps, in order, only the resources that still have a compared entry, and returns true
        /// if any were dropped. The field is replaced only on removal, with the shared Empty
        /// instance when nothing remains. Example: [r1, r2] with r2 gone becomes [r1] and returns
        /// true.
        /// </summary>
        private bool UpdateSelectedResources()
        {
            bool removed = false;
            System.Collections.Generic.List<GaltaVan.Metadata.Native.UnmanagedResource> remainingResources =
                new System.Collections.Generic.List<GaltaVan.Metadata.Native.UnmanagedResource>(m_selectedResources.Count);
            for (int i = 0; i < m_selectedResources.Count; i++)
            {
                if (MainPresenter.GetComparedResource(m_selectedResources[i]) != null)
                    remainingResources.Add(m_selectedResources[i]);
                else
                    removed = true;
            }

            if (removed)
            {
                if (remainingResources.Count == 0)
                    m_selectedResources = UnmanagedResourceCollection.Empty;
                else
                    m_selectedResources = new UnmanagedResourceCollection(remainingResources);
            }

            return removed;
        }

		/// <summary>
		/// Selects the currently selected resources.
		/// </summary>
		/// <param name="resource">The primarily selected resource.</param>
		/// <param name="selectedResources">The resources selected.</param>
        public void SetSelectedResources(GaltaVan.Profiler.Memory.ResourceTracker.ComparedResourceInfo resource,
            UnmanagedResourceCollection selectedResources)
        {
            bool selectedChanged = false;
            // Compares by count, then position by position, so an equal sequence in a new
            // collection object is not a change. A null argument counts as empty.
            int newSelResCount = (selectedResources != null) ? selectedResources.Count : 0;
            if (selectedResources != m_selectedResources)
            {
                if (newSelResCount != m_selectedResources.Count)
                {
                    selectedChanged = true;
                }
                else
                {
                    for (int i = 0; i < m_selectedResources.Count; i++)
                    {
                        if (selectedResources[i] != m_selectedResources[i])
                        {
                            selectedChanged = true;
                            break;
                        }
                    }
                }
            }

            if (resource != m_selectedResource || selectedChanged)
            {
                if (resource != null)
                {
                    // Check that resource given is part of the comparison
                    GaltaVan.Profiler.Memory.ResourceTracker.ComparedResourceInfo thisResource = this.MainPresenter.GetComparedResource(resource.Resource);
                    // This is a reference check: the argument must be the exact object the current
                    // comparison returns for its resource, so an entry from an earlier comparison
                    // is rejected. The rejection happens before anything is stored.
                    if (thisResource != resource)
                        throw new System.ArgumentException("The assigned SelectedResource is not part of the current comparison.");
                }

                m_selectedResource = resource;

                if (selectedChanged)
                {
                    if (selectedResources != null && selectedResources.Count > 0)
                        m_selectedResources = selectedResources.AsShallowCopy();
                    else
                        m_selectedResources = UnmanagedResourceCollection.Empty;
                    
                    // Drops resources the comparison no longer contains, so the stored collection
                    // may be shorter than the argument.
                    UpdateSelectedResources();
                }

                // Raised once for any accepted change, whether to the primary resource, the
                // collection or both.
                this.RaiseSelectedResourcesChanged(System.EventArgs.Empty);
            }
        }

		/// <summary>
		/// Gets resource selection.
		/// </summary>
        public UnmanagedResourceCollection SelectedResources
        {
            get { return m_selectedResources; }
        }

        public void SelectCallStack(GaltaVan.Profiler.CallStack callStack, int frameIndex)
        {
            m_browserView.ResourcesView.SelectCallStack(callStack, frameIndex);
        }

        /// <summary>
        /// Both overloads only forward to the resources view, one with explicit ids and one with a
        /// predicate. Neither changes SelectedResources here.
        /// </summary>
        public void SelectResourceInstances(GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceId[] instanceIds)
        {
            m_browserView.ResourcesView.SelectInstances(instanceIds);
        }

        public void SelectResourceInstances(System.Predicate<GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceBase> match)
        {
            m_browserView.ResourcesView.SelectInstances(match);
        }

        public override void SetViewState(BrowserViewState state)
        {
            m_browserView.ResourcesView.SetViewState(state);
        }

        public override BrowserViewState GetViewState()
        {
            return m_browserView.ResourcesView.GetViewState();
        }
    }
}
