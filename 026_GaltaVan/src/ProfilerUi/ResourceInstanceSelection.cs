/*
 * Keeps the selected unmanaged resource, the selected resource instance and a list of instance ids
 * consistent with the current comparison and snapshot. SetSelectedInstance and the
 * SelectedResource setter validate new selections, OnComparedSnapshotsChanged re-resolves or drops
 * them, and SessionChanged clears them. Changes are reported through ResourceChanged and
 * InstanceChanged, and ResourceChanged comes first whenever both fire. View state is forwarded to
 * the main presenter's instances presenter.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory.ResourceTracker;
using j;

namespace ProfilerUi
{
    public partial class ResourceInstanceSelection : BasePresenter, IInstanceSelection
    {
        public event EventHandler ResourceChanged;

        public event EventHandler InstanceChanged;

        public override ViewState GetViewState()
        {
            return m_mainPresenter.InstancesPresenter.GetViewState();
        }

        public override void SetViewState(ViewState state)
        {
            m_mainPresenter.InstancesPresenter.SetViewState(state);
        }

        private void OnInstanceChanged(EventArgs e)
        {
            if (InstanceChanged != null)
                InstanceChanged(this, e);
        }

        private void OnResourceChanged(EventArgs e)
        {
            if (ResourceChanged != null)
                ResourceChanged(this, e);
        }

        /// <summary>
        /// Prunes the id list, then fetches the selected instance again by id. If it is gone, the
        /// instance is cleared, and so is the resource when there is no snapshot or the snapshot
        /// returns a different object for its GUID. InstanceChanged fires whenever an instance was
        /// selected, even if the same one came back, or when ids were pruned.
        /// </summary>
        protected internal override void OnComparedSnapshotsChanged()
        {
            bool resourceChanged = false;
            bool instanceChanged = false;
            bool instanceIdsChanged = RemoveMissingInstances();
            if (m_selectedInstance != null)
            {
                instanceChanged = true;
                ResourceInstanceBase instance = Comparison.GetResourceInstance(m_selectedInstance.InstanceId);
                if (instance != null)
                {
                    m_selectedInstance = instance;
                }
                else
                {
                    m_selectedInstance = null;
                    if (m_selectedResource != null && (Snapshot == null || Snapshot.GetResource(m_selectedResource.ResourceGuid) != m_selectedResource))
                    {
                        resourceChanged = true;
                        m_selectedResource = null;
                    }
                }
            }
            else if (m_selectedResource != null)
            {
                if (Snapshot == null || Snapshot.GetResource(m_selectedResource.ResourceGuid) != m_selectedResource)
                {
                    resourceChanged = true;
                    m_selectedResource = null;
                }
            }

            if (resourceChanged)
                RaiseEvent(ResourceChanged, EventArgs.Empty);
            if (instanceChanged || instanceIdsChanged)
                RaiseEvent(InstanceChanged, EventArgs.Empty);
        }

        /// <summary>
        /// Keeps, in order, the ids the comparison still resolves. m_instanceIds is replaced only
        /// when something was dropped, using the shared Empty list when nothing remains.
        /// </summary>
        private bool RemoveMissingInstances()
        {
            bool removed = false;
            List<ResourceInstanceId> remaining = new List<ResourceInstanceId>(m_instanceIds.Count);
            for (int i = 0; i < m_instanceIds.Count; i++)
            {
                if (Comparison.GetResourceInstance(m_instanceIds[i]) != null)
                    remaining.Add(m_instanceIds[i]);
                else
                    removed = true;
            }

            if (removed)
            {
                if (remaining.Count == 0)
                    m_instanceIds = ResourceInstanceIdList.Empty;
                else
                    m_instanceIds = new ResourceInstanceIdList(remaining);
            }

            return removed;
        }

        /// <summary>
        /// Clears both selections and raises an event only for a selection that was set. The
        /// instance id list is left as it is.
        /// </summary>
        protected internal override void SessionChanged()
        {
            bool hadResource = m_selectedResource != null;
            bool hadInstance = m_selectedInstance != null;
            m_selectedResource = null;
            m_selectedInstance = null;

            if (hadResource)
                RaiseEvent(ResourceChanged, EventArgs.Empty);
            if (hadInstance)
                RaiseEvent(InstanceChanged, EventArgs.Empty);
        }

        public ResourceInstanceBase SelectedInstance
        {
            get { return m_selectedInstance; }
            // The property passes a null list, which counts as a change when the current id list
            // is not empty.
            set { SetSelectedInstance(value, null); }
        }

        /// <summary>
        /// The lists are compared as for resources: a null list counts as empty, and a different
        /// count or any differing position marks a change. A non-null instance is replaced by the
        /// comparison's own instance with the same id, and ArgumentException is thrown if there is
        /// none. The selected resource then follows that instance's resource.
        /// </summary>
        public void SetSelectedInstance(ResourceInstanceBase instance, ResourceInstanceIdList instanceIds)
        {
            bool instanceIdsChanged = false;
            int count = instanceIds != null ? instanceIds.Count : 0;
            if (instanceIds != m_instanceIds)
            {
                if (count == m_instanceIds.Count)
                {
                    for (int i = 0; i < m_instanceIds.Count; i++)
                    {
                        if (instanceIds[i] != m_instanceIds[i])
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
                    instance = Comparison.GetResourceInstance(instance.InstanceId);
                    if (instance == null)
                        throw new ArgumentException("The specified resource instance does not exists in the current model.", "value");

                    if (instance.Resource != m_selectedResource)
                    {
                        m_selectedResource = instance.Resource;
                        resourceChanged = true;
                    }
                }

                // A null instance clears only the instance, and the selected resource is kept.
                m_selectedInstance = instance;
                if (instanceIdsChanged)
                {
                    if (instanceIds != null && instanceIds.Count > 0)
                        m_instanceIds = instanceIds.Copy();
                    else
                        m_instanceIds = ResourceInstanceIdList.Empty;
                    RemoveMissingInstances();
                }

                if (resourceChanged)
                    OnResourceChanged(EventArgs.Empty);
                OnInstanceChanged(EventArgs.Empty);
            }
        }

        public UnmanagedResource SelectedResource
        {
            get { return m_selectedResource; }
            // A non-null value must be the exact object the snapshot returns for its GUID,
            // otherwise ArgumentException is thrown before any state changes. Picking a different
            // resource clears the instance, and InstanceChanged follows ResourceChanged only if an
            // instance had been selected.
            set
            {
                if (value != m_selectedResource)
                {
                    if (value != null && Snapshot.GetResource(value.ResourceGuid) != value)
                        throw new ArgumentException("The specified resource does not exist in the current session.");

                    bool hadInstance = m_selectedInstance != null;
                    m_selectedResource = value;
                    m_selectedInstance = null;
                    OnResourceChanged(EventArgs.Empty);
                    if (hadInstance)
                        OnInstanceChanged(EventArgs.Empty);
                }
            }
        }

        public ResourceInstanceIdList InstanceIds
        {
            get { return m_instanceIds; }
        }
    }
}
