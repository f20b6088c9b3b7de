/*
 * Shows the details of one type instance in a memory profiler view: it hands the presented
 * instance to its child controls and builds graph selections that it passes to MemoryData for
 * display. Graph requests made while MemoryData is updating or its animation controller is busy
 * are recorded as pending. A one-shot handler then calls CheckPendings, which retries each request
 * whose instance is still the presented one. ReloadCore cancels or disposes the previous
 * asynchronous size jobs and starts new ones; their Completed handlers store the results and
 * refresh the label. View state captures the instance, its id list, the selection, child-control
 * states and the splitter layout.
 */
using System;
using System.Collections.Generic;
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Threading;

namespace MemoryProfilerUi
{
	public partial class TypeInstanceDetailsPresenter : PresenterBase, ITypeInstanceDetailsPresenter, IPresenterComponent, IDisposable
	{
		public event EventHandler Changed;

		public event ViewModeEventHandler ActionRequested;


		private void graphButtonControl_GraphButtonClicked( object sender, EventArgs e )
		{
			this.ShowReferenceGraph();
		}

		private void graphButtonControl_GraphLayoutCompleted( object sender, EventArgs e )
		{
			this.ShowGraph();
		}

		private void graphButtonControl_GraphLayoutCompletedAlways( object sender, EventArgs e )
		{
			// The stopwatch totals the time spent here; Dispose reports it to PerformanceLogger.
			using( StopwatchEx.ActiveStopwatch timer = graphButtonUpdateTimerEx.Start() )
			{
				this.ShowGraph();
			}
		}

		private void classInstancesControlEx_GroupControlSelectionChanged(
			object sender,
			ObjectGroupingControlSelectionChangedEventArgs e )
		{
			// Only a change to the selected rows redraws the graph; other kinds of tree-list
			// change are ignored.
			if( ( e.ChangeProperties & TreeListControlChangeProperties.SelectionRows ) != 0 )
			{
				ShowSelectedItemGraph();
			}
		}

		private void typeInstanceDetailsWindow_IsDockWindowChanged( object sender, EventArgs e )
		{
			this.ShowSelectedItemGraph();
		}

		/// <summary>
		/// Returns false while MemoryData is recalculating or animating, and subscribes a one-shot
		/// handler that later calls CheckPendings. Each flag keeps repeated calls from subscribing
		/// the same handler twice; the handler clears its own flag when it fires. With no
		/// MemoryData it returns true, and callers must check for null themselves.
		/// </summary>
		private bool CanPresentTypeInstance()
		{
			if( MemoryData != null )
			{
				// The cast requires MemoryData to be a GraphPresenterBase; any other type throws
				// InvalidCastException.
				IAnimationController animationController = ( (GraphPresenterBase)MemoryData ).AnimationController;

				if( MemoryData.IsUpdating )
				{
					if( !mcdHandlerAdded )
					{
						MemoryData.GraphCalcStateChanged += MemoryData_GraphCalcStateChanged;
						mcdHandlerAdded = true;
					}

					return false;
				}
				else if( animationController.IsBusy() )
				{
					if( !gcsHandlerAdded )
					{
						animationController.AddCompletedHandler( graphCalcState_Completed );
						gcsHandlerAdded = true;
					}

					return false;
				}
			}

			return true;
		}

		private bool IsActiveAndOk( IPresenterComponent component )
		{
			return m_PresentedTypeInstance != null && MemoryData != null && component.IsActive();
		}

