/*
 * Builds the reference tree below a chosen instance and keeps two background size calculations fed
 * for the nodes it shows. SetInstance, or a memory data change, calls SetCurrentInstance, which
 * resets or keeps cached state and then calls LoadReferences. LoadReferences makes a root
 * NodeReference, and CollectChildItems expands nodes: it merges duplicate targets, filters to held
 * instances when that setting is on, and adds wrapped-resource and overflow entries. Visible
 * children are queued by ensureUnqiueData, and UpdateUniqueInstanceSums runs at most one operation
 * of each kind while the view shows that column. The completion handlers drop stale operations,
 * merge results and refresh the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using GaltaVan.Collections;
using GaltaVan.Threading;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.UI;

namespace Profiler.Views
{
    /// <summary>
    /// Presents the instances referenced by the current instance as a tree.
    /// </summary>
    internal sealed partial class ReferencesPresenter : PresenterBase, IReferencesPresenter, IComparisonView, IDisposable
    {
        /// <summary>
        /// OnlyIncludeHeldInstances is the only setting read here; when it is set, the tree is
        /// limited to associatedMemoryInstanceIds and waits until SetTarget supplies them.
        /// </summary>
        ReferencesPresenterSettings settings;

        /// <summary>
        /// Root of the tree; SetInstance replaces it, and memoryData changes reload the tree while
        /// it is still valid.
        /// </summary>
        TypeInstance associatedMemoryInstance;
        /// <summary>
        /// Instance the held ids were supplied for; LoadReferences uses those ids only while this
        /// equals associatedMemoryInstance.
        /// </summary>
        TypeInstance heldInstancesOwner;
        /// <summary>
        /// Held ids from SetTarget; any change of root instance sets this to null, so held-only
        /// mode shows an empty tree until SetTarget supplies ids again.
        /// </summary>
        ICollection<TypeInstanceId> associatedMemoryInstanceIds;
        /// <summary>
        /// Ids already placed in the tree, created during held-only loading; in that mode it keeps
        /// each held instance from appearing under more than one parent.
        /// </summary>
        Dictionary<TypeInstanceId, bool> uniqueHeldInstanceIds;
        /// <summary>
        /// Ids waiting for held-byte calculation; the code here tests only whether a key is
        /// present.
        /// </summary>
        Dictionary<TypeInstanceId, bool> heldSummarySet = new Dictionary<TypeInstanceId, bool>();
        /// <summary>
        /// The in-flight operation of each kind; while the field is non-null no second one starts,
        /// and the completion handlers compare their sender with it to drop results from cancelled
        /// or replaced operations.
        /// </summary>
        AsyncOp<IDictionary<TypeInstanceId, ExtendedSize>> sizeSummaryOp;
        AsyncOp heldSummaryOp;
        /// <summary>
        /// Size-with-children results gathered so far; the view is given this same dictionary, and
        /// it is replaced only when the root instance changes.
        /// </summary>
        IDictionary<TypeInstanceId, ExtendedSize> sizeSummary = new Dictionary<TypeInstanceId, ExtendedSize>();
        /// <summary>
        /// Ids waiting for size calculation; each leaves as its result arrives.
        /// </summary>
        Dictionary<TypeInstanceId, bool> sizeSummarySet = new Dictionary<TypeInstanceId, bool>();
        /// <summary>
        /// View state stored when held-only loading has to wait for matching held ids.
        /// </summary>
        ReferenceViewState pendingViewState;
        /// <summary>
        /// Reset on each reload and set by CollectChildItems when an expanded node wraps resources;
        /// the view's ShowWrappedResources follows it.
        /// </summary>
        bool hasWrappedResources;

        static readonly GaltaVan.Diagnostics.ILogger logger = GaltaVan.Diagnostics.LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.ReferencesPresenter");

        /// <summary>
        /// 
        /// </summary>
        public event EventHandler ReferencesChanged;

        /// <summary>
        /// 
        /// </summary>
        public event EventHandler ReferencesUpdated;

        public override IInstanceSelection GetViewState()
        {
            return this.view.GetViewState();
        }

        /// <summary>
        /// A state of another type becomes null through the as cast before it reaches the view.
        /// </summary>
        public override void SetViewState(IInstanceSelection state)
        {
            this.view.SetViewState(state as ReferenceViewState);
        }

        /// <summary>
        /// Only AssociateMemory rebuilds the view's association and refreshes it; other property
        /// changes stop at the base handler.
        /// </summary>
        protected internal override void PresenterSettingsChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.PresenterSettingsChanged(e);
            if (e.PropertyName == "AssociateMemory")
            {
                this.view.Association = this.Options.CreateAssociation();
                this.view.RefreshData();
            }
        }

        /// <summary>
        /// Results from any operation other than the current one are ignored. On success, the
        /// pending set is rebuilt with only the ids still missing from memoryData.HeldInstances, so
        /// any id the calculation did not fill stays queued for the next run started by
        /// UpdateUniqueInstanceSums. On failure or cancellation the set is emptied, and those ids
        /// are not tried again until ensureUnqiueData queues them.
        /// </summary>
        private void heldSummaryOp_Completed(object sender, OperationCompletedEventArgs e)
        {
            if (this.heldSummaryOp == sender)
            {
                this.heldSummaryOp = null;
                if (e.HasResult)
                {
                    // We need to copy the key collection as we modify the dictionary in the loop...
                    TypeInstanceId[] keys = CollectionHelpers.ArrayUtil.ToArray<TypeInstanceId>(this.heldSummarySet.Keys);
                    this.heldSummarySet = new Dictionary<TypeInstanceId, bool>();
                    foreach (TypeInstanceId id in keys)
                    {
                        if (!this.memoryData.HeldInstances.ContainsKey(id))
                            this.heldSummarySet.Add(id, true);
                    }
                    this.view.RefreshData();
                    this.UpdateUniqueInstanceSums();
                }
                else
                {
                    this.heldSummarySet.Clear(); 
                }
            }
        }

        /// <summary>
        /// Unlike the held path, results come in e.Result and are copied into sizeSummary; Add
        /// throws on an id already present, and ensureUnqiueData queues only ids that are not yet
        /// in sizeSummary.
        /// </summary>
        private void sizeSummaryOp_Completed(object sender, OperationCompletedEventArgs<IDictionary<TypeInstanceId, ExtendedSize>> e)
        {
            if (sender == this.sizeSummaryOp)
            {
                this.sizeSummaryOp = null;
                if (e.HasResult)
                {
                    foreach (KeyValuePair<TypeInstanceId, ExtendedSize> bytesWithChildren in e.Result)
                    {
                        this.sizeSummary.Add(bytesWithChildren.Key, bytesWithChildren.Value);
                        this.sizeSummarySet.Remove(bytesWithChildren.Key);
                    }
                    this.view.RefreshData();
                    this.UpdateUniqueInstanceSums();
                }
                else
                {
                    this.sizeSummarySet.Clear(); 
                }
            }
        }

        /// <summary>
        /// Turning size columns on or off in the view starts or cancels the matching background
        /// operations.
        /// </summary>
        private void view_DisplayOptionsChanged(object sender, EventArgs e)
        {
            this.UpdateUniqueInstanceSums();
        }

        /// <summary>
        /// Any memoryData property change reloads the tree for a root that is still valid, keeping
        /// cached sizes, held ids and the current view state.
        /// </summary>
        private void memoryData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.associatedMemoryInstance != null && associatedMemoryInstance.IsValid)
                this.SetCurrentInstance(true);
        }

        /// <summary>
        /// Sets the current instance, by collecting data from the memory profiler data.
        /// </summary>
        public void SetInstance(TypeInstance instance)
        {
            // Passing the current instance again does nothing; a different instance clears the
            // held ids and resets everything through SetCurrentInstance(false).
            if (this.associatedMemoryInstance != instance)
            {
                this.associatedMemoryInstanceIds = null;
                this.associatedMemoryInstance = instance;
                this.SetCurrentInstance(false);
            }
        }

        public NodeReference[] GetRootItems()
        {
            return this.view.GetRootItems();
        }

        public NodeReference SelectedItem
        {
            get { return this.view.SelectedItem; }
        }

        /// <summary>
        /// Must follow SetInstance for the same instance, because SetInstance clears the held ids.
        /// In held-only mode this reloads at once, and the ids are used only if instance is the
        /// current root. Outside that mode the ids are stored and nothing reloads.
        /// </summary>
        internal void SetTarget(TypeInstance instance, ICollection<TypeInstanceId> heldInstanceIds)
        {
            this.heldInstancesOwner = instance;
            this.associatedMemoryInstanceIds = heldInstanceIds;
            if (this.settings.OnlyIncludeHeldInstances)
            {
                this.pendingViewState = null;
                this.LoadReferences(this.pendingViewState);
            }
        }

        /// <summary>
        /// With keepAssociation false, cached sizes, pending calculations and held ids are dropped.
        /// With true they survive, and the current view state is captured so it can be restored
        /// after reloading. The unique set is cleared in both cases, so the reload marks instances
        /// afresh.
        /// </summary>
        private void SetCurrentInstance(bool keepAssociation)
        {
            if (!keepAssociation)
            {
                this.uniqueHeldInstanceIds = null;
                this.ClearUniqueInstanceSizeSums();
                this.sizeSummary = new Dictionary<TypeInstanceId, ExtendedSize>();
                this.associatedMemoryInstanceIds = null;
            }

            if (this.uniqueHeldInstanceIds != null)
                this.uniqueHeldInstanceIds.Clear();

            this.hasWrappedResources = false;
            ReferenceViewState viewState = keepAssociation ? this.view.GetViewState() : null;
            // A primary snapshot equal to SnapshotHeader.Empty counts as having reference fields.
            this.view.HasReferenceFields = this.memoryData.PrimarySnapshot == SnapshotHeader.Empty || this.memoryData.HasAnyReferenceField;
            // hasWrappedResources is reset before this call and read after it because
            // CollectChildItems sets it while expanding.
            this.LoadReferences(viewState);
            this.view.ShowWrappedResources = this.hasWrappedResources;
        }

        private void LoadReferences(ReferenceViewState viewState)
        {
            if (this.settings.OnlyIncludeHeldInstances)
            {
                // Without held ids for this exact root, held-only mode shows an empty tree and
                // keeps the view state in pendingViewState.
                if (this.associatedMemoryInstanceIds == null || this.heldInstancesOwner != this.associatedMemoryInstance)
                {
                    this.pendingViewState = viewState;
                    this.view.SetData(null, null, null, false);
                    return;
                }
            }

            if (this.associatedMemoryInstance != null)
            {
                if (this.settings.OnlyIncludeHeldInstances)
                {
                    if (this.uniqueHeldInstanceIds == null)
                        this.uniqueHeldInstanceIds = new Dictionary<TypeInstanceId, bool>();
                    else
                        this.uniqueHeldInstanceIds.Clear();
                }

                string description = this.GetRootDescription(memoryData, associatedMemoryInstance);
                // The root node has no parent and no field list.
                NodeReference data = new NodeReference(this, null, 
                    this.associatedMemoryInstance, description, false, null);
                IList<NodeReference> references = this.CollectChildItems(data);

                // Size results added to sizeSummary later appear on the next RefreshData; held
                // sizes are read through a wrapper over memoryData.HeldInstances.
                this.view.SetData(references, this.sizeSummary,
                    new CollectionHelpers.DictionaryWrapper<TypeInstanceId, ExtendedSize>(this.memoryData.HeldInstances), false);
                if (viewState != null)
                {
                    this.view.SetViewState(viewState);
                }
            }
            else
            {
                this.view.SetData(null, null, null, false);
            }
        }

        /// <summary>
        /// Expands one node into children. Referenced instances come first, merged by id with their
        /// fields, then wrapped resources, then a single placeholder node when references were cut
        /// off or the wrapped list overflowed. Each call also queues size work for the visible
        /// children and updates the view's wrapped-resources flag.
        /// </summary>
        internal IList<NodeReference> CollectChildItems(NodeReference sourceReferenceNode)
        {
            List<NodeReference> result = new List<NodeReference>();

            TypeInstance sourceInstance = sourceReferenceNode.TypeInstance;
            bool hasWrapperReferences = false;
            if (sourceInstance != null)
            {
                // When GC handles are hidden, a reference to a handle pseudo-instance is replaced
                // by the handle's target, so the tree skips the handle.
                bool showPseudoData = this.ShowGCHandles;
                Dictionary<TypeInstanceId, StructuredField[] > uniqueReferences = new Dictionary<TypeInstanceId, StructuredField[]>();
                if (!sourceInstance.ManagedType.IsGCHandlePseudoType)
                {
                    TypeInstanceAndField[] references = sourceInstance.GetReferencesAndFields(this.referenceProvider, 
                        ReferencesOption.IncludeDirectReferences | ReferencesOption.IncludeEmbeddedInstances | ReferencesOption.IncludeOtherReferences,
                        out hasWrapperReferences);
                    foreach (TypeInstanceAndField reference in references)
                    {
                        TypeInstance refData = memoryData.GetTypeInstance(reference.ToInstanceId);
                        StructuredField refField = reference.Field;
                        TypeInstanceId refId = refData.InstanceId;

                        if (!showPseudoData && refData.ManagedType.IsGCHandlePseudoType)
                        {
                            refId = this.memoryData.GetGCHandleTarget(refId);
                            // For a handle with no target, refId becomes Empty while refData stays
                            // the handle; the held check and the merge lookup use refId, but the
                            // entry is stored under refData.InstanceId.
                            if (refId != TypeInstanceId.Empty)
                                refData = this.memoryData.GetTypeInstance(refId);
                        }

                        // In held-only mode, targets outside the held ids, or already shown
                        // elsewhere in the tree, are skipped.
                        if (this.settings.OnlyIncludeHeldInstances && (!this.associatedMemoryInstanceIds.Contains(refId) || uniqueHeldInstanceIds.ContainsKey(refId)))
                            continue;

                        StructuredField[] refFields;
                        // Several fields pointing at the same target merge into one child. For
                        // example, fields a and b both referencing id 7 give one child for 7 with
                        // fields [a, b]; a reference without a field adds nothing to the list.
                        if (uniqueReferences.TryGetValue(refId, out refFields))
                        {
                            if (refField != null)
                                CollectionHelpers.ArrayUtil.Append<StructuredField>(ref refFields, refField);
                        }
                        else
                        {
                            if (refField != null)
                                refFields = new StructuredField[] { refField };
                            else
                                refFields = null;
                        }

                        uniqueReferences[refData.InstanceId] = refFields;
                    }
                }
                else
                {
                    // A GC handle pseudo-instance gets at most one child, its target, under the
                    // same held-only rules.
                    var targetAndField = this.memoryData.GetGCHandleTargetAndField(sourceInstance.InstanceId);
                    TypeInstanceId refId = targetAndField.ToInstanceId;
                    if (refId != TypeInstanceId.Empty && !uniqueReferences.ContainsKey(refId))
                    {
                        if (!this.settings.OnlyIncludeHeldInstances || (this.associatedMemoryInstanceIds.Contains(refId) && !uniqueHeldInstanceIds.ContainsKey(refId)))
                        {
                            StructuredField refField = targetAndField.Field;
                            uniqueReferences.Add(refId, refField != null ? new StructuredField[] { refField } : null);
                        }
                    }
                }

                bool showAdditionalReferences = this.Options.ShowAdditionalReferences();
                ReferencesFilter refFilter = this.memoryData.ReferencesFilter;
                foreach (KeyValuePair<TypeInstanceId, StructuredField[]> reference in uniqueReferences)
                {
                    TypeInstanceId ref_InstanceId = reference.Key;

                    // Mark the item as a unique instance.
                    if (uniqueHeldInstanceIds != null)
                        uniqueHeldInstanceIds[ref_InstanceId] = true;

                    // The filter is asked with only the source and target ids, so every field
                    // gives the same answer. It checks for an additional reference when those are
                    // shown, and for a hidden one otherwise. With no fields the check is not made
                    // and the flag stays false.
                    bool partOfReferenceField = false;
                    StructuredField[] fields = reference.Value ?? ArrayUtilities<StructuredField>.Empty;
                    for (int i = 0; i < fields.Length; i++)
                    {
                        if (showAdditionalReferences)
                        {
                            if (refFilter.IsAdditionalReference(sourceInstance.InstanceId, ref_InstanceId))
                            {
                                partOfReferenceField = true;
                                break; 
                            }
                        }
                        else
                        {
                            if (refFilter.IsReferenceHidden(sourceInstance.InstanceId, ref_InstanceId))
                            {
                                partOfReferenceField = true;
                                break;
                            }
                        }
                    }

                    TypeInstance ref_TypeInstance = this.memoryData.GetTypeInstance(ref_InstanceId);
                    string ref_Description = this.GetRootDescription(memoryData, ref_TypeInstance);
                    result.Add(new NodeReference(this, sourceReferenceNode,
                        ref_TypeInstance, ref_Description, partOfReferenceField,
                        new ReadOnlyCollection<StructuredField>(fields)));
                    // Children that the filter marks are not queued for size calculation.
                    if (!partOfReferenceField)
                        this.ensureUnqiueData(ref_InstanceId);
                }

                bool hasOverflow;
                ResourceInstanceAndField[] wrapped = sourceInstance.GetWrappedResourceInstances(this.referenceProvider, out hasOverflow);
                // This line only ever sets the flag to true; the reset happens in
                // SetCurrentInstance.
                if (wrapped.Length > 0)
                    this.hasWrappedResources = wrapped.Length > 0;
                foreach (ResourceInstanceAndField refResource in wrapped)
                {
                    ResourceInstanceBase refResourceData = memoryData.GetResourceInstance(refResource.InstanceId);
                    // Each wrapped resource becomes its own child, with its single field or an
                    // empty field collection.
                    StructuredField[] fields = refResource.Field != null
                        ? new StructuredField[] { refResource.Field }
                        : null;
                    result.Add(new NodeReference(this, sourceReferenceNode,
                        refResourceData, fields != null ? new ReadOnlyCollection<StructuredField>(fields) : ArrayUtilities<StructuredField>.EmptyCollection));
                }

                // One placeholder child stands for both cases, wrapper references reported or the
                // wrapped list overflowed.
                if (hasWrapperReferences || hasOverflow)
                    result.Add(new NodeReference(this));
            }
            // Each call updates the view flag and tries to start size operations for the ids it
            // has just queued.
            this.view.ShowWrappedResources = this.hasWrappedResources;
            this.UpdateUniqueInstanceSums();
            return result;
        }

        /// <summary>
        /// Tells whether a node can expand without building its children. Wrapped resources always
        /// count. A handle counts only outside held-only mode and only when it has a target. In
        /// held-only mode, any reference in the held id set counts. Otherwise any reference count
        /// above zero counts. A node without a TypeInstance has none.
        /// </summary>
        internal bool HasChildItems(NodeReference node)
        {
            TypeInstance memData = node.TypeInstance;
            if (memData != null)
            {
                if (memData.WrappedResourceInstancesCount > 0)
                    return true;

                if (memData.ManagedType.IsGCHandlePseudoType)
                {
                    return (!this.settings.OnlyIncludeHeldInstances
                        && memoryData.GetGCHandleTarget(memData.InstanceId) != TypeInstanceId.Empty);
                }
                else if (this.settings.OnlyIncludeHeldInstances)
                {
                    // A zero count returns before the reference array is built.
                    if (memData.ReferencesCount == 0)
                        return false;

                    TypeInstanceId[] references = memData.GetReferences(ReferencesOption.IncludeDirectReferences | ReferencesOption.IncludeEmbeddedInstances | ReferencesOption.IncludeOtherReferences | ReferencesOption.IncludeAdditionalReferences);
                    foreach (TypeInstanceId reference in references)
                    {
                        if (this.associatedMemoryInstanceIds.Contains(reference))
                            return true;
                    }
                    return false;
                }
                else
                {
                    return (memData.GetReferencesCount(ReferencesOption.IncludeDirectReferences | ReferencesOption.IncludeEmbeddedInstances | ReferencesOption.IncludeOtherReferences | ReferencesOption.IncludeAdditionalReferences) > 0);
                }
            }
            else
                return false;
        }

        /// <summary>
        /// For each column the view shows, one operation is started over a copy of the pending ids,
        /// unless one is already running. Hiding a column cancels its operation but leaves its
        /// pending ids queued, so showing the column again restarts the work.
        /// </summary>
        private void UpdateUniqueInstanceSums()
        {
            if (this.view.DisplaySizes)
            {
                if (this.sizeSummaryOp == null && this.sizeSummarySet.Count > 0)
                {
                    this.sizeSummaryOp = this.memoryData.CalculateSizeWithChildrenAsync(CollectionHelpers.ArrayUtil.ToArray<TypeInstanceId>(sizeSummarySet.Keys), null, null, null);
                    this.sizeSummaryOp.Completed += this.sizeSummaryOp_Completed;
                }
            }
            else
            {
                if (this.sizeSummaryOp != null)
                {
                    this.sizeSummaryOp.Cancel();
                    this.sizeSummaryOp = null;
                }
            }

            if (this.view.DisplayHeldSizes)
            {
                if (this.heldSummaryOp == null && this.heldSummarySet.Count > 0)
                {
                    this.heldSummaryOp = this.memoryData.CalculateHeldBytesAsync(CollectionHelpers.ArrayUtil.ToArray<TypeInstanceId>(heldSummarySet.Keys), null, null);
                    this.heldSummaryOp.Completed += new OperationCompletedEventHandler(this.heldSummaryOp_Completed);
                }
            }
            else
            {
                if (this.heldSummaryOp != null)
                {
                    this.heldSummaryOp.Cancel();
                    this.heldSummaryOp = null;
                }
            }
        }

        /// <summary>
        /// Cancels both operations and empties both pending sets; nulling each field makes later
        /// completions from the cancelled operations fail the sender check in the handlers.
        /// </summary>
        private void ClearUniqueInstanceSizeSums()
        {
            if (this.sizeSummaryOp != null)
            {
                this.sizeSummaryOp.Cancel();
                this.sizeSummaryOp = null;
            }
            this.sizeSummarySet.Clear();

            if (this.heldSummaryOp != null)
            {
                this.heldSummaryOp.Cancel();
                this.heldSummaryOp = null;
            }
            this.heldSummarySet.Clear();
        }

        /// <summary>
        /// Queues an id for held-byte and size-with-children calculation unless a result or a
        /// pending entry already exists, so an instance shown under several parents is calculated
        /// once.
        /// </summary>
        private void ensureUnqiueData(TypeInstanceId instanceId)
        {
            if (!this.memoryData.HeldInstances.ContainsKey(instanceId) && !this.heldSummarySet.ContainsKey(instanceId))
                this.heldSummarySet[instanceId] = false;
                
            if (!this.sizeSummary.ContainsKey(instanceId) && !this.sizeSummarySet.ContainsKey(instanceId))
                this.sizeSummarySet[instanceId] = false;
        }

        /// <summary>
        /// Disposes of this <see cref="ReferencesPresenter"/> instance.
        /// </summary>
        public override void Dispose()
        {
            // Handler removal uses new delegate instances, which match the earlier subscriptions
            // because delegate equality compares the target and the method.
            base.Dispose();

            this.ClearUniqueInstanceSizeSums();
            this.associatedMemoryInstanceIds = null;
            this.view.RemoveUpdateUIHandler(new UpdateUICommandEventHandler(this.Command_UpdateUI));
            this.view.RemoveProcessUIHandler(new ProcessUICommandEventHandler(this.Command_ProcessUI));
            this.view.DisplayOptionsChanged -= new EventHandler(this.view_DisplayOptionsChanged);
        }

        public ReferencesPresenterSettings Settings
        {
            get { return settings; }
        }

        /// <summary>
        /// Both events are raised again with this presenter as the sender, whatever sender came in.
        /// </summary>
        private void OnReferencesChanged(object sender, EventArgs e)
        {
            if (this.ReferencesChanged != null)
                this.ReferencesChanged(this, e);
        }

        private void OnReferencesUpdated(object sender, EventArgs e)
        {
            if (this.ReferencesUpdated != null)
                this.ReferencesUpdated(this, e);
        }

        /// <summary>
        /// Commands are enabled only when a node is selected and it carries a TypeInstance; the
        /// event is marked handled in either case.
        /// </summary>
        private void PressentationModel_UpdateUI(object sender, GaltaVan.UI.UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = this.view.SelectedItem != null && this.view.SelectedItem.TypeInstance != null;
            e.Handled = true;
        }
    }
}
