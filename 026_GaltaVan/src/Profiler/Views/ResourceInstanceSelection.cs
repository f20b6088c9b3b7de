/*
 * Keeps the selected unmanaged resource, the selected instance of it, and a list of instance ids,
 * and raises ResourceChanged and InstanceChanged when they change. Selecting an instance also
 * selects its resource; selecting a resource clears the instance. RefreshComparison and
 * SessionChanged keep this state in line with the current model and session, and view state is
 * passed on to the host's instance details.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Metadata.Native;
using GaltaVan.Profiler.Memory.ResourceTracker;

using g;

namespace Profiler.Views
{
    public class ResourceInstanceSelection : PresenterBase, IResourceInstanceSelection, IComparisonView, IDisposable
    {
        private UnmanagedResource m_selectedResource;
        private ResourceInstanceBase m_selectedInstance;
        private InstanceListSource m_instanceIds = InstanceListSource.Empty;

        public event EventHandler ResourceChanged;

        public event EventHandler InstanceChanged;

        public override IInstanceSelection CaptureViewState()
        {
            return Host.InstanceDetails.CaptureViewState();
        }

        public override void ApplyViewState(IInstanceSelection state)
        {
            Host.InstanceDetails.ApplyViewState(state);
        }

        private void OnInstanceChanged(EventArgs eventArgs)
        {
            if (InstanceChanged != null)
            {
                InstanceChanged(this, eventArgs);
            }
        }

        private void OnResourceChanged(EventArgs eventArgs)
        {
            if (ResourceChanged != null)
            {
                ResourceChanged(this, eventArgs);
            }
        }

        /// <summary>
        /// Prunes the id list, then looks the selected instance up again by id. InstanceChanged is
        /// raised whenever an instance was selected, because the object may have been replaced. If
        /// the instance is gone, the resource is cleared too when the shared state no longer
        /// returns that exact resource object. ResourceChanged is raised before InstanceChanged.
        /// </summary>
        protected internal override void RefreshComparison()
        {
            bool resourceWasChanged = false;
            bool instanceWasChanged = false;
            bool instancesChanged = EnsureInstanceIdsAreInCurrentModel();

            if (m_selectedInstance != null)
            {
                instanceWasChanged = true;
                ResourceInstanceBase instance = profileModel.GetResourceInstance(m_selectedInstance.InstanceId);
                if (instance != null)
                {
                    m_selectedInstance = instance;
                }
                else
                {
                    m_selectedInstance = null;
                    if (m_selectedResource != null && (SharedState == null || SharedState.GetResource(m_selectedResource.ResourceGuid) != m_selectedResource))
                    {
                        resourceWasChanged = true;
                        m_selectedResource = null;
                    }
                }
            }
            else if (m_selectedResource != null)
            {
                if (SharedState == null || SharedState.GetResource(m_selectedResource.ResourceGuid) != m_selectedResource)
                {
                    resourceWasChanged = true;
                    m_selectedResource = null;
                }
            }

            if (resourceWasChanged)
            {
                RaiseEvent(ResourceChanged, EventArgs.Empty);
            }

            if (instanceWasChanged || instancesChanged)
            {
                RaiseEvent(InstanceChanged, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Keeps only the ids the model still resolves to an instance, replacing the list only when
        /// something was dropped. It uses Empty when none remain and returns whether the list
        /// changed.
        /// </summary>
        private bool EnsureInstanceIdsAreInCurrentModel()
        {
            bool model2SelChanged = false;
            var finalInstanceIds = new List<ResourceInstanceId>(m_instanceIds.Count);
            for (int index = 0; index < m_instanceIds.Count; index++)
            {
                if (profileModel.GetResourceInstance(m_instanceIds[index]) != null)
                {
                    finalInstanceIds.Add(m_instanceIds[index]);
                }
                else
                    model2SelChanged = true;
            }

            if (model2SelChanged)
            {
                if (finalInstanceIds.Count == 0)
                    m_instanceIds = InstanceListSource.Empty;
                else
                    m_instanceIds = new InstanceListSource(finalInstanceIds);
            }
            return model2SelChanged;
        }

        /// <summary>
        /// Clears both selections and raises events only for the ones that were set before; the id
        /// list is kept.
        /// </summary>
        protected internal override void SessionChanged()
        {
            bool hadResource = m_selectedResource != null;
            bool hadInstance = m_selectedInstance != null;

            m_selectedResource = null;
            m_selectedInstance = null;

            if (hadResource)
            {
                RaiseEvent(ResourceChanged, EventArgs.Empty);
            }

            if (hadInstance)
            {
                RaiseEvent(InstanceChanged, EventArgs.Empty);
            }
        }

        public ResourceInstanceBase SelectedInstance
        {
            get { return m_selectedInstance; }
            set { SetSelectedInstance(value, null); }
        }

        /// <summary>
        /// Compares the id lists the same way as ComparedResourceSelection.SetSelection. The
        /// instance is looked up again by id, so the stored object is the model's own, and an
        /// unknown id throws before any field changes. A new instance whose resource differs also
        /// changes the resource. A null instance leaves the resource unchanged. ResourceChanged is
        /// raised before InstanceChanged.
        /// </summary>
        public void SetSelectedInstance(ResourceInstanceBase selectedInstance, InstanceListSource instanceIds)
        {
            bool changed = false;
            int nNewInstanceIds = instanceIds != null ? instanceIds.Count : 0;
            if (instanceIds != m_instanceIds)
            {
                if (nNewInstanceIds != m_instanceIds.Count)
                {
                    changed = true;
                }
                else
                {
                    for (int i = 0; i < m_instanceIds.Count; i++)
                    {
                        if (instanceIds[i] != m_instanceIds[i])
                            changed = true;
                    }
                }
            }

            if (selectedInstance != m_selectedInstance || changed)
            {
                bool resourceChanged = false;
                if (selectedInstance != null)
                {
                    selectedInstance = profileModel.GetResourceInstance(selectedInstance.InstanceId);
                    if (selectedInstance == null)
                        throw new ArgumentException("The specified resource instance does not exists in the current model.", "value");

                    if (selectedInstance.Resource != m_selectedResource)
                    {
                        m_selectedResource = selectedInstance.Resource;
                        resourceChanged = true;
                    }
                }

                m_selectedInstance = selectedInstance;

                if (changed)
                {
                    if (instanceIds != null && instanceIds.Count > 0)
                        m_instanceIds = instanceIds.AsReadOnly();
                    else
                        m_instanceIds = InstanceListSource.Empty;

                    EnsureInstanceIdsAreInCurrentModel();
                }

                if (resourceChanged)
                {
                    OnResourceChanged(EventArgs.Empty);
                }

                OnInstanceChanged(EventArgs.Empty);
            }
        }

        public UnmanagedResource SelectedResource
        {
            get { return m_selectedResource; }
            set
            {
                // A new resource must be the exact object the shared state returns for its GUID.
                // Setting it always clears the instance, and InstanceChanged follows
                // ResourceChanged only if an instance had been selected.
                if (value != m_selectedResource)
                {
                    if (value != null && SharedState.GetResource(value.ResourceGuid) != value)
                        throw new ArgumentException("The specified resource does not exist in the current session.");

                    bool hadInstance = m_selectedInstance != null;
                    m_selectedResource = value;
                    m_selectedInstance = null;

                    OnResourceChanged(EventArgs.Empty);

                    if (hadInstance)
                    {
                        OnInstanceChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Never null: when no ids are selected this returns InstanceListSource.Empty.
        /// </summary>
        public InstanceListSource InstanceIds
        {
            get { return m_instanceIds; }
        }
    }
}