		/// <summary>
		/// Builds a subgraph from the selected entry's instance groups. Nodes are added for every
		/// group. Edges only join a node to a node of the group just before it, and only when the
		/// edge lies on a shortest root path. For groups A then B, A's nodes get no edges, and each
		/// B node gets edges to the A nodes it references on such a path.
		/// </summary>
		private void ShowSelectedItemGraph()
		{
			if( IsActiveAndOk( classInstancesControlEx ) )
			{
				if( !CanPresentTypeInstance() )
				{
					tibShowGraphPendingEx = true;
					return;
				}

				tibShowGraphPendingEx = false;

				EntryChange<TypeInstanceId> change = classInstancesControlEx.SelectedEntry;
				if( change != null )
				{
					CollapsedRootGraph<TypeInstanceId> changeGraph = classInstancesControlEx.CurrentGraph;
					RootGraph<TypeInstanceId> currentGraph = MemoryData.CalculatedGraph;
					CollapsedRootGraph<TypeInstanceId> typeInstanceGraph = MemoryData.CalculatedClassGraph;

					// Edge data is read from currentGraph, so without full graph contents no
					// subgraph is built at all.
					if ( typeInstanceGraph == null || ( currentGraph.Contents & RootGraphContents.FullGraph ) == 0 )
					{
						return;
					}

					SubRootGraph<TypeInstanceId> subGraph = new SubRootGraph<TypeInstanceId>();

					InstanceSet2<GraphNode<TypeInstanceId>> currentNodes = new InstanceSet2<GraphNode<TypeInstanceId>>();
					InstanceSet2<GraphNode<TypeInstanceId>> nextNodes = new InstanceSet2<GraphNode<TypeInstanceId>>();
					foreach( EntryInstances<TypeInstanceId> entryInstances in change.EntryInstances )
					{
						foreach( GraphNodeId nodeId in entryInstances.Nodes )
						{
							GraphNode<TypeInstanceId> graphNode = changeGraph.GetNode( nodeId );
							SingleGraphNode<TypeInstanceId> localNode = currentGraph.GetMatchingNode( graphNode );
							if( localNode != null )
							{
								nextNodes.Add( localNode );
								subGraph.AddNode( localNode );

								// currentNodes holds the previous group's matched nodes; for the
								// first group it is empty, so no edges are added.
								if( currentNodes != null )
								{
									foreach( GraphNodeId refNodeId in localNode.References )
									{
										GraphNode<TypeInstanceId> refTypeNode = typeInstanceGraph.GetNode( refNodeId );
										if( currentNodes.Contains( refTypeNode ) )
										{
											GraphEdgeKey<TypeInstanceId> edgeKey = new GraphEdgeKey<TypeInstanceId>( localNode, refTypeNode );
											GraphEdgeData<TypeInstanceId> data = currentGraph.GetEdgeData( edgeKey );
											if( data != null && data.IsShortestRootPathEdge )
											{
												subGraph.AddEdge( new GraphEdge<TypeInstanceId>( localNode,
													refTypeNode, data ) );
											}
										}
									}
								}

							}
						}

						// Swapping the two sets and clearing the old one reuses both sets instead
						// of allocating one per group.
						InstanceSet2<GraphNode<TypeInstanceId>> tmp = currentNodes;
						currentNodes = nextNodes;
						nextNodes = tmp;
						nextNodes.Clear();
					}

					MemoryData.ShowItemGraph( subGraph );
				}
			}
		}

		/// <summary>
		/// Maps each selected reference node to the single node for that exact instance inside its
		/// combined node. Nodes are skipped if MemoryData does not contain them or if they are not
		/// combined nodes. If none remain, the focused node's instance is shown instead.
		/// </summary>
		private void ShowGraph()
		{
			if( IsActiveAndOk( memberReferencesTreeListEx ) )
			{
				if( !CanPresentTypeInstance() )
				{
					// CheckPendings compares by reference, so this request is dropped if another
					// instance is presented before the retry.
					pendingGraphInstance = this.Instance;
					return;
				}

				pendingGraphInstance = null;

				using( StopwatchEx.ActiveStopwatch timer = graphButtonUpdateGraphEx.Start() )
				{
					ReferenceNode[] nodes = memberReferencesTreeListEx.GetSelectedNodes();

					List<GraphNode<TypeInstanceId>> graphNodes =
						new List<GraphNode<TypeInstanceId>>();

					CollapsedRootGraph<TypeInstanceId> typeInstanceGraph = MemoryData.CalculatedClassGraph;
					if ( typeInstanceGraph == null )
					{
						return;
					}

					foreach( ReferenceNode node in nodes )
					{
						if( node.Instance != null )
						{
							GraphNode<TypeInstanceId> graphNode = typeInstanceGraph[node.Instance.InstanceId];
							if( MemoryData.ContainsNode( graphNode ) )
							{
								CombinedGraphNode<TypeInstanceId> combinedNode = graphNode as CombinedGraphNode<TypeInstanceId>;
								if ( combinedNode != null )
								{
									SingleGraphNode<TypeInstanceId> singleNode = combinedNode.LookupSingleNode(
										node.Instance.InstanceId );
									graphNodes.Add( singleNode );
								}

							}

						}
					}

					if( graphNodes.Count > 0 )
					{
						MemoryData.ShowItemGraph( graphNodes, false );
					}
					else
					{
						ReferenceNode focusedNode = memberReferencesTreeListEx.FocusedNode;
						if( focusedNode != null )
						{
							ShowTypeInstanceGraph( focusedNode.Instance );
						}
					}
				}
			}
		}

