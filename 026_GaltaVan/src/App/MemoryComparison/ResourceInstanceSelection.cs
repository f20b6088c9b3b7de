/*
 * Tracks the selected unmanaged resource, the selected resource instance and a set of selected
 * instance ids, keeping all three valid against ComparisonModel and the loaded session. Selecting
 * an instance also selects its resource, and selecting a resource clears the instance.
 * ResourceChanged is raised before ResourceInstanceChanged whenever both fire. RefreshSelection
 * re-resolves the selection after the model changes, and SessionChanged drops the resource and the
 * instance. Reading and restoring selection state is forwarded to the
 * ResourceInstanceDetailsBrowser.
 */
using System;
using System.Collections.Generic;
using E;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory.ResourceTracker;

namespace App.MemoryComparison
{
    /// <summary>
    /// Keeps track of the selected resource, the selected resource instance and the set of selected instance ids.
    /// </summary>
    public partial class ResourceInstanceSelection : SelectionBase, IInstanceSelection, IPresenterSource, IDisposable
    {
        public event EventHandler ResourceChanged;

        public event EventHandler ResourceInstanceChanged;

        public override SelectionState GetSelectionState()
        {
            return MainPresenter.ResourceInstanceDetailsBrowser.GetSelectionState();
        }

        public override void SetSelectionState(SelectionState state)
        {
            MainPresenter.ResourceInstanceDetailsBrowser.SetSelectionState(state);
        }

        private void OnResourceInstanceChanged(EventArgs e)
        {
            if (ResourceInstanceChanged != null)
                ResourceInstanceChanged(this, e);
        }

        private void OnResourceChanged(EventArgs e)
        {
            if (ResourceChanged != null)
                ResourceChanged(this, e);
        }

        /// <summary>
        /// The selection is re-resolved after a model update; the instance is looked up by id and
        /// the resource by GUID, and each event is raised only for the part that may have changed.
        /// </summary>
        protected internal override void RefreshSelection()
        {
            bool resourceChanged = false;
            bool instanceChanged = false;
            bool instanceIdsChanged = RemoveMissingInstanceIds();

            if (m_selectedInstance != null)
            {
                // Flagged for any selected instance, even one that is found again, because the
                // stored object is replaced by the model's current one.
                instanceChanged = true;
                ResourceInstanceBase instance = ComparisonModel.GetResourceInstance(m_selectedInstance.InstanceId);
                if (instance != null)
                {
                    m_selectedInstance = instance;
                }
                else
                {
                    m_selectedInstance = null;
                    // An instance that is gone also drops the resource when there is no session,
                    // or when the session's resource for that GUID is a different object.
                    if (m_selectedResource != null && (this.LoadedSessionInfo == null || this.LoadedSessionInfo.GetResource(m_selectedResource.ResourceGuid) != m_selectedResource))
                    {
                        resourceChanged = true;
                        m_selectedResource = null;
                    }
                }
            }
            else if (m_selectedResource != null)
            {
                // With no instance selected, the resource alone is checked against the session by
                // identity in the same way.
                if (this.LoadedSessionInfo == null || this.LoadedSessionInfo.GetResource(m_selectedResource.ResourceGuid) != m_selectedResource)
                {
                    resourceChanged = true;
                    m_selectedResource = null;
                }
            }

            if (resourceChanged)
                this.RaiseEvent(ResourceChanged, EventArgs.Empty);

            if (instanceChanged || instanceIdsChanged)
                this.RaiseEvent(ResourceInstanceChanged, EventArgs.Empty);
        }

        /// <summary>
        /// Keeps only the ids the model can still resolve to an instance and returns whether any
        /// were dropped; an emptied set becomes ResourceInstanceIdSet.Empty, and an unchanged set
        /// is not replaced.
        /// </summary>
        private bool RemoveMissingInstanceIds()
        {
            bool removed = false;
            List<ResourceInstanceId> remaining = new List<ResourceInstanceId>(m_selectedInstanceIds.Count);

            for (int i = 0; i < m_selectedInstanceIds.Count; i++)
            {
                if (ComparisonModel.GetResourceInstance(m_selectedInstanceIds[i]) != null)
                    remaining.Add(m_selectedInstanceIds[i]);
                else
                    removed = true;
            }

            if (removed)
            {
                if (remaining.Count == 0)
                    m_selectedInstanceIds = ResourceInstanceIdSet.Empty;
                else
                    m_selectedInstanceIds = new ResourceInstanceIdSet(remaining);
            }

            return removed;
        }

