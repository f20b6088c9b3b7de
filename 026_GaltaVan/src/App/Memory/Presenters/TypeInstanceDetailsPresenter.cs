/*
 * Keeps a graph view in step with the selections in a details panel for one object instance.
 * Selection changes in the references list, the referrers list and the root-path list each turn
 * into node selections or a replacement subgraph in the main graph view. If the view has no handle
 * yet, the request is recorded in pending fields and replayed by OnMainViewLoaded. The class also
 * captures view state, caches the instance's size when a background fetch completes, and on
 * dispose cancels outstanding work and logs its timings.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Metadata.Managed;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;
using i;
using t;

namespace App.Memory.Presenters
{
    public partial class TypeInstanceDetailsPresenter : ControllerBase, IObjectDataSource,
        IBrowserSettings, IDisposable
    {
        public event EventHandler Changed;

        public event ContentRequestedEventHandler ContentRequested;

        /// <summary>
        /// The grid raising this event belongs to the referrers list, so a change of selection
        /// there drives the referrers sync.
        /// </summary>
        private void grid_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.OnReferrersSelectionChanged();
        }

        private void grid_ModelChanged(object sender, EventArgs e)
        {
            this.OnReferencesSelectionChanged();
        }

        /// <summary>
        /// The references sync runs inside the update-data stopwatch, so its cost is added to the
        /// timings logged on dispose.
        /// </summary>
        private void grid_LoadingComplete(object sender, EventArgs e)
        {
            using (StopwatchEx.ActiveStopwatch stopwatch = m_UpdateDataStopwatch.Start())
            {
                OnReferencesSelectionChanged();
            }
        }

        private void m_RootPathsDataSource_SelectionChanged(object sender, GraphChangedArgs e)
        {
            // Other graph changes are ignored; only a change of the selected index resyncs.
            if ((e.Changes & SelectionChanges.SelectedIndex) != 0)
            {
                OnSelectedRootPathsChanged();
            }
        }

        private void m_RootPathsDataSource_ModelChanged(object sender, EventArgs e)
        {
            this.OnSelectedRootPathsChanged();
        }

        /// <summary>
        /// Every sync entry point goes through this gate. It needs a current instance, a main view
        /// whose graph settings enable syncing, and an active source list. The cast throws if the
        /// main view is not a GraphPresenter.
        /// </summary>
        private Boolean SyncWithOtherViews(IBrowserSettings dataSource)
        {
            return this.m_Instance != null && this.m_MainView != null 
                && ((GraphPresenter)m_MainView).GraphSettings.SyncWithOtherViews && dataSource.IsActive();
        }

        /// <summary>
        /// Called when the selected root path has changed.
        /// </summary>
        private void OnSelectedRootPathsChanged()
        {
            if (!SyncWithOtherViews(m_RootPathsDataSource))
            {
                return;
            }

            // The flag is replayed by OnMainViewLoaded once the view is loaded.
            if (!IsHandleCreated())
            {
                m_HandlePendingSelectedRootPathsChanged = true;
                return;
            }
            m_HandlePendingSelectedRootPathsChanged = false;

            PathEntry<TypeInstanceId> entry = m_RootPathsDataSource.SelectedEntry;

            if (entry != null)
            {
                RootGraph<TypeInstanceId> normalMemberGraph = this.m_MainView.InstanceGraph;
                CollapsedRootGraph<TypeInstanceId> collapsedInstanceGraph = this.m_MainView.CollapsedInstanceGraph;
                // The subgraph is built from the uncollapsed instance graph. It must contain
                // instance references, or there are no edges to copy.
                if (collapsedInstanceGraph == null || (normalMemberGraph.Contents & RootGraphContentFlags.InstanceReferences) == 0)
                {
                    return;
                }


                // Walks the selected path one step at a time. matchingSourceNodes holds the graph
                // nodes found for the previous step, and targetNodes collects those of the current
                // step. An edge is copied only when it links a current node to a previous-step
                // node and is marked as a shortest root-path edge. For a path A then B, step A
                // adds only nodes, and step B adds B's nodes plus any B-to-A shortest edge.
                SubRootGraph<TypeInstanceId> subInstanceGraph = new SubRootGraph<TypeInstanceId>();
                NodeSet<GraphNode<TypeInstanceId>> matchingSourceNodes = new NodeSet<GraphNode<TypeInstanceId>>();
                NodeSet<GraphNode<TypeInstanceId>> targetNodes = new NodeSet<GraphNode<TypeInstanceId>>();

                foreach (PathNodeEntry<TypeInstanceId> sourceNode in entry.SelectedPath)
                {
                    foreach (SingleGraphNode<TypeInstanceId> instanceNode in sourceNode.InstanceNodes)
                    {
                        SingleGraphNode<TypeInstanceId> memberInstanceNode 
                            = normalMemberGraph.GetMatchingNode(instanceNode) as SingleGraphNode<TypeInstanceId>;
                        if (memberInstanceNode != null)
                        {
                            targetNodes.Add(memberInstanceNode);
                            subInstanceGraph.AddNode(memberInstanceNode);

                            // On the first step the previous-step set is empty, so no edges are
                            // added.
                            if (matchingSourceNodes != null)
                            {
                                foreach (GraphNode<TypeInstanceId> reference in memberInstanceNode.References)
                                {
                                    if (matchingSourceNodes.Contains(reference))
                                    {
                                        GraphEdgeKey<TypeInstanceId> edgeKey
                                            = new GraphEdgeKey<TypeInstanceId>(memberInstanceNode, reference);
                                        GraphEdgeData<TypeInstanceId> edgeData = normalMemberGraph.GetEdgeData(edgeKey);

                                        if (edgeData != null && edgeData.IsShortestRootPathEdge)
                                        {
                                            subInstanceGraph.AddEdge(new GraphEdge<TypeInstanceId>(edgeKey, edgeData));
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Swaps the two sets, so the current step becomes the previous one, and
                    // empties the other set for reuse without allocating.
                    NodeSet<GraphNode<TypeInstanceId>> tmp = matchingSourceNodes;
                    matchingSourceNodes = targetNodes;
                    targetNodes = tmp;
                    targetNodes.Clear();
                }

                // Swaps the whole graph shown in the main view for just the path's nodes and
                // edges.
                this.m_MainView.ReplaceGraph(subInstanceGraph);
            }

        }

        private void OnReferencesSelectionChanged()
        {
            if (!SyncWithOtherViews(this.m_ReferencesDataSource))
            {
                return;
            }

            // Stores the instance the request was made for, so a replay happens only if that
            // instance is still current when the view loads.
            if (!IsHandleCreated())
            {
                m_PendingReferencesInstance = CurrentInstance;
                return;
            }
            m_PendingReferencesInstance = null;

            using (StopwatchEx.ActiveStopwatch stopwatch = m_TimedOperationStopwatch.Start())
            {
                ReferenceItem[] items = this.m_ReferencesDataSource.GetSelectedItems();
                List<GraphNode<TypeInstanceId>> nodes = new List<GraphNode<TypeInstanceId>>();

                CollapsedRootGraph<TypeInstanceId> collapsedMemberGraph = this.m_MainView.CollapsedInstanceGraph;
                if (collapsedMemberGraph == null)
                {
                    return;
                }

                foreach (ReferenceItem item in items)
                {
                    if (item.Instance != null)
                    {
                        // Items are looked up by instance id in the collapsed graph. A hit is used
                        // only if it is a member instance node that groups several instances, from
                        // which the single node for this id is taken.
                        GraphNode<TypeInstanceId> node = collapsedMemberGraph[item.Instance.InstanceId];
                        if (this.m_MainView.IsMemberInstanceNode(node))
                        {
                            CombinedGraphNode<TypeInstanceId> parentNode = node as CombinedGraphNode<TypeInstanceId>;
                            if (parentNode != null)
                            {
                                SingleGraphNode<TypeInstanceId> memberInstanceNode 
                                    = parentNode.LookupSingleNode(item.Instance.InstanceId);
                                nodes.Add(memberInstanceNode);
                            }
                        }
                    }
                }

                // If no item maps to a graph node, the view falls back to selecting the first
                // selected item's instance.
                if (nodes.Count > 0)
                {
                    this.m_MainView.SelectNodes(nodes, false);
                }
                else
                {
                    ReferenceItem firstItem = this.m_ReferencesDataSource.FirstSelectedItem;
                    if (firstItem != null)
                    {
                        SelectInstance(firstItem.Instance);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the references sync, except that nodes are not filtered by IsMemberInstanceNode,
        /// and the fallback can select a GC root when the first referrer has no instance.
        /// </summary>
        private void OnReferrersSelectionChanged()
        {
            if (!SyncWithOtherViews(this.m_ReferrersDataSource))
            {
                return;
            }

            if (!IsHandleCreated())
            {
                m_PendingReferrersInstance = CurrentInstance;
                return;
            }
            m_PendingReferrersInstance = null;

            ReferrerItem[] items = this.m_ReferrersDataSource.GetSelectedItems();
            List<GraphNode<TypeInstanceId>> nodes = new List<GraphNode<TypeInstanceId>>();

            CollapsedRootGraph<TypeInstanceId> collapsedMemberGraph = this.m_MainView.CollapsedInstanceGraph;
            if (collapsedMemberGraph == null)
            {
                return;
            }

            foreach (ReferrerItem item in items)
            {
                if (item.Instance != null)
                {
                    GraphNode<TypeInstanceId> node = collapsedMemberGraph[item.Instance.InstanceId];
                    CombinedGraphNode<TypeInstanceId> parentNode = node as CombinedGraphNode<TypeInstanceId>;
                    if (parentNode != null)
                    {
                        SingleGraphNode<TypeInstanceId> memberInstanceNode 
                            = parentNode.LookupSingleNode(item.Instance.InstanceId);
                        nodes.Add(memberInstanceNode);
                    }
                }
            }

            if (nodes.Count > 0)
            {
                this.m_MainView.SelectNodes(nodes, false);
                return;
            }

            ReferrerItem firstItem = this.m_ReferrersDataSource.FirstSelectedItem;
            if (firstItem != null)
            {
                if (firstItem.Instance != null)
                {
                    SelectInstance(firstItem.Instance);
                    return;
                }
                // A referrer with no instance may be a root; only then is the root selected.
                if (firstItem.Root != null)
                {
                    SelectRoot(firstItem.Root);
                }
            }
        }

        /// <summary>
        /// The handler unsubscribes itself, so it runs once for each subscription no matter how
        /// often loading state toggles later.
        /// </summary>
        void MainView_IsLoadingChanged(object sender, EventArgs e)
        {
            m_WaitingForMainView = false;
            m_MainView.IsLoadingChanged -= this.MainView_IsLoadingChanged;
            OnMainViewLoaded();
        }

        /// <summary>
        /// Replays requests deferred while the view had no handle. The references and referrers
        /// requests run only if the instance recorded with them still equals the current instance,
        /// which drops requests made for an instance that has since been replaced.
        /// </summary>
        private void OnMainViewLoaded()
        {
            if (m_HandlePendingSelectedRootPathsChanged)
            {
                m_HandlePendingSelectedRootPathsChanged = false;
                OnSelectedRootPathsChanged();
            }
            if (m_PendingReferencesInstance == m_Instance)
            {
                m_PendingReferencesInstance = null;
                OnReferencesSelectionChanged();
            }
            if (m_PendingReferrersInstance == m_Instance)
            {
                m_PendingReferrersInstance = null;
                OnReferrersSelectionChanged();
            }
        }

        /// <summary>
        /// Snapshots the instance, view settings, selected root-path index, both list states and
        /// the browser navigation, so the presenter can be restored later.
        /// </summary>
        public override ViewStateBase CaptureState()
        {
            PresenterState state = new PresenterState();
            state.Instance = CurrentInstance;
            state.ViewSettings = ViewSettings;
            state.SelectedRootPathIndex = m_RootPathsDataSource.SelectedIndex;
            state.ReferrersState = m_ReferrersDataSource.CaptureState();
            state.ReferencesState = m_ReferencesDataSource.CaptureState();
            state.NavigationState = m_Owner.Browser.Navigation.SaveState();
            return state;
        }

        private void OnContentRequested(ContentRequestedEventArgs e)
        {
            if (this.ContentRequested != null)
                this.ContentRequested(this, e);
        }

        /// <summary>
        /// Results arriving without HasResult are ignored, and the fetch operation stays referenced
        /// for later cancellation. The result dictionary must contain the current instance's id, or
        /// the indexer throws.
        /// </summary>
        private void m_TypeInstanceDetails_FetchDataComplete(object sender, OperationCompletedEventArgs<IDictionary<TypeInstanceId, ExtendedSize>> e)
        {
            if (e.HasResult)
            {
                this.m_FetchDataOp = null;

                m_CurrentSizes = e.Result[m_Instance.InstanceId];

                if (m_MainView != null)
                {
                    // The main view gets the displayed sizes, not the value just read.
                    m_MainView.SetInstanceCurrentSize(m_Instance.InstanceId, m_DisplayedSizes);
                }

                OnObjectOrRefObjectDataChanged();
            }
        }

        /// <summary>
        /// If a canceler is present it is cancelled and the timer is not disposed here; otherwise
        /// the timer is disposed. The timer reference is cleared in both cases. Each field is
        /// cleared after use, so repeated calls are harmless.
        /// </summary>
        private void TimedFetchDataOpCancel()
        {
            if (this.m_AsyncOpCanceler != null)
            {
                this.m_AsyncOpCanceler.Cancel();
                this.m_AsyncOpCanceler = null;
            }
            else if (m_DisplayTimer != null)
            {
                m_DisplayTimer.Dispose();
            }
            m_DisplayTimer = null;
            
            if (this.m_FetchDataOp != null)
            {
                m_FetchDataOp.Cancel();
                m_FetchDataOp = null;
            }
        }

        private void OnChanged(EventArgs e)
        {
            if (this.Changed != null)
                this.Changed(this, e);
        }

        /// <summary>
        /// Gets the current instance. May be null.
        /// </summary>
        public TypeInstance CurrentInstance
        {
            get { return m_Instance; }
            // Setting goes through SetInstance with a null second argument rather than writing the
            // field directly.
            set { SetInstance(value, null); }
        }

        public TypeInstanceId CurrentInstanceId
        {
            get
            {
                // A null instance maps to TypeInstanceId.Empty, so callers need no null check.
                if (m_Instance == null)
                {
                    return TypeInstanceId.Empty;
                }
                return m_Instance.InstanceId;
            }
        }

        public IMemProfView ViewSettings
        {
            get { return m_DisplayType; }
        }

        public ManagedType CurrentManagedType
        {
            get { return m_ObjectType; }
        }

        /// <summary>
        /// The base class is disposed first, then the owned helpers and data sources. The main view
        /// is disposed only if it exists. Pending fetch and timer work is cancelled, and both
        /// stopwatches report their totals to the performance logger.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            m_TypeInstanceDetails.Dispose();
            m_DataRetriever.Dispose();

            if (m_MainView != null)
            {
                m_MainView.Dispose();
            }

            m_ReferencesDataSource.Dispose();
            m_ReferrersDataSource.Dispose();

            TimedFetchDataOpCancel();

            m_TimedOperationStopwatch.Report(s_Logger);
            m_UpdateDataStopwatch.Report(s_Logger);
        }

        /// <summary>
        /// Every presenter instance shares one logger for stopwatch reports.
        /// </summary>
        static TypeInstanceDetailsPresenter()
        {
            s_Logger = LoggerManager.GetLogger("$Performance.TypeInstanceDetailsPresenter");
        }

        private sealed partial class PresenterState : ViewStateBase
        {
            /// <summary>
            /// A snapshot without an instance counts as the default state.
            /// </summary>
            public override bool IsDefault
            {
                get { return Instance == null; }
            }

            internal PresenterState()
            {
            }
        }
    }
}
