/*
 * Shows who refers to a chosen object, which is either a managed TypeInstance or a
 * ResourceInstanceBase, as a tree held by the UI object. Both SetReferredInstance overloads record
 * the object and its validInstances flag, then rebuild through RefreshReferrers when either one
 * changed. A type instance gets a root item whose parent referrers come from
 * GetParentReferrerItems. A resource gets one row per wrapping type instance, showing the fields
 * that wrap it. The BrowseItem command handlers navigate to the selected row's instance, or to a
 * GC handle instance when handle identification is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Profiler;
using GaltaVan.UI;
using System.Collections.ObjectModel;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.NetMemProfiler.Presenters
{
    #region ReferrersPresenter
    internal sealed partial class ReferrersPresenter: ViewPresenter, IReferrersPresenter
    {
        private static ILogger log = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.ReferersPresenter");

        public event EventHandler ReferrersChanged;
        public event EventHandler SelectedReferrerChanged;

        public override IPresenterState GetState()
        {
            return this.UI.GetState();
        }
        public override void SetState(IPresenterState state)
        {
            this.UI.SetState(state as ReferrersPresenterState);
        }
        public ReferrersPresenterItem[] GetItems()
        {
            return this.UI.GetItems();
        }

        public ReferrersPresenterItem SelectedItem
        {
            get { return this.UI.SelectedItem; }
        }

        public ReferersPresenterSettings Config
        {
            get
            {
                return this.m_settings;
            }
        }

        /// <summary>
        /// A type instance is browsed directly. A row without one can still browse to its GC
        /// handle, but only when handle identification is enabled and the handle id is known. The
        /// command is marked handled even when nothing is selected.
        /// </summary>
        private void ProcessCommand(object source, ProcessUICommandEventArgs e)
        {
            if(e.Command == ProfilerUICommands.BrowseItem)
            {
                
                ReferrersPresenterItem referrersPresenterItem = this.UI.SelectedItem;
                if (referrersPresenterItem != null)
                {
                    if (referrersPresenterItem.TypeInstance != null)
                    {
                        this.SnapshotNavigator.BrowseInstance(referrersPresenterItem.TypeInstance.InstanceId, true, true);
                    }
                    else if (referrersPresenterItem.RootReference is GCHandleRootReferrer &&
                        this.Settings.EnableGCHandleIdentification)
                    {
                        {
                            TypeInstanceId gcHandleId = ((GCHandleRootReferrer)referrersPresenterItem.RootReference).GcHandleInstanceId;
                            if (gcHandleId != TypeInstanceId.Empty)
                            {
                                this.SnapshotNavigator.BrowseInstance(gcHandleId, true, true);
                            }
                        }
                    }
                }
                e.Handled = true;
            }
        }
        /// <summary>
        /// Non-root rows are enabled. Root rows are enabled only for GC handle referrers while
        /// handle identification is enabled. The updater is never disabled explicitly.
        /// </summary>
        private void ProcessUICommand_UpdateUICommand(object source, UpdateUICommandEventArgs e)
        {
            if (e.Command == ProfilerUICommands.BrowseItem)
            {
                // Root referrer rows other than identified GC handles leave the command disabled,
                // though other handlers may still decide.
                if(this.UI.SelectedItem != null && (!this.UI.SelectedItem.IsRootReference ||
                    (this.UI.SelectedItem.RootReference is GCHandleRootReferrer &&
                    this.Settings.EnableGCHandleIdentification)))
                    e.CommandUpdater.enable();
                e.Handled = true;
            }
        }

        /// <summary>
        /// A property change rebuilds the list and keeps the selection, for a valid type instance
        /// or for any resource instance.
        /// </summary>
        private void ResourceInstance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (m_currentReferredInstance is TypeInstance && ((TypeInstance)m_currentReferredInstance).IsValid 
                || m_currentReferredInstance is ResourceInstanceBase)
            {
                RefreshReferrers(true);
            }

        }

        /// <summary>
        /// The selection is kept only when the instance is the same and just validInstances
        /// changed. For example, the same instance going from false to true keeps it, while a
        /// different instance resets it.
        /// </summary>
        public void SetReferredInstance(TypeInstance trInstance, bool validInstances)
        {
            if (m_currentReferredInstance != trInstance || m_currentValidInstances != validInstances)
            {
                bool reselectPreviouslySelected =  m_currentReferredInstance == trInstance;
                m_currentReferredInstance = trInstance;
                m_currentValidInstances = validInstances;
                
                this.RefreshReferrers( reselectPreviouslySelected);
            }
        }

        public void SetReferredInstance(ResourceInstanceBase r, bool validInstances)
        {
            if (m_currentReferredInstance != r || m_currentValidInstances != validInstances)
            {
                bool reselectPreviouslySelected =  m_currentReferredInstance == r;
                m_currentReferredInstance = r;
                m_currentValidInstances = validInstances;
                this.RefreshReferrers(reselectPreviouslySelected);
            }
        }
        /// <summary>
        /// Each kind of referred object gets its own rows. A null object, or one of any other type,
        /// clears the list.
        /// </summary>
        private void RefreshReferrers(bool keepCurrentReferrerPresenter)
        {
            if (this.m_currentReferredInstance is TypeInstance)
            {
                TypeInstance trInstance = (TypeInstance)this.m_currentReferredInstance;                

                // The root item has no parent and no field list. GetParentReferrerItems expands it
                // into the rows shown.
                ReferrersPresenterItem item =
                    new ReferrersPresenterItem(this,
                        null,
                        trInstance,
                        null,
                        false);

                IList<ReferrersPresenterItem> referrerItems = GetParentReferrerItems(item);

                this.UI.SetReferrerItems(referrerItems, keepCurrentReferrerPresenter);
            }
            else if(this.m_currentReferredInstance is ResourceInstanceBase)
            {
                ResourceInstanceBase res = (ResourceInstanceBase) this.m_currentReferredInstance;
                IList<WrapperInstance> instances = res.WrapperInstances;
                List<ReferrersPresenterItem> presenterItems = new List<ReferrersPresenterItem>();

                // Each wrapper instance becomes a row holding its type instance and the fields of
                // that instance that wrap this resource's id.
                foreach (WrapperInstance instance in instances)
                {
                    TypeInstance typeInstance = 
                        this.Snapshots.GetTypeInstance(instance.TypeInstanceId);
                    StructuredField[] wrapperFields =
                        typeInstance.GetResourceWrapperFields(res.InstanceId);
                    presenterItems.Add(
                        new ReferrersPresenterItem(this,
                            null,
                            typeInstance,

                            new ReadOnlyCollection<StructuredField>(
                            wrapperFields)
                            ,
                            false));
                }
                this.UI.SetReferrerItems(presenterItems, keepCurrentReferrerPresenter);
            }
            else
            {
                this.UI.SetReferrerItems(null, keepCurrentReferrerPresenter);
            }

        }

        /// <summary>
        /// Root rows are leaves. Other rows expand when their instance has reachable referrers or
        /// any identified root referrers.
        /// </summary>
        internal bool IsReferrerExpandable(ReferrersPresenterItem item)
        {
            if (item.IsRootReference)
                return false;

            TypeInstance trInstance = item.TypeInstance;
            if (trInstance != null)
            {
                return trInstance.HasReachableReferrers || trInstance.IdentifiedRootReferrersCount > 0;
            }
            
            return false;
        }


        /// <summary>
        /// Walks from the item up the Parent chain, collecting each instance id: C, with parent B,
        /// with parent A, gives {C, B, A}. Every item on the path needs a TypeInstance, and
        /// Dictionary.Add throws if an id repeats on the path.
        /// </summary>
        private static Dictionary<TypeInstanceId, bool> GetReferrerPathTypeInstanceIds(ReferrersPresenterItem item)
        {
            Dictionary<TypeInstanceId, bool> typeInstanceIds = new Dictionary<TypeInstanceId, bool>();

            for (ReferrersPresenterItem currentItem = item;
                currentItem != null;
                currentItem = currentItem.Parent)
            {
                typeInstanceIds.Add(currentItem.TypeInstance.InstanceId,
                    true);
            }

            return typeInstanceIds;
        }

        /// <summary>
        /// Detaches the two command handlers after base disposal.
        /// </summary>
        public override void  Dispose()
        {
            base.Dispose();
            this.UI.RemoveUpdateUICommand(new UpdateUICommandEventHandler(
                    this.ProcessUICommand_UpdateUICommand));

            this.UI.RemoveProcessUICommand( new ProcessUICommandEventHandler(this.ProcessCommand));

        }
	
        /// <summary>
        /// Both events are raised with this presenter as the sender and pass the incoming arguments
        /// through.
        /// </summary>
        private void OnReferrersChanged(object sender, EventArgs e)
        {
            if (ReferrersChanged != null)
                ReferrersChanged(this, e);
        }



		private void OnSelectedReferrerChanged(object sender, EventArgs e) {
			if (SelectedReferrerChanged != null)
                SelectedReferrerChanged(this, e);
		}
}
    #endregion
}
