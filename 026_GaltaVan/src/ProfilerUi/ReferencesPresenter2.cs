/*
 * Builds and maintains the references tree for the selected instance. GetChildReferences produces
 * each tree level: it gathers an instance's references grouped by target, with the fields they
 * come through, plus wrapped resource instances, and queues size requests for the children. Sizes
 * are fetched asynchronously in two kinds of batch, byte sizes with children and held bytes.
 * ScheduleBytesRequests keeps at most one request of each kind running, and each completion
 * handler merges its results, refreshes the view's sizes and schedules the next batch. In
 * held-only mode, the tree is limited to the held children that SetRootInstance gave for the
 * matching root, and collapsedHolded stops a held instance from being listed under a second
 * parent. A new selection resets sizes and requests; a property change rebuilds the tree and
 * restores the previous hierarchy state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Threading;

using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Metadata.Managed;
using GaltaVan.Presenters;
using GaltaVan.UI;


namespace ProfilerUi
{
    public partial class ReferencesPresenterHost : BrowserBase, j.IReferencesHost, j.IBrowserPresenter, IDisposable
    {
        /// <summary>
        /// The form is stored before ApplySnapshot is called with this host.
        /// </summary>
        internal ReferencesPresenterHost(IMainPresenter mainPresenter, MemoryForm form)
            : base(mainPresenter, form.PresenterSettings)
        {
            memoryForm = form;
            memoryForm.ApplySnapshot(this);
        }
    }

    internal sealed partial class ReferencesPresenter : BrowserBase, j.IReferencesPresenter, j.IBrowserPresenter, IDisposable
    {
        public event EventHandler ReferencesUpdated;

        public event EventHandler TreeChanged;

        /// <summary>
        /// The presenter state is the view's reference hierarchy node, which SetPresenterState
        /// restores. A state of any other type reaches the view as null through the as cast.
        /// </summary>
        public override j.ViewState GetPresenterState()
        {
            return referencesView.GetReferenceHierarchyNode();
        }

        public override void SetPresenterState(j.ViewState state)
        {
            referencesView.SetReferenceHierarchyNode(state as PresenterState);
        }

        protected internal override void PresenterSettingsChanged(PropertyChangedEventArgs e)
        {
            base.PresenterSettingsChanged(e);

            // When the associated memory changes, the view is given the context's current profiler
            // and its sizes are recalculated.
            if (e.PropertyName == "AssociateMemory")
            {
                referencesView.Profiler = base.Context.GetProfiler();
                referencesView.RecalculateSizes();
            }
        }


        private void OnOperationCompletedOnHeldBytes(object source, OperationCompletedEventArgs e)
        {
            // Only the current held-bytes request is handled. A completion from a cancelled or
            // replaced request no longer matches the field and is ignored.
            if (heldBytesSizeCalculator == source)
            {
                heldBytesSizeCalculator = null;
                if (e.HasResult)
                {
                    // The pending ids are copied and the pending set is rebuilt with only the ids
                    // that still have no held size. Ids covered by the result are dropped, and
                    // ScheduleBytesRequests requests the rest again.
                    TypeInstanceId[] updated = Helpers.CollectionHelpers.ToArray(
                        heldBytesToGet.Keys);

                    heldBytesToGet = new Dictionary<TypeInstanceId, bool>();

                    foreach (TypeInstanceId instanceId in updated)
                    {
                        if (!ProfilerComparison.HeldInstances.ContainsKey(instanceId))
                            heldBytesToGet.Add(instanceId, true);
                    }

                    referencesView.RecalculateSizes();
                    ScheduleBytesRequests();
                }
                else
                {
                    // Without a result, the pending ids are discarded rather than retried.
                    heldBytesToGet.Clear();
                }
            }
        }

        private void m_OnOperationCompleted(object source, OperationCompletedEventArgs<IDictionary<TypeInstanceId, ExtendedSize>> e)
        {
            if (bytesSizesRequeter == source)
            {
                bytesSizesRequeter = null;

                if (e.HasResult)
                {
                    // Each returned size is added to bytesSizes and its id removed from the
                    // pending set. Add needs the id to be absent, which holds because
                    // AddInstanceSizeRequest only queues ids missing from bytesSizes.
                    foreach (KeyValuePair<TypeInstanceId, ExtendedSize> kvp in e.Result)
                    {
                        bytesSizes.Add(kvp.Key, kvp.Value);

                        bytesSizesToGet.Remove(kvp.Key);
                    }

                    referencesView.RecalculateSizes();
                    ScheduleBytesRequests();
                }
                else
                {
                    bytesSizesToGet.Clear();
                }
            }
        }

        private void OnViewRefreshRequested(object sender, EventArgs e)
        {
            ScheduleBytesRequests();
        }

        private void OnProcessUICommand(object sender, ProcessUICommandEventArgs e)
        {
            // Show details opens the focused node's instance. For a node with only a handle
            // instance, it opens that handle's call stack instead. The command is marked handled
            // even when nothing is focused.
            if (ProfilerCommands.ShowDetailsCommand == e.Command)
            {
                ReferenceItem hierNode = referencesView.FocusedTreeNode;
                if (hierNode != null)
                {
                    if (hierNode.Instance != null)
                    {
                        MainPresenter.SetInstance(hierNode.Instance.InstanceId, true, true);
                    }
                    else if (hierNode.HandleInstance != null)
                    {
                        MainPresenter.SetCallStack(hierNode.HandleInstance.InstanceId, true, true);
                    }
                }

                e.Handled = true;
            }
        }
        private void m_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change rebuilds the tree in place while a valid instance is selected.
            // Sizes are kept and the hierarchy state is restored.
            if (selInstance != null && selInstance.IsValid)
                UpdatePresenters(true);
        }

        public void SetSelectedInstance(TypeInstance instance)
        {
            // Selecting a different instance drops the held children, since they were given for
            // the previous root, and rebuilds the tree from scratch. Selecting the same instance
            // again does nothing.
            if (selInstance != instance)
            {
                heldChildren = null;
                selInstance = instance;

                UpdatePresenters(false);
            }
        }

        public ReferenceItem[] GetReferenceItems()
        {
            return referencesView.GetNodesToCalculateSizes();
        }
        public ReferenceItem SelectedItem
        {
            get { return referencesView.FocusedTreeNode; }
        }

        internal void SetRootInstance(TypeInstance instance, ICollection<TypeInstanceId> heldChildInstances)
        {
            rootInstance = instance;
            heldChildren = heldChildInstances;

            // In held-only mode, the tree is rebuilt with no saved hierarchy state. Outside that
            // mode, the new held children are only stored.
            if (OptionSettings.OnlyIncludeHeldInstances)
            {
                childTree = null;
                InitializeReferenceTree(childTree);
            }
        }

        private void UpdatePresenters(bool descChange)
        {
            // A false descChange means a new selection: collapsedHolded, pending and completed
            // sizes, and held children are all dropped. A true descChange keeps them and captures
            // the current hierarchy state so the rebuilt tree can return to it.
            if (!descChange)
            {
                collapsedHolded = null;

                CancelBytesRequests();

                bytesSizes = new Dictionary<TypeInstanceId, ExtendedSize>();
                heldChildren = null;
            }

            if (collapsedHolded != null)
                collapsedHolded.Clear();
            
            // The flag is reset before the rebuild. GetChildReferences sets it for each level it
            // builds, and it is then copied to the view.
            hasResourceInstances = false;

            PresenterState root = descChange ? referencesView.GetReferenceHierarchyNode() : null;

            // Reference fields are treated as present when there is no primary snapshot.
            referencesView.HasReferenceFields = ProfilerComparison.PrimarySnapshot == SnapshotHeader.Empty || ProfilerComparison.HasAnyReferenceField;

            InitializeReferenceTree(root);

            referencesView.HasResourceInstances = hasResourceInstances;
        }

        private void InitializeReferenceTree(PresenterState root)
        {
            if (OptionSettings.OnlyIncludeHeldInstances)
            {
                // In held-only mode, the tree stays empty until held children exist for the
                // selected instance itself. Meanwhile, the hierarchy state is parked in childTree.
                if (heldChildren == null || rootInstance != selInstance)
                {
                    childTree = root;

                    referencesView.InitializeReferenceTree(null, null, null, false);
                    return;
                }
            }

            if (selInstance != null)
            {
                if (OptionSettings.OnlyIncludeHeldInstances)
                {
                    // The duplicate guard starts empty on every rebuild, so in build order the
                    // first parent to reach a held instance keeps it.
                    if (collapsedHolded == null)
                        collapsedHolded = new Dictionary<TypeInstanceId, bool>();
                    else
                        collapsedHolded.Clear();
                }

                TypeInstance instance = selInstance;

                string infoMsg = GetTypeInfo(ProfilerComparison, instance);

                // The root item itself is not shown. Only its children go to the view, together
                // with the size dictionary and a view over the held instances.
                ReferenceItem referenceTreeRoot = new ReferenceItem(this, null, selInstance, infoMsg, false, null);

                IList<ReferenceItem> childNodes = GetChildReferences(referenceTreeRoot);

                referencesView.InitializeReferenceTree(childNodes, bytesSizes,
                    new Helpers.HeldInstancesView<TypeInstanceId, ExtendedSize>(ProfilerComparison.HeldInstances), false);

                if (root != null)
                {
                    referencesView.SetReferenceHierarchyNode(root);
                }
            }
            else
            {
                referencesView.InitializeReferenceTree(null, null, null, false);
            }
        }

        private string GetTypeInfo(ProfilerComparison profiler, TypeInstance instance)
        {
            string infoMsg;
            string unusedMsg;
            // The type size and instance size parts are skipped, and only the first message is
            // returned; the second is discarded.
            NameFormatter.GetTypeInfoMsg(profiler, NameProvider, instance,
                new ReferenceOptions()
                {
                    SkipTypeSizeInfo = true,
                    SkipInstanceSize = true
                },
                out infoMsg, out unusedMsg);
            return infoMsg;
        }

        internal IList<ReferenceItem> GetChildReferences(
            ReferenceItem parentNode)
        {
            List<ReferenceItem> childNodes = new List<ReferenceItem>();

            TypeInstance instance = parentNode.Instance;

            bool isGCHandle = false;

            if (instance != null)
            {
                bool showGcHandleRoots = ShowGcHandleRoots;

                // References are grouped by target id, each with the fields that hold it. A target
                // reached through several fields becomes one child that lists all of them.
                Dictionary<TypeInstanceId, StructuredField[]> referencesWithFields = new Dictionary<TypeInstanceId, StructuredField[]>();

                if (!instance.ManagedType.IsGCHandlePseudoType)
                {
                    TypeInstanceAndField[] referencesAndFields = instance.GetReferencesAndFields(referencesOption,
                        ReferencesOption.TrueReferences | ReferencesOption.IgnoreValueTypes | ReferencesOption.IncludeFieldInfo, out isGCHandle);

                    foreach (TypeInstanceAndField referenceToInstance in referencesAndFields)
                    {
                        TypeInstance refInstance = ProfilerComparison.GetTypeInstance(referenceToInstance.ToInstanceId);

                        StructuredField field = referenceToInstance.Field;

                        TypeInstanceId instanceId = refInstance.InstanceId;

                        // When GC handle roots are hidden, a reference to a handle is followed to
                        // the handle's target, if it has one, so the child shows the target.
                        if (!showGcHandleRoots && refInstance.ManagedType.IsGCHandlePseudoType)
                        {
                            instanceId = ProfilerComparison.GetGCHandleTarget(instanceId);
                            if (instanceId != TypeInstanceId.Empty)
                                refInstance = ProfilerComparison.GetTypeInstance(instanceId);
                        }

                        // && binds tighter than ||. Outside held-only mode every reference passes;
                        // in held-only mode the target must be a held child not yet placed in the
                        // tree.
                        if (!OptionSettings.OnlyIncludeHeldInstances || heldChildren.Contains(instanceId) && 
                            !collapsedHolded.ContainsKey(instanceId) )
                        {
                            StructuredField[] oldFields;
                            if (referencesWithFields.TryGetValue(instanceId, out oldFields))
                            {
                                if (field != null)
                                {
                                    Helpers.CollectionHelpers.Append(ref oldFields, field);
                                }
                            }
                            else
                            {
                                // A reference without field info still creates an entry, with a
                                // null field array.
                                oldFields = field != null ? new StructuredField[] { field } : null;
                            }
                            referencesWithFields[refInstance.InstanceId] = oldFields;
                        }
                    }
                }
                else
                {
                    // A GC handle instance yields at most one child: its target, together with the
                    // field returned for it.
                    TypeInstanceAndField gcHandleReference = ProfilerComparison.GetGCHandleTargetAndField(instance.InstanceId);

                    TypeInstanceId key = gcHandleReference.ToInstanceId;
                    if (key != TypeInstanceId.Empty && !referencesWithFields.ContainsKey(key))
                    {
                        if (!OptionSettings.OnlyIncludeHeldInstances || heldChildren.Contains(key) && !collapsedHolded.ContainsKey(key))
                        {
                            StructuredField field = gcHandleReference.Field;

                            referencesWithFields.Add(key, field != null ? new StructuredField[] { field } : null);
                        }
                    }
                }

                ReferencesFilter referencesFilter = ProfilerComparison.ReferencesFilter;

                // In additional-only mode, a child is flagged when its reference is additional;
                // otherwise it is flagged when its reference is hidden.
                bool onlyAdditional = base.Context.ShowAdditionalReferencesOnly();
                foreach (KeyValuePair<TypeInstanceId, StructuredField[]> keyandValue in referencesWithFields)
                {
                    TypeInstanceId instanceId = keyandValue.Key;

                    // In held-only mode, marking each child here keeps the same held instance from
                    // being added under another parent later in the rebuild.
                    if (collapsedHolded != null)
                        collapsedHolded[instanceId] = true;

                    bool useHierarchyRoot = false;
                    StructuredField[] fields = keyandValue.Value != null ? keyandValue.Value : ArrayUtilities<StructuredField>.Empty;

                    // The loop stops at the first hit, and a child whose field array is empty is
                    // left unflagged.
                    for (int i = 0; i < fields.Length; i++)
                    {
                        if (onlyAdditional)
                        {
                            if (referencesFilter.IsAdditionalReference(instance.InstanceId, instanceId))
                            {
                                useHierarchyRoot = true;
                                break;
                            }
                        }
                        else
                        {
                            if (referencesFilter.IsReferenceHidden(instance.InstanceId, instanceId))
                            {
                                useHierarchyRoot = true;
                                break;
                            }
                        }
                    }

                    TypeInstance childInstance = ProfilerComparison.GetTypeInstance(instanceId);

                    string infoMsg = GetTypeInfo(ProfilerComparison, childInstance);

                    childNodes.Add(new ReferenceItem(this, parentNode, childInstance, infoMsg, useHierarchyRoot,
                        new ReadOnlyCollection<StructuredField>(fields)));

                    // Flagged children get no size request.
                    if (!useHierarchyRoot)
                    {
                        AddInstanceSizeRequest(instanceId);
                    }
                }

                bool isTruncated;
                // Wrapped resource instances follow the managed children. Each carries its single
                // field, or an empty collection when it has none.
                ResourceInstanceAndField[] resourceReferencesAndFields = instance.GetWrappedResourceInstances(referencesOption, out isTruncated);

                if (resourceReferencesAndFields.Length > 0)
                    hasResourceInstances = true;

                foreach (ResourceInstanceAndField resourceReferenceAndField in resourceReferencesAndFields)
                {
                    ResourceInstanceBase resourceInstance = ProfilerComparison.GetResourceInstance(resourceReferenceAndField.InstanceId);

                    StructuredField[] structuredFields = resourceReferenceAndField.Field != null ? new StructuredField[] { resourceReferenceAndField.Field } : null;

                    childNodes.Add(new ReferenceItem(this, parentNode, resourceInstance, structuredFields != null ? new ReadOnlyCollection<StructuredField>(structuredFields) : ArrayUtilities<StructuredField>.EmptyCollection));
                }
                // One extra placeholder item is appended when the instance was reported as a GC
                // handle or the resource list was truncated.
                if (isGCHandle || isTruncated)
                {
                    childNodes.Add(new ReferenceItem(this));
                }
            }
            // Each call pushes the flag to the view and schedules the sizes just queued. For a
            // node without an instance, nothing is queued.
            referencesView.HasResourceInstances = hasResourceInstances;
            ScheduleBytesRequests();

            return childNodes;
        }

        /// <summary>
        /// Decides whether a node has children without building them. Resources always count. A GC
        /// handle counts only outside held-only mode and only when it has a target. In held-only
        /// mode some reference must be a held child; otherwise any reference counts.
        /// </summary>
        internal bool HasChildren(ReferenceItem node)
        {
            TypeInstance nodeInstance = node.Instance;
            if (nodeInstance != null)
            {
                if (nodeInstance.WrappedResourceInstancesCount > 0)
                    return true;

                if (nodeInstance.ManagedType.IsGCHandlePseudoType)
                {
                    return !OptionSettings.OnlyIncludeHeldInstances && ProfilerComparison.GetGCHandleTarget(nodeInstance.InstanceId) != TypeInstanceId.Empty;
                }

                if (OptionSettings.OnlyIncludeHeldInstances)
                {
                    if (nodeInstance.ReferencesCount == 0)
                        return false;

                    TypeInstanceId[] references = nodeInstance.GetReferences(ReferencesOption.IgnorehArrayRootReferrer | ReferencesOption.IgnoreValueTypes | ReferencesOption.IncludeTypeReferences);
                    foreach (TypeInstanceId referenceId in references)
                    {
                        if (heldChildren.Contains(referenceId))
                        {
                            return true;
                        }
                    }
                    return false;
                }
                else
                {
                    return nodeInstance.GetReferencesCount(ReferencesOption.IgnorehArrayRootReferrer | ReferencesOption.IgnoreValueTypes | ReferencesOption.IncludeTypeReferences) > 0;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Queues the id for held bytes unless it already has a held size, and for byte size unless
        /// it already has one. Only the dictionary keys are used; the bool values are not read.
        /// </summary>
        private void AddInstanceSizeRequest(TypeInstanceId instanceId)
        {
            if (!ProfilerComparison.HeldInstances.ContainsKey(instanceId))
            {
                if (!heldBytesToGet.ContainsKey(instanceId))
                {
                    heldBytesToGet[instanceId] = false;
                }
            }

            if (!bytesSizes.ContainsKey(instanceId))
            {
                if (!bytesSizesToGet.ContainsKey(instanceId))
                {
                    bytesSizesToGet[instanceId] = false;
                }
            }
        }


        /// <summary>
        /// Schedules requests for byte sizes for the objects have don't have size information yet.
        /// </summary>
        private void ScheduleBytesRequests()
        {
            // Each kind of request runs only while the view asks for that refresh. Turning the
            // refresh off cancels the running request but keeps the pending ids for later.
            if (referencesView.RefreshBytesSizes)
            {
                // Calculate size for the object that don't have size information already.
                if (bytesSizesRequeter == null && bytesSizesToGet.Count > 0)
                {
                    bytesSizesRequeter = ProfilerComparison.CalculateSizeWithChildrenAsync(
                        Helpers.CollectionHelpers.ToArray(bytesSizesToGet.Keys), null, null, null);

                    bytesSizesRequeter.Completed += m_OnOperationCompleted;
                }
            }
            else if (bytesSizesRequeter != null)
            {
                bytesSizesRequeter.Cancel();
                bytesSizesRequeter = null;
            }

            if (referencesView.RefreshHeldBytes)
            {
                // The held-bytes batch follows the same rule: a new request starts only when none
                // is running and ids are pending.
                if (heldBytesSizeCalculator == null && heldBytesToGet.Count > 0)
                {
                    heldBytesSizeCalculator = ProfilerComparison.CalculateHeldBytesAsync(
                       Helpers.CollectionHelpers.ToArray(heldBytesToGet.Keys), null, null);

                    heldBytesSizeCalculator.Completed += OnOperationCompletedOnHeldBytes;
                }

            }
            else if (heldBytesSizeCalculator != null)
            {
                heldBytesSizeCalculator.Cancel();
                heldBytesSizeCalculator = null;
            }
        }

        /// <summary>
        /// Each request field is nulled after cancelling, so a late completion fails the source
        /// check in its handler. Both pending sets are emptied.
        /// </summary>
        private void CancelBytesRequests()
        {
            if (bytesSizesRequeter != null)
            {
                bytesSizesRequeter.Cancel();
                bytesSizesRequeter = null;
            }
            bytesSizesToGet.Clear();

            if (heldBytesSizeCalculator != null)
            {
                heldBytesSizeCalculator.Cancel();
                heldBytesSizeCalculator = null;
            }
            heldBytesToGet.Clear();
        }

        #region Overrides

        public override void Dispose()
        {
            // After the base and the requests, the view's command and refresh handlers are
            // detached so the view no longer calls back into this presenter.
            base.Dispose();
            CancelBytesRequests();
            heldChildren = null;

            referencesView.RemoveUpdateCommandHandler(OnUpdateUICommand);
            referencesView.RemoveProcessCommandHandler(OnProcessUICommand);
            referencesView.RefreshRequested -= OnViewRefreshRequested;
        }

        #endregion

        public GaltaVan.NetMemProfiler.Presenters.ReferencesPresenterSettings PresenterSettings
        {
            get
            {
                return OptionSettings;
            }
        }

        private void referencesView_GotFocus(object sender, EventArgs e)
        {
            if (ReferencesUpdated != null)
            {
                ReferencesUpdated(this, e);
            }
        }

        private void referencesView_ViewActivated(object sender, EventArgs e)
        {
            if (TreeChanged != null)
            {
                TreeChanged(this, e);
            }
        }

        private void NavigateToInstance(object sender, ProcessUICommandEventArgs e)
        {
            // Applies a held-instances filter for the focused instance. The command is marked
            // handled even when no instance is focused.
            ReferenceItem hierNode = referencesView.FocusedTreeNode;
            if (hierNode != null && hierNode.Instance != null)
            {
                HeldInstancesFilterDefinition filterDef = new HeldInstancesFilterDefinition(hierNode.Instance);

                MainPresenter.ApplyFilter(filterDef, true, true);
            }

            e.Handled = true;
        }

        private void CanViewInstance(object sender, UpdateUICommandEventArgs e)
        {
            // Enabled only when a focused node has an instance, which is the same check
            // NavigateToInstance makes.
            e.CommandUpdater.Enabled = referencesView.FocusedTreeNode != null && referencesView.FocusedTreeNode.Instance != null;
            e.Handled = true;
        }

        static ReferencesPresenter()
        {
            log = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.ReferencesPresenter");
        }
    }
}
