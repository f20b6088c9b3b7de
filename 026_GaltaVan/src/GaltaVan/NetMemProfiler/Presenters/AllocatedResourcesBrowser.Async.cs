/*
 * Tracks what the allocated-resources browser has selected: one unmanaged resource, one primary
 * resource instance and a collection of instance ids. It raises SelectedResourceChanged when the
 * resource changes and SelectedResourcesChanged when the instance or the id collection changes.
 * New selections come in through SetSelectedResourceInstances or the SelectedResource setter,
 * which check the value against the current model or session before storing it. After a comparison
 * change, ComparisonChanged reloads the primary instance by id, prunes ids that no longer resolve,
 * and drops the resource if the session no longer returns that same object. SessionChanged clears
 * the resource and the instance outright.
 */
namespace GaltaVan.NetMemProfiler.Presenters
{
    public partial class AllocatedResourcesBrowser : ProfilerBrowser, IAllocatedResourcesBrowser,
        GaltaVan.NetMemProfiler.Presenters.IPreferenceController, System.IDisposable
    {
		public event System.EventHandler SelectedResourceChanged;

		public event System.EventHandler SelectedResourcesChanged;

		public override BrowserViewState GetViewState()
		{
			return m_browserView.InstancesView.GetViewState();
		}

		public override void SetViewState(BrowserViewState state)
		{
			m_browserView.InstancesView.SetViewState(state);
		}

		private void RaiseSelectedResourcesChanged(System.EventArgs e)
		{
			if (this.SelectedResourcesChanged != null)
				this.SelectedResourcesChanged(this, e);
		}

		private void RaiseSelectedResourceChanged(System.EventArgs e)
		{
			if (this.SelectedResourceChanged != null)
				this.SelectedResourceChanged(this, e);
		}

		protected internal override void ComparisonChanged()
		{
			bool resourceChanged = false;
			bool instanceChanged = false;
			// Pruning runs first and on its own, so removed ids count as a selection change even
			// when no primary instance is selected.
			bool selectionChanged = this.VerifySelectedResources();
			if (m_selectedInstance != null)
			{
				// An existing primary instance always counts as changed, even when the lookup
				// finds one for the same id, because the stored object is replaced by the one from
				// the current model.
				instanceChanged = true;
				GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceBase currentInstance = MainPresenter.GetResourceInstance(m_selectedInstance.InstanceId);
				if (currentInstance != null)
				{
					m_selectedInstance = currentInstance;
				}
				else
				{
					m_selectedInstance = null;
					// The resource survives only if the session still returns the very same object
					// for its GUID; a null session always drops it.
					if (m_allocatedResource != null && (m_session == null || m_session.GetResource(m_allocatedResource.ResourceGuid) != m_allocatedResource))
					{
						resourceChanged = true;
						m_allocatedResource = null;
					}
				}
			}
			else if (m_allocatedResource != null)
			{
				if (m_session == null || m_session.GetResource(m_allocatedResource.ResourceGuid) != m_allocatedResource)
				{
					resourceChanged = true;
					m_allocatedResource = null;
				}
			}

			if (resourceChanged)
				this.RaiseEvent(this.SelectedResourceChanged, System.EventArgs.Empty);

			if (instanceChanged || selectionChanged)
				this.RaiseEvent(this.SelectedResourcesChanged, System.EventArgs.Empty);
		}

		/// <summary>
		/// Keeps, in their original order, only the ids that MainPresenter still resolves, and
		/// returns true if any were dropped. The field is replaced only when something was removed,
		/// using the shared Empty instance when nothing is left. Example: ids [a, b, c] with b gone
		/// give a new collection [a, c] and true.
		/// </summary>
		private bool VerifySelectedResources()
		{
			bool removed = false;
			System.Collections.Generic.List<GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceId> remainingResources =
				new System.Collections.Generic.List<GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceId>(m_selectedResources.Count);
			for (int i = 0; i < m_selectedResources.Count; i++)
			{
				if (MainPresenter.GetResourceInstance(m_selectedResources[i]) != null)
					remainingResources.Add(m_selectedResources[i]);
				else
					removed = true;
			}

			if (removed)
			{
				if (remainingResources.Count == 0)
					m_selectedResources = ResourceInstanceIdCollection.Empty;
				else
					m_selectedResources = new ResourceInstanceIdCollection(remainingResources);
			}

			return removed;
		}

		protected internal override void SessionChanged()
		{
			// Events are raised only for the parts that were set before clearing, so a session
			// change with nothing selected raises nothing.
			bool wasResourceSelected = (m_allocatedResource != null);
			bool wasInstanceSelected = (m_selectedInstance != null);
			m_allocatedResource = null;
			m_selectedInstance = null;

			if (wasResourceSelected)
				this.RaiseEvent(this.SelectedResourceChanged, System.EventArgs.Empty);

			if (wasInstanceSelected)
				this.RaiseEvent(this.SelectedResourcesChanged, System.EventArgs.Empty);
		}
		
		/// <summary>
		/// Gets/sets the selected resource.
		/// </summary>
		public GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceBase SelectedResourceInstance
		{
			get 
			{ 
				return m_selectedInstance; 
			}
			set 
			{
				// Passing null as the collection clears any multi-selection: a non-empty current
				// collection differs in count from zero.
				SetSelectedResourceInstances(value, null);
			}
		}

		/// <summary>
		/// Updates the currently selected resource(s). 
		/// </summary>
		/// <param name="selectedInstance">The selected instance.
		/// May be <c>null</c> if the selection is unchanged or a collection of multiple resources is selected.</param>
		/// <param name="selectedResources">The collection of multiple selected resources.</param>
		public void SetSelectedResourceInstances(GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceBase selectedInstance,
			ResourceInstanceIdCollection selectedResources)
		{
			bool itemSelectionChanged = false;
			// Compares by count first, then element by element in order, so a different collection
			// object holding the same ids in the same order is not a change. A null argument
			// counts as empty.
			int newSelResCount = (selectedResources != null) ? selectedResources.Count : 0;
			if (selectedResources != m_selectedResources)
			{
				if (newSelResCount != m_selectedResources.Count)
				{
					itemSelectionChanged = true;
				}
				else
				{
					for (int i = 0; i < m_selectedResources.Count; i++)
					{
						if (selectedResources[i] != m_selectedResources[i])
						{
							itemSelectionChanged = true;
							break;
						}
					}
				}
			}

			bool updateResource = false;
			if (selectedInstance != m_selectedInstance || itemSelectionChanged)
			{
				if (selectedInstance != null)
				{
					// Re-resolves the instance by id so the stored object comes from the current
					// model. An unknown id throws before any field is changed, so the previous
					// selection stays intact.
					selectedInstance = MainPresenter.GetResourceInstance(selectedInstance.InstanceId);
					if (selectedInstance == null)
						throw new System.ArgumentException("The specified resource instance does not exists in the current model.", "value");

					// Selecting an instance also selects its owning resource. A null instance
					// leaves m_allocatedResource as it was.
					if (selectedInstance.Resource != this.m_allocatedResource)
					{
						this.m_allocatedResource = selectedInstance.Resource;
						updateResource = true;
					}

				}

				m_selectedInstance = selectedInstance;

				if (itemSelectionChanged)
				{
					if (selectedResources != null && selectedResources.Count > 0)
						m_selectedResources = selectedResources.AsShallowCopy();
					else
						m_selectedResources = ResourceInstanceIdCollection.Empty;

					// Ids the presenter cannot resolve are dropped here, so the stored collection
					// can be shorter than the one passed in.
					this.VerifySelectedResources();
				}

				if (updateResource)
					this.RaiseSelectedResourceChanged(System.EventArgs.Empty);	

				// Raised on every accepted change, even when only the primary instance changed. It
				// follows SelectedResourceChanged when the resource changed too.
				this.RaiseSelectedResourcesChanged(System.EventArgs.Empty);
			}
		}

        public GaltaVan.Metadata.Native.UnmanagedResource SelectedResource
        {
            get
            {
                return m_allocatedResource;
            }
            set
            {
                // A non-null value must be the exact object the session holds for its GUID.
                // Setting a resource clears the primary instance but leaves the id collection as
                // it is.
                if (value != m_allocatedResource)
                {
                    if ( (value != null) && (m_session.GetResource(value.ResourceGuid) != value) )
                        throw new System.ArgumentException("The specified resource does not exist in the current session.");

                    bool wasInstanceSelected = (m_selectedInstance != null);
                    m_allocatedResource = value;
                    m_selectedInstance = null;
                    this.RaiseSelectedResourceChanged(System.EventArgs.Empty);

                    if (wasInstanceSelected)
                        this.RaiseSelectedResourcesChanged(System.EventArgs.Empty);
                }
            }
        }


		/// <summary>
		/// Gets resource selection.
		/// </summary>
		public ResourceInstanceIdCollection SelectedResourceInstances
		{
			get { return m_selectedResources; }
		}
    }
}