        /// <summary>
        /// Clears the resource and the instance but leaves the instance id set as it is; each event
        /// is raised only if that part was set before.
        /// </summary>
        protected internal override void SessionChanged()
        {
            bool hadResource = m_selectedResource != null;
            bool hadInstance = m_selectedInstance != null;

            m_selectedResource = null;
            m_selectedInstance = null;

            if (hadResource)
                this.RaiseEvent(ResourceChanged, EventArgs.Empty);

            if (hadInstance)
                this.RaiseEvent(ResourceInstanceChanged, EventArgs.Empty);
        }

        public ResourceInstanceBase SelectedInstance
        {
            get { return m_selectedInstance; }
            set { ApplyInstanceSelection(value, null); }
        }

        /// <summary>
        /// Sets the instance and the id set together and raises events only if something actually
        /// changed. A null id set is treated as empty, and sets of equal length are compared item
        /// by item.
        /// </summary>
        public void ApplyInstanceSelection(ResourceInstanceBase instance, ResourceInstanceIdSet instanceIds)
        {
            bool instanceIdsChanged = false;
            int count = instanceIds != null ? instanceIds.Count : 0;

            if (instanceIds != m_selectedInstanceIds)
            {
                if (count == m_selectedInstanceIds.Count)
                {
                    for (int i = 0; i < m_selectedInstanceIds.Count; i++)
                    {
                        if (instanceIds[i] != m_selectedInstanceIds[i])
                            instanceIdsChanged = true;
                    }
                }
                else
                {
                    instanceIdsChanged = true;
                }
            }

            if (instance != m_selectedInstance || instanceIdsChanged)
            {
                bool resourceChanged = false;

                if (instance != null)
                {
                    // The caller's instance is replaced by the model's object for the same id, so
                    // the stored selection always refers to model objects. An id the model does
                    // not know throws before any field changes.
                    instance = ComparisonModel.GetResourceInstance(instance.InstanceId);
                    if (instance == null)
                        throw new ArgumentException("The specified resource instance does not exists in the current model.", "value");

                    // Selecting an instance also selects its owning resource. A null instance
                    // leaves the current resource in place.
                    if (instance.Resource != m_selectedResource)
                    {
                        m_selectedResource = instance.Resource;
                        resourceChanged = true;
                    }
                }

                m_selectedInstance = instance;

                // The stored set is the Clone of the argument, or Empty for null or an empty set,
                // and is then pruned to ids the model can resolve.
                if (instanceIdsChanged)
                {
                    if (instanceIds != null && instanceIds.Count > 0)
                        m_selectedInstanceIds = instanceIds.Clone();
                    else
                        m_selectedInstanceIds = ResourceInstanceIdSet.Empty;

                    RemoveMissingInstanceIds();
                }

                // ResourceChanged fires first so listeners see the new resource before they handle
                // the instance change.
                if (resourceChanged)
                    OnResourceChanged(EventArgs.Empty);

                OnResourceInstanceChanged(EventArgs.Empty);
            }
        }

        public UnmanagedResource SelectedResource
        {
            get { return m_selectedResource; }
            set
            {
                // Assigning the same resource does nothing. A new resource must be the exact
                // object the loaded session returns for its GUID, otherwise ArgumentException is
                // thrown.
                if (value != m_selectedResource)
                {
                    if (value != null && this.LoadedSessionInfo.GetResource(value.ResourceGuid) != value)
                        throw new ArgumentException("The specified resource does not exist in the current session.");

                    // A new resource clears the instance, since that instance belonged to the old
                    // resource. The id set is left unchanged, and ResourceInstanceChanged fires
                    // only if an instance was actually dropped.
                    bool hadInstance = m_selectedInstance != null;

                    m_selectedResource = value;
                    m_selectedInstance = null;

                    OnResourceChanged(EventArgs.Empty);
                    if (hadInstance)
                        OnResourceInstanceChanged(EventArgs.Empty);
                }
            }
        }

        public ResourceInstanceIdSet SelectedInstanceIds
        {
            get { return m_selectedInstanceIds; }
        }
    }
}