		private void ShowRootGraph( RootReferrer rootReferrer )
		{
			CollapsedRootGraph<TypeInstanceId> typeInstanceGraph = MemoryData.CalculatedClassGraph;
			if ( rootReferrer != null && typeInstanceGraph != null )
			{
				GraphNode<TypeInstanceId> gnTypeInstance = typeInstanceGraph[rootReferrer];

				// Skips the call when the node is already shown, which avoids redrawing the same
				// graph.
				if( gnTypeInstance != null && !MemoryData.IsShowingNode( gnTypeInstance ) )
				{
					MemoryData.ShowItemGraph( new GraphNode<TypeInstanceId>[] { gnTypeInstance },
											  null );
				}
			}
		}

		private void ShowTypeInstanceGraph( TypeInstance itemInstance )
		{
			CollapsedRootGraph<TypeInstanceId> typeInstanceGraph = MemoryData.CalculatedClassGraph;
			if ( itemInstance != null && typeInstanceGraph != null )
			{
				GraphNode<TypeInstanceId> gnTypeInstance = typeInstanceGraph[itemInstance.InstanceId];
				if( gnTypeInstance != null && !MemoryData.IsShowingNode( gnTypeInstance ) )
				{
					MemoryData.ShowItemGraph( new GraphNode<TypeInstanceId>[] { gnTypeInstance }, null );
				}
			}
		}

		/// <summary>
		/// Unsubscribes before retrying so that later completions do not call CheckPendings again.
		/// </summary>
		private void graphCalcState_Completed( object sender, EventArgs e )
		{
			gcsHandlerAdded = false;
			( (GraphPresenterBase)MemoryData ).AnimationController.RemoveCompletedHandler( graphCalcState_Completed );

			CheckPendings();
		}

		private void MemoryData_GraphCalcStateChanged( object sender, EventArgs e )
		{
			mcdHandlerAdded = false;
			MemoryData.GraphCalcStateChanged -= MemoryData_GraphCalcStateChanged;

			CheckPendings();
		}

		/// <summary>
		/// Retries each deferred request. A stored instance only counts while it is still the
		/// presented one. When both are null the test is also true, but ShowGraph then returns at
		/// once through IsActiveAndOk.
		/// </summary>
		private void CheckPendings()
		{
			if( tibShowGraphPendingEx )
			{
				tibShowGraphPendingEx = false;
				ShowSelectedItemGraph();
			}

			if( pendingGraphInstance == m_PresentedTypeInstance )
			{
				pendingGraphInstance = null;
				ShowGraph();
			}

			if( pendingReferenceGraphInstance == m_PresentedTypeInstance )
			{
				pendingReferenceGraphInstance = null;
				ShowReferenceGraph();
			}
		}

		public override IReferenceSnapshot SaveViewState()
		{
			return new PresenterViewState()
			{
				TypeInstance = this.Instance,
				InstanceIds = InstanceIds,
				SelectedIndex = classInstancesControlEx.SelectedIndex,
				FieldsState = fieldValuesControlEx.SaveViewState(),
				ReferencesState = memberReferencesTreeListEx.SaveViewState(),
				LayoutState = detailsLayout.Content.Splitter.SaveState()
			};
		}

		/// <summary>
		/// The instance is looked up again by id in the current MemoryData. If it no longer exists,
		/// the presenter is cleared instead of showing stale data.
		/// </summary>
		public override void RestoreViewState( IReferenceSnapshot viewState )
		{
			PresenterViewState tidpVs = viewState as PresenterViewState;
			if( tidpVs == null )
			{
				throw new InvalidOperationException( "Invalid viewstate" );
			}

			TypeInstance instance = base.MemoryData.GetTypeInstance( tidpVs.TypeInstance != null ? tidpVs.TypeInstance.InstanceId : TypeInstanceId.Empty );
			if( instance != null )
			{
				SetInternalTypeInstance( instance, tidpVs.InstanceIds );
			}
			else
			{
				SetInternalTypeInstance( null, null );
			}

			detailsLayout.Content.Splitter.RestoreState( tidpVs.LayoutState );
			fieldValuesControlEx.RestoreViewState( tidpVs.FieldsState );
			memberReferencesTreeListEx.RestoreViewState( tidpVs.ReferencesState );
		}

