/*
 * Highlights the nodes and edges of a root-path subgraph inside the presenter's visual graph, and
 * can gather them into one visual group that the layout keeps together. Each VisualGraph gets its
 * own state in a weak table, and the m_ fields mirror the state of the current graph;
 * VisualGraphChanged re-syncs them when the presenter swaps graphs. The async entry points first
 * map subgraph items to visual elements on a background task, check for cancellation and confirm
 * the graph did not change, then refresh appearances, selection and layout between
 * Canvas.BeginAnimations and EndAnimations. UpdateStateAsync and CreateStateAsync build the group
 * for a newly built graph, and the IGraphHighlightProvider callbacks draw the highlight from
 * m_highlightedElements.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;
using System;
using System.Linq;
using GaltaVan.Threading;
using System.Runtime.CompilerServices;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public class RootPathHighlighter<T> : IGraphHighlightProvider 
        where T : IEquatable<T>
    {
        /// <summary>
        /// Source of the visual graph, canvas, selection, layout and appearance refresh used by
        /// every operation here.
        /// </summary>
        GraphPresenter<T> m_presenter;

		/// <summary>
		/// Root-path subgraph of the current visual graph, mirroring its state; the
		/// IsEdgeHighlighted and IsNodeHighlighted queries read it, and UpdateStateAsync falls back
		/// to it.
		/// </summary>
		SubRootGraph<T> m_rootPathsGraph;
        /// <summary>
        /// Grouping flag of the current visual graph, used by UpdateStateAsync when the state has
        /// no value of its own.
        /// </summary>
        bool groupRootPaths;

		internal RootPathHighlighter( GraphPresenter<T> presenter )
		{
			this.m_presenter = presenter;
		}

		/// <summary>
		/// Per-visual-graph record of the subgraph, the grouping choice, the group and the
		/// highlighted visual elements.
		/// </summary>
		class RootPathHighlighterState : HighlighterState
        {
			internal SubRootGraph<T> RootPathsGraph;
			/// <summary>
			/// Nullable so UpdateStateAsync can tell "never set" apart from false and fall back to
			/// the groupRootPaths field.
			/// </summary>
			internal bool? GroupRootPaths;
			/// <summary>
			/// Set by GroupPendingRootPaths; while true, UpdateStateAsync ignores any fading-out
			/// root-path group, so a fresh group fades in instead of inheriting the old bounds.
			/// </summary>
			internal bool ResetGroup;
			internal VisualGroup RootPathsGroup;
			internal HashSet<VisualGraphElement> HighlightedElements = new HashSet<VisualGraphElement>();

			/// <summary>
			/// Needed by ConditionalWeakTable.GetOrCreateValue, which creates missing entries
			/// through a parameterless constructor.
			/// </summary>
			public RootPathHighlighterState()
            {
            }

			internal RootPathHighlighterState(SubRootGraph<T> rootPathsGraph,
				VisualGroup rootPathsGroup,
				HashSet<VisualGraphElement> highlightedElements)
            {
                this.RootPathsGraph = rootPathsGraph;
                this.RootPathsGroup = rootPathsGroup;
                this.HighlightedElements = highlightedElements;
            }
        }

        /// <summary>
        /// Marks the root-path group through its Data, so a group can be recognised by reference
        /// among the FadeOutGroups of a change set.
        /// </summary>
        static readonly object RootPathGroupKey = new object();

        /// <summary>
        /// Weak keys let a state live exactly as long as its VisualGraph, without this highlighter
        /// keeping old graphs alive.
        /// </summary>
        ConditionalWeakTable<VisualGraph, RootPathHighlighterState> highlighterState = new ConditionalWeakTable<VisualGraph, RootPathHighlighterState>();

        /// <summary>
        /// Returns null only for a null graph; otherwise the first access creates an empty state
        /// with no group and a null GroupRootPaths.
        /// </summary>
        private RootPathHighlighterState GetState(VisualGraph visualGraph)
        {
            if(visualGraph == null)
                return null;
            return this.highlighterState.GetOrCreateValue(visualGraph);
        }

		/// <summary>
		/// The appearance callbacks read this set. VisualGraphChanged points it at the state's set,
		/// so later in-place edits by UpdateHighlightedElements show up without another sync.
		/// </summary>
		HashSet<VisualGraphElement> m_highlightedElements = new HashSet<VisualGraphElement>();

		/// <summary>
		/// Highlights rootPaths without grouping; a null rootPaths yields an empty set and so
		/// clears all highlights. If a group exists it is removed and the graph is laid out again
		/// around the stable item.
		/// </summary>
		public async Task HighlightRootPathsAsync( 
			SubRootGraph<T> rootPaths, 
			GraphNode<T> stableItem, 
			bool animate,
			OpInfoToken opInfo )
		{
            // Captured before the await so that a graph swap during the background work is
            // detected below.
            VisualGraph visualGraph = this.m_presenter.VisualGraph;
            var state = GetState(visualGraph);

			HashSet<VisualGraphElement> highlightedElements = await GetHighlightedElementsAsync(visualGraph, rootPaths, opInfo);
			opInfo.CheckCancelled();

			if (visualGraph != this.m_presenter.VisualGraph)
			{
				throw new InvalidOperationException("The VisualGraph must not change without cancelling interactive operations.");
			}

            // State and field are both written so the callbacks and any later UpdateStateAsync on
            // this graph agree.
            state.RootPathsGraph = this.m_rootPathsGraph = rootPaths;
            state.GroupRootPaths = this.groupRootPaths = false;

			this.UpdateHighlightedElements(state, highlightedElements );

			// A relayout is needed only when a group existed, because removing it frees the
			// layout; with no group, only the selection changes.
			if (state.RootPathsGroup != null)
            {
				m_presenter.VisualGraph.RemoveVisualGroup(state.RootPathsGroup);
				VisualGraphChanges vgc = null;
                if(animate)
                {
					// When animating, the removed group is passed as a fade-out so the layout can
					// animate it away.
					vgc = new VisualGraphChanges();
					vgc.FadeOutGroups.Add(state.RootPathsGroup);

				}
				state.RootPathsGroup = null;


				// The stable node keeps its screen position during the layout; if the item has no
				// visual node, a selected node is used instead.
				VisualNode stableNode = this.m_presenter.GetVisualNode(stableItem, true);
				if (stableNode == null)
				{
					// Try to use a stable selected node instead
					stableNode = m_presenter.FindStableNode(visualGraph, null, m_presenter.FullSelection);
				}

				m_presenter.Canvas.BeginAnimations();

				try
				{
					// Select first to make sure no selected nodes are filtered away
					SelectStableItem(stableItem);
					m_presenter.PerformLayout(animate ? GraphAnimation.All : GraphAnimation.None, stableNode, vgc);
				}
				finally
				{
					m_presenter.Canvas.EndAnimations();
				}

			} else if(stableItem != null)
            {
				SelectStableItem(stableItem);

			}

		}

		/// <summary>
		/// Same as HighlightRootPathsAsync but turns grouping on and builds the group at once, with
		/// fixedLayers passed through to the layout.
		/// </summary>
		public async Task GroupAndHighlightRootPaths(
			SubRootGraph<T> rootPaths,
			GraphNode<T> stableItem,
			bool[] fixedLayers,
			OpInfoToken opInfo )
		{
			VisualGraph visualGraph = this.m_presenter.VisualGraph;

			HashSet<VisualGraphElement> highlightedElements = await GetHighlightedElementsAsync(visualGraph, rootPaths, opInfo);
			opInfo.CheckCancelled();

			if (visualGraph != this.m_presenter.VisualGraph)
			{
				throw new InvalidOperationException("The VisualGraph must not change without cancelling interactive operations.");
			}

			var state = GetState(visualGraph);
			state.RootPathsGraph = this.m_rootPathsGraph = rootPaths;
			state.GroupRootPaths = this.groupRootPaths = true;

			m_presenter.Canvas.BeginAnimations();
			try
			{
				// Must run before GroupRootPaths, which fills the group from
				// state.HighlightedElements and reads m_rootPathsGraph set just above.
				this.UpdateHighlightedElements(state, highlightedElements);
				SelectStableItem(stableItem);
				GroupRootPaths(stableItem, fixedLayers);
			}
			finally
			{
				m_presenter.Canvas.EndAnimations();
			}
		}

		/// <summary>
		/// Maps each subgraph node and edge to its visual element on the thread pool, using strict
		/// id matching; items with no visual counterpart are skipped. CheckCancelled runs per item,
		/// so a cancellation ends the task with an exception. A null subgraph gives an empty set.
		/// </summary>
		private async Task<HashSet<VisualGraphElement>> GetHighlightedElementsAsync(VisualGraph visualGraph, SubRootGraph<T> rootPathsGraph, OpInfoToken opInfo)
		{
			HashSet<VisualGraphElement> highlightedElements = new HashSet<VisualGraphElement>();

			if (rootPathsGraph != null)
			{
				await Task.Run(() =>
				{
					foreach (GraphNode<T> node in rootPathsGraph.Nodes)
					{
						opInfo.CheckCancelled();

						VisualNode viewNode = GraphPresenter<T>.GetVisualNode(visualGraph, node, true /*strictIds*/ );
						if (viewNode != null)
						{
							highlightedElements.Add(viewNode);
						}
					}

					foreach (GraphEdgeKey<T> edge in rootPathsGraph.Edges)
					{
						opInfo.CheckCancelled();

						VisualNode fromViewNode = GraphPresenter<T>.GetVisualNode(visualGraph, edge.FromNode, true /*strictIds*/ );
						VisualNode toViewNode = GraphPresenter<T>.GetVisualNode(visualGraph, edge.ToNode, true /*strictIds*/ );
						// An edge is highlighted only if the visual graph holds an edge between
						// the two mapped nodes.
						VisualEdge viewEdge = visualGraph.GetVisualEdge(fromViewNode, toViewNode);

						if (viewEdge != null)
						{
							highlightedElements.Add(viewEdge);
						}
					}
				});
			}

			return highlightedElements;
		}

		/// <summary>
		/// Replaces the full selection with just the stable item, or clears it when the item is
		/// null.
		/// </summary>
		void SelectStableItem(GraphNode<T> stableItem)
		{
			m_presenter.Canvas.BeginAnimations();

			try
			{
				if( stableItem != null )
				{
					m_presenter.FullSelection = new GraphSelection( new[] { stableItem.Id } );
                }
				else
				{
					m_presenter.FullSelection = GraphSelection.Empty;

				}
			}
			finally
			{
				m_presenter.Canvas.EndAnimations();
			}
				

		}

        /// <summary>
        /// Records a grouping request for a graph whose group is built later by UpdateStateAsync; a
        /// null or empty subgraph is ignored and leaves the state untouched.
        /// </summary>
        internal void GroupPendingRootPaths(VisualGraph visualGraph, SubRootGraph<T> rootPaths)
        {
            if(rootPaths != null && rootPaths.Nodes.Count > 0)
            {
				var state = this.GetState(visualGraph);
                state.RootPathsGraph = rootPaths;
				state.GroupRootPaths = true;
				state.ResetGroup = true;
			}
        }

		/// <summary>
		/// Rebuilds the root-path group from the current state and lays out again. With 3 subgraph
		/// nodes and an existing group, the group is cleared and refilled with no fade-in. With an
		/// empty subgraph the group is removed and faded out, so ContentsGroup becomes null.
		/// </summary>
		public void GroupRootPaths(GraphNode<T> stableItem, bool[] fixedLayers)
        {
			m_presenter.Canvas.BeginAnimations();

			try
			{
				VisualGraph visualGraph = m_presenter.VisualGraph;
				var state = GetState(visualGraph);
				VisualGraphChanges vgc = new VisualGraphChanges();

				if (state.RootPathsGroup != null)
				{
					if (m_rootPathsGraph == null || m_rootPathsGraph.Nodes.Count == 0)
					{
						m_presenter.VisualGraph.RemoveVisualGroup(state.RootPathsGroup);
						vgc.FadeOutGroups.Add(state.RootPathsGroup);

						state.RootPathsGroup = null;
					}
					else
					{
						state.RootPathsGroup.Clear();
					}
				}

				if (m_rootPathsGraph != null && m_rootPathsGraph.Nodes.Count > 0)
				{
					if (state.RootPathsGroup == null)
					{
						state.RootPathsGroup = m_presenter.VisualGraph.AddVisualGroup(RootPathGroupKey);
						vgc.FadeInGroups.Add(state.RootPathsGroup);
					}

					AddGroupElements(state.HighlightedElements, state.RootPathsGroup, vgc);
				}

				// ContentsGroup receives the group, or null when no group remains.
				m_presenter.ContentsGroup = state.RootPathsGroup;

				VisualNode stableNode = m_presenter.GetVisualNode(stableItem, true );
				if( stableNode == null )
				{
					// Try to use a stable selected node instead
					stableNode = m_presenter.FindStableNode( visualGraph, null, m_presenter.FullSelection );
				}

				m_presenter.PerformLayout( GraphAnimation.All, stableNode, vgc, fixedLayers);

				// Unless the view fits all contents, the group is centred around the stable node
				// over the layout animation time.
				if(state.RootPathsGroup != null)
                {
                    if(!m_presenter.Settings.FitContents)
                    {
						m_presenter.CenterGroup(state.RootPathsGroup, stableNode, m_presenter.GetAnimationDuration( m_presenter.LayoutAnimationDuration));
					}
				} 

			}
			finally
			{
				m_presenter.Canvas.EndAnimations();
			}
		}

        /// <summary>
        /// Refreshes the union of old and new elements, so both removed and added highlights are
        /// redrawn. Old {A,B} and new {B,C} give changed {A,B,C}. A null new set clears every
        /// highlight.
        /// </summary>
        void UpdateHighlightedElements(RootPathHighlighterState state, HashSet<VisualGraphElement> newHighlightedElements)
		{
			HashSet<VisualGraphElement> changedElements = new HashSet<VisualGraphElement>();
			foreach(var element in state.HighlightedElements)
            {
				changedElements.Add(element);
			}

			// Cleared in place rather than replaced, keeping the set shared with
			// m_highlightedElements.
			state.HighlightedElements.Clear();
            if(newHighlightedElements != null)
            {
                foreach(var element in newHighlightedElements)
                {
					state.HighlightedElements.Add(element);
					changedElements.Add(element);
                }
            }

            this.m_presenter.UpdateElementAppearances(changedElements, this.m_presenter.ChangesAnimationDuration);
		}

        /// <summary>
        /// True only when the edge exists in the full graph (its edge data is non-null) and is also
        /// in the root-path subgraph; a null subgraph gives false.
        /// </summary>
        internal static bool IsEdgeHighlighted(RootGraph<T> fullGraph, SubRootGraph<T> rootPathsGraph, GraphNode<T> fromNode, GraphNode<T> toNode)
        {
			if (rootPathsGraph != null )
			{
                var edge = new GraphEdgeKey<T>(fromNode, toNode);
                if (fullGraph.GetEdgeData(edge) != null)
                {
                    return rootPathsGraph.Edges.Contains(edge);
                }
			}

            return false;
        }

		public bool IsEdgeHighlighted(GraphNode<T> fromNode, GraphNode<T> toNode)
		{
            return IsEdgeHighlighted(this.m_presenter.FullRootGraph, this.m_rootPathsGraph, fromNode, toNode);
		}

		public bool IsNodeHighlighted(SingleGraphNode<T> node)
		{
			if (m_rootPathsGraph != null)
			{
				return m_rootPathsGraph.Nodes.Contains(node);
			}

			return false;
		}

		public SubRootGraph<T> RootPathsGraph => m_rootPathsGraph;

        /// <summary>
        /// True while any element is highlighted or a group exists for the current visual graph.
        /// </summary>
        public bool HasHighLight
        {
			get
			{
				var state = GetState(m_presenter.VisualGraph);
				return state != null && (state.HighlightedElements.Count > 0 || state.RootPathsGroup != null);
			}
        }

        /// <summary>
        /// Clears group, highlights and subgraph at once, with no animation or layout;
        /// GroupRootPaths in the state is left as it was.
        /// </summary>
        public void Reset()
		{
			var state = this.GetState(this.m_presenter.VisualGraph);
            if(state != null)
            {
				if (state.RootPathsGroup != null)
				{
					this.m_presenter.VisualGraph.RemoveVisualGroup(state.RootPathsGroup);
					state.RootPathsGroup = null;
				}

				state.HighlightedElements.Clear();
				state.RootPathsGraph = m_rootPathsGraph = null;

			}
			this.m_highlightedElements.Clear();
		}

		/// <summary>
		/// Blocks until HighlightRootPathsAsync finishes with a null subgraph, clearing highlights
		/// and fading out any group.
		/// </summary>
		public void RemoveHighLights( )
		{
			HighlightRootPathsAsync( null, null, true, OpInfoToken.Empty ).Wait();
		}

        /// <summary>
        /// Copies the new graph's state into the fields the callbacks read; a null GroupRootPaths
        /// counts as false.
        /// </summary>
        public void VisualGraphChanged()
        {
			var state = this.GetState(this.m_presenter.VisualGraph);
			this.m_highlightedElements = state.HighlightedElements;
			this.m_rootPathsGraph = state.RootPathsGraph;
			this.groupRootPaths = state.GroupRootPaths == true;
		}

        NodeAppearance IGraphHighlightProvider.GetNodeAppearance(VisualNode node, NodeAppearance currAppearance)
        {
            // Nodes without an outline are returned unchanged.
            if (this.m_highlightedElements.Contains(node) && currAppearance.Outline != null)
            {
                // Doubles the outline width, for example 1.5 to 3; a null width stays null.
                double? penWidth = currAppearance.Outline.Width * 2;
                var na = new NodeAppearance(currAppearance)
                {
                    Outline = new PenAppearance
                    {
                        Color = currAppearance.Outline.Color,
                        Width = penWidth
                    }
                };
                return na;
            }

            return currAppearance;

        }

        EdgeAppearance IGraphHighlightProvider.GetEdgeAppearance(VisualEdge edge, EdgeAppearance currAppearance)
        {
            // Edges are restyled only when they have a line appearance and their Data is
            // GraphEdgeData<T>, whose edge type picks the highlighted style.
            if(this.m_highlightedElements.Contains(edge))
            {
                LineAppearance linePattern = currAppearance.Line;
                if (linePattern != null)
                {
                    var edgeData = edge.Data as GraphEdgeData<T>;
                    if(edgeData != null)
                        return HighlightHelper.GetHighlightedEdgeAppearance(edge, currAppearance, linePattern, edgeData.EdgeType);
                }
            }

            return currAppearance;
        }

        CanvasLayer? IGraphHighlightProvider.GetGraphElementLayer(VisualGraphElement element)
        {
            // Highlighting never moves an element to another canvas layer.
            return null;
        }

		/// <summary>
		/// Fills in the state of a newly built visual graph, giving the state's own subgraph and
		/// grouping flag priority over the fields. If the change set is fading out a root-path
		/// group, the new group takes over its bounds and the fade-out is cancelled, so the group
		/// appears to persist.
		/// </summary>
		public async Task UpdateStateAsync(VisualGraph visualGraph, VisualGraphChanges visualGraphChanges, OpInfoToken opInfo)
		{
			var state = GetState(visualGraph);
            var rootPathsGraph = state.RootPathsGraph ?? this.m_rootPathsGraph;
			var groupRootPaths = state.GroupRootPaths ?? this.groupRootPaths;

			HashSet<VisualGraphElement> highlightedElements = await GetHighlightedElementsAsync(visualGraph, rootPathsGraph, opInfo);
			opInfo.CheckCancelled();

			var data = visualGraph.Data;

            VisualGroup prevVisualGroup = null;

            // After GroupPendingRootPaths, the old group is deliberately not reused.
            if(!state.ResetGroup )
            {
				foreach (var group in visualGraphChanges.FadeOutGroups)
				{
					if (group.Data == RootPathGroupKey)
					{
						prevVisualGroup = group;
						break;
					}
				}
			}

            VisualGroup visualGroup = null;

            if(rootPathsGraph != null && groupRootPaths)
            {
				visualGroup = visualGraph.AddVisualGroup(RootPathGroupKey);
                if(prevVisualGroup != null)
                {
                    visualGroup.Bounds = prevVisualGroup.Bounds;
					visualGraphChanges.FadeOutGroups.Remove(prevVisualGroup);
				} else
                {
					visualGraphChanges.FadeInGroups.Add(visualGroup);
					// A new group makes the change set differ from the previous one, so it cannot
					// be treated as unchanged.
					visualGraphChanges.SameAsPrevious = false;
				}
				AddGroupElements(highlightedElements, visualGroup, visualGraphChanges);
			} else if(prevVisualGroup != null) {
                // An old group fading out with no replacement is also a visible change.
                visualGraphChanges.SameAsPrevious = false;
            }

            // The state now holds the new set object, so m_highlightedElements only sees it after
            // VisualGraphChanged.
            state.RootPathsGraph = rootPathsGraph;
            state.HighlightedElements = highlightedElements;
            state.RootPathsGroup = visualGroup;
            state.GroupRootPaths = groupRootPaths;
		}

        /// <summary>
        /// Builds a group like UpdateStateAsync but from explicit arguments, always trying to reuse
        /// a fading-out group. It returns a new state without storing it in the weak table.
        /// </summary>
        public async Task<HighlighterState> CreateStateAsync(VisualGraph visualGraph, SubRootGraph<T> rootPathsGraph, bool groupRootPaths, VisualGraphChanges visualGraphChanges, OpInfoToken opInfo)
        {
            var highlightedElements = await GetHighlightedElementsAsync(visualGraph, rootPathsGraph, opInfo);

			var data = visualGraph.Data;

			VisualGroup prevVisualGroup = null;
			foreach (var group in visualGraphChanges.FadeOutGroups)
			{
				if (group.Data == RootPathGroupKey)
				{
					prevVisualGroup = group;
					break;
				}
			}

			VisualGroup visualGroup = null;

			if (rootPathsGraph != null && groupRootPaths)
			{
				visualGroup = visualGraph.AddVisualGroup(RootPathGroupKey);
				if (prevVisualGroup != null)
				{
					visualGroup.Bounds = prevVisualGroup.Bounds;
					visualGraphChanges.FadeOutGroups.Remove(prevVisualGroup);
				}
				else
				{
					visualGraphChanges.FadeInGroups.Add(visualGroup);
					visualGraphChanges.SameAsPrevious = false;
				}
				AddGroupElements(highlightedElements, visualGroup, visualGraphChanges);
			}
			else if (prevVisualGroup != null)
			{
				visualGraphChanges.SameAsPrevious = false;
			}

			return new RootPathHighlighterState(rootPathsGraph,
				visualGroup, highlightedElements);
		}

        /// <summary>
        /// Adds each node and edge to the group and, when a change set is given, marks it affected
        /// so the layout animates it.
        /// </summary>
        private static void AddGroupElements(HashSet<VisualGraphElement> highlightedElements, VisualGroup rootPathsGroup, VisualGraphChanges visualGraphChanges)
        {
            foreach (var item in highlightedElements)
            {
                if (item is VisualNode node)
                {
                    rootPathsGroup.Nodes.Add(node);
                    if (visualGraphChanges != null)
                    {
                        visualGraphChanges.AffectedNodes.Add(node);
                    }
                }
                else if (item is VisualEdge edge)
                {
                    rootPathsGroup.Edges.Add(edge);
                    if (visualGraphChanges != null)
                    {
                        visualGraphChanges.AffectedEdges.Add(edge);
                    }
                }
            }
        }

    }
}
