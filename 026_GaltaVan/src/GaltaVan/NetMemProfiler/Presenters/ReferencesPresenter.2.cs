/*
 * Shows the outgoing references of one type instance as a tree held by the UI object, and tracks
 * the sizes shown beside each row. SetReferencedInstance or a property change calls
 * UpdateReferences, which resets or keeps state and calls UpdateReferencesPresenter. That method
 * builds a root item, expands it through GetReferencesPresenterItems and hands the items and size
 * dictionaries to the UI. When OnlyIncludeHeldInstances is set, nothing is listed until SetInfo
 * supplies filtered ids computed for the same instance. Ids queued by AddPendingSizeCalculation
 * are sized by at most two async operations at a time, one per size kind. Each completion handler
 * merges its result, asks the UI to re-sort and then schedules the next round.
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
using GaltaVan.Diagnostics;
using GaltaVan.Threading;
using GaltaVan.NetMemProfiler.Views;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.NetMemProfiler.Presenters
{
    #region ReferencesPresenter

    internal sealed partial class ReferencesPresenter : ViewPresenter, IReferencesPresenter
    {
        private static ILogger ReferencesPresenterLog = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.ReferencesPresenter");


        public event EventHandler ReferencesChanged;
        public event EventHandler SelectedReferenceChanged;

        /// <summary>
        /// Presenter state is kept entirely by the UI. SetState uses an "as" cast, so a state of
        /// any other type reaches the UI as null.
        /// </summary>
        public override IPresenterState GetState()
        {
            return this.UI.GetState();
        }
        public override void SetState(IPresenterState state)
        {
            this.UI.SetState(state as ReferencesPresenterState);
        }

        public ReferencesPresenterItem[] GetItems()
        {
            return this.UI.GetItems();
        }

        public ReferencesPresenterItem SelectedItem
        {
            get { return this.UI.SelectedItem; }
        }

        /// <summary>
        /// Records which instance the filtered ids were computed for. The list is rebuilt only in
        /// held-only mode, and the rebuild passes the gate in UpdateReferencesPresenter only when
        /// that instance is still the current one. No selection state is restored here, because the
        /// parked state is set to null and null is passed on.
        /// </summary>
        internal void SetInfo(TypeInstance typeInstance, ICollection<TypeInstanceId> filteredInstanceIds)
        {
            m_currentFilteredReferencedTypeInstance = typeInstance;
            m_currentFilteredInstanceIds = filteredInstanceIds;

            if (m_settings.OnlyIncludeHeldInstances)
            {
                this.m_reachablePresenterItems = null;
                UpdateReferencesPresenter(this.m_reachablePresenterItems);                
            }
  
            
        }

        /// <summary>
        /// Filtered ids belong to the previous instance, so they are dropped. The full update
        /// (false) also cancels pending size work. Setting the same instance again does nothing.
        /// </summary>
        public void SetReferencedInstance(TypeInstance typeInstance)
        {
            if (m_currentReferencedTypeInstance != typeInstance)
            {
                m_currentFilteredInstanceIds = null;
                m_currentReferencedTypeInstance = typeInstance;
                UpdateReferences(false);
            }
        }
        
      

        /// <summary>
        /// A property change refreshes the list but keeps the current selection state, and only
        /// while the referenced instance is still valid.
        /// </summary>
        private void SelectedItemModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (m_currentReferencedTypeInstance != null && m_currentReferencedTypeInstance.IsValid)
            {
                UpdateReferences(true);
            }
        }

        /// <summary>
        /// Passing false starts over: held-instance tracking is dropped, pending async sizes are
        /// cancelled, own sizes restart empty and the filter is cleared. Passing true keeps these
        /// and captures the UI state before the rebuild, so the selection can be restored
        /// afterwards. m_referencesIncomplete is cleared before the rebuild, and its value
        /// afterwards is what ValidMainItem receives.
        /// </summary>
        private void UpdateReferences(bool keepCurrentReferencesPresenter)
        {
            if (!keepCurrentReferencesPresenter)
            {
                this.m_includedHeldInstances = null;
                this.CancelSizeCalculations();
                this.m_heldInstancesOwnSizes = new Dictionary<TypeInstanceId, ExtendedSize>();
                this.m_currentFilteredInstanceIds = null;
            }
            if (this.m_includedHeldInstances != null)
            {
                this.m_includedHeldInstances.Clear();
            }
            this.m_referencesIncomplete = false;
            ReferencesPresenterState selectedReferenceState = keepCurrentReferencesPresenter ? 
                this.UI.GetState() : null;
            // Field columns are shown when there is no primary snapshot or when the snapshots hold
            // any reference field.
            this.UI.ShowFields = Snapshots.PrimarySnapshot == SnapshotHeader.Empty || Snapshots.HasAnyReferenceField;
            this.UpdateReferencesPresenter(selectedReferenceState);
            this.UI.ValidMainItem = this.m_referencesIncomplete;
            
        }

        /// <summary>
        /// Pushes the reference tree for the current instance to the UI. A non-null
        /// selectedReference is applied after the items are set.
        /// </summary>
        private void UpdateReferencesPresenter(ReferencesPresenterState selectedReference)
        {
            
            if (this.m_settings.OnlyIncludeHeldInstances)
            {
                // In held-only mode the tree needs filtered ids computed for this same instance.
                // Until SetInfo supplies them, the selection state is parked in
                // m_reachablePresenterItems and the UI shows an empty list.
                if (this.m_currentFilteredInstanceIds == null || 
                    this.m_currentFilteredReferencedTypeInstance != this.m_currentReferencedTypeInstance)
                {
                    m_reachablePresenterItems = selectedReference;
                    this.UI.UpdateReferenceItems(null, null, null, false);
                    return;
                }
            }

            if (m_currentReferencedTypeInstance != null)
            {
                if (this.m_settings.OnlyIncludeHeldInstances)
                {
                    // The held-instance map is reused when it exists, and cleared so that no
                    // entries from the previous build survive.
                    if (m_includedHeldInstances == null)
                    {
                        m_includedHeldInstances = new Dictionary<TypeInstanceId, bool>();                        
                    }
                    else
                    {
                        m_includedHeldInstances.Clear();
                    }
                }

                TypeInstance trInstance = m_currentReferencedTypeInstance;
                // The root item has no parent and stands for the referenced instance itself. Its
                // children come from GetReferencesPresenterItems.
                string fieldText = GetFieldText(Snapshots, trInstance);
                ReferencesPresenterItem item = new ReferencesPresenterItem(this,
                    null, m_currentReferencedTypeInstance, fieldText, false, null);
                IList<ReferencesPresenterItem> referenceItems = GetReferencesPresenterItems(item);

                // The UI gets the locally computed own sizes and the snapshot's held-instance
                // sizes, the latter wrapped as an instance-size dictionary.
                this.UI.UpdateReferenceItems(referenceItems, m_heldInstancesOwnSizes, 
                    new InstanceSizesDictWrapper<TypeInstanceId, ExtendedSize>(
                        Snapshots.HeldInstances), false );
                if (selectedReference != null)
                {
                    this.UI.SetState(selectedReference);
                    return;
                }
            }
            else
            {
                // With no referenced instance the UI is cleared.
                this.UI.UpdateReferenceItems(null, null, null, false);
            }
        }

        public ReferencesPresenterSettings Config
        {
            get
            {
                return m_settings;
            }
        }

        private void OnReferencesChanged(object sender, EventArgs e)
        {
            if (ReferencesChanged != null)
                ReferencesChanged(this, e);
        }

        private void OnSelectedReferenceChanged(object sender, EventArgs e)
        {
            if (SelectedReferenceChanged != null)
                SelectedReferenceChanged(this, e);
        }

        /// <summary>
        /// The checks run in order. Any wrapped resource makes a row expandable. A GC handle
        /// pseudo-type expands only outside held-only mode and only when the handle has a target.
        /// In held-only mode a row expands only if a valid reference is among the filtered ids:
        /// references {A, B} with filter {B} give true, and with filter {C} give false. Otherwise
        /// any valid reference is enough. Rows without a type instance never expand.
        /// </summary>
        internal bool IsReferenceExpandable(ReferencesPresenterItem item)
        {
            TypeInstance trInstance = item.TypeInstance;
            if (trInstance != null)
            {
                if (trInstance.WrappedResourceInstancesCount > 0)
                    return true;

                if (trInstance.ManagedType.IsGCHandlePseudoType)
                {
                    if (!this.m_settings.OnlyIncludeHeldInstances &&
                        this.Snapshots.GetGCHandleTarget(trInstance.InstanceId) != TypeInstanceId.Empty)
                        return true;
                    else
                        return false;
                }
                else if (this.m_settings.OnlyIncludeHeldInstances)
                {
                    // A reference count of zero skips the scan of references.
                    if (trInstance.ReferencesCount == 0)
                        return false;

                    foreach (TypeInstanceId referenceId in trInstance.GetReferences(ReferencesOption.AllValidReferences))
                    {
                        if (m_currentFilteredInstanceIds.Contains(referenceId))
                            return true;
                    }
                    return false;
                }
                else
                    return trInstance.GetReferencesCount(ReferencesOption.AllValidReferences) > 0;
            }
            else
                return false;

        }

        /// <summary>
        /// Starts or cancels the two async size jobs according to what the UI currently displays. A
        /// job starts only when none is running and its queue is not empty. The completion handlers
        /// call this method again, so ids queued while a job was running are picked up in the next
        /// round. When a size kind is no longer displayed, its running job is cancelled and
        /// forgotten.
        /// </summary>
        private void CalculateAndHandleRemainingSizes()
        {
            if (this.UI.DisplayHeldInstancesRelativeSizes)
            {
                if (m_heldInstancesRelativeSizes == null && m_excludeHeldInstancesRelativeSizes.Count > 0)
                {
                    // The relative-size job covers every id still queued in
                    // m_excludeHeldInstancesRelativeSizes.
                    m_heldInstancesRelativeSizes = this.Snapshots.CalculateSizeWithChildrenAsync(GaltaVan.Helper.Containers.GetKeysAsArray<TypeInstanceId>(m_excludeHeldInstancesRelativeSizes.Keys),
                        null, null, null);
                    m_heldInstancesRelativeSizes.Completed += new OperationCompletedEventHandler<IDictionary<TypeInstanceId, ExtendedSize>>(heldInstancesReferenceSizes_Completed);
                }
            }
            else if (m_heldInstancesRelativeSizes != null)
            {
                this.m_heldInstancesRelativeSizes.Cancel();
                this.m_heldInstancesRelativeSizes = null;
            }

            if (this.UI.DisplayHeldBytesPerInstance)
            {
                if (this.m_heldInstanceSizes == null && m_heldInstances.Count > 0)
                {
                    // The held-bytes job covers every id queued in m_heldInstances.
                    this.m_heldInstanceSizes = this.Snapshots.CalculateHeldBytesAsync(GaltaVan.Helper.Containers.GetKeysAsArray<TypeInstanceId>(m_heldInstances.Keys), null, null);
                    this.m_heldInstanceSizes.Completed += new OperationCompletedEventHandler(HeldInstanceSize_Completed);
                    return;
                }
            }
            else if (this.m_heldInstanceSizes != null)
            {
                this.m_heldInstanceSizes.Cancel();
                this.m_heldInstanceSizes = null;
            }
        }

        /// <summary>
        /// Cancels both jobs and empties both queues, so no size work for a previous instance
        /// survives.
        /// </summary>
        private void CancelSizeCalculations()
        {
            if (m_heldInstancesRelativeSizes != null)
            {
                this.m_heldInstancesRelativeSizes.Cancel();
                this.m_heldInstancesRelativeSizes = null;
            }
            this.m_excludeHeldInstancesRelativeSizes.Clear();
            if (this.m_heldInstanceSizes != null)
            {
                this.m_heldInstanceSizes.Cancel();
                this.m_heldInstanceSizes = null;
            }
            this.m_heldInstances.Clear();
        }

        /// <summary>
        /// A completion is acted on only if it comes from the current held-bytes job. Completions
        /// from cancelled or replaced jobs are ignored. With a result, the queue is rebuilt from
        /// the ids that are still missing from the snapshot's HeldInstances, each marked true, and
        /// the next round is scheduled. Without a result, the queue is cleared.
        /// </summary>
        void HeldInstanceSize_Completed(object sender, OperationCompletedEventArgs e)
        {
            if (sender == this.m_heldInstanceSizes)
            {
                this.m_heldInstanceSizes = null;
                if (e.HasResult)
                {
                    TypeInstanceId[] ids = GaltaVan.Helper.Containers.GetKeysAsArray<TypeInstanceId>(this.m_heldInstances.Keys);
                    this.m_heldInstances = new Dictionary<TypeInstanceId, bool>();
                    foreach (TypeInstanceId id in ids)
                    {
                        if (!this.Snapshots.HeldInstances.ContainsKey(id))
                        {
                            this.m_heldInstances.Add(id, true);
                        }
                    }
                    this.UI.NotifySortItemsChanged();
                    CalculateAndHandleRemainingSizes();
                }
                else
                {
                    this.m_heldInstances.Clear();
                }
            }
        }

        /// <summary>
        /// As with held bytes, only the current job's completion counts. Each returned size is
        /// added to the own-size map and removed from the queue, so the follow-up call sizes only
        /// ids queued later. The Add call throws if an id already has an own size. A failed job
        /// clears the whole queue.
        /// </summary>
        void heldInstancesReferenceSizes_Completed(object sender, OperationCompletedEventArgs<IDictionary<TypeInstanceId, ExtendedSize>> e)
        {
            if (sender == this.m_heldInstancesRelativeSizes)
            {
                this.m_heldInstancesRelativeSizes = null;
                if (e.HasResult)
                {
                    foreach(KeyValuePair<TypeInstanceId, ExtendedSize> entry in e.Result)
                    {
                        this.m_heldInstancesOwnSizes.Add(entry.Key, entry.Value);
                        m_excludeHeldInstancesRelativeSizes.Remove(entry.Key);
                    }

                    this.UI.NotifySortItemsChanged();
                    CalculateAndHandleRemainingSizes();
                    return;
                }
                else
                {
                    this.m_excludeHeldInstancesRelativeSizes.Clear();
                }
            }
        }

        /// <summary>
        /// A display preference change may switch a size kind on or off, so the jobs are
        /// rescheduled.
        /// </summary>
        private void ViewPresenter_PreferencesChanged(object sender, EventArgs e)
        {
            CalculateAndHandleRemainingSizes();
        }

        /// <summary>
        /// Queues an id for held-byte sizing unless the snapshot already has it or it is already
        /// queued. The id is also queued for relative sizing unless an own size exists or it is
        /// already queued. Nothing starts here; CalculateAndHandleRemainingSizes launches the jobs.
        /// </summary>
        private void AddPendingSizeCalculation(TypeInstanceId instanceId)
        {
            if (!this.Snapshots.HeldInstances.ContainsKey(instanceId) && !this.m_heldInstances.ContainsKey(instanceId))
            {
                this.m_heldInstances[instanceId] = false;
            }
            if (!this.m_heldInstancesOwnSizes.ContainsKey(instanceId) && !this.m_excludeHeldInstancesRelativeSizes.ContainsKey(instanceId))
            {
                this.m_excludeHeldInstancesRelativeSizes[instanceId] = false;
            }
        }


        /// <summary>
        /// Base disposal runs first, then pending size jobs are cancelled and the UI hooks are
        /// detached. For the PreferencesChanged event, a new delegate over the same target and
        /// method removes the handler that was added.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            this.CancelSizeCalculations();
            this.m_currentFilteredInstanceIds = null;
            this.UI.RemoveUpdateUICommand(new UpdateUICommandEventHandler(this.BrowseItem_UpdateUICommand));
            this.UI.RemoveProcessUICommand( new ProcessUICommandEventHandler(this.ProcessUICommand));
            this.UI.PreferencesChanged -= new EventHandler(this.ViewPresenter_PreferencesChanged);
        }

        /// <summary>
        /// The selected row's type instance takes precedence over its resource instance. The
        /// command is marked handled even when nothing is selected.
        /// </summary>
        private void ProcessUICommand(object source, ProcessUICommandEventArgs e)
        {
            if (e.Command == ProfilerUICommands.BrowseItem)
            {

                ReferencesPresenterItem referencesPresenterItem = this.UI.SelectedItem;
                if (referencesPresenterItem != null)
                {
                    if (referencesPresenterItem.TypeInstance != null)
                    {
                        this.SnapshotNavigator.BrowseInstance(referencesPresenterItem.TypeInstance.InstanceId, true, true);
                    }
                    else if (referencesPresenterItem.ResourceInstance != null)
                    {
                        this.SnapshotNavigator.BrowseResourceInstance(referencesPresenterItem.ResourceInstance.InstanceId, true, true);
                    }
                }                
                e.Handled = true;
            }
        }

        /// <summary>
        /// Browses to a filtered instance list defined by a HeldInstancesFilterDefinition of the
        /// selected type instance. The event is always marked handled, and no command check is
        /// made.
        /// </summary>
        private void ShowBrowsedInstancesCommand(object source, ProcessUICommandEventArgs e)
        {
            ReferencesPresenterItem item = this.UI.SelectedItem;
            if (item != null && item.TypeInstance != null)
            {
                HeldInstancesFilterDefinition filterDefinition = new HeldInstancesFilterDefinition(item.TypeInstance);
                this.SnapshotNavigator.BrowseFilteredInstances(filterDefinition, true, true);
            }
            e.Handled = true;
        }


        /// <summary>
        /// Enabled only when the selected row has a type instance. The command is not checked, so
        /// this handler marks whatever it receives as handled.
        /// </summary>
        private void UpdateUICommand(object source, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = this.UI.SelectedItem != null && this.UI.SelectedItem.TypeInstance != null;
            e.Handled = true;
        }

    }
    #endregion


}
