/*
 * Backs a details view for one selected type instance, along with a list of selected instance ids
 * and the instance's managed type. Selection changes flow through SetSelection, the SelectedType
 * setter or Refresh into InspectedTypeInstanceChanged. That method pushes the instance to the
 * sub-views, starts async held-byte and size calculations, and their completion handlers fill the
 * summary text. Graph updates in UpdateSelectionSequence and RefreshInstances are skipped while
 * graphModel is busy. A one-shot handler is hooked instead, and when it fires,
 * TryUpdateInspectionState retries the pending work if the selection still matches.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using GaltaVan.Diagnostics;
using GaltaVan.Presenters;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Threading;

#endregion Using Directives

namespace Profiler.Views
{
    public partial class TypeInstanceDetailsPresenter2 : PresenterBase, g.IPresenter, g.IComparisonView, IDisposable
    {
        /// <summary>
        /// One logger is shared by every presenter instance; Dispose reports both timers through
        /// it.
        /// </summary>
        private static readonly ILogger logger = LoggerManager.GetLogger("$Performance.TypeInstanceDetailsPresenter");

        /// <summary>
        /// Adds a handler to Refreshed without a lock. The combined delegate is swapped in only if
        /// the field still holds the delegate that was read, and otherwise the loop retries with
        /// the newer value, so concurrent adds are not lost.
        /// </summary>
        public void AddRefreshed(EventHandler handler)
        {
            EventHandler current = Refreshed;
            EventHandler original;
            do
            {
                original = current;
                EventHandler combined = (EventHandler)Delegate.Combine(original, handler);
                current = Interlocked.CompareExchange(ref Refreshed, combined, original);
            }
            while (!ReferenceEquals(current, original));
        }

        /// <summary>
        /// Same compare-and-swap loop as AddRefreshed, using Delegate.Remove; removing a handler
        /// that is not subscribed leaves the delegate unchanged, so the loop exits after one pass.
        /// </summary>
        public void RemoveRefreshed(EventHandler handler)
        {
            EventHandler current = Refreshed;
            EventHandler original;
            do
            {
                original = current;
                EventHandler remaining = (EventHandler)Delegate.Remove(original, handler);
                current = Interlocked.CompareExchange(ref Refreshed, remaining, original);
            }
            while (!ReferenceEquals(current, original));
        }

        public event g.SelectionChangedHandler SelectionChanged
        {
            // Lock-free add: retries the combine until no other thread has replaced
            // selectionChangedHandler between the read and the exchange.
            add
            {
                g.SelectionChangedHandler current = selectionChangedHandler;
                g.SelectionChangedHandler original;
                do
                {
                    original = current;
                    g.SelectionChangedHandler combined = (g.SelectionChangedHandler)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref selectionChangedHandler, combined, original);
                }
                while (!ReferenceEquals(current, original));
            }
            // Lock-free remove, mirroring add; the loop ends once the exchange sees the same
            // delegate that was read.
            remove
            {
                g.SelectionChangedHandler current = selectionChangedHandler;
                g.SelectionChangedHandler original;
                do
                {
                    original = current;
                    g.SelectionChangedHandler remaining = (g.SelectionChangedHandler)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref selectionChangedHandler, remaining, original);
                }
                while (!ReferenceEquals(current, original));
            }
        }

        private void HandleInstanceDeleted(object sender, EventArgs e)
        {
            jK();
        }
        private void HandleSelectedInstancesDeleted(object sender, EventArgs e)
        {
            RefreshInstances();
        }
        private void HandleInspectedDetailsPresenterDirty(object sender, EventArgs e)
        {
            // The timer measures only refreshes triggered by the dirty notification.
            using (timer.Start())
            {
                RefreshInstances();
            }
        }

        private void HandleSelectionSequenceStepSelected(object sender, ChangeEventArgs e)
        {
            // Only steps carrying the Initial flag rebuild the selection sequence; other step
            // changes are ignored here.
            if ((e.q & FakeStackStepTypes.Initial) != 0)
            {
                UpdateSelectionSequence();
            }
        }
        private void HandleSelectionSequenceTypeFilterChanged(object sender, EventArgs e)
        {
            UpdateSelectionSequence();
        }

        /// <summary>
        /// Returns false while graphModel.b is set or the animation controller's bs() is true. In
        /// that case it hooks a handler that later calls TryUpdateInspectionState. The hooked flags
        /// keep repeated calls from subscribing twice. With no graphModel it returns true.
        /// </summary>
        private bool TryUpdateSelection()
        {
            if (graphModel != null)
            {
                K.AnimationController controller = graphModel.f;
                if (graphModel.b)
                {
                    if (!graphChangedHooked)
                    {
                        graphModel.x += HandlePresentationCoordinatorStateChanged;
                        graphChangedHooked = true;
                    }
                    return false;
                }
                if (controller.bs())
                {
                    if (!graphSourceHooked)
                    {
                        controller.Up(HandlePresentationCoordinatorInspectionRequested);
                        graphSourceHooked = true;
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True only when an instance is selected, a graph model exists, and the given view's BZ()
        /// agrees.
        /// </summary>
        private bool IsSelectionSequenceVisible(g.IComparisonView view)
        {
            return (selectedInstance != null
                && graphModel != null
                && view.BZ());
        }

        /// <summary>
        /// Builds a subgraph from the selected entry, one layer per entry group. Edges are kept
        /// only between a node of the current group and nodes gathered from the previous group, and
        /// only when the root graph marks them as shortest root path edges.
        /// </summary>
        private void UpdateSelectionSequence()
        {
            if (IsSelectionSequenceVisible(entryView))
            {
                // While the graph is busy, the rebuild is flagged in pendingRefresh and redone
                // from TryUpdateInspectionState.
                if (!TryUpdateSelection())
                {
                    pendingRefresh = true;
                    return;
                }

                pendingRefresh = false;

                EntrySelection<TypeInstanceId> selection = entryView.SelectedEntry;
                if (selection == null)
                    return;

                CollapsedRootGraph<TypeInstanceId> entryGraph = entryView.K;
                RootGraph<TypeInstanceId> rootGraph = graphModel.a;
                CollapsedRootGraph<TypeInstanceId> rootGraphCollapsed = graphModel.N;

                // Without the collapsed graph, or when the root graph lacks shortest-root-path
                // data, no edge could qualify, so nothing is built.
                if (rootGraphCollapsed == null || (rootGraph.Contents & GraphContents.ShortestRootPaths) == 0)
                    return;

                SubRootGraph<TypeInstanceId> graph = new SubRootGraph<TypeInstanceId>();
                CollectionHelpers.NodeSet<GraphNode<TypeInstanceId>> frontier = new CollectionHelpers.NodeSet<GraphNode<TypeInstanceId>>();
                CollectionHelpers.NodeSet<GraphNode<TypeInstanceId>> nextFrontier = new CollectionHelpers.NodeSet<GraphNode<TypeInstanceId>>();
                foreach (EntryGroup<TypeInstanceId> group in selection.m)
                {
                    foreach (GraphNodeId nodeId in group.F)
                    {

                        // Entry node ids belong to the entry view's collapsed graph and are mapped
                        // back to the matching node of the full root graph; ids with no match are
                        // skipped.
                        GraphNode<TypeInstanceId> collapsed = entryGraph.GetNode(nodeId);

                        SingleGraphNode<TypeInstanceId> node = rootGraph.GetMatchingNode(collapsed);

                        if (node != null)
                        {
                            nextFrontier.Yu(node);
                            graph.AddNode(node);
                            if (frontier != null)
                            {
                                // For the first group the frontier is still empty, so no edges are
                                // added. Example: groups [A] then [B, C] with B referencing A give
                                // nodes A, B, C and the single edge B→A, if it is a
                                // shortest-root-path edge.
                                foreach (GraphNodeId referenceId in node.References)
                                {
                                    GraphNode<TypeInstanceId> nextNode = rootGraphCollapsed.GetNode(referenceId);
                                    if (frontier.Contains(nextNode))
                                    {
                                        GraphEdgeKey<TypeInstanceId> edgeKey = new GraphEdgeKey<TypeInstanceId>(node, nextNode);
                                        GraphEdgeData<TypeInstanceId> edgeData = rootGraph.GetEdgeData(edgeKey);

                                        if (edgeData != null && edgeData.IsShortestRootPathEdge)
                                            graph.AddEdge(new GraphEdge<TypeInstanceId>(node, nextNode, edgeData));
                                    }
                                }
                            }
                        }
                    }

                    // The set gathered while walking this group becomes the frontier for the next
                    // group. The old frontier is cleared and reused as the collector, so only
                    // adjacent groups are ever linked.
                    var tmp = frontier;
                    frontier = nextFrontier;
                    nextFrontier = tmp;
                    nextFrontier.Clear();
                }

                graphModel.wV(graph);
            }
        }

        /// <summary>
        /// Gathers lead nodes for the referrer list's references and passes them to graphModel.QZ.
        /// If there are none, it expands the referrer list's current reference instead. While the
        /// graph is busy, the current selection is stored in pendingInstance and retried later.
        /// </summary>
        private void RefreshInstances()
        {
            if (IsSelectionSequenceVisible(referrerList))
            {
                if (!TryUpdateSelection())
                {
                    pendingInstance = SelectedInstance;
                    return;
                }

                pendingInstance = null;

                using (perfTimer.Start())
                {
                    NodeReference[] references = referrerList.dF();
                    List<GraphNode<TypeInstanceId>> newLeadInstances = new List<GraphNode<TypeInstanceId>>();

                    CollapsedRootGraph<TypeInstanceId> collapsedTiRootGraph = graphModel.N;

                    if (collapsedTiRootGraph == null)
                        return;

                    foreach (NodeReference reference in references)
                    {
                        // References without an instance are skipped.
                        if (reference.H != null)
                        {
                            GraphNode<TypeInstanceId> collapsedNode = collapsedTiRootGraph[reference.H.InstanceId];
                            if (graphModel.Dt(collapsedNode))
                            {
                                // Only combined nodes are resolved to their single node for the
                                // referenced instance; other node kinds add nothing.
                                CombinedGraphNode<TypeInstanceId> combinedNode = collapsedNode as CombinedGraphNode<TypeInstanceId>;
                                if (combinedNode != null)
                                {
                                    SingleGraphNode<TypeInstanceId> leadNode = combinedNode.LookupSingleNode(reference.H.InstanceId);
                                    newLeadInstances.Add(leadNode);
                                }
                            }
                        }
                    }

                    if (newLeadInstances.Count > 0)
                    {
                        graphModel.QZ(newLeadInstances, false);
                    }
                    else
                    {
                        // Fallback when no lead nodes were found: the current referrer's instance
                        // is expanded instead.
                        NodeReference current = referrerList.K;
                        if (current != null)
                        {
                            ExpandInstance(current.H);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the collapsed node for a root referrer and passes it to graphModel.mj only when
        /// DR reports false for it. Null input or a missing collapsed graph does nothing.
        /// </summary>
        private void ExpandRootReferrer(RootReferrer rootReferrer)
        {
            CollapsedRootGraph<TypeInstanceId> collapsedTiRootGraph = graphModel.N;

            if (rootReferrer != null
                && collapsedTiRootGraph != null)
            {
                GraphNode<TypeInstanceId> collapsedNode = collapsedTiRootGraph[rootReferrer];
                if (collapsedNode != null && !graphModel.DR(collapsedNode))
                {
                    graphModel.mj(new GraphNode<TypeInstanceId>[] { collapsedNode }, null);
                }
            }
        }
        /// <summary>
        /// Same as ExpandRootReferrer, but the node is looked up by the instance id.
        /// </summary>
        private void ExpandInstance(TypeInstance ti)
        {
            CollapsedRootGraph<TypeInstanceId> collapsedTiRootGraph = graphModel.N;

            if (ti != null
                && collapsedTiRootGraph != null)
            {
                GraphNode<TypeInstanceId> collapsedNode = collapsedTiRootGraph[ti.InstanceId];
                if (collapsedNode != null && !graphModel.DR(collapsedNode))
                {
                    graphModel.mj(new GraphNode<TypeInstanceId>[] { collapsedNode }, null);
                }
            }
        }

        /// <summary>
        /// One-shot: unhooks itself and clears the flag before retrying, so the next busy check in
        /// TryUpdateSelection can hook it again.
        /// </summary>
        private void HandlePresentationCoordinatorInspectionRequested(object sender, EventArgs e)
        {
            graphSourceHooked = false;
            graphModel.f.Uo(HandlePresentationCoordinatorInspectionRequested);
            TryUpdateInspectionState();

        }
        /// <summary>
        /// One-shot counterpart for graphModel.x, unhooked before retrying the deferred work.
        /// </summary>
        private void HandlePresentationCoordinatorStateChanged(object sender, EventArgs e)
        {
            graphChangedHooked = false;
            graphModel.x -= HandlePresentationCoordinatorStateChanged;
            TryUpdateInspectionState();
        }

        /// <summary>
        /// Replays deferred work. The instance refresh runs only if pendingInstance still equals
        /// the current selection; the comparison also holds when both are null. The same rule
        /// applies to pendingReferrer before jK is called.
        /// </summary>
        private void TryUpdateInspectionState()
        {
            if (pendingRefresh)
            {
                pendingRefresh = false;
                UpdateSelectionSequence();
            }
            if (pendingInstance == selectedInstance)
            {
                pendingInstance = null;
                RefreshInstances();
            }
            if (pendingReferrer == selectedInstance)
            {
                pendingReferrer = null;
                jK();
            }
        }

        /// <summary>
        /// Snapshots the selection, the entry view index, the state of both sub-presenters and
        /// SharedState.U.NK.fB() into one ViewStateData.
        /// </summary>
        public override g.IInstanceSelection CreateViewState()
        {
            return new ViewStateData
            {
                h = SelectedInstance,
                Y = SelectedIds,
                O = entryView.SelectedIndex,
                D = referencePresenter.CreateViewState(),
                ajw = referrerList.CreateViewState(),
                m = SharedState.U.NK.fB()
            };
        }

        /// <summary>
        /// Any state that is not a ViewStateData throws. The saved instance is looked up again by
        /// id in the current profile model. If it no longer exists, the selection is cleared
        /// instead.
        /// </summary>
        public override void RestoreViewState(g.IInstanceSelection state)
        {
            ViewStateData s = state as ViewStateData;
            if (s == null)
                throw new InvalidOperationException("Invalid viewstate");

            TypeInstance newInstance = profileModel.GetTypeInstance((s.h != null) ? s.h.InstanceId : TypeInstanceId.Empty);
            if (newInstance != null)
            {
                SetSelection(newInstance, s.Y);
            }
            else
            {
                SetSelection(null, null);
            }

            // When the selection changes, SetSelection has already passed the instance to
            // referrerList and referencePresenter. Their saved view states are applied after that.
            SharedState.U.NK.fL(s.m);
            referencePresenter.RestoreViewState(s.D);

            referrerList.RestoreViewState(s.ajw);
        }

        private void OnSelectionChanged(g.SelectionChangedArgs e)
        {
            selectionChangedHandler?.Invoke(this, e);
        }

        /// <summary>
        /// Resets everything tied to the previous selection and then shows the current
        /// selectedInstance: running operations are cancelled, deferred work and cached sizes are
        /// dropped, and the summary goes back to unknown sizes. The sub-views get the current
        /// instance, and new size calculations start for it.
        /// </summary>
        private void InspectedTypeInstanceChanged()
        {
            var oldInspectedInstance = SelectedInstance;
            CancelOperations();

            // A still-hooked inspection handler would otherwise retry work for the previous
            // selection.
            if (graphSourceHooked)
            {
                graphModel.f.Uo(HandlePresentationCoordinatorInspectionRequested);
                graphSourceHooked = false;
            }

            pendingInstance = null;
            pendingReferrer = null;
            pendingRefresh = false;

            heldSize = null;
            totalSize = null;

            if (graphModel != null)
            {
                // graphModel.W is cleared first and set again below only when an instance is
                // selected.
                graphModel.W = TypeInstanceId.Empty;
            }

            ResetProperties();

            // oldInspectedInstance holds SelectedInstance, the instance already stored by the
            // caller, so every sub-view is pointed at the current selection or cleared when it is
            // null.
            entryView.f = oldInspectedInstance != null ? oldInspectedInstance.InstanceId : TypeInstanceId.Empty;
            referrerList.oW(oldInspectedInstance);
            referencePresenter.ag(oldInspectedInstance, false);
            selectedInstanceView.d = oldInspectedInstance;
            callStackView.X = oldInspectedInstance != null ? oldInspectedInstance.CallStack : null;

            
            if (graphModel != null && selectedInstance != null)
            {
                graphModel.W = selectedInstance.InstanceId;
            }

            if (selectedInstance != null)
            {
                var instances = new TypeInstanceId[] { selectedInstance.InstanceId };
                // Held bytes are not calculated for GC handle pseudo types, so heldSet stays null
                // for them and heldSize stays unknown.
                if (!selectedType.IsGCHandlePseudoType)
                {
                    heldSet = profileModel.CreateInstanceSet();
                    heldOperation = profileModel.CalculateHeldBytesAsync(instances, heldSet, heldSet);
                    heldOperation.Completed += HandleHeldBytesIdentificationCompleted;
                }
                childSet = profileModel.CreateInstanceSet();
                sizeOperation = profileModel.CalculateSizeWithChildrenAsync(instances, null, childSet, null);
                sizeOperation.Completed += HandleSizeCalculationCompleted;
                // The lambda captures this operation's set in a local, so a failed or cancelled
                // run disposes its own set even after childSet has been replaced by a newer
                // selection.
                var sizeSet = childSet;
                sizeOperation.Completed += (s, args) => { if (!args.HasResult) sizeSet.Dispose(); };
            }
        }

        /// <summary>
        /// On success the result is read for selectedInstance's id; earlier operations are
        /// cancelled whenever the selection changes. The graph model gets the child set, and the
        /// summary is rebuilt with the total size.
        /// </summary>
        private void HandleSizeCalculationCompleted(object sender, OperationCompletedEventArgs<IDictionary<TypeInstanceId, ExtendedSize>> e)
        {
            if (e.HasResult)
            {
                sizeOperation = null;
                totalSize = e.Result[selectedInstance.InstanceId];
                if (graphModel != null)
                {
                    graphModel.mX(selectedInstance.InstanceId, childSet);
                }
                ResetProperties();
            }
        }

        /// <summary>
        /// On success, heldSet is handed to the referrer list and the graph model, and the held
        /// size is read from the profile model. Otherwise the InstanceSet carried in UserState is
        /// disposed.
        /// </summary>
        private void HandleHeldBytesIdentificationCompleted(object sender, OperationCompletedEventArgs e)
        {
            if (e.HasResult)
            {
                referrerList.GI(selectedInstance, heldSet);
                if (graphModel != null)
                {
                    graphModel.mQ(selectedInstance.InstanceId, heldSet);
                }
                heldSize = profileModel.HeldInstances[selectedInstance.InstanceId];
                ResetProperties();
                heldOperation = null;
            }
            else if (e.UserState is InstanceSet set)
            {
                set.Dispose();
            }
        }

        /// <summary>
        /// Ownership rule: while an operation is still running, its set is left to that operation's
        /// completion handlers after Cancel. Once it has finished and the field is null, the set is
        /// disposed here directly. Both set fields are nulled in either case.
        /// </summary>
        private void CancelOperations()
        {
            if (heldOperation != null)
            {
                heldOperation.Cancel();
                heldOperation = null;
            }
            else if (heldSet != null)
            {
                heldSet.Dispose();
            }
            heldSet = null;

            if (sizeOperation != null)
            {
                sizeOperation.Cancel();
                sizeOperation = null;
            }
            else if (childSet != null)
            {
                childSet.Dispose();
            }
            childSet = null;
        }

        private void OnTypeChanged(EventArgs e)
        {
            Refreshed?.Invoke(this, e);
        }

        /// <summary>
        /// Re-resolves the selection against the current profile model after a model change.
        /// Missing ids are dropped from the list. The selected instance is replaced by its current
        /// object or cleared. If the type no longer matches the shared state's type, the type is
        /// cleared too. Listeners are then notified through qg.
        /// </summary>
        protected internal override void Refresh()
        {
            var inspectedTypeInstanceRemoved = false;
            var selectedTypeInstanceRemoved = false;

            var inspectedTypeInstanceChanged = CheckSelectedInstancesExists();
            if (selectedInstance != null)
            {
                // Set whenever an instance is selected, so InspectedTypeInstanceChanged reruns
                // even if the instance still exists.
                selectedTypeInstanceRemoved = true;
                var newTI = profileModel.GetTypeInstance(selectedInstance.InstanceId);
                if (newTI != null)
                {
                    selectedInstance = newTI;
                }
                else
                {
                    selectedInstance = null;
                    if (selectedType != null && (base.SharedState == null || base.SharedState.GetMatchingType(selectedType, true) != selectedType))
                    {
                        inspectedTypeInstanceRemoved = true;
                        selectedType = null;
                    }
                }
            }
            else
            {
                if (selectedType != null)
                {
                    if (base.SharedState == null || base.SharedState.GetMatchingType(selectedType, true) != selectedType)
                    {
                        inspectedTypeInstanceRemoved = true;
                        selectedType = null;
                    }
                }
            }

            if (inspectedTypeInstanceRemoved)
            {
                // Refreshed is raised through qg only when the selected type was dropped.
                this.qg(Refreshed, EventArgs.Empty);
            }

            if (selectedTypeInstanceRemoved || inspectedTypeInstanceChanged)
            {
                InspectedTypeInstanceChanged();
                this.qg(selectionChangedHandler, new g.SelectionChangedArgs(inspectedTypeInstanceChanged));
            }
        }

        /// <summary>
        /// Removes ids that no longer resolve in the profile model and reports whether any were
        /// removed. Example: [A, B, C] with B gone becomes [A, C] and returns true; if none remain,
        /// the shared list n is used.
        /// </summary>
        private bool CheckSelectedInstancesExists()
        {
            var selectedTypeInstanceRemoved = false;

            var existingInstances = new List<TypeInstanceId>(selectedIds.Count);
            for (var i = 0; i < selectedIds.Count; i++)
            {
                if (profileModel.GetTypeInstance(selectedIds[i]) != null)
                    existingInstances.Add(selectedIds[i]);
                else
                    selectedTypeInstanceRemoved = true;
            }

            if (selectedTypeInstanceRemoved)
            {
                if (existingInstances.Count == 0)
                    selectedIds = g.TypeInstanceIdList.n;
                else
                    selectedIds = new g.TypeInstanceIdList(existingInstances);
            }
            return selectedTypeInstanceRemoved;
        }

        public TypeInstance SelectedInstance
        {
            get => selectedInstance;
            set => SetSelection(value, null);
        }

        public TypeInstanceId SelectedInstanceId => selectedInstance != null ? selectedInstance.InstanceId : TypeInstanceId.Empty;

        /// <summary>
        /// A change is detected when the instance id differs or the id list differs by reference
        /// and content. Example: a null list with an empty current list counts as equal, since both
        /// counts are 0 and the loop never runs.
        /// </summary>
        public void SetSelection(TypeInstance inspectedTI, g.TypeInstanceIdList inspectedTIList)
        {
            bool inspectedTIListChanged = false;
            int newInspectedTIListCount = (inspectedTIList != null) ? inspectedTIList.Count : 0;

            if (!ReferenceEquals(inspectedTIList, selectedIds))
            {
                if ((newInspectedTIListCount == selectedIds.Count))
                {
                    for (int i = 0; i < selectedIds.Count; i++)
                    {
                        if (inspectedTIList[i] != selectedIds[i])
                            inspectedTIListChanged = true;
                    }
                }
                else
                {
                    inspectedTIListChanged = true;
                }
            }

            TypeInstanceId currInspectedTIID = (inspectedTI != null) ? inspectedTI.InstanceId : TypeInstanceId.Empty;
            TypeInstanceId inspectedInstID = SelectedInstanceId;
            if (currInspectedTIID != inspectedInstID || inspectedTIListChanged)
            {
                bool typeChanged = false;
                if (inspectedTI != null)
                {
                    // The instance is replaced by the model's own object for its id; an id unknown
                    // to the model throws.
                    inspectedTI = profileModel.GetTypeInstance(inspectedTI.InstanceId);
                    if (inspectedTI == null)
                        throw new ArgumentException("The specified type instance does not exists in the current model.", "value");

                    if (inspectedTI.ManagedType != selectedType)
                    {
                        selectedType = inspectedTI.ManagedType;
                        typeChanged = true;
                    }
                }
                else
                {
                    // Clearing the instance keeps the type only if the shared state still returns
                    // the same type; otherwise it becomes the matching type or null, and a type
                    // change is reported.
                    if (selectedType != null)
                    {
                        var newInspectedType = (base.SharedState != null) ? base.SharedState.GetMatchingType(selectedType, true) : null;
                        if (newInspectedType != selectedType)
                            typeChanged = true;
                        selectedType = newInspectedType;
                    }
                }

                selectedInstance = inspectedTI;
                if (inspectedTIListChanged)
                {
                    // An empty list is stored as the shared list n, and any ids missing from the
                    // model are dropped right away.
                    if (inspectedTIList != null && inspectedTIList.Count > 0)
                        selectedIds = inspectedTIList.TT();
                    else
                        selectedIds = g.TypeInstanceIdList.n;

                    CheckSelectedInstancesExists();
                }

                InspectedTypeInstanceChanged();

                // Listeners hear of the type change before the selection change, and both come
                // after the sub-views are updated.
                if (typeChanged)
                    OnTypeChanged(EventArgs.Empty);

                OnSelectionChanged(new g.SelectionChangedArgs(inspectedTIListChanged));

            }
        }

        public g.TypeInstanceIdList SelectedIds => selectedIds;

        public ManagedType SelectedType
        {
            get => selectedType;
            // A non-null type must be the shared state's own matching type, or this throws.
            // Setting a different type clears the instance and id list and always raises
            // Refreshed. SelectionChanged is raised only if an instance was selected, with a flag
            // telling whether the id list was non-empty.
            set
            {
                if (value != selectedType)
                {
                    if (value != null)
                    {
                        if (base.SharedState == null || base.SharedState.GetMatchingType(value, true) != value)
                            throw new ArgumentException("The specified type does not exist in the current session.");
                    }

                    var hasInstance = (selectedInstance != null);
                    var hasInstances = (selectedIds.Count != 0);

                    selectedType = value;
                    selectedInstance = null;
                    selectedIds = g.TypeInstanceIdList.n;

                    InspectedTypeInstanceChanged();
                    OnTypeChanged(EventArgs.Empty);
                    if (hasInstance)
                    {
                        OnSelectionChanged(new g.SelectionChangedArgs(hasInstances));
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds both summary lines from the instance and the cached held and total sizes, which
        /// are still null until the async calculations finish. With no instance, question-mark
        /// placeholders are shown.
        /// </summary>
        private void ResetProperties()
        {
            var newInstance = selectedInstance;
            if (newInstance != null)
            {
                FormattedSizes title = DisplayNames.Q(newInstance, heldSize, totalSize, profileModel, formatOptions);

                summaryPresenter.q.d = title.h;
                summaryPresenter.q.f = title.a;
            }
            else
            {
                summaryPresenter.q.d = FormattedText.FromPlain("Instance bytes: ?; Held bytes: ?; Reachable bytes: ?");
                summaryPresenter.q.f = FormattedText.FromPlain("Held instances: ?; Reachable instances: ?");
            }
        }

        /// <summary>
        /// Sub-views and the graph model are disposed first, then running operations are cancelled
        /// and their sets released, and finally both timers are reported to the shared logger.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            selectedInstanceView.Dispose();
            callStackView.Dispose();
            if (graphModel != null)
            {
                graphModel.Dispose();
            }
            referrerList.Dispose();
            referencePresenter.Dispose();
            CancelOperations();
            perfTimer.Report(logger);
            timer.Report(logger);
        }

        private sealed partial class ViewStateData : g.IInstanceSelection
        {
            /// <summary>
            /// True when the snapshot holds no selected instance.
            /// </summary>
            public override bool W
            {
                get { return h == null; }
            }

            internal ViewStateData()
            {
            }
        }
    }
}