		private void OnActionRequested(
			ViewModeEventArgs e
			)
		{
			if( ActionRequested != null )
			{
				ActionRequested( this, e );
			}
		}

		/// <summary>
		/// Order matters here. Running jobs are cancelled and old sets released before new ones are
		/// created. Pending requests for the previous instance are cleared.
		/// CurrentDetailsTypeInstance is reset while the child controls take the new instance and
		/// is set again afterwards.
		/// </summary>
		private void ReloadCore()
		{
			TypeInstance presentedInstance = this.Instance;

			ResetRefClassCalcStates();

			if( gcsHandlerAdded )
			{
				( (GraphPresenterBase)this.MemoryData ).AnimationController.RemoveCompletedHandler( graphCalcState_Completed );
				gcsHandlerAdded = false;
			}

			pendingGraphInstance = null;
			pendingReferenceGraphInstance = null;
			tibShowGraphPendingEx = false;
			membersExtendedSizeBytes = null;
			standaloneExtendedSizeBytes = null;

			if( MemoryData != null )
			{
				MemoryData.CurrentDetailsTypeInstance = TypeInstanceId.Empty;
			}

			UpdateRefsCacheLabel();

			this.classInstancesControlEx.InstanceId =
				presentedInstance != null ? presentedInstance.InstanceId : TypeInstanceId.Empty;
			this.memberReferencesTreeListEx.SetTypeInstance( presentedInstance );
			fieldValuesControlEx.SetTypeInstance( presentedInstance, false );
			sizeBytesControl.TypeInstance = presentedInstance;

			callStackControl.CallStack =
				presentedInstance != null ? presentedInstance.CallStack : null;

			if( MemoryData != null
				&& m_PresentedTypeInstance != null )
			{
				MemoryData.CurrentDetailsTypeInstance = m_PresentedTypeInstance.InstanceId;
			}

			if ( m_PresentedTypeInstance != null )
			{
				TypeInstanceId[] rtArray = new TypeInstanceId[] 
				{
					m_PresentedTypeInstance.InstanceId
				};

				// Held bytes are not calculated for the GC handle pseudo type; only the standalone
				// size job runs for it.
				if ( !RepresentedType.IsGCHandlePseudoType )
				{
					heldBytesSet = base.MemoryData.CreateInstanceSet();
					heldBytesJob = base.MemoryData.CalculateHeldBytesAsync( rtArray, heldBytesSet, heldBytesSet );
					heldBytesJob.Completed += heldBytesJob_Completed;
				}

				instanceSet = base.MemoryData.CreateInstanceSet();

				standaloneSizeJob =
					base.MemoryData.CalculateSizeWithChildrenAsync( rtArray, null, instanceSet, null );

				standaloneSizeJob.Completed += standaloneSizeJob_Completed;
				// The lambda captures this local, not the field, so a later reload that replaces
				// instanceSet cannot make it dispose the wrong set. The set is disposed only when
				// the job ends without a result.
				InstanceSet sizeSet = instanceSet;
				standaloneSizeJob.Completed += ( s, args ) => { if ( !args.HasResult ) sizeSet.Dispose(); };
			}
		}

		/// <summary>
		/// Clearing the job reference means that ResetRefClassCalcStates will later dispose
		/// instanceSet instead of cancelling a finished job. The set is also registered with
		/// MemoryData under the presented id.
		/// </summary>
		private void standaloneSizeJob_Completed( object sender, OperationCompletedEventArgs<IDictionary<TypeInstanceId, ExtendedSize>> e )
		{
			if ( e.HasResult )
			{
				standaloneSizeJob = null;
				standaloneExtendedSizeBytes = e.Result[m_PresentedTypeInstance.InstanceId];

				if ( MemoryData != null )
				{
					MemoryData.SetInstanceSet( m_PresentedTypeInstance.InstanceId, instanceSet );
				}

				UpdateRefsCacheLabel();
			}
		}

		/// <summary>
		/// On success the held set goes to the reference tree and to MemoryData, and the held size
		/// is read back from MemoryData.HeldInstances. Without a result, the set passed as the
		/// job's user state is disposed.
		/// </summary>
		private void heldBytesJob_Completed( object sender, OperationCompletedEventArgs e )
		{
			if ( e.HasResult )
			{
				memberReferencesTreeListEx.SetHeldInstanceSet( m_PresentedTypeInstance, heldBytesSet );
				if ( MemoryData != null )
				{
					MemoryData.SetHeldSet( m_PresentedTypeInstance.InstanceId, heldBytesSet );
				}

				membersExtendedSizeBytes = base.MemoryData.HeldInstances[ m_PresentedTypeInstance.InstanceId ];
				UpdateRefsCacheLabel();				
				heldBytesJob = null;
			}
			else
			{
				InstanceSet instanceSet = e.UserState as InstanceSet;
				if ( instanceSet != null )
				{
					instanceSet.Dispose();
				}
			}
		}

		/// <summary>
		/// A job that is still running is cancelled, and its own Completed handlers dispose its set
		/// when there is no result. A finished job's set is disposed here. Both fields are nulled
		/// either way, so a second call does nothing.
		/// </summary>
		private void ResetRefClassCalcStates()
		{
			if( heldBytesJob != null )
			{
				heldBytesJob.Cancel();
				heldBytesJob = null;
			}
			else if( heldBytesSet != null )
			{
				heldBytesSet.Dispose();
			}

			heldBytesSet = null;

			if( standaloneSizeJob != null )
			{
				standaloneSizeJob.Cancel();
				standaloneSizeJob = null;
			}
			else if( instanceSet != null )
			{
				instanceSet.Dispose();
			}

			instanceSet = null;
		}

		private void OnChanged( EventArgs e )
		{
			if( this.Changed != null )
			{
				this.Changed( this, e );
			}
		}

		/// <summary>
		/// Keeps only the ids that MemoryData can still resolve, in their original order, and
		/// returns whether any were dropped. For [a, b, c] with b gone, the result is [a, c] and
		/// true. If every id is gone, the shared TypeInstanceList.Empty is used. When nothing is
		/// removed, the list object is left unchanged.
		/// </summary>
		private bool FilterNodeIds()
		{
			bool anyRemoved = false;
			List<TypeInstanceId> keptIds = new List<TypeInstanceId>( m_NodeIds.Count );
			for( int i = 0; i < m_NodeIds.Count; i++ )
			{
				if( base.MemoryData.GetTypeInstance( m_NodeIds[i] ) != null )
				{
					keptIds.Add( m_NodeIds[i] );
				}
				else
				{
					anyRemoved = true;
				}
			}

			if( anyRemoved )
			{
				if( keptIds.Count == 0 )
				{
					m_NodeIds = TypeInstanceList.Empty;
				}
				else
				{
					m_NodeIds = new TypeInstanceList( keptIds );
				}
			}

			return anyRemoved;
		}

		#region ITypeInstanceDetailsPresenter Members

		/// <summary>
		/// Setting the instance through this property passes null as the id list, so any previous
		/// list is discarded.
		/// </summary>
		public TypeInstance Instance
		{
			get
			{
				return m_PresentedTypeInstance;
			}
			set
			{
				SetInternalTypeInstance( value, null );
			}
		}

		public TypeInstanceId InstanceId
		{
			get
			{
				if( m_PresentedTypeInstance == null )
				{
					return TypeInstanceId.Empty;
				}

				return m_PresentedTypeInstance.InstanceId;
			}
		}

		public TypeInstanceList InstanceIds
		{
			get
			{
				return m_NodeIds;
			}
		}

		public ManagedType ManagedType
		{
			get
			{
				return this.RepresentedType;
			}
		}

		#endregion

		/// <summary>
		/// MemoryData is disposed here as well, so this presenter owns it. Pending size jobs are
		/// cancelled after the child controls are disposed, and the accumulated stopwatch totals
		/// are logged last.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			sizeBytesControl.Dispose();
			callStackControl.Dispose();
			if( MemoryData != null )
			{
				MemoryData.Dispose();
			}
			memberReferencesTreeListEx.Dispose();
			fieldValuesControlEx.Dispose();
			ResetRefClassCalcStates();
			graphButtonUpdateGraphEx.Report( PerformanceLogger );
			graphButtonUpdateTimerEx.Report( PerformanceLogger );
		}

		/// <summary>
		/// One performance logger is shared by all presenters of this type.
		/// </summary>
		static TypeInstanceDetailsPresenter()
		{
			PerformanceLogger = LoggerManager.GetLogger( "$Performance.TypeInstanceDetailsPresenter" );
		}

		private sealed partial class PresenterViewState : IReferenceSnapshot
		{
			/// <summary>
			/// A state saved with no instance counts as empty.
			/// </summary>
			public override bool IsEmpty
			{
				get
				{
					return TypeInstance == null;
				}
			}

			internal PresenterViewState()
			{
			}
		}
	}

}
