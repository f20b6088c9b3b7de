/*
 * Presents a rooted graph as node and edge views on a canvas. The loaded RootGraph is kept in aaj
 * and a CollapsedRootGraph in aan; node views live in M, keyed by graph node, and edge views in
 * aba, keyed by view pair. OnPropertyChanged and SetIncludeLevel route include settings to
 * ApplyIncludeSettings, which calls un(), rebuilds the collapsed graph cache through nr(0) or
 * presents the current graph again. Visibility checks filter what AddNodeView and AddEdgeView
 * create, and style and label methods derive from GraphElementType flags. Background queries,
 * expansion and merges run through nested task classes, TryBeginOperation keeps them from
 * overlapping, and RegisterCommandBindings wires the UI commands.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;

using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;
using GaltaVan.UI;

using i;
using t;
using X;

#endregion Using Directives

namespace App.Memory.Presenters
{
    public abstract partial class GraphPresenter2<De> : GraphPresenter, IStyleProvider, IGraphSource<De>
        where De : IEquatable<De>
    {
        /// <summary>
        /// Raised only through RaiseGraphChanged, which MergeRefreshTask.OnCompleted calls after a
        /// merge when ReleaseDeferredAnalysis reports that deferred analysis can't be released yet.
        /// </summary>
        public event EventHandler<GraphChangedArgs> GraphChanged;

        #region Fields

        private static readonly Logger log = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Visualization.GraphPresenter");

        /// <summary>
        /// Choices handed to the zoom command as its item list. ZoomLevel.Equals compares scale
        /// factors, so the ZoomLevel that UpdateZoomCommand builds from the canvas scale matches
        /// one of these entries only when the scale is exactly 1.0, 0.75 or 0.5; any other scale
        /// matches no listed entry.
        /// </summary>
        private static readonly ReadOnlyCollection<object> ZoomLevels = new ReadOnlyCollection<object>(new object[]
        {
            new ZoomLevel(1.0), // 100%
            new ZoomLevel(0.75), // 75%
            new ZoomLevel(0.5), // 50%
        });

        /// <summary>
        /// Node background colors, used in pairs by GetItemNodeStyle and GetCombinedNodeStyle, each
        /// pair passed to eK. The node's GraphElementType flags choose the pair: a held node that
        /// is also a referrer gets HeldColor with ReferrerColor, and a plain reachable node gets
        /// ReachableColor with ReachableLightColor.
        /// </summary>
        private static Color HeldColor = Color.FromArgb(255, 214, 197);

        private static Color HeldLightColor = Color.FromArgb(255, 241, 236);

        private static Color RootPathReachableColor = Color.FromArgb(231, 225, 254);

        private static Color NonShortestReachableColor = Color.FromArgb(231, 225, 254);

        private static Color ReachableColor = Color.FromArgb(255, 245, 159);

        private static Color ReachableLightColor = Color.FromArgb(255, 252, 227);

        private static Color ReferrerColor = Color.FromArgb(210, 235, 170);

        private static Color ReferrerLightColor = Color.FromArgb(242, 249, 232);

        private static Color NeutralColor = Color.FromArgb(242, 242, 249);

        /// <summary>
        /// Times each WarmEdgeCache pass; the using block around Start limits the timing to the
        /// loop over all nodes of the collapsed graph.
        /// </summary>
        private static StopwatchEx InitGraphCacheStopwatch = new StopwatchEx("InitGraphCache");

        private static StopwatchEx ApplyGraphChangesStopwatch = new StopwatchEx("ApplyGraphChanges");

        #endregion

        #region Constructors

        /// <summary>
        /// Binds each command id to its execute handler and, for all but the two copy commands, to
        /// an update handler that sets Enabled, Checked or Text when command state is refreshed.
        /// </summary>
        private void RegisterCommandBindings()
        {
            // The host must be a us, or the cast throws InvalidCastException; every binding goes
            // into the collection that P returns.
            UICommandBindingCollection commandBindings = ((us)base.Host).P();

            // The three field-name commands set IncludeFieldNames to c, G and e respectively.
            // OnProcessCommand maps the same ids to the same modes. G is the only mode in which
            // AddEdgeView measures edge labels and GetEdgeLabel returns plain names.
            commandBindings.Add(new UICommandBinding(CommandIds2.f, this.OnHideFieldNames, this.OnUpdateHideFieldNames));
            commandBindings.Add(new UICommandBinding(CommandIds2.c, this.OnShowFieldNames, this.OnUpdateShowFieldNames));
            commandBindings.Add(new UICommandBinding(CommandIds2.L, this.OnShowFieldNameToolTips, this.OnUpdateShowFieldNameToolTips));

            // Undo and redo are enabled only while CanUndo or CanRedo reports entries in h;
            // ApplyPendingChanges is enabled while any item in aap reports Y.
            commandBindings.Add(new UICommandBinding(CommandIds2.t, this.OnUndo, this.OnUpdateUndo));
            commandBindings.Add(new UICommandBinding(CommandIds2.j, this.OnRedo, this.OnUpdateRedo));
            commandBindings.Add(new UICommandBinding(CommandIds2.v, this.OnResetCollapse, OnUpdateResetCollapse));
            commandBindings.Add(new UICommandBinding(CommandIds2.U, this.OnRefreshLayout, OnUpdateRefreshLayout));
            commandBindings.Add(new UICommandBinding(CommandIds2.K, this.OnApplyPendingChanges, this.OnUpdateApplyPendingChanges));
            commandBindings.Add(new UICommandBinding(CommandIds2.w, this.OnStopLoading, this.OnUpdateStopLoading));

            // Level commands pass 0 to 5 and Int32.MaxValue to SetIncludeLevel; UpdateLevelCommand
            // labels the last one Max and level 0 None.
            commandBindings.Add(new UICommandBinding(CommandIds2.i, this.OnSetLevel0, this.OnUpdateLevel0));
            commandBindings.Add(new UICommandBinding(CommandIds2.A, this.OnSetLevel1, this.OnUpdateLevel1));
            commandBindings.Add(new UICommandBinding(CommandIds2.g, this.OnSetLevel2, this.OnUpdateLevel2));
            commandBindings.Add(new UICommandBinding(CommandIds2.N, this.OnSetLevel3, this.OnUpdateLevel3));
            commandBindings.Add(new UICommandBinding(CommandIds2.d, this.OnSetLevel4, this.OnUpdateLevel4));
            commandBindings.Add(new UICommandBinding(CommandIds2.r, this.OnSetLevel5, this.OnUpdateLevel5));
            commandBindings.Add(new UICommandBinding(CommandIds2.Y, this.OnSetLevelMax, this.OnUpdateLevelMax));

            // The toggles flip one bit each of GraphSettings.IncludeGraphContents. Their update
            // handlers show the checked state from aah, the mask that ApplyIncludeSettings last
            // copied from those settings.
            commandBindings.Add(new UICommandBinding(CommandIds2.Q, this.OnToggleHeld, this.OnUpdateToggleHeld));
            commandBindings.Add(new UICommandBinding(CommandIds2.S, this.OnToggleReachable, this.OnUpdateToggleReachable));
            commandBindings.Add(new UICommandBinding(CommandIds2.o, this.OnToggleReferrers, this.OnUpdateToggleReferrers));

            commandBindings.Add(new UICommandBinding(CommandIds2.Kx, this.OnToggleSyncWithOtherViews, this.OnUpdateSyncWithOtherViews));
            commandBindings.Add(new UICommandBinding(CommandIds2.KK, this.dn, this.dP));
            commandBindings.Add(new UICommandBinding(CommandIds2.KH, this.OnExpandSelection, this.OnUpdateExpandSelection));

            // These switch between ViewModeKind.d with a chosen CollapseFilter and ViewModeKind.t;
            // UpdateViewModeCommand enables them only while the canvas scale is below 1.
            commandBindings.Add(new UICommandBinding(CommandIds2.m, this.OnRootViewMode, this.OnUpdateRootViewMode));
            commandBindings.Add(new UICommandBinding(CommandIds2.E, this.OnLocalViewMode, this.OnUpdateLocalViewMode));

            commandBindings.Add(new UICommandBinding(CommandIds2.z, this.OnZoom, this.OnUpdateZoom));

            commandBindings.Add(new UICommandBinding(UICommand.COPY, this.OnCopy));
            commandBindings.Add(new UICommandBinding(CommandIds.c, this.OnCopyVisible));

            commandBindings.Add(new UICommandBinding(CommandIds2.b, this.OnToggleReduceGraph, this.OnUpdateReduceGraph));
        }

        #endregion Constructors

        #region Zoom and level commands

        /// <summary>
        /// Fills the zoom selector with the fixed ZoomLevels list. The current canvas scale,
        /// wrapped as a ZoomLevel, becomes the selected item, and enable is called. Returns true
        /// unconditionally.
        /// </summary>
        private bool UpdateZoomCommand(ItemsCommandUpdater u)
        {
            u.Items = ZoomLevels;
            u.SelectedItem = new ZoomLevel(base.Canvas.IR());
            ((CommandUpdater)u).enable();

            return true;
        }

        /// <summary>
        /// Accepts either a listed ZoomLevel or a string item parsed with ZoomLevel.Parse, so 75%
        /// gives a fraction of 0.75. A string that doesn't parse, or lies outside (0, 100], leaves
        /// the zoom untouched. After ST gets the fraction, RevealFocus receives the bounds of the
        /// selected and highlighted nodes from GetLayoutBounds, but only when no refresh is
        /// pending.
        /// </summary>
        private void ApplyZoomCommand(ItemsCommandState s)
        {
            object value = s.SelectedItem;

            ZoomLevel val = value as ZoomLevel;
            if (val == null && value is String)
                val = ZoomLevel.Parse((String)value);

            if (val != null)
            {
                base.Canvas.ST(val.Fraction);

                if (!base.PendingRefresh)
                    RevealFocus(GetLayoutBounds(null), TimeSpan.Zero);
            }
        }

        /// <summary>
        /// Only acts while the canvas scale is below 1, matching UpdateViewMode, which shows t
        /// instead of d at full scale; at scale 1 or more the updater keeps its prior Enabled and
        /// Checked values. Checked means mode d with this filter: with mode d and filter Root, the
        /// Root command is checked and Local isn't.
        /// </summary>
        private void UpdateViewModeCommand(CommandUpdater u, CollapseFilterKind filter)
        {
            if (base.Canvas.IR() < 1d)
            {
                u.Enabled = true;
                u.Checked = this.t == ViewModeKind.d && CollapseFilter == filter;
            }
        }

        /// <summary>
        /// Builds the menu text for one include level and checks the entry for the current level a.
        /// Example: with HotPathLevel 2, MaxHotPathLevelReached false and a at 4, levels 3 and 4
        /// read Level 3 (pending) and Level 4 (pending), or (stopped) while aax is set. Level 2
        /// isn't above HotPathLevel and level 5 is above a, so both read plainly; level 4 is
        /// checked.
        /// </summary>
        private void UpdateLevelCommand(CommandUpdater u, int level)
        {
            u.Enabled = true;
            if (a == level)
                u.Checked = true;

            string format;
            // Level 0 is always None. Int32.MaxValue is formatted as Max in every other branch,
            // and the remaining levels go into the {0} placeholder using FormatSettings.I.
            if (level == 0)
            {
                format = "None";
            }
            else if (aaj != null && level <= a && level > aaj.HotPathLevel && !aaj.MaxHotPathLevelReached)
            {
                if (aax)
                    format = level < int.MaxValue ? "Level {0} (stopped)" : "Max (stopped)";
                else
                    format = level < int.MaxValue ? "Level {0} (pending)" : "Max (pending)";
            }
            else
            {
                format = level < int.MaxValue ? "Level {0}" : "Max";
            }

            u.Text = string.Format(FormatSettings.I, format, level);
        }

        /// <summary>
        /// Applies a new include level as one settings change; nothing happens when the level
        /// equals a. Level 0 also removes NonShortestRootPath from IncludeGraphContents and any
        /// other level adds it, so choosing a nonzero level switches non-shortest paths on.
        /// </summary>
        private void SetIncludeLevel(int level)
        {
            if (level != a)
            {
                // A running operation in aav is cancelled when aaw is set and the new level is
                // already covered by the graph's HotPathLevel, e.g. level 2 with HotPathLevel 3.
                if (aav != null && aaw && level <= aaj.HotPathLevel)
                    aav.Cancel();

                // abb makes OnPropertyChanged return early, so the two settings assignments below
                // don't each trigger ApplyIncludeSettings. The finally block clears it even if an
                // assignment throws, and the single explicit call follows.
                abb = true;
                try
                {
                    if (level == 0)
                        base.GraphSettings.IncludeGraphContents &= ~GraphElementType.NonShortestRootPath;
                    else
                        base.GraphSettings.IncludeGraphContents |= GraphElementType.NonShortestRootPath;
                    base.GraphSettings.IncludeLevel = level;
                }
                finally
                {
                    abb = false;
                }

                this.ApplyIncludeSettings();
            }
        }

        /// <summary>
        /// Only the setting changes here; ApplyIncludeSettings runs when OnPropertyChanged receives
        /// the IncludeGraphContents change. XOR flips the bit, so toggling Held twice restores the
        /// original mask.
        /// </summary>
        private void ToggleGraphContents(GraphElementType contents)
        {
            base.GraphSettings.IncludeGraphContents ^= contents;
        }

        #endregion

        #region Private graph methods

        /// <summary>
        /// Cancels the operation in aav if there is one. Otherwise, while aax marks a load,
        /// StopRefresh clears it. With neither, nothing happens.
        /// </summary>
        private void CancelLoading()
        {
            if (aav != null)
            {
                aav.Cancel();
            }
            else
            {
                if (aax)
                    StopRefresh();
            }
        }

        /// <summary>
        /// Reacts to settings changes by property name and ignores any other name. While abb is set
        /// during SetIncludeLevel every change is ignored, so that method can change two settings
        /// and apply them once.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            if (abb)
                return;

            string propertyName = args.PropertyName;
            // A field name change rebuilds labels on the existing node and edge views through
            // RefreshLabels before L is called with E and r, without going through
            // ApplyIncludeSettings.
            if (propertyName == "IncludeFieldNames")
            {
                RefreshLabels();
                base.L(PresentFlags.E | PresentFlags.r, null, null);
            }
            else if (propertyName == "ReduceGraph")
            {
                PresentationRequest update = new PresentationRequest();
                // The request filled by e is passed to L with flag n; ResetCollapse and the
                // no-rebuild path of ApplyIncludeSettings use the same sequence.
                e(false, null, update);
                base.L(PresentFlags.n, update, null);
            }
            else if (propertyName == "IncludeLevel" || propertyName == "IncludeGraphContents")
            {
                this.ApplyIncludeSettings();
            }
        }

        /// <summary>
        /// Calls LA for every node view in M and Le for every edge view in aba. ForceRefresh and
        /// the merge completion paths run it after e(false, ...) and before ApplyCollapsedChanges.
        /// </summary>
        private void RefreshLabels()
        {
            foreach (GraphNode2 n in M.Values)
            {
                LA(n);
            }

            foreach (EdgeView c in aba.Values)
            {
                Le(c);
            }
        }

        #endregion Private graph methods

        #region Properties

        #region Graph properties

        /// <exclude/>
        protected override GraphNode2 RootNodeView
        {
            // The view of aai, or null when aai has no entry in M.
            get
            {
                return this.GetNodeView(aai);
            }
        }

        /// <summary>
        /// The setter runs uB only when the new value differs from X by IEquatable Equals, so
        /// assigning the same target again does nothing.
        /// </summary>
        public De Target
        {
            get
            {
                return this.X;
            }
            set
            {
                if (!this.X.Equals(value))
                {
                    this.X = value;

                    this.uB();
                }
            }
        }

        public RootGraph<De> RootGraph
        {
            get
            {
                return aaj;
            }
        }

        public CollapsedRootGraph<De> CollapsedGraph
        {
            get
            {
                return aan;
            }
        }

        /// <summary>
        /// Returns 0, no flags, until a RootGraph is held in aaj.
        /// </summary>
        public GraphElementType Contents
        {
            get
            {
                if (aaj == null)
                    return 0;
                return aaj.Contents;
            }
        }

        /// <summary>
        /// The getter tests only RootPath, while the setter sets or clears RootPath and
        /// WeakRootPath together. The setter skips everything when the value already matches. The
        /// setters of the four Include properties share this pattern and each ends in
        /// ApplyIncludeSettings.
        /// </summary>
        public bool IncludeRootPaths
        {
            get
            {
                return (aah & GraphElementType.RootPath) != 0;
            }
            set
            {
                if (value != this.IncludeRootPaths)
                {
                    if (value)
                        aah |= GraphElementType.RootPath | GraphElementType.WeakRootPath;
                    else
                        aah &= ~(GraphElementType.RootPath | GraphElementType.WeakRootPath);
                    this.ApplyIncludeSettings();
                }
            }
        }

        public bool IncludeNonShortestPaths
        {
            get
            {
                return (aah & GraphElementType.NonShortestRootPath) != 0;
            }
            set
            {
                if (value != this.IncludeNonShortestPaths)
                {
                    if (value)
                        aah |= GraphElementType.NonShortestRootPath;
                    else
                        aah &= ~GraphElementType.NonShortestRootPath;
                    this.ApplyIncludeSettings();
                }
            }
        }

        public bool IncludeReferrers
        {
            get
            {
                return (aah & GraphElementType.Referrer) != 0;
            }
            set
            {
                if (value != this.IncludeReferrers)
                {
                    if (value)
                        aah |= GraphElementType.Referrer;
                    else
                        aah &= ~GraphElementType.Referrer;
                    this.ApplyIncludeSettings();
                }
            }
        }

        public bool IncludeHeld
        {
            get
            {
                return (aah & GraphElementType.Held) != 0;
            }
            set
            {
                if (value != this.IncludeHeld)
                {
                    if (value)
                        aah |= GraphElementType.Held;
                    else
                        aah &= ~GraphElementType.Held;
                    this.ApplyIncludeSettings();
                }
            }
        }

        private void ApplyIncludeSettings()
        {
            aah = base.GraphSettings.IncludeGraphContents;
            a = base.GraphSettings.IncludeLevel;

            // The pending flag, selection and highlights are dropped on every call before the
            // graph check, so they are empty afterwards even when no graph is loaded.
            ClearPendingFlag();
            I.Clear();
            aay.Clear();

            if (aaj == null)
                return; // No graph yet.

            bool needsChanges = false;
            // Non-shortest paths are wanted at a level above the graph's HotPathLevel while
            // MaxHotPathLevelReached is false. Example: HotPathLevel 2, a at 3, not reached, so
            // changes are needed.
            if ((aah & GraphElementType.NonShortestRootPath) != 0 &&
                a > aaj.HotPathLevel && !aaj.MaxHotPathLevelReached)
                needsChanges = true;

            // With aal set, every requested kind among Held, Reachable and Referrer must already
            // be in aaj.Contents; asking for Held and Referrer when the graph holds only Held
            // needs changes.
            GraphElementType hotTypes = aah & (GraphElementType.Held | GraphElementType.Reachable | GraphElementType.Referrer);
            if (hotTypes != 0 && aal && (aaj.Contents & hotTypes) != hotTypes)
            {
                needsChanges = true;
            }

            if (needsChanges)
            {
                // Both branches end in un(): StopRefresh calls it after clearing aax, so a load in
                // progress is first unmarked.
                if (aax)
                {
                    StopRefresh();
                }
                else
                {
                    this.un();
                }
            }
            else
            {
                bool needsCollapsedUpdate = false;
                // Compares the requested hot kinds that the graph actually holds with those the
                // collapsed graph was built with. Example: Held and Reachable requested, the graph
                // holds both, and the collapsed graph was built with Held only, so the collapsed
                // update is needed.
                GraphElementType changedCollapseContents = aah & aaj.Contents & (GraphElementType.Held | GraphElementType.Reachable | GraphElementType.Referrer);
                if (changedCollapseContents != (aan.CollapsadContents & (GraphElementType.Held | GraphElementType.Reachable | GraphElementType.Referrer)))
                {
                    needsCollapsedUpdate = true;
                }

                // The collapsed graph is rebuilt when it stops below the new level, e.g.
                // CollapsedLevel 2 with a at 3. A level below CollapsedLevel forces a rebuild only
                // through the first check or, when requested hot kinds are in the graph, the next
                // one.
                if (aan.CollapsedLevel < a)
                {
                    needsCollapsedUpdate = true;
                }

                if (changedCollapseContents != 0 && aan.CollapsedLevel != a)
                {
                    needsCollapsedUpdate = true;
                }

                if (needsCollapsedUpdate)
                {
                    // Need to update collapsed graph cache.
                    this.nr(0);
                }
                else
                {
                    // No cache change is needed, so the existing collapsed graph is presented
                    // again through e and L with flag n.
                    PresentationRequest update = new PresentationRequest();
                    e(false, null, update);

                    base.L(PresentFlags.n, update, null);
                }
            }
        }

        #endregion

        public qW<De> Source
        {
            get
            {
                return d;
            }
        }

        /// <summary>
        /// The presenter serves as its own style provider.
        /// </summary>
        public override IStyleProvider C
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// A different value is stored in t and UpdateViewMode runs; at full scale the shown mode
        /// can still be t while d is requested.
        /// </summary>
        public ViewModeKind ViewMode
        {
            get
            {
                return this.t;
            }
            set
            {
                if (this.t != value)
                {
                    this.t = value;

                    this.UpdateViewMode();
                }
            }
        }

        public CollapseFilterKind CollapseFilter
        {
            get
            {
                return aar.F;
            }
            set
            {
                aar.F = value;
            }
        }

        public PresenterStyle ViewLayout
        {
            get
            {
                return aat;
            }
        }

        /// <summary>
        /// aax is set by CompleteLoad when a load ends without a result, and cleared by
        /// StopRefresh.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return aax;
            }
        }

        #endregion Properties

        #region Selected and highlighted nodes

        /// <summary>
        /// Selection changes are bracketed by Canvas.x() and x(null) in try/finally, so the closing
        /// call runs even when Lm or the set throws. Lm is called on the node before it joins I.
        /// The highlight methods below follow the same pattern with aay.
        /// </summary>
        public void AddSelectedNode(GraphNode<De> graphNode)
        {
            base.Canvas.x();
            try
            {
                Lm(graphNode);
                I.v(graphNode);
            }
            finally
            {
                base.Canvas.x((DrawCallback)null);
            }
        }

        /// <summary>
        /// Lm is called while the node is still in I, before removal.
        /// </summary>
        public void RemoveSelectedNode(GraphNode<De> graphNode)
        {
            base.Canvas.x();
            try
            {
                Lm(graphNode);
                I.Remove(graphNode);
            }
            finally
            {
                base.Canvas.x((DrawCallback)null);
            }
        }

        public ICollection<GraphNode<De>> SelectedNodes
        {
            get
            {
                return CollectionCopier.i<GraphNode<De>>((ICollection<GraphNode<De>>)I);
            }
            set
            {
                base.Canvas.x();
                try
                {
                    foreach (GraphNode<De> graphNode in I)
                    {
                        Lm(graphNode);
                    }
                    I.Clear();

                    if (value != null)
                    {
                        foreach (GraphNode<De> graphNode in value)
                        {
                            I.v(graphNode);
                            Lm(graphNode);
                        }
                    }
                }
                finally
                {
                    base.Canvas.x((DrawCallback)null);
                }
            }
        }

        public bool IsNodeSelected(GraphNode<De> graphNode)
        {
            return I.Contains(graphNode);
        }

        public void AddHighlightedNode(GraphNode<De> graphNode)
        {
            base.Canvas.x();
            try
            {
                Lm(graphNode);
                aay.v(graphNode);
            }
            finally
            {
                base.Canvas.x((DrawCallback)null);
            }
        }

        public void RemoveHighlightedNode(GraphNode<De> graphNode)
        {
            base.Canvas.x();
            try
            {
                Lm(graphNode);
                aay.Remove(graphNode);
            }
            finally
            {
                base.Canvas.x((DrawCallback)null);
            }
        }

        /// <summary>
        /// Same order as SelectedNodes, applied to aay.
        /// </summary>
        public ICollection<GraphNode<De>> HighlightedNodes
        {
            get
            {
                return CollectionCopier.i<GraphNode<De>>((ICollection<GraphNode<De>>)aay);
            }
            set
            {
                base.Canvas.x();
                try
                {
                    foreach (GraphNode<De> graphNode in aay)
                    {
                        Lm(graphNode);
                    }
                    aay.Clear();

                    if (value != null)
                    {
                        foreach (GraphNode<De> graphNode in value)
                        {
                            aay.v(graphNode);
                            Lm(graphNode);
                        }
                    }
                }
                finally
                {
                    base.Canvas.x((DrawCallback)null);
                }
            }
        }

        public bool IsNodeHighlighted(GraphNode<De> graphNode)
        {
            return aay.Contains(graphNode);
        }

        #endregion

        #region Refresh and navigation

        /// <summary>
        /// Does nothing unless aax is set, and clears it before un() runs.
        /// </summary>
        public void StopRefresh()
        {
            if (this.IsLoading)
            {
                aax = false;
                this.un();
            }
        }

        /// <summary>
        /// Presents the current collapsed graph again without a new load. A fresh request goes
        /// through e, labels are refreshed, and ApplyCollapsedChanges chooses the flags for L by
        /// comparing contents and level with those it last presented.
        /// </summary>
        public void ForceRefresh()
        {
            PresentationRequest update = new PresentationRequest();
            e(false, null, update);
            this.RefreshLabels();

            this.ApplyCollapsedChanges(update);
        }

        /// <summary>
        /// Recomputes the layer links sent to the host and the components of the shown view mode.
        /// </summary>
        private void OnFiltersUpdated(object sender, EventArgs args)
        {
            UpdateLayerLinks();
            UpdateViewMode();
        }

        private void OnNavigateRequested(object sender, NavigateArgs args)
        {
            NavigateLayer(args.n(), args.k());
        }

        /// <summary>
        /// Handles commands from the process event: the three field name commands, reset collapse,
        /// and K, which is only marked handled with no action. Each handled case sets Handled and
        /// returns, so at most one branch runs.
        /// </summary>
        private void OnProcessCommand(object sender, ProcessUICommandEventArgs args)
        {
            UICommand command = args.Command;
            if (command == CommandIds2.c)
            {
                base.GraphSettings.IncludeFieldNames = FieldNameMode.G;
                args.Handled = true;
                return;
            }

            if (command == CommandIds2.L)
            {
                base.GraphSettings.IncludeFieldNames = FieldNameMode.e;
                args.Handled = true;
                return;
            }

            if (command == CommandIds2.f)
            {
                base.GraphSettings.IncludeFieldNames = FieldNameMode.c;
                args.Handled = true;
                return;
            }

            if (command == CommandIds2.v)
            {
                ResetCollapse();
                args.Handled = true;
                return;
            }

            if (command == CommandIds2.K)
            {
                args.Handled = true;
            }
        }

        /// <summary>
        /// After a layout update, vk runs and UICommandManager is asked to update commands.
        /// </summary>
        private void OnLayoutUpdated(object sender, EventArgs args)
        {
            vk();
            UICommandManager.UpdateCommands();
        }

        private void OnSuspendRequested(object sender, EventArgs args)
        {
            base.SuspendPresentation(true);
        }

        private void OnResumeRequested(object sender, EventArgs args)
        {
            Resume();
        }

        /// <summary>
        /// Builds a mask with one entry per layout filter and only the given layer true, e.g. layer
        /// 1 of three filters gives false, true, false. The layer must be below abf.Length, or
        /// indexing throws IndexOutOfRangeException.
        /// </summary>
        private bool[] CreateLayerMask(int layer)
        {
            bool[] mask = new bool[abf.Length];
            mask[layer] = true;
            return mask;
        }

        /// <summary>
        /// Finds the next or previous node in the layer, which also moves the navigation cursor abc
        /// and abd. It then shows root path instances for that node with a mask of this layer only,
        /// and refreshes the layer links. Views whose data isn't a GraphNode are skipped.
        /// </summary>
        private void NavigateLayer(int layer, NavigationDirection direction)
        {
            GraphNode2 nodeView = FindNavigationNode(layer, direction, true);
            if (nodeView != null)
            {
                GraphNode<De> graphNode = ((GraphElement)nodeView).L() as GraphNode<De>;
                if (graphNode != null)
                {
                    this.ShowRootPathInstances(graphNode, CreateLayerMask(layer));
                    UpdateLayerLinks();
                }
            }
        }

        /// <summary>
        /// Picks the node to move to within one layer, with nodes ordered by the left edge of VC().
        /// Layers with fewer than two nodes give null. When the layer is the current one, the
        /// cursor abd steps by one and stops at the ends; otherwise the search starts from the
        /// selection or the canvas center. With updateCurrent false, UpdateLayerLinks can probe
        /// both directions without moving the cursor.
        /// </summary>
        private GraphNode2 FindNavigationNode(int layer, NavigationDirection direction, bool updateCurrent)
        {
            LayoutFilter filter = abf[layer];
            if (filter.n().Count > 1)
            {
                GraphNode2[] nodes = CollectionCopier.i<GraphNode2>((ICollection<GraphNode2>)filter.n());
                // abd is an index into this left-to-right order, which is rebuilt by sorting on
                // every call.
                Array.Sort(nodes, CompareByLeft);

                if (abc == layer)
                {
                    int index = abd;
                    GraphNode2 result = null;
                    // At the ends the index doesn't move and the result stays null, e.g. Previous
                    // at index 0 returns null and leaves abd at 0.
                    if (direction == NavigationDirection.Previous)
                    {
                        if (index > 0)
                        {
                            index--;
                            result = nodes[index];
                        }
                    }
                    else if (index + 1 < nodes.Length)
                    {
                        index++;
                        result = nodes[index];
                    }

                    // With updateCurrent false the cursor is left untouched even when a neighbor
                    // is found.
                    if (updateCurrent)
                        abd = index;

                    return result;
                }

                RectangleD? selectionBounds = null;
                if (base.Selection != null)
                {
                    if (base.Selection.VG().HasValue)
                        selectionBounds = base.Selection.VG();
                }

                // The reference point is the center of the selection bounds when there are any,
                // else the center of Canvas.uG().
                double referenceX;
                if (selectionBounds.HasValue)
                    referenceX = selectionBounds.Value.CenterPoint.X;
                else
                    referenceX = base.Canvas.uG().CenterPoint.X;

                double bestDistance = double.MaxValue;
                int bestIndex = -1;
                bool afterSelection = false;
                // Scans left to right. Example with reference X 100 and node centers 40, 90 and
                // 150, none selected: Next gives distances -60, -10 and 50, so index 2 wins;
                // Previous gives 60, 10 and -50, so index 1 wins. Negative distances lie behind
                // the reference and are skipped.
                for (int position = 0; position < nodes.Length; position++)
                {
                    GraphNode2 node = nodes[position];
                    // A selected node overrides distance. Previous returns the node just before
                    // the first selected one, clamped to index 0. Next marks the position and
                    // takes the first unselected node after it, or the last selected node if none
                    // follows.
                    if (base.Selection != null && base.Selection.Vp().Contains(node))
                    {
                        if (direction == NavigationDirection.Previous)
                        {
                            bestIndex = position - 1;
                            if (bestIndex < 0)
                                bestIndex = 0;
                            break;
                        }

                        afterSelection = true;
                        bestIndex = position;
                    }
                    else
                    {
                        if (afterSelection)
                        {
                            bestIndex = position;
                            break;
                        }

                        double nodeX = node.VC().CenterPoint.X;
                        double distance;
                        if (direction == NavigationDirection.Previous)
                            distance = referenceX - nodeX;
                        else
                            distance = nodeX - referenceX;

                        if (distance >= 0d && distance < bestDistance)
                        {
                            bestDistance = distance;
                            bestIndex = position;
                        }
                    }
                }

                // Nothing lay in the given direction, so Previous falls back to the first node and
                // Next to the last; with at least two nodes here, a node is always found.
                if (bestIndex < 0 && filter.n().Count > 0)
                {
                    if (direction == NavigationDirection.Previous)
                        bestIndex = 0;
                    else
                        bestIndex = nodes.Length - 1;
                }

                if (bestIndex >= 0)
                {
                    // Only a found node with updateCurrent true moves the cursor to this layer and
                    // index.
                    if (updateCurrent)
                    {
                        abc = layer;
                        abd = bestIndex;
                    }

                    return nodes[bestIndex];
                }
            }

            return null;
        }

        #endregion

        #region Root path instances

        /// <summary>
        /// Starts a background root path query for one node, with layers stored in the query as its
        /// layer mask. Presentation is suspended with false and query.K is cleared; then Y receives
        /// the operation info, query.Execute as the worker method and query.H as the callback.
        /// Execute fills K from GetRootPathSubGraph on the worker.
        /// </summary>
        public void ShowRootPathInstances(GraphNode<De> node, bool[] layers)
        {
            RootPathQuery query = new RootPathQuery();
            query.Y = node;
            query.C = layers;
            query.W = this;
            base.SuspendPresentation(false);
            query.K = null;

            Y(new OperationInfo("Retrieving root path instances", true), false,
                new AsyncWorkerMethodInvoker(query.Execute), new GaltaVan.Threading.AsyncCallback(query.H));
        }

        /// <summary>
        /// Same shape as ShowRootPathInstances for an edge: query.k receives the
        /// GetEdgeRootPathSubGraph result on the worker, and query.Fd is the callback.
        /// </summary>
        public void ShowEdgeRootPathInstances(GraphEdgeKey<De> edgeKey)
        {
            EdgeRootPathQuery query = new EdgeRootPathQuery();
            query.P = edgeKey;
            query.c = this;
            base.SuspendPresentation(false);
            query.k = null;

            Y(new OperationInfo("Retrieving root path instances", true), false,
                new AsyncWorkerMethodInvoker(query.Execute), new GaltaVan.Threading.AsyncCallback(query.Fd));
        }

        /// <summary>
        /// Only the operation stored in aao is cleared. Other operations, and repeated calls for
        /// one that is already cleared, have no effect.
        /// </summary>
        private void OnLoadOperationCompleted(AsyncOp operation)
        {
            if (aao != null && operation == aao)
            {
                this.aao = null;
                this.RaiseLoadOperationChanged();
            }
        }

        /// <summary>
        /// IsIdle doesn't consult aao while IsProcessing does, so with only aao running both report
        /// true.
        /// </summary>
        public bool IsIdle
        {
            get
            {
                return A == null && !base.HasPendingLayout;
            }
        }

        public bool IsProcessing
        {
            get
            {
                return A != null || aao != null || base.HasPendingLayout;
            }
        }

        public event EventHandler LoadOperationChanged;

        /// <summary>
        /// Fires only when A and aav are null and no layout is pending; while any of them is still
        /// active the call raises nothing.
        /// </summary>
        private void RaiseLoadOperationChanged()
        {
            if (A == null && aav == null && !base.HasPendingLayout && LoadOperationChanged != null)
            {
                LoadOperationChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gate for starting a graph-changing operation. It returns false while A is set or a
        /// layout is pending, and the caller then skips its work. Otherwise an active aao is
        /// cancelled and waited for on the calling thread, then cleared through
        /// OnLoadOperationCompleted, which may raise LoadOperationChanged, before true is returned.
        /// </summary>
        private bool TryBeginOperation()
        {
            if (A != null || base.HasPendingLayout)
                return false;
            else
            {
                if (this.aao != null)
                {
                    // There's another load operation going on, wait for it to
                    // finish.
                    var op = aao;
                    // op is kept in a local because OnLoadOperationCompleted sets aao to null.
                    op.Cancel();
                    op.Wait();
                    OnLoadOperationCompleted(op);
                }

                return true;
            }
        }

        /// <summary>
        /// Detaches this handler only when the sender is aao. Other senders are still passed on,
        /// and OnLoadOperationCompleted ignores them.
        /// </summary>
        private void OnOperationCompleted(object sender, OperationCompletedEventArgs e)
        {
            if (sender == aao)
                aao.Completed -= new OperationCompletedEventHandler(this.OnOperationCompleted);
            OnLoadOperationCompleted((AsyncOp)sender);
        }

        /// <summary>
        /// Root path query for a node, shaped like ShowRootPathInstances but without a layer mask;
        /// query.G receives the sub graph and query.m is the callback.
        /// </summary>
        public void ShowRootPathsTo(GraphNode<De> node)
        {
            NodeRootPathQuery query = new NodeRootPathQuery();
            query.E = node;
            query.F = this;
            base.SuspendPresentation(false);
            query.G = null;

            Y(new OperationInfo("Retrieving root path instances", true), false,
                new AsyncWorkerMethodInvoker(query.Execute), new GaltaVan.Threading.AsyncCallback(query.m));
        }

        /// <summary>
        /// Collects root path instances for a node into one SubRootGraph. For a collapsed node,
        /// each member's instances are unioned into the first result, with progress counted in
        /// members, e.g. 3 members give an expected total of 3. A collapsed node with no members
        /// returns null. Any other node must be a SingleGraphNode or the cast throws
        /// InvalidCastException, and its progress is indefinite.
        /// </summary>
        private SubRootGraph<De> GetRootPathSubGraph(GraphNode<De> graphNode, AsyncWorkerBase asyncHandler)
        {
            SubRootGraph<De> subGraph = null;
            CollapsedGraphNode<De> cgn = graphNode as CollapsedGraphNode<De>;
            if (cgn != null)
            {
                if (asyncHandler != null)
                    asyncHandler.ProgressTracker.ExpectedTotalProgress = cgn.Nodes.Count;
                foreach (SingleGraphNode<De> child in cgn.Nodes)
                {
                    var childSubRoot = this.RootGraph.GetRootPathInstances(child, true, asyncHandler);
                    // The first result becomes the accumulator, and Union adds each later one to
                    // it.
                    if (subGraph == null)
                        subGraph = childSubRoot;
                    else
                        subGraph.Union(childSubRoot);

                    if (asyncHandler != null)
                        asyncHandler.ProgressTracker.IncreaseProgress();
                }
            }
            else
            {
                if (asyncHandler != null)
                    asyncHandler.ProgressTracker.ProgressType = ProgressType.Indefinite;
                subGraph = this.RootGraph.GetRootPathInstances((SingleGraphNode<De>)graphNode, true, asyncHandler);
            }
            return subGraph;
        }

        /// <summary>
        /// Edge counterpart of GetRootPathSubGraph, without progress reporting. If either end is
        /// collapsed, the collapsed graph expands the edge into underlying edge keys whose
        /// instances are unioned, giving null when there are none; otherwise the key is queried
        /// directly.
        /// </summary>
        private SubRootGraph<De> GetEdgeRootPathSubGraph(GraphEdgeKey<De> edgeKey)
        {
            SubRootGraph<De> subGraph = null;
            var cg = this.CollapsedGraph;
            var fromNode = edgeKey.FromNode;
            var fromCollNode = fromNode as CollapsedGraphNode<De>;
            var toCollNode = edgeKey.ToNode as CollapsedGraphNode<De>;
            if (fromCollNode != null || toCollNode != null)
            {
                var expandedEdges = cg.GetExpandedEdges(edgeKey);
                foreach (var expandedKey in expandedEdges)
                {
                    var edgeSubRoot = this.RootGraph.GetRootPathInstances(expandedKey, true);
                    if (subGraph == null)
                        subGraph = edgeSubRoot;
                    else
                        subGraph.Union(edgeSubRoot);
                }
            }
            else
            {
                subGraph = this.RootGraph.GetRootPathInstances(edgeKey, true);
            }
            return subGraph;
        }

        #endregion

        #region View presenter methods

        /// <summary>
        /// Chooses the mode actually shown: ViewModeKind.d only while the canvas scale is below 1,
        /// else t. Components are swapped only when this effective mode differs from aaq, with mode
        /// d placing aar before aas and J. Commands are updated on every call.
        /// </summary>
        private void UpdateViewMode()
        {
            ViewModeKind realMode = this.t;
            if (base.Canvas.IR() >= 1d && realMode == ViewModeKind.d)
                realMode = ViewModeKind.t;

            if (realMode != aaq)
            {
                this.aaq = realMode;

                switch (realMode)
                {
                    case ViewModeKind.d:
                        base.Canvas.nA(new GraphComponent[] { this.aar, this.aas, this.J });
                        break;

                    case ViewModeKind.t:
                        base.Canvas.nA(new GraphComponent[] { this.aas, this.J });
                        break;
                }
            }

            UICommandManager.UpdateCommands();
        }

        /// <summary>
        /// Builds one LayerInfo per navigable layer for the host. Entries are made only when root
        /// paths are included, for layers with at least two nodes whose first node has known
        /// bounds. Each entry carries the first node's vertical center and whether Previous and
        /// Next would find a node, probed with updateCurrent false so the cursor stays put.
        /// </summary>
        private void UpdateLayerLinks()
        {
            List<LayerInfo> linkInfos = new List<LayerInfo>(abf.Length);
            if (this.IncludeRootPaths)
            {
                for (int layer = 0; layer < abf.Length; layer++)
                {
                    // A layer with a single node has nowhere to move, so it gets no link, matching
                    // the null that FindNavigationNode returns for it.
                    if (abf[layer].n().Count > 1)
                    {
                        GraphNode2 firstNode = abf[layer].n()[0];
                        RectangleD? firstNodeBounds = base.GetNodeBounds(firstNode);
                        if (firstNodeBounds.HasValue)
                        {
                            linkInfos.Add(new LayerInfo(layer,
                                firstNodeBounds.Value.CenterPoint.Y,
                                this.FindNavigationNode(layer, NavigationDirection.Previous, false) != null,
                                this.FindNavigationNode(layer, NavigationDirection.Next, false) != null));
                        }
                    }
                }
            }

            ((us)base.Host).Sz(linkInfos.ToArray());
        }

        protected override LayoutFilter[] GetLayoutFilters()
        {
            return abf;
        }

        /// <summary>
        /// After the base class finishes a layout, vk runs when abt is set and un() otherwise.
        /// </summary>
        protected override void OnLayoutFinished()
        {
            base.OnLayoutFinished();

            if (abt != null)
                vk();
            else
                this.un();
        }

        #endregion View presenter methods

        #region Graph methods

        /// <summary>
        /// Groups node views into one LayoutFilter per shortest node layer of the collapsed graph;
        /// each layer first lists its item node views, then its root node views. Non-shortest root
        /// path nodes and the other node kinds are then added to the H() and i() collections of the
        /// filters. Without a collapsed graph there are no filters. abc is reset so the next
        /// navigation searches afresh instead of stepping.
        /// </summary>
        private void BuildLayoutFilters()
        {
            CollapsedRootGraph<De> graph = CollapsedGraph;
            if (graph != null)
            {
                // Init nodes.
                ReadOnlyCollection<ShortestNodeLayer<De>> shortestLayers = graph.ShortestNodeLayers;
                List<GraphNode2>[] loadedNodes = new List<GraphNode2>[shortestLayers.Count];

                // Maps each shortest root path distance to the layer covering it. Example: layer 0
                // covering distances 0 to 1 and layer 1 covering 2 to 4 give entries 0 and 1 the
                // value 0 and entries 2 to 4 the value 1. Sizing by MaxDepth + 1 fits every
                // distance up to MaxDepth.
                int[] shortestDistances = new int[graph.MaxDepth + 1];
                for (int layer = 0; layer < loadedNodes.Length; layer++)
                {
                    ShortestNodeLayer<De> nodeLayer = shortestLayers[layer];

                    for (int inLevel = nodeLayer.MinShortestRootPathDistance;
                         inLevel <= nodeLayer.MaxShortestRootPathDistance;
                         inLevel++)
                    {
                        shortestDistances[inLevel] = layer;
                    }

                    var pathItems = new List<GraphNode2>();
                    loadedNodes[layer] = pathItems;

                    foreach (GraphNode<De> itemNode in nodeLayer.ItemNodes)
                    {
                        // useCollapsedNode is true, so each node is mapped to its collapsed node
                        // first; nodes without a view are left out.
                        var n = this.FindNodeView(itemNode, true);
                        if (n != null)
                            pathItems.Add(n);
                    }

                    foreach (GraphNode<De> rootNode in nodeLayer.RootNodes)
                    {
                        var n = this.FindNodeView(rootNode, true);
                        if (n != null)
                            pathItems.Add(n);
                    }
                }

                // CreateLayoutFilter wraps each list in a LayoutFilter, keeping layer order.
                this.abf = Array.ConvertAll<List<GraphNode2>, LayoutFilter>(loadedNodes, CreateLayoutFilter);

                foreach (GraphNode<De> node in graph.AllNodes)
                {
                    // A non-shortest root path node goes into H() of the layer of its
                    // ShortestDistance and, when its MaxShortestDistance falls in a later layer,
                    // also into i() of that layer. With the example above, distances 1 and 3 give
                    // H() of layer 0 and i() of layer 1.
                    if (node.IsNonShortestRootPathNodeAtLevel(aan.CollapsedLevel))
                    {
                        var pathNode = FindNodeView(node, true);
                        if (pathNode != null)
                        {
                            int atLayer = shortestDistances[node.ShortestDistance];

                            abf[atLayer].H().Add(pathNode);
                            int maxLayer = shortestDistances[node.MaxShortestDistance];
                            if (maxLayer > atLayer)
                                abf[maxLayer].i().Add(pathNode);
                        }
                    }
                    else if (node != this.aai)
                    {
                        // Other nodes except aai go to the first filter. Held nodes, and reachable
                        // nodes without Referrer, NonShortestRootPath or RootPath flags, go into
                        // i(); referrer-only nodes go into H(); anything else is left out. These
                        // branches index abf[0], so they need at least one shortest layer.
                        var pathNode = FindNodeView(node, true);
                        if (pathNode != null)
                        {
                            if ((node.NodeType & GraphElementType.Held) != 0)
                                abf[0].i().Add(pathNode);
                            else if ((node.NodeType & GraphElementType.Reachable) != 0)
                            {
                                if ((node.NodeType & (GraphElementType.Referrer | GraphElementType.NonShortestRootPath | GraphElementType.RootPath)) == 0)
                                    abf[0].i().Add(pathNode);
                            }
                            else if ((node.NodeType & GraphElementType.Referrer) != 0 &&
                                     (node.NodeType & (GraphElementType.Held | GraphElementType.Reachable)) == 0)
                                abf[0].H().Add(pathNode);
                        }
                    }
                }
            }
            else
            {
                // With no collapsed graph the filters become an empty array, so UpdateLayerLinks
                // reports no layers.
                abf = ArrayUtilities<LayoutFilter>.Empty;
            }

            abc = null;
        }

        /// <summary>
        /// If the focused view is no longer in M, focus moves to the view of aai, which may be
        /// null.
        /// </summary>
        private void EnsureFocus()
        {
            if (base.Focus != null && !M.ContainsValue(base.Focus))
            {
                base.Focus = this.GetNodeView(aai);
            }
        }

        /// <summary>
        /// Tests the node's flags against aah in a fixed order, and the first flag that is both set
        /// on the node and included decides. Null nodes and combined nodes with no members are
        /// never visible. Example: a node flagged Held and Reachable, with only Reachable included,
        /// passes at the second test.
        /// </summary>
        public bool IsNodeVisible(GraphNode<De> graphNode)
        {
            if (graphNode == null)
                return false;

            GraphElementType includeContents = this.aah;
            GraphElementType nodeType = graphNode.NodeType;
            CombinedGraphNode<De> combinedGraphNode = graphNode as CombinedGraphNode<De>;
            if (combinedGraphNode != null && combinedGraphNode.NodesCount == 0)
                return false;

            if ((nodeType & GraphElementType.Held) != 0)
            {
                if ((includeContents & GraphElementType.Held) != 0)
                    return true;
            }
            if ((nodeType & GraphElementType.Reachable) != 0)
            {
                if ((includeContents & GraphElementType.Reachable) != 0)
                    return true;
            }
            if ((nodeType & GraphElementType.Referrer) != 0)
            {
                if ((includeContents & GraphElementType.Referrer) != 0)
                    return true;
            }
            if ((nodeType & GraphElementType.Root) != 0)
            {
                if ((includeContents & GraphElementType.Root) != 0)
                    return true;
            }
            // An included NonShortestRootPath flag returns the level test directly. A node flagged
            // both NonShortestRootPath and RootPath, with NonShortestRootPathLevel 3 and a at 2,
            // is therefore hidden even with RootPath included, since its later tests aren't
            // reached.
            if ((nodeType & GraphElementType.NonShortestRootPath) != 0)
            {
                if ((includeContents & GraphElementType.NonShortestRootPath) != 0)
                    return graphNode.NonShortestRootPathLevel <= a;
            }
            if ((nodeType & GraphElementType.RootPath) != 0)
            {
                if ((includeContents & GraphElementType.RootPath) != 0)
                    return true;
            }
            if ((nodeType & GraphElementType.WeakRootPath) != 0)
            {
                if ((includeContents & GraphElementType.WeakRootPath) != 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Both end nodes must be visible; then the edge's flags from the graph's edge data are
        /// tested against aah. Root path, weak root path and level-limited non-shortest edges are
        /// accepted before the ReduceGraph check, so reduction never hides them. Held, Reachable
        /// and Referrer edges are tested after it.
        /// </summary>
        public bool IsEdgeKeyVisible(RootGraphBase<De> graph, GraphEdgeKey<De> graphEdgeKey)
        {
            GraphElementType includeContents = this.aah;
            if (IsNodeVisible(graphEdgeKey.FromNode) &&
                IsNodeVisible(graphEdgeKey.ToNode))
            {
                GraphEdgeData<De> edgeData = graph.GetEdgeData(graphEdgeKey);
                GraphElementType edgeElementType = edgeData.EdgeType;
                if ((edgeElementType & GraphElementType.RootPath) != 0)
                {
                    if ((includeContents & GraphElementType.RootPath) != 0)
                        return true;
                }
                if ((edgeElementType & GraphElementType.WeakRootPath) != 0)
                {
                    if ((includeContents & GraphElementType.WeakRootPath) != 0)
                        return true;
                }
                if ((edgeElementType & GraphElementType.NonShortestRootPath) != 0)
                {
                    if ((includeContents & GraphElementType.NonShortestRootPath) != 0 &&
                        edgeData.NonShortestPathLevel <= a)
                        return true;
                }
                // With ReduceGraph on, an edge between a DynamicGraphNode and a non-dynamic node
                // other than aai is hidden when that other node is a root path node at level a.
                if (base.GraphSettings.ReduceGraph)
                {
                    GraphNode<De> originNode = null;
                    var dynamicNode = graphEdgeKey.FromNode as DynamicGraphNode<De>;
                    if (dynamicNode != null)
                    {
                        originNode = graphEdgeKey.ToNode;
                    }
                    else
                    {
                        dynamicNode = graphEdgeKey.ToNode as DynamicGraphNode<De>;
                        if (dynamicNode != null)
                            originNode = graphEdgeKey.FromNode;
                    }

                    if (dynamicNode != null && originNode != this.aai && !(originNode is DynamicGraphNode<De>) &&
                        originNode.IsRootPathNodeAtLevel(a))
                    {
                        return false;
                    }
                }
                if ((edgeElementType & GraphElementType.Held) != 0)
                {
                    if ((includeContents & GraphElementType.Held) != 0)
                        return true;
                }
                if ((edgeElementType & GraphElementType.Reachable) != 0)
                {
                    if ((includeContents & GraphElementType.Reachable) != 0)
                        return true;
                }
                if ((edgeElementType & GraphElementType.Referrer) != 0)
                {
                    if ((includeContents & GraphElementType.Referrer) != 0)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same rules as IsEdgeKeyVisible, applied to a GraphEdge that already carries its type and
        /// NonShortestPathLevel, so no edge data lookup is needed.
        /// </summary>
        public bool IsEdgeVisible(GraphEdge<De> edge)
        {
            GraphElementType includeContents = this.aah;
            GraphElementType _graphElementType = edge.EdgeType;
            if (IsNodeVisible(edge.FromNode) &&
                IsNodeVisible(edge.ToNode))
            {
                if ((_graphElementType & GraphElementType.RootPath) != 0)
                {
                    if ((includeContents & GraphElementType.RootPath) != 0)
                        return true;
                }
                if ((_graphElementType & GraphElementType.WeakRootPath) != 0)
                {
                    if ((includeContents & GraphElementType.WeakRootPath) != 0)
                        return true;
                }
                if ((_graphElementType & GraphElementType.NonShortestRootPath) != 0)
                {
                    if ((includeContents & GraphElementType.NonShortestRootPath) != 0 &&
                        edge.NonShortestPathLevel <= a)
                        return true;
                }
                if (base.GraphSettings.ReduceGraph)
                {
                    GraphNode<De> originNode = null;
                    var dynamicNode = edge.FromNode as DynamicGraphNode<De>;
                    if (dynamicNode != null)
                    {
                        originNode = edge.ToNode;
                    }
                    else
                    {
                        dynamicNode = edge.ToNode as DynamicGraphNode<De>;
                        if (dynamicNode != null)
                            originNode = edge.FromNode;
                    }

                    if (dynamicNode != null && originNode != aai && !(originNode is DynamicGraphNode<De>) &&
                        originNode.IsRootPathNodeAtLevel(a))
                    {
                        return false;
                    }
                }

                if ((_graphElementType & GraphElementType.Held) != 0)
                {
                    if ((includeContents & GraphElementType.Held) != 0)
                        return true;
                }
                if ((_graphElementType & GraphElementType.Reachable) != 0)
                {
                    if ((includeContents & GraphElementType.Reachable) != 0)
                        return true;
                }
                if ((_graphElementType & GraphElementType.Referrer) != 0)
                {
                    if ((includeContents & GraphElementType.Referrer) != 0)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resets the view caches in order: InitializeScheduler, the edge and node view
        /// dictionaries, focus, then BuildLayoutFilters. Since M is empty by then, every filter
        /// built here holds no node views.
        /// </summary>
        private void ClearGraphCache()
        {
            InitializeScheduler();
            aba.Clear();
            M.Clear();
            base.Focus = null;

            BuildLayoutFilters();
        }

        /// <summary>
        /// Adds a view for every visible edge key of the collapsed graph, reusing edge points the
        /// layout context finds. Only newly created views are recorded in the request: the edge in
        /// Z() and x(), and its end views VQ() and VX() in Hu().
        /// </summary>
        private void AddVisibleEdges(PresentationRequest update, LayoutContext context)
        {
            CollapsedRootGraph<De> cg = this.CollapsedGraph;
            foreach (GraphEdgeKey<De> edgeKey in cg.AllEdgeKeys)
            {
                if (IsEdgeKeyVisible(cg, edgeKey))
                {
                    // Each visible key becomes a GraphEdge with its data, so the layout context
                    // can match it against earlier edge views or recorded points.
                    GraphEdge<De> graphEdge = new GraphEdge<De>(edgeKey, cg.GetEdgeData(edgeKey));
                    var edgePoints = context.GetEdgePoints(graphEdge);
                    EdgeView conn = AddEdgeView(graphEdge, edgePoints, out bool added);
                    if (added && update != null)
                    {
                        update.Z().Add(conn);
                        update.Hu().Add(conn.VQ());
                        update.Hu().Add(conn.VX());

                        update.x().Add(conn);
                    }
                }
            }
        }

        /// <summary>
        /// Adds edge views from a node to the nodes it references in aan. When includeReferrers is
        /// R, only edges between two root path nodes are added; any other scope adds them all.
        /// Newly created views go into additionalConnections when it is given.
        /// </summary>
        private void AddReferenceEdges(GraphNode<De> graphNode, ReferenceScope includeReferrers, LayoutContext context,
            ICollection<EdgeView> additionalConnections)
        {
            if ((graphNode.NodeType & GraphElementType.RootPath) != 0 || includeReferrers != ReferenceScope.R)
            {
                // GetReferences yields edges that already carry their data, unlike the referrer
                // path below, which builds each key and fetches its data.
                var refs = aan.GetReferences(graphNode);

                foreach (GraphEdge<De> edge in refs)
                {
                    GraphNode<De> referencedNode = edge.ToNode;
                    if ((referencedNode.NodeType & GraphElementType.RootPath) != 0 || includeReferrers != ReferenceScope.R)
                    {
                        EdgeView conn = AddEdgeView(edge,
                            context.GetEdgePoints(edge),
                            out bool added);

                        if (additionalConnections != null)
                        {
                            if (added)
                                additionalConnections.Add(conn);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of AddReferenceEdges for incoming edges: a key from each referrer to the node is
        /// built and its data fetched from aan, with the same R filter applied to the referrer.
        /// </summary>
        private void AddReferrerEdges(GraphNode<De> graphNode, ReferenceScope includeReferrers, LayoutContext context,
            ICollection<EdgeView> additionalConnections)
        {
            if ((graphNode.NodeType & GraphElementType.RootPath) != 0 || includeReferrers != ReferenceScope.R)
            {
                var refs = aan.GetReferrerNodes(graphNode);

                foreach (GraphNode<De> referrerNode in refs)
                {
                    var edgeKey = new GraphEdgeKey<De>(referrerNode, graphNode);
                    GraphEdge<De> edge = new GraphEdge<De>(edgeKey, aan.GetEdgeData(edgeKey));
                    if ((referrerNode.NodeType & GraphElementType.RootPath) != 0 || includeReferrers != ReferenceScope.R)
                    {
                        EdgeView conn = AddEdgeView(edge,
                            context.GetEdgePoints(edge),
                            out bool added);

                        if (additionalConnections != null)
                        {
                            if (added)
                                additionalConnections.Add(conn);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the edge view for the pair of node views, creating it when missing. If either
        /// end has no view in M, the result is null with added false. An existing view for the pair
        /// is returned with added false, whatever the edge data. A new view is labeled only when
        /// IncludeFieldNames is G, otherwise with empty text and zero label size. Edge points are
        /// applied only when given.
        /// </summary>
        private EdgeView AddEdgeView(GraphEdge<De> edge,
            PointD[] edgePoints,
            out bool added)
        {
            GraphNode<De> fromNode = edge.FromNode;
            GraphNode<De> toNode = edge.ToNode;
            GraphNode2 fromVisNode = null, toVisNode = null;

            // Find the corresponding node views. If either node doesn't have one then we're done.
            if (!M.TryGetValue(fromNode, out fromVisNode))
            {
                added = false;
                return null;
            }

            if (!M.TryGetValue(toNode, out toVisNode))
            {
                added = false;
                return null;
            }

            EdgeView conn;

            // The key is the pair of node views, so any graph edge whose ends have the same two
            // views maps to this one edge view.
            if (!aba.TryGetValue(new ViewPairKey<De>(fromVisNode, toVisNode), out conn))
            {
                string str = "";
                SizeD labelSize = new SizeD(0d, 0d);

                EdgeStyle edgeStyle = GetEdgeStyle(fromVisNode, toVisNode, edge.Data);
                if (base.GraphSettings.IncludeFieldNames == FieldNameMode.G)
                {
                    str = aV(fromNode, toNode, LabelFormat.c);

                    CategoryLabel origin = Vp(fromNode, toNode);

                    labelSize = base.NodeAnimation.c(str, origin, edgeStyle.k());
                }

                conn = base.Scheduler.k(fromVisNode, toVisNode, edge.Data, labelSize);
                ((GraphElement)conn).H(str);

                aba.Add(new ViewPairKey<De>(fromVisNode, toVisNode), conn);

                if (edgePoints != null)
                    conn.Np(edgePoints);

                added = true;
            }
            else
                added = false;

            return conn;
        }

        /// <summary>
        /// Returns the existing view for the node, or creates one sized from its plain text label;
        /// any other label format throws NotSupportedException. originPoint, when given, is the
        /// intended center, so the initial position is shifted by half the size: origin (100, 50)
        /// with size 40 by 20 gives (80, 40).
        /// </summary>
        private GraphNode2 AddNodeView(GraphNode<De> graphNode, PointD? originPoint, out bool added)
        {
            GraphNode2 node;
            if (M.TryGetValue(graphNode, out node))
            {
                added = false;
                return node;
            }

            FormattedText label = FormatNodeLabel(graphNode, LabelFormat.c);
            if (label.TextFormat != TextFormat.Text)
                throw new NotSupportedException();

            CategoryLabel origin = this.GetNodeLayout(graphNode);
            NodeStyle style = GetNodeStyle(graphNode);

            SizeD size = base.NodeAnimation.A(label.Text, origin, style);
            PointD? initialPos = null;
            if (originPoint.HasValue)
            {
                initialPos = new PointD(originPoint.Value.X - size.Width / 2d,
                    originPoint.Value.Y - size.Height / 2d);
            }

            node = base.Scheduler.n(graphNode, initialPos, size);
            ((GraphElement)node).H(label.Text);
            // The view enters M only after label and size were computed, so a failing label leaves
            // M unchanged.
            M.Add(graphNode, node);

            added = true;

            return node;
        }

        /// <summary>
        /// A new view is reported in the request through Hu() and H(); an existing view leaves the
        /// request unchanged.
        /// </summary>
        private GraphNode2 EnsureNodeView(GraphNode<De> graphNode, PointD? originPoint, PresentationRequest update)
        {
            GraphNode2 node = AddNodeView(graphNode, originPoint, out bool added);
            if (added && update != null)
            {
                update.Hu().Add(node);
                update.H().Add(node);
            }

            return node;
        }

        /// <summary>
        /// Looks a node up in M, first mapping it to its collapsed node through aan when
        /// useCollapsedNode is true. A null node, or one without a view, gives null. GetNodeView
        /// does the same lookup without mapping.
        /// </summary>
        internal GraphNode2 FindNodeView(GraphNode<De> graphNode, bool useCollapsedNode)
        {
            if (graphNode == null)
                return null;

            if (useCollapsedNode)
                graphNode = aan.GetCollapsedGraphNode(graphNode);

            GraphNode2 node;
            if (M.TryGetValue(graphNode, out node))
            {
                return node;
            }
            else
            {
                return null;
            }
        }

        internal GraphNode2 GetNodeView(GraphNode<De> graphNode)
        {
            return FindNodeView(graphNode, false);
        }

        internal EdgeView FindEdgeView(GraphNode2 fromNode, GraphNode2 toNode)
        {
            EdgeView c;
            aba.TryGetValue(new ViewPairKey<De>(fromNode, toNode), out c);
            return c;
        }

        /// <summary>
        /// Looks up the edge view through the views of both ends, without collapsed mapping; null
        /// when either end or the edge has no view.
        /// </summary>
        internal EdgeView GetEdgeView(GraphEdgeKey<De> graphEdgeKey)
        {
            GraphNode2 fromNode = GetNodeView(graphEdgeKey.FromNode);
            GraphNode2 toNode = GetNodeView(graphEdgeKey.ToNode);
            if (fromNode != null && toNode != null)
            {
                EdgeView c;
                aba.TryGetValue(new ViewPairKey<De>(fromNode, toNode), out c);
                return c;
            }

            return null;
        }

        /// <summary>
        /// Finds the root node for a referrer through the indexer of aaj and returns its view, or
        /// null when there is no graph, root or view.
        /// </summary>
        internal GraphNode2 GetReferrerView(RootReferrer referrer)
        {
            if (aaj != null)
            {
                RootGraphNode<De> referredRoot = aaj[referrer];
                GraphNode2 n;
                if (referredRoot != null && M.TryGetValue(referredRoot, out n))
                    return n;
            }

            return null;
        }

        /// <summary>
        /// Combined nodes with more than one member use the combined styles, split by IsRootNode.
        /// Single-member combined nodes and all other nodes use the root or item style, also chosen
        /// by IsRootNode.
        /// </summary>
        private NodeStyle GetNodeStyle(GraphNode<De> node)
        {
            NodeStyle p;
            CombinedGraphNode<De> combinedGraphNode = node as CombinedGraphNode<De>;
            if (combinedGraphNode != null && combinedGraphNode.NodesCount > 1)
            {
                if (combinedGraphNode.IsRootNode)
                {
                    p = this.GetCombinedRootNodeStyle(combinedGraphNode);
                }
                else
                {
                    p = GetCombinedNodeStyle(combinedGraphNode);
                }
            }
            else
            {
                if (node.IsRootNode)
                    p = this.GetRootNodeStyle(node);
                else
                    p = this.GetItemNodeStyle(node);
            }
            return p;
        }

        /// <summary>
        /// aai gets abn. Root path nodes get abo, or a clone of it with a two-color background when
        /// also reachable. Other nodes get a clone of abp colored by their flags in the order Held,
        /// Reachable, Referrer. A referrer node on a non-shortest path at or below level a keeps
        /// the clone's own colors.
        /// </summary>
        private NodeStyle GetItemNodeStyle(GraphNode<De> graphNode)
        {
            NodeStyle p;
            if (graphNode == this.aai)
            {
                p = abn;
            }
            else if ((graphNode.NodeType & GraphElementType.RootPath) != 0)
            {
                if ((graphNode.NodeType & GraphElementType.Reachable) != 0)
                {
                    // Cloning before calling P leaves the shared abo unchanged for other nodes.
                    p = (NodeStyle)((eP)abo).Clone();
                    p.P(new eK(RootPathReachableColor, ReachableColor));
                }
                else
                    p = abo;
            }
            else
            {
                p = (NodeStyle)((eP)abp).Clone();
                if ((graphNode.NodeType & GraphElementType.Held) != 0)
                {
                    if ((graphNode.NodeType & GraphElementType.Referrer) != 0)
                    {
                        p.P(new eK(HeldColor, ReferrerColor));
                    }
                    else
                    {
                        p.P(new eK(HeldColor, ReachableColor));
                    }
                }
                else if ((graphNode.NodeType & GraphElementType.Reachable) != 0)
                {
                    if ((graphNode.NodeType & GraphElementType.NonShortestRootPath) != 0)
                    {
                        p.P(new eK(NonShortestReachableColor, ReachableColor));
                    }
                    else if ((graphNode.NodeType & GraphElementType.Referrer) != 0)
                    {
                        p.P(new eK(ReachableColor, ReferrerColor));
                    }
                    else
                    {
                        p.P(new eK(ReachableColor, ReachableLightColor));
                    }
                }
                else if ((graphNode.NodeType & GraphElementType.Referrer) != 0)
                {
                    if ((graphNode.NodeType & GraphElementType.NonShortestRootPath) == 0 ||
                        graphNode.NonShortestRootPathLevel > a)
                    {
                        p.P(new eK(ReferrerColor, ReferrerLightColor));
                    }
                }
            }
            return p;
        }

        /// <summary>
        /// For combined nodes with several members, root path ones get a new style built from abo,
        /// with w and x set to 4 for the From and To collapse directions, plus the reachable color
        /// pair. Others follow GetItemNodeStyle's color rules on a clone of abq.
        /// </summary>
        private NodeStyle GetCombinedNodeStyle(CombinedGraphNode<De> graphNode)
        {
            NodeStyle p;
            if ((graphNode.NodeType & GraphElementType.RootPath) != 0)
            {
                p = new NodeStyle(abo);
                p.w((graphNode.CollapseDirection & GraphElementFlow.From) != 0 ? 4 : 0);
                p.x((graphNode.CollapseDirection & GraphElementFlow.To) != 0 ? 4 : 0);

                if ((graphNode.NodeType & GraphElementType.Reachable) != 0)
                {
                    p.P(new eK(RootPathReachableColor, ReachableColor));
                }
            }
            else
            {
                p = (NodeStyle)((eP)abq).Clone();
                if ((graphNode.NodeType & GraphElementType.Held) != 0)
                {
                    if ((graphNode.NodeType & GraphElementType.Referrer) != 0)
                    {
                        p.P(new eK(HeldColor, ReferrerColor));
                    }
                    else
                    {
                        p.P(new eK(HeldColor, ReachableColor));
                    }
                }
                else if ((graphNode.NodeType & GraphElementType.Reachable) != 0)
                {
                    // Here non-shortest coloring applies only up to level a; beyond it a reachable
                    // node falls through to the referrer or plain reachable colors.
                    if ((graphNode.NodeType & GraphElementType.NonShortestRootPath) != 0 &&
                        graphNode.NonShortestRootPathLevel <= a)
                    {
                        p.P(new eK(NonShortestReachableColor, ReachableColor));
                    }
                    else if ((graphNode.NodeType & GraphElementType.Referrer) != 0)
                    {
                        p.P(new eK(ReachableColor, ReferrerColor));
                    }
                    else
                    {
                        p.P(new eK(ReachableColor, ReachableLightColor));
                    }
                }
                else if ((graphNode.NodeType & GraphElementType.Referrer) != 0)
                {
                    if ((graphNode.NodeType & GraphElementType.NonShortestRootPath) == 0 ||
                        graphNode.NonShortestRootPathLevel > a)
                    {
                        p.P(new eK(ReferrerColor, ReferrerLightColor));
                    }
                }
            }
            return p;
        }

        /// <summary>
        /// Collapsed roots get a fixed rounded rectangle style, built anew on each call, with w and
        /// x set from the collapse direction. Weak root path roots get a gray eD and a DimGray eL.
        /// GetRootNodeStyle below is the same without w and x.
        /// </summary>
        private NodeStyle GetCombinedRootNodeStyle(CombinedGraphNode<De> graphNode)
        {
            NodeStyle p = new NodeStyle();
            p.o(Jb.RoundedRectangle);
            p.i(new eD(Color.Black));
            p.P(new eK(Color.FromArgb(245, 245, 245)));

            p.w((graphNode.CollapseDirection & GraphElementFlow.From) != 0 ? 4 : 0);
            p.x((graphNode.CollapseDirection & GraphElementFlow.To) != 0 ? 4 : 0);

            if ((graphNode.NodeType & GraphElementType.WeakRootPath) != 0)
            {
                p.i(new eD(Color.Gray));
                p.v(new eL(Color.DimGray));
            }

            return p;
        }

        private NodeStyle GetRootNodeStyle(GraphNode<De> graphNode)
        {
            NodeStyle p = new NodeStyle();
            p.o(Jb.RoundedRectangle);
            p.i(new eD(Color.Black));
            p.P(new eK(Color.FromArgb(245, 245, 245)));

            if ((graphNode.NodeType & GraphElementType.WeakRootPath) != 0)
            {
                p.i(new eD(Color.Gray));
                p.v(new eL(Color.DimGray));
            }

            return p;
        }

        /// <summary>
        /// Edge style from the edge type: weak root paths dark gray, width 1, arrow cap; root paths
        /// black, width 2, arrow cap; everything else gray, width 1, feather arrow cap. Hot path
        /// edges then override only the color.
        /// </summary>
        private EdgeStyle GetEdgeStyle(GraphNode2 fromNode, GraphNode2 toNode,
            GraphEdgeData<De> data)
        {
            Color ac;
            double lineWidth;
            Jx capStyle;

            GraphElementType edgeType = data.EdgeType;

            if ((edgeType & GraphElementType.WeakRootPath) != 0)
            {
                ac = Color.DarkGray;
                lineWidth = 1d;
                capStyle = Jx.Arrow;
            }
            else if ((edgeType & GraphElementType.RootPath) != 0)
            {
                ac = Color.Black;
                lineWidth = 2d;
                capStyle = Jx.Arrow;
            }
            else
            {
                ac = Color.Gray;
                lineWidth = 1d;
                capStyle = Jx.FeatherArrow;
            }

            // Hot reference level 1 is red. Higher levels blend from orange toward black with
            // weight 3 / (level + 1) on orange, using integer division per channel. Level 2 gives
            // pure orange; level 3 gives red 255 * 3 / 4 = 191, green 165 * 3 / 4 = 123 and blue
            // 0, with alpha 255 since both colors are opaque. Levels 0 and below keep the base
            // color.
            if ((edgeType & GraphElementType.HotPath) != 0)
            {
                if (data.HotReferenceLevel == 1)
                    ac = Color.Red;
                else if (data.HotReferenceLevel > 1)
                {
                    int slope = (data.HotReferenceLevel - 1);
                    int divider = 3;
                    int revSlope = divider + slope - 1;

                    Color from = Color.Orange;
                    Color to = Color.Black;

                    ac = Color.FromArgb(
                        (from.A - to.A) * divider / revSlope + to.A,
                        (from.R - to.R) * divider / revSlope + to.R,
                        (from.G - to.G) * divider / revSlope + to.G,
                        (from.B - to.B) * divider / revSlope + to.B);
                }
            }

            return new EdgeStyle(new eT(new eD(ac, lineWidth), (eH)null,
                new eH(capStyle, (eD)null, eK.i, null, null)));
        }

        /// <summary>
        /// The default root label is the root's Text; subclasses can override it.
        /// </summary>
        protected virtual string GetRootNodeLabel(RootGraphNode<De> graphNode, LabelFormat formatMode)
        {
            return graphNode.Root.Text;
        }

        /// <summary>
        /// Setting aal makes ApplyIncludeSettings require the requested hot kinds to be present in
        /// the graph; un() follows.
        /// </summary>
        protected void EnableAutoCollapse()
        {
            aal = true;

            this.un();
        }

        /// <exclude/>
        protected virtual RootGraph<De> DEV(De tag)
        {
            return new RootGraph<De>(tag);
        }

        /// <summary>
        /// Chooses presentation flags by comparing the collapsed graph's contents, masked by aah,
        /// and its effective level with the values stored in aaf and aag by the previous call; then
        /// it stores the new values and calls L with the request. The level is the smaller of a and
        /// CollapsedLevel, e.g. a at 3 with CollapsedLevel 5 gives 3. Without a collapsed graph
        /// nothing happens.
        /// </summary>
        private void ApplyCollapsedChanges(PresentationRequest update)
        {
            if (this.CollapsedGraph == null)
                return;

            PresentFlags flags = PresentFlags.F;

            GraphElementType collapsadContents = this.CollapsedGraph.CollapsadContents;
            int collapsedLevel = Math.Min(a, this.CollapsedGraph.CollapsedLevel);

            // & binds tighter than ^, so this is (collapsadContents & aah) XOR aaf; a set bit
            // marks a kind present on only one side.
            GraphElementType changedContents = collapsadContents & this.aah ^ this.aaf;

            // Root path unchanged and Root unchanged: the flags become r, with M and E added when
            // any hot or non-shortest kind changed or the level moved. Root path unchanged but
            // Root changed: F is kept. Root path changed: M, plus r when Root stayed the same.
            if ((changedContents & GraphElementType.RootPath) == 0)
            {
                if ((changedContents & GraphElementType.Root) == 0)
                {
                    flags = PresentFlags.r;

                    if ((changedContents & (GraphElementType.Held | GraphElementType.Reachable | GraphElementType.Referrer | GraphElementType.NonShortestRootPath)) != 0 ||
                        this.aag != collapsedLevel)
                        flags |= PresentFlags.M | PresentFlags.E;
                }
            }
            else
            {
                flags = PresentFlags.M;
                if ((changedContents & GraphElementType.Root) == 0)
                    flags |= PresentFlags.r;
            }

            // Storing after the comparison makes the next call compare against what this one
            // presented.
            this.aag = collapsedLevel;
            this.aaf = collapsadContents;
            base.L(flags, update, null);
        }

        /// <summary>
        /// abs is disposed and cleared once; later calls find it null and do nothing. The refreshed
        /// presentation follows only when CanPresent is true.
        /// </summary>
        private void OnDeferredAnalysisCompleted(object sender, EventArgs args)
        {
            if (abs != null)
            {
                ((IDisposable)abs).Dispose();
                abs = null;

                if (CanPresent)
                {
                    PresentationRequest update = new PresentationRequest();
                    e(false, null, update);
                    this.RefreshLabels();

                    this.ApplyCollapsedChanges(update);
                }
            }
        }

        /// <summary>
        /// Completions from an operation other than the current aav are ignored. With a result, aak
        /// goes to CompleteLoad, otherwise null. OnLoadCompleted below first calls zz with the
        /// operation when there is a result.
        /// </summary>
        private void OnUpdateCompleted(object sender, OperationCompletedEventArgs e)
        {
            if (sender == aav)
            {
                this.CompleteLoad(e.HasResult ? aak : null);
            }
        }

        private void OnLoadCompleted(object sender, OperationCompletedEventArgs e)
        {
            if (sender == aav)
            {
                if (e.HasResult)
                    zz(e.Operation);

                this.CompleteLoad(e.HasResult ? aak : null);
            }
        }

        /// <summary>
        /// TryBeginOperation's result is ignored; the call still cancels and waits for aao when
        /// neither A nor a pending layout blocks it. DEE builds the graph from the event and
        /// CompleteLoad receives it.
        /// </summary>
        private void OnRootPathCompleted(object sender, OperationCompletedEventArgs e)
        {
            if (sender == aav)
            {
                TryBeginOperation();
                RootGraph<De> result = DEE(e);
                this.CompleteLoad(result);
            }
        }

        /// <summary>
        /// aav and aaw are cleared first, so the finished operation is dropped either way. A graph
        /// goes to nW; a null result sets aax and drops aak.
        /// </summary>
        private void CompleteLoad(RootGraph<De> result)
        {
            aav = null;
            aaw = false;

            if (result != null)
            {
                this.nW(result);
            }
            else
            {
                aax = true;
                aak = null;
            }
        }

        /// <summary>
        /// Returns false only when abs exists and the graph has no HotPath contents yet, leaving
        /// abs in place. Otherwise it disposes abs, if any, and returns true.
        /// MergeRefreshTask.OnCompleted presents the merge only on true.
        /// </summary>
        private bool ReleaseDeferredAnalysis()
        {
            if (this.abs != null)
            {
                if (aaj == null || (aaj.Contents & GraphElementType.HotPath) == 0)
                    return false;

                ((IDisposable)abs).Dispose();
                abs = null;
            }

            return true;
        }

        /// <summary>
        /// Runs on a worker for MergeRefreshTask: the collapsed graph is updated with the include
        /// level a, then WarmEdgeCache runs on it with the same handler.
        /// </summary>
        protected virtual void UpdateCollapsedGraph(CollapsedRootGraph<De> graph, int level, AsyncWorkerBase asyncHandler)
        {
            graph.Update(a, asyncHandler);

            WarmEdgeCache(graph, asyncHandler);
        }

        protected virtual void RaiseGraphChanged(GraphChangedArgs e)
        {
            if (GraphChanged != null)
                GraphChanged(this, e);
        }

        #endregion Graph methods

        #region Static expose methods

        /// <summary>
        /// Expands the specified nodes into their single graph nodes.
        /// </summary>
        /// <param name="nodes">The nodes to expand.</param>
        /// <returns>The single graph nodes.</returns>
        internal static ICollection<SingleGraphNode<De>> ExpandToSingleNodes(ICollection<GraphNode<De>> nodes)
        {
            NodeSet<SingleGraphNode<De>> results = new NodeSet<SingleGraphNode<De>>();
            foreach (GraphNode<De> node in nodes)
            {
                var single = node as SingleGraphNode<De>;
                if (single != null)
                    results.v(single);
                else
                {
                    // Any node that isn't a SingleGraphNode must be a CollapsedGraphNode, or the
                    // cast throws InvalidCastException; its members are added through n.
                    var collapsed = (CollapsedGraphNode<De>)node;
                    results.n(collapsed.Nodes);
                }
            }

            return results;
        }

        #endregion Static expose methods

        #region Graph change methods

        #region Expand methods

        /// <summary>
        /// Expands up to count border nodes of a collapsed node. Root path border nodes come first,
        /// split about half outgoing and half incoming. If fewer than count were found, border
        /// nodes of root path, non-shortest, held, reachable or referrer kind are split the same
        /// way, and then what is still missing is requested outgoing, then incoming. Presentation
        /// is suspended with true for the whole build and resumed in finally.
        /// </summary>
        internal void ExpandCollapsedNode(GraphNode2 n, object rangeData, int count, bool expandOutgoing)
        {
            base.SuspendPresentation(true); // Don't allow rebuilding of map graph while this is updating it.
            try
            {
                var listing = new NodeSet<GraphNode<De>>();
                var collapsed = (CollapsedGraphNode<De>)((GraphElement)n).L();

                // Example with count 5: up to 3 outgoing root path nodes are requested. If 1 comes
                // back, incoming gets min(3, 4) = 3. If 2 more arrive, listing holds 3 and rem is
                // 2, so the wider query requests min(1, 2) = 1 in each direction.
                int countOutgoing = (count + 1) / 2;

                AddRange<GraphNode<De>>(listing,
                    aan.GetBorderNodes(collapsed, BorderNodeType.To,
                        GraphElementType.RootPath,
                        countOutgoing, rangeData, null));

                // Math.Min keeps the incoming request within what count still allows after the
                // outgoing results.
                int countIncoming = Math.Min((count + 1) / 2, count - listing.Count);
                AddRange<GraphNode<De>>(listing,
                    aan.GetBorderNodes(collapsed, BorderNodeType.From,
                    GraphElementType.RootPath,
                    countIncoming, rangeData, listing));

                int rem = count - listing.Count;
                if (rem > 0)
                {
                    var contents = GraphElementType.RootPath | GraphElementType.NonShortestRootPath |
                        GraphElementType.Held | GraphElementType.Reachable | GraphElementType.Referrer;

                    countOutgoing = Math.Min((rem + 1) / 2, count - listing.Count);
                    AddRange<GraphNode<De>>(listing,
                        aan.GetBorderNodes(collapsed, BorderNodeType.To,
                            contents,
                            countOutgoing, rangeData, null));

                    countIncoming = Math.Min((rem + 1) / 2, count - listing.Count);
                    AddRange<GraphNode<De>>(listing,
                        aan.GetBorderNodes(collapsed, BorderNodeType.From,
                            contents,
                            countIncoming, rangeData, listing));

                    rem = count - listing.Count;
                    // Still short after the split: the remaining number is requested outgoing
                    // first, then whatever is left incoming.
                    if (rem > 0)
                    {
                        AddRange<GraphNode<De>>(listing,
                            aan.GetBorderNodes(collapsed, BorderNodeType.To,
                                contents,
                                rem, rangeData, null));
                        rem = count - listing.Count;
                        AddRange<GraphNode<De>>(listing,
                            aan.GetBorderNodes(collapsed, BorderNodeType.From,
                                contents,
                                rem, rangeData, listing));
                    }
                }

                // ExpandNodes only starts the expansion; the Resume in finally runs right after
                // that, while the suspension taken in ExpandNodeGroups lasts until
                // CompleteExpansion.
                ExpandNodes(listing, expandOutgoing);
            }
            finally
            {
                Resume();
            }
        }

        /// <summary>
        /// Expands up to count member roots of a collapsed root node, in member order. RootType.Any
        /// takes every root; another type takes matching roots, and for RootType.Other the weak
        /// flag must also equal isWeak. A count of 0 or less does nothing.
        /// </summary>
        internal void ExpandRootNodes(GraphNode2 n, RootType rootType, bool isWeak, int count, bool expandOutgoing)
        {
            if (count <= 0)
                return;

            base.SuspendPresentation(true); // Don't allow rebuilding of map graph while this is updating it.
            try
            {
                var listing = new NodeSet<GraphNode<De>>();

                RootCollapsedGraphNode<De> collapsed = (RootCollapsedGraphNode<De>)((GraphElement)n).L();
                foreach (RootGraphNode<De> childNode in collapsed.Nodes)
                {
                    if (rootType == RootType.Any || rootType == childNode.Root.RootType)
                    {
                        if (rootType != RootType.Other || childNode.Root.IsWeak == isWeak)
                        {
                            listing.v(childNode);
                            // The loop stops once count members are listed, so earlier members
                            // win.
                            if (listing.Count >= count)
                                break;
                        }
                    }
                }

                ExpandNodes(listing, expandOutgoing);
            }
            finally
            {
                Resume();
            }
        }

        /// <summary>
        /// Adds every item of added to result; a null added adds nothing.
        /// </summary>
        private void AddRange<S>(ICollection<S> result, ICollection<S> added)
        {
            if (added != null)
            {
                foreach (S gn in added)
                {
                    result.Add(gn);
                }
            }
        }

        /// <summary>
        /// Expands the specified nodes.
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="expandOutgoing"></param>
        public void ExpandNodes(ICollection<GraphNode<De>> nodes, bool expandOutgoing)
        {
            // Wraps the nodes as the single group of one expansion.
            ExpandNodeGroups(new ICollection<GraphNode<De>>[] { nodes }, expandOutgoing);
        }

        /// <summary>
        /// Starts one background expansion over several node groups. If TryBeginOperation refuses,
        /// the request is dropped without notice. Otherwise presentation is suspended, the task
        /// gets aan.Clone(true) as J, and k receives ExpandInBackground as the worker and
        /// CompleteExpansion as the callback, which merges J back with MergeClone.
        /// </summary>
        public void ExpandNodeGroups(ICollection<ICollection<GraphNode<De>>> nodesArray, bool expandOutgoing)
        {
            ExpandRequest request = new ExpandRequest();
            request.F = nodesArray;
            request.R = expandOutgoing;
            request.O = this;

            if (TryBeginOperation())
            {
                ExpandTask task = new ExpandTask();
                task.n = request;
                base.SuspendPresentation(true); // Don't allow rebuilding of map graph while this is updating it.
                task.J = aan.Clone(true);

                this.k<GraphChanges<De>>(new OperationInfo("Expanding nodes", true), false,
                    new AsyncWorkerMethodInvoker<GraphChanges<De>>(task.ExpandInBackground),
                    new GaltaVan.Threading.AsyncCallback<GraphChanges<De>>(task.CompleteExpansion));
            }
        }

        /// <summary>
        /// Calls GetEdgeData for each outgoing reference of every visible node and discards the
        /// result. When a handler is given, progress counts every node, visible or not, matching
        /// ExpectedTotalProgress of AllNodesCount, while CheckCancelled runs once per visible node.
        /// </summary>
        private void WarmEdgeCache(CollapsedRootGraph<De> graph, AsyncWorkerBase asyncHandler)
        {
            ProgressTracker pt = asyncHandler?.ProgressTracker;

            using (InitGraphCacheStopwatch.Start())
            {
                if (pt != null)
                {
                    pt.StartWork("Updating graph cache", ProgressType.Percentage, true);
                    pt.ExpectedTotalProgress = graph.AllNodesCount;
                }

                foreach (GraphNode<De> node in graph.AllNodes)
                {
                    if (IsNodeVisible(node))
                    {
                        if (asyncHandler != null)
                            asyncHandler.CheckCancelled();

                        ICollection<GraphNode<De>> refs = graph.GetReferenceNodes(node);
                        foreach (GraphNode<De> n in refs)
                        {
                            var graphEdgeKey = new GraphEdgeKey<De>(node, n);
                            graph.GetEdgeData(graphEdgeKey);
                        }
                    }

                    if (pt != null)
                        pt.IncreaseProgress();
                }
            }
        }

        /// <summary>
        /// The forward and reverse lists become two groups of one expansion.
        /// </summary>
        public void ExpandSelectedNodes(EdgeView conn, IList<GraphNode<De>> forward, IList<GraphNode<De>> reverse, bool expandOutgoing)
        {
            ExpandNodeGroups(new ICollection<GraphNode<De>>[] { forward, reverse }, expandOutgoing);
        }

        #endregion Expand methods

        #region Graph history methods

        /// <summary>
        /// True when any item in aap has Y set; an empty aap gives false.
        /// </summary>
        public bool HasPendingChanges
        {
            get
            {
                foreach (HighlightItem extension in aap)
                {
                    if (extension.Y)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Takes the entry from h through Qp and passes it to ApplyUndo, which skips it while
        /// another operation blocks TryBeginOperation.
        /// </summary>
        public void Undo()
        {
            RevertableGraphChanges<De> history = h.Qp();
            this.ApplyUndo(history);
        }

        public bool CanUndo
        {
            get
            {
                return h.R;
            }
        }

        public void Redo()
        {
            RevertableGraphChanges<De> history = h.Qi();
            ApplyRedo(history);
        }

        public bool CanRedo
        {
            get
            {
                return h.Q;
            }
        }

        /// <summary>
        /// The changes come from aan.UndoChanges and go to j with true; ApplyRedo does the same
        /// with RedoChanges.
        /// </summary>
        private void ApplyUndo(RevertableGraphChanges<De> history)
        {
            if (!TryBeginOperation())
                return; // Currently doing other asynchronous load tasks.

            var graphChanges = aan.UndoChanges(history);
            j(graphChanges, null, null, true);
        }

        private void ApplyRedo(RevertableGraphChanges<De> history)
        {
            if (!TryBeginOperation())
                return; // Currently doing other asynchronous load tasks.

            var graphChanges = aan.RedoChanges(history);
            j(graphChanges, null, null, true);
        }

        #endregion Graph history methods

        /// <summary>
        /// Gets the bounding rectangle of the selected and highlighted nodes.
        /// </summary>
        public override RectangleD GetLayoutBounds(LayoutResult handler)
        {
            // Unions the rectangles of the selected nodes, then the highlighted ones, starting
            // from RectangleD.Empty. With a handler the rectangles come from its NC, and a missing
            // one contributes Empty; without one they come from each view's VC. Nodes without a
            // view are skipped.
            RectangleD bounds = RectangleD.Empty;
            foreach (GraphNode<De> graphNode in I)
            {
                var node = GetNodeView(graphNode);
                if (node != null)
                {
                    if (handler != null)
                        bounds.Union(handler.NC(node) ?? RectangleD.Empty);
                    else
                        bounds.Union(node.VC());
                }
            }

            foreach (GraphNode<De> graphNode in aay)
            {
                var node = GetNodeView(graphNode);
                if (node != null)
                {
                    if (handler != null)
                        bounds.Union(handler.NC(node) ?? RectangleD.Empty);
                    else
                        bounds.Union(node.VC());
                }
            }

            return bounds;
        }

        /// <summary>
        /// The dictionary entry is removed before the view goes to Scheduler.P; a pair with no view
        /// changes nothing.
        /// </summary>
        private void RemoveEdgeView(GraphNode2 fromNode, GraphNode2 toNode)
        {
            EdgeView connection;
            var key = new ViewPairKey<De>(fromNode, toNode);
            if (aba.TryGetValue(key, out connection))
            {
                aba.Remove(key);
                base.Scheduler.P(connection);
            }
        }

        /// <summary>
        /// The view goes to Scheduler.H whatever its data, but only data that is a GraphNode
        /// removes an entry from M.
        /// </summary>
        private void RemoveNodeView(GraphNode2 node)
        {
            base.Scheduler.H(node);
            if (((GraphElement)node).L() is GraphNode<De>)
                M.Remove((GraphNode<De>)((GraphElement)node).L());
        }

        /// <summary>
        /// Adds the node and its direct references and referrers in aan to nodes.
        /// </summary>
        private void CollectConnectedNodes(GraphNode<De> node, NodeSet<GraphNode<De>> nodes)
        {
            nodes.v(node);

            ICollection<GraphNode<De>> refs = aan.GetReferenceNodes(node);
            foreach (GraphNode<De> reference in refs)
            {
                nodes.v(reference);
            }

            ICollection<GraphNode<De>> referrers = aan.GetReferrerNodes(node);
            foreach (GraphNode<De> referrer in referrers)
            {
                nodes.v(referrer);
            }
        }

        public FormattedText GetNodeLabel(GraphNode2 node, LabelFormat formatMode)
        {
            GraphNode<De> gn = (GraphNode<De>)((GraphElement)node).L();

            return FormatNodeLabel(gn, formatMode);
        }

        /// <summary>
        /// Builds a node label by node kind: item nodes and single-member combined nodes through
        /// VG, collapsed roots through Vz, multi-member combined nodes through VK, and root nodes
        /// through GetRootNodeLabel. Any other kind throws NotSupportedException, and a null node
        /// or missing aan throws first.
        /// </summary>
        private FormattedText FormatNodeLabel(GraphNode<De> graphNode, LabelFormat formatMode)
        {
            if (graphNode == null)
                throw new ArgumentNullException(nameof(graphNode));

            if (aan == null)
                throw new InvalidOperationException("Cannot get node label without a collapsed graph");

            string text = "";

            ItemGraphNode<De> itemGraphNode = graphNode as ItemGraphNode<De>;
            if (itemGraphNode != null)
            {
                text = VG(itemGraphNode, formatMode);
            }
            else
            {
                CombinedGraphNode<De> combinedGraphNode = graphNode as CombinedGraphNode<De>;
                if (combinedGraphNode != null)
                {
                    if (combinedGraphNode.IsRootNode)
                    {
                        text = Vz((RootCollapsedGraphNode<De>)combinedGraphNode, formatMode);
                    }
                    else if (combinedGraphNode.NodesCount == 1)
                    {
                        text = VG(combinedGraphNode, formatMode);
                    }
                    else
                    {
                        text = VK(combinedGraphNode, formatMode);
                    }
                }
                else
                {
                    RootGraphNode<De> rootGraphNode = graphNode as RootGraphNode<De>;
                    if (rootGraphNode != null)
                    {
                        text = this.GetRootNodeLabel(rootGraphNode, formatMode);
                    }
                    else
                    {
                        throw new NotSupportedException("Unexpected node Data" + graphNode);
                    }
                }
            }

            // Format y yields XHtml: the bold label, then lines for shortest or non-shortest root
            // path status and the node's Held, Reachable and Referrer flags; other formats return
            // plain text.
            if (formatMode == LabelFormat.y)
            {
                TextBuilder tagWriter = new TextBuilder(TextFormat.XHtml);
                tagWriter.dO("<b>");
                tagWriter.dM(text);
                tagWriter.dO("</b>");

                // aai is never described as on the shortest root path and gets no flag lines. A
                // node that is both a shortest path node and non-shortest at the collapsed level
                // shows only the shortest line.
                if (graphNode.IsShortestRootPathNode && graphNode != this.aai)
                    tagWriter.dM("\r\nShortest root path");
                else if (graphNode.IsNonShortestRootPathNodeAtLevel(this.aan.CollapsedLevel))
                    tagWriter.dM(string.Format(FormatSettings.I,
                        "\r\nNon-shortest root path, level {0}", graphNode.NonShortestRootPathLevel));

                if (graphNode != this.aai)
                {
                    if ((graphNode.NodeType & GraphElementType.Held) != 0)
                        tagWriter.dM("\r\nHeld");

                    if ((graphNode.NodeType & GraphElementType.Reachable) != 0)
                        tagWriter.dM("\r\nReachable");

                    // Referrer is shown only for nodes off root paths.
                    if (!graphNode.IsRootPathNode && (graphNode.NodeType & GraphElementType.Referrer) != 0)
                        tagWriter.dM("\r\nReferrer");
                }

                return new FormattedText(tagWriter.ToString(), TextFormat.XHtml);
            }
            else
                return FormattedText.FromPlain(text);
        }

        #region Layout functions

        public CategoryLabel GetNodeLayoutOf(GraphNode2 node)
        {
            if (node == null)
                return null;

            return this.GetNodeLayout(((GraphElement)node).L() as GraphNode<De>);
        }

        /// <summary>
        /// Roots go through DET, collapsed roots through DEa, and item nodes and single-member
        /// combined nodes through DED. Anything else, such as a combined node with several members,
        /// gives null.
        /// </summary>
        public CategoryLabel GetNodeLayout(GraphNode<De> graphNode)
        {
            if (graphNode.IsRootNode)
            {
                RootGraphNode<De> rootNode = graphNode as RootGraphNode<De>;
                if (rootNode != null)
                {
                    return DET(rootNode);
                }
                else
                {
                    RootCollapsedGraphNode<De> rootCollapsedNode = graphNode as RootCollapsedGraphNode<De>;
                    if (rootCollapsedNode != null)
                    {
                        return DEa(rootCollapsedNode);
                    }
                }
            }
            else
            {
                ItemGraphNode<De> itemNode = graphNode as ItemGraphNode<De>;
                if (itemNode != null)
                {
                    return DED(itemNode);
                }
                else
                {
                    CombinedGraphNode<De> cgn = graphNode as CombinedGraphNode<De>;
                    if (cgn != null && cgn.NodesCount == 1)
                        return DED(cgn);
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the final edge style in three stages: the base style from GetEdgeStyle, then each
        /// item of aap from last to first, then each canvas component that implements
        /// IStyleOverride, also from last to first. A null return keeps the style so far; index 0
        /// of each list is applied last, so its changes take precedence.
        /// </summary>
        public EdgeStyle ComputeEdgeStyle(EdgeView conn)
        {
            GraphNode2 fromNode = conn.VQ();
            GraphNode2 toNode = conn.VX();

            EdgeStyle style = GetEdgeStyle(fromNode, toNode, (GraphEdgeData<De>)((GraphElement)conn).L());

            for (int index = aap.Count - 1; index >= 0; index--)
            {
                style = aap[index].p(conn, style) ?? style;
            }

            IList<GraphComponent> components = base.Canvas.ux();
            for (int index = components.Count - 1; index >= 0; index--)
            {
                IStyleOverride styleOverride = components[index] as IStyleOverride;
                if (styleOverride != null)
                {
                    style = styleOverride.VQ(conn, style) ?? style;
                }
            }

            return style;
        }

        /// <summary>
        /// Labels appear only for the y format or in field name mode G; otherwise the label is
        /// empty. The y format adds lines for the hot path and non-shortest path levels from the
        /// edge data.
        /// </summary>
        public FormattedText GetEdgeLabel(EdgeView conn, LabelFormat formatMode)
        {
            if (formatMode == LabelFormat.y || base.GraphSettings.IncludeFieldNames == FieldNameMode.G)
            {
                string name = aV(((GraphElement)conn.VQ()).L() as GraphNode<De>,
                    ((GraphElement)conn.VX()).L() as GraphNode<De>,
                    formatMode);

                if (formatMode == LabelFormat.y)
                {
                    TextBuilder tagWriter = new TextBuilder(TextFormat.XHtml);
                    tagWriter.dO("<b>");
                    tagWriter.dM(name);
                    tagWriter.dO("</b>");

                    var data = (GraphEdgeData<De>)((GraphElement)conn).L();
                    if (data.IsHotPathEdge)
                        tagWriter.dM(string.Format(FormatSettings.I,
                            "\r\nHot-path reference, level {0}", data.HotReferenceLevel));

                    if (data.IsNonShortestRootPathEdge)
                        tagWriter.dM(string.Format(FormatSettings.I,
                            "\r\nNon-shortest path reference, level {0}", data.NonShortestPathLevel));

                    return new FormattedText(tagWriter.ToString(), TextFormat.XHtml);
                }

                return FormattedText.FromPlain(name);
            }
            else
                return FormattedText.Empty;
        }

        public CategoryLabel GetEdgeLayout(EdgeView conn)
        {
            return Vp(((GraphElement)conn.VQ()).L() as GraphNode<De>, ((GraphElement)conn.VX()).L() as GraphNode<De>);
        }

        /// <summary>
        /// Selection style built from LightCyan and LightBlue.
        /// </summary>
        ui IStyleProvider.F(GraphSelection selection)
        {
            ui r = new ui();
            r.k(new eK(Color.LightCyan));
            r.i(new eD(Color.LightBlue));

            return r;
        }

        #endregion

        /// <exclude/>
        public event EventHandler LayoutChanged;

        /// <exclude/>
        public void ResetCollapse()
        {
            // Runs only when TryBeginOperation allows and a collapsed graph exists: the pending
            // flag is cleared, h.Z is called, the collapsed nodes in aan are reset and the graph
            // is presented again.
            if (TryBeginOperation() && aan != null)
            {
                ClearPendingFlag();
                h.Z();

                aan.ResetCollapsedNodes();

                PresentationRequest update = new PresentationRequest();
                e(false, null, update);
                base.L(PresentFlags.n, update, null);
            }
        }

        /// <exclude/>
        protected virtual void RaiseLayoutChanged()
        {
            if (LayoutChanged != null)
                LayoutChanged(this, EventArgs.Empty);
        }

        #endregion Graph change methods

        #region Command handling

        /// <summary>
        /// The handlers below run the bound commands; the matching update handlers enable them and
        /// check the active mode.
        /// </summary>
        private void OnHideFieldNames(object sender, ProcessUICommandEventArgs e)
        {
            base.GraphSettings.IncludeFieldNames = FieldNameMode.c;
        }

        private void OnUpdateHideFieldNames(object sender, UpdateUICommandEventArgs e)
        {
            CommandUpdater u = e.CommandUpdater;
            u.Enabled = true;
            u.Checked = (base.GraphSettings.IncludeFieldNames == FieldNameMode.c);
        }

        private void OnShowFieldNames(object sender, ProcessUICommandEventArgs e)
        {
            base.GraphSettings.IncludeFieldNames = FieldNameMode.G;
        }

        private void OnUpdateShowFieldNames(object sender, UpdateUICommandEventArgs e)
        {
            CommandUpdater u = e.CommandUpdater;
            u.Enabled = true;
            u.Checked = (base.GraphSettings.IncludeFieldNames == FieldNameMode.G);
        }

        private void OnShowFieldNameToolTips(object sender, ProcessUICommandEventArgs e)
        {
            base.GraphSettings.IncludeFieldNames = FieldNameMode.e;
        }

        private void OnUpdateShowFieldNameToolTips(object sender, UpdateUICommandEventArgs e)
        {
            CommandUpdater u = e.CommandUpdater;
            u.Enabled = true;
            u.Checked = (base.GraphSettings.IncludeFieldNames == FieldNameMode.e);
        }

        private void OnUndo(object sender, ProcessUICommandEventArgs e)
        {
            this.Undo();
        }

        private void OnUpdateUndo(object sender, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = this.CanUndo;
        }

        private void OnRedo(object sender, ProcessUICommandEventArgs e)
        {
            this.Redo();
        }

        private void OnUpdateRedo(object sender, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = this.CanRedo;
        }

        private void OnResetCollapse(object sender, ProcessUICommandEventArgs e)
        {
            this.ResetCollapse();
        }

        /// <summary>
        /// Static, because the handler only enables the command.
        /// </summary>
        private static void OnUpdateResetCollapse(object sender, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = true;
        }

        private void OnRefreshLayout(object sender, ProcessUICommandEventArgs e)
        {
            base.L(PresentFlags.n, null, null);
        }

        private static void OnUpdateRefreshLayout(object sender, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = true;
        }

        private void OnApplyPendingChanges(object sender, ProcessUICommandEventArgs e)
        {
            this.uK();
        }

        private void OnUpdateApplyPendingChanges(object sender, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = this.HasPendingChanges;
        }

        private void OnStopLoading(object sender, ProcessUICommandEventArgs e)
        {
            this.CancelLoading();
        }

        /// <summary>
        /// LP sets the stop command's state.
        /// </summary>
        private void OnUpdateStopLoading(object sender, UpdateUICommandEventArgs e)
        {
            this.LP(e.CommandUpdater);
        }

        /// <summary>
        /// Each level handler passes a fixed level; SetIncludeLevel ignores the one already in
        /// effect.
        /// </summary>
        private void OnSetLevel0(object sender, ProcessUICommandEventArgs e)
        {
            this.SetIncludeLevel(0);
        }

        private void OnUpdateLevel0(object sender, UpdateUICommandEventArgs e)
        {
            this.UpdateLevelCommand(e.CommandUpdater, 0);
        }

        private void OnSetLevel1(object sender, ProcessUICommandEventArgs e)
        {
            this.SetIncludeLevel(1);
        }

        private void OnUpdateLevel1(object sender, UpdateUICommandEventArgs e)
        {
            this.UpdateLevelCommand(e.CommandUpdater, 1);
        }

        private void OnSetLevel2(object sender, ProcessUICommandEventArgs e)
        {
            this.SetIncludeLevel(2);
        }

        private void OnUpdateLevel2(object sender, UpdateUICommandEventArgs e)
        {
            this.UpdateLevelCommand(e.CommandUpdater, 2);
        }

        private void OnSetLevel3(object sender, ProcessUICommandEventArgs e)
        {
            this.SetIncludeLevel(3);
        }

        private void OnUpdateLevel3(object sender, UpdateUICommandEventArgs e)
        {
            this.UpdateLevelCommand(e.CommandUpdater, 3);
        }

        private void OnSetLevel4(object sender, ProcessUICommandEventArgs e)
        {
            this.SetIncludeLevel(4);
        }

        private void OnUpdateLevel4(object sender, UpdateUICommandEventArgs e)
        {
            this.UpdateLevelCommand(e.CommandUpdater, 4);
        }

        private void OnSetLevel5(object sender, ProcessUICommandEventArgs e)
        {
            this.SetIncludeLevel(5);
        }

        private void OnUpdateLevel5(object sender, UpdateUICommandEventArgs e)
        {
            this.UpdateLevelCommand(e.CommandUpdater, 5);
        }

        private void OnSetLevelMax(object sender, ProcessUICommandEventArgs e)
        {
            this.SetIncludeLevel(Int32.MaxValue);
        }

        private void OnUpdateLevelMax(object sender, UpdateUICommandEventArgs e)
        {
            this.UpdateLevelCommand(e.CommandUpdater, Int32.MaxValue);
        }

        private void OnToggleHeld(object sender, ProcessUICommandEventArgs e)
        {
            this.ToggleGraphContents(GraphElementType.Held);
        }

        /// <summary>
        /// Toggle update handlers read aah, so the checked state follows the last
        /// ApplyIncludeSettings; Handled is set.
        /// </summary>
        private void OnUpdateToggleHeld(object sender, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = true;
            e.CommandUpdater.Checked = (this.aah & GraphElementType.Held) != 0;
            e.Handled = true;
        }

        private void OnToggleReachable(object sender, ProcessUICommandEventArgs e)
        {
            this.ToggleGraphContents(GraphElementType.Reachable);
        }

        private void OnUpdateToggleReachable(object sender, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = true;
            e.CommandUpdater.Checked = (this.aah & GraphElementType.Reachable) != 0;
            e.Handled = true;
        }

        private void OnToggleReferrers(object sender, ProcessUICommandEventArgs e)
        {
            this.ToggleGraphContents(GraphElementType.Referrer);
        }

        private void OnUpdateToggleReferrers(object sender, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = true;
            e.CommandUpdater.Checked = (this.aah & GraphElementType.Referrer) != 0;
            e.Handled = true;
        }

        private void OnToggleSyncWithOtherViews(object sender, ProcessUICommandEventArgs e)
        {
            base.GraphSettings.SyncWithOtherViews = !base.GraphSettings.SyncWithOtherViews;
        }

        private void OnUpdateSyncWithOtherViews(object sender, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Enabled = true;
            e.CommandUpdater.Checked = base.GraphSettings.SyncWithOtherViews;
        }

        private void OnExpandSelection(object sender, ProcessUICommandEventArgs e)
        {
            ExpandNodes(this.vH(), true);
        }

        private void OnUpdateExpandSelection(object sender, UpdateUICommandEventArgs e)
        {
            // Enabled only when Z() returns true; otherwise the updater keeps its prior state.
            if (Z())
                e.CommandUpdater.enable();
        }

        /// <summary>
        /// Choosing Root view while filter Root and mode d are already set returns to
        /// ViewModeKind.t; otherwise filter Root and mode d are set. When mode d is already active,
        /// only the filter changes, because the ViewMode setter skips equal values.
        /// </summary>
        private void OnRootViewMode(object sender, ProcessUICommandEventArgs e)
        {
            if (CollapseFilter != CollapseFilterKind.Root ||
                ViewMode != ViewModeKind.d)
            {
                CollapseFilter = CollapseFilterKind.Root;
                ViewMode = ViewModeKind.d;
            }
            else
                ViewMode = ViewModeKind.t;

            e.Handled = true;
        }

        private void OnUpdateRootViewMode(object sender, UpdateUICommandEventArgs e)
        {
            UpdateViewModeCommand(e.CommandUpdater, CollapseFilterKind.Root);
            e.Handled = true;
        }

        private void OnLocalViewMode(object sender, ProcessUICommandEventArgs e)
        {
            if (CollapseFilter != CollapseFilterKind.Local ||
                ViewMode != ViewModeKind.d)
            {
                CollapseFilter = CollapseFilterKind.Local;
                ViewMode = ViewModeKind.d;
            }
            else
                ViewMode = ViewModeKind.t;
            e.Handled = true;
        }

        private void OnUpdateLocalViewMode(object sender, UpdateUICommandEventArgs e)
        {
            UpdateViewModeCommand(e.CommandUpdater, CollapseFilterKind.Local);
            e.Handled = true;
        }

        /// <summary>
        /// The zoom is applied, and Handled set, only when the command state carries items.
        /// </summary>
        private void OnZoom(object sender, ProcessUICommandEventArgs e)
        {
            ItemsCommandState s = e.CommandState as ItemsCommandState;
            if (s != null)
            {
                ApplyZoomCommand(s);
                e.Handled = true;
            }
        }

        private void OnUpdateZoom(object sender, UpdateUICommandEventArgs e)
        {
            ItemsCommandUpdater u = e.CommandUpdater as ItemsCommandUpdater;
            if (u != null)
            {
                UpdateZoomCommand(u);
                e.Handled = true;
            }
        }

        private void OnCopy(object sender, ProcessUICommandEventArgs e)
        {
            base.Canvas.SI(false);
            e.Handled = true;
        }

        private void OnCopyVisible(object sender, ProcessUICommandEventArgs e)
        {
            base.Canvas.SI(false);
            e.Handled = true;
        }

        /// <summary>
        /// Flips ReduceGraph; OnPropertyChanged handles the ReduceGraph name by presenting again.
        /// </summary>
        private void OnToggleReduceGraph(object sender, ProcessUICommandEventArgs e)
        {
            base.GraphSettings.ReduceGraph = !base.GraphSettings.ReduceGraph;
            e.Handled = true;
        }

        private void OnUpdateReduceGraph(object sender, UpdateUICommandEventArgs e)
        {
            e.CommandUpdater.Checked = base.GraphSettings.ReduceGraph;
            e.CommandUpdater.enable();
            e.Handled = true;
        }

        #endregion

        /// <summary>
        /// Orders node views by the left edge of VC(); FindNavigationNode sorts each layer with it.
        /// </summary>
        private static int CompareByLeft(GraphNode2 first, GraphNode2 second)
        {
            return first.VC().Left.CompareTo(second.VC().Left);
        }

        private static LayoutFilter CreateLayoutFilter(List<GraphNode2> nodes)
        {
            return new LayoutFilter(nodes);
        }

        #region Enclosed types

        private partial struct ReferrerKey
        {
            internal ReferrerKey(RootReferrer rootReferrer, De tag)
            {
                l = rootReferrer;
                N = tag;
            }

            /// <summary>
            /// Equal only when both the referrer and the tag are equal by their Equals.
            /// </summary>
            public bool Equals(ReferrerKey other)
            {
                return l.Equals(other.l) && N.Equals(other.N);
            }

            public override bool Equals(object other)
            {
                return other is ReferrerKey && Equals((ReferrerKey)other);
            }

            /// <summary>
            /// Adds the two hash codes, so equal keys hash alike; in the default unchecked context
            /// an overflowing sum wraps around.
            /// </summary>
            public override int GetHashCode()
            {
                return l.GetHashCode() + N.GetHashCode();
            }
        }

        private sealed partial class LayoutContext
        {
            /// <summary>
            /// Carries layout data for one presentation pass: recorded node bounds and edge points,
            /// sets of nodes and edge keys taken from those records, the presenter, the graph
            /// changes and the request. The dictionaries and sets start empty.
            /// </summary>
            internal LayoutContext(GraphPresenter2<De> presenter, GraphChanges<De> graphChanges, PresentationRequest update)
            {
                n = new Dictionary<GraphNode<De>, RectangleD>();
                ace = new Dictionary<GraphEdgeKey<De>, PointD[]>();
                g = new NodeSet<GraphNode<De>>();
                L = new NodeSet<GraphEdgeKey<De>>();

                x = presenter;
                V = graphChanges;
                acd = update;
            }

            /// <summary>
            /// Finds where a node should appear. An existing view gives its center. Otherwise, with
            /// graph changes, an extracted node is placed at its origin's view center or recorded
            /// bounds center, and a collapsed node at the average center of its origins. Recorded
            /// bounds that get used mark their node as consumed. Null when nothing matches.
            /// </summary>
            internal PointD? GetAnchorPoint(GraphNode<De> node)
            {
                GraphNode2 nodeView = x.GetNodeView(node);
                if (nodeView != null)
                {
                    return nodeView.VC().CenterPoint;
                }

                if (V != null)
                {
                    GraphNode<De> newNode = V.GetExtractedNodeOrigin(node);

                    // When the node has an extracted origin, only that origin is tried; if it has
                    // neither a view nor recorded bounds, the result is null and the collapsed
                    // path isn't tried.
                    if (newNode != null)
                    {
                        GraphNode2 originView = x.GetNodeView(newNode);
                        if (originView != null)
                            return (PointD?)originView.VC().CenterPoint;

                        RectangleD bounds;
                        if (n.TryGetValue(newNode, out bounds))
                        {
                            g.v(newNode);
                            return (PointD?)bounds.CenterPoint;
                        }
                    }
                    else
                    {
                        double resultX = 0;
                        double resultY = 0;
                        int count = 0;

                        CollapsedGraphNode<De> cgn = node as CollapsedGraphNode<De>;
                        if (cgn != null)
                        {
                            var newNodes = V.GetCollapsedNodeOrigins(cgn);
                            foreach (GraphNode<De> child in newNodes)
                            {
                                PointD resultPoint = new PointD(0d, 0d);
                                bool foundPoint = false;

                                var childView = x.GetNodeView(child);
                                if (childView != null)
                                {
                                    resultPoint = childView.VC().CenterPoint;
                                    foundPoint = true;
                                }
                                else
                                {
                                    RectangleD bounds;
                                    if (n.TryGetValue(child, out bounds))
                                    {
                                        g.v(child);
                                        resultPoint = bounds.CenterPoint;
                                        foundPoint = true;
                                    }
                                }

                                if (foundPoint)
                                {
                                    resultX += resultPoint.X;
                                    resultY += resultPoint.Y;

                                    count++;
                                }
                            }
                        }

                        // Average of the found centers, e.g. origins at (0, 0) and (10, 20) give
                        // (5, 10). Origins without a position don't count, and none at all gives
                        // null.
                        if (count > 0)
                            return new PointD(resultX / count, resultY / count);
                    }
                }

                return null;
            }

            /// <summary>
            /// Finds bend points for an edge. An existing edge view supplies its points. Otherwise,
            /// with graph changes, each end is replaced by the node it was extracted from, if any,
            /// and the points of the edge between those origins are reused, from its view or from
            /// recorded points. Self-loops and missing ends give null.
            /// </summary>
            internal PointD[] GetEdgePoints(GraphEdge<De> edge)
            {
                GraphEdgeKey<De> newEdge = new GraphEdgeKey<De>(edge);
                EdgeView nc = x.GetEdgeView(newEdge);
                if (nc != null)
                    return nc.VO();

                // Look for copied node provider
                if (V != null)
                {
                    // An end with no extracted origin stands for itself.
                    object copiedFromNode = V.GetExtractedNodeOrigin(edge.FromNode);
                    if (copiedFromNode == null)
                        copiedFromNode = edge.FromNode;

                    var fromNode = (GraphNode<De>)copiedFromNode;

                    object copiedToNode = V.GetExtractedNodeOrigin(edge.ToNode);
                    if (copiedToNode == null)
                        copiedToNode = edge.ToNode;

                    var toNode = (GraphNode<De>)copiedToNode;

                    if (fromNode == toNode || fromNode == null || toNode == null)
                        return null;

                    var originKey = new GraphEdgeKey<De>(
                        fromNode,
                        toNode);

                    nc = x.GetEdgeView(originKey);

                    PointD[] points = null;
                    // Points from an origin view mark only the new edge key as consumed; recorded
                    // points mark both the new and the origin key.
                    if (nc != null)
                    {
                        L.v(newEdge);
                        points = nc.VO();
                    }
                    else
                    {
                        if (ace.TryGetValue(originKey, out points))
                        {
                            L.v(newEdge);
                            L.v(originKey);
                        }
                    }

                    return points;
                }

                return null;
            }

            internal ICollection<GraphEdgeKey<De>> ConsumedEdgeKeys
            {
                get
                {
                    return L;
                }
            }

            internal ICollection<GraphNode<De>> ConsumedNodes
            {
                get
                {
                    return g;
                }
            }

            /// <summary>
            /// Dictionary.Add throws ArgumentException if the node already has bounds, so each node
            /// is recorded once per context; AddEdgePoints has the same rule for edge keys.
            /// </summary>
            internal void AddNodeBounds(GraphNode<De> node, RectangleD bounds)
            {
                n.Add(node, bounds);
            }

            internal void AddEdgePoints(GraphEdgeKey<De> edge, PointD[] points)
            {
                ace.Add(edge, points);
            }
        }

        private sealed partial class ZoomLevel
        {
            internal ZoomLevel(double scaleFactor)
            {
                S = scaleFactor;
            }

            /// <summary>
            /// Removes the percent sign, trims blanks and accepts values in (0, 100], so 75% gives
            /// 0.75. Null, unparsable, zero, negative and over-100 input gives null.
            /// Double.TryParse here uses the current culture.
            /// </summary>
            internal static ZoomLevel Parse(String s)
            {
                if (s != null)
                {
                    String s2 = s.Replace("%", "");
                    s2 = s2.Trim();

                    double d;
                    if (Double.TryParse(s2, out d) && d > 0.0 && d <= 100.0)
                        return new ZoomLevel(d / 100.0);
                }
                return null;
            }

            internal double Fraction { get { return S; } }

            /// <summary>
            /// Shows the fraction as a whole percent with N0, e.g. 0.75 gives 75% and 0.333 gives
            /// 33%.
            /// </summary>
            public override String ToString()
            {
                return (S * 100.0).ToString("N0") + "%";
            }

            /// <summary>
            /// Equal only when the scale factors are exactly equal; GetHashCode uses the same
            /// value, so equal levels hash alike.
            /// </summary>
            public override bool Equals(Object obj)
            {
                ZoomLevel other = obj as ZoomLevel;
                return other != null && other.S == S;
            }

            public override int GetHashCode()
            {
                return S.GetHashCode();
            }
        }

        private sealed partial class RootPathQuery
        {
            public void Execute(AsyncWorkerBase asyncHandler)
            {
                K = W.GetRootPathSubGraph(Y, asyncHandler);
            }
        }

        private sealed partial class EdgeRootPathQuery
        {
            /// <summary>
            /// The handler isn't passed to GetEdgeRootPathSubGraph.
            /// </summary>
            public void Execute(AsyncWorkerBase asyncHandler)
            {
                k = c.GetEdgeRootPathSubGraph(this.P);
            }
        }

        private sealed partial class NodeRootPathQuery
        {
            public void Execute(AsyncWorkerBase asyncHandler)
            {
                G = F.GetRootPathSubGraph(E, asyncHandler);
            }
        }

        private sealed partial class MergeRefreshTask
        {
            /// <summary>
            /// Worker half of a collapsed graph refresh: the graph i is updated through
            /// UpdateCollapsedGraph. OnCompleted ignores any operation other than the presenter's
            /// current A, clears A, and on a result merges i into aan with MergeClone.
            /// </summary>
            public void Execute(AsyncWorkerBase asyncHandler)
            {
                S.UpdateCollapsedGraph(this.i, S.a, asyncHandler);
            }

            public void OnCompleted(object sender, OperationCompletedEventArgs e)
            {
                if (S.A == sender)
                {
                    AsyncOp o = S.A;
                    // A is cleared first because TryBeginOperation below returns false while A is
                    // set.
                    S.A = null;

                    if (o.HasResult)
                    {
                        // The result of TryBeginOperation is ignored; the call still cancels and
                        // waits for aao when nothing blocks it.
                        S.TryBeginOperation();
                        GraphChanges<De> ac = S.aan.MergeClone(this.i, null);

                        // When deferred analysis can be released, the merge is presented with
                        // refreshed labels; otherwise GraphChanged is raised with Y and un() runs.
                        if (S.ReleaseDeferredAnalysis())
                        {
                            PresentationRequest update = new PresentationRequest();
                            S.e(false, ac, update);
                            S.RefreshLabels();

                            S.ApplyCollapsedChanges(update);
                        }
                        else
                        {
                            S.RaiseGraphChanged(new GraphChangedArgs(Y));
                            S.un();
                        }
                    }
                }
            }
        }

        private sealed partial class ExpandRequest
        {
        }

        private sealed partial class ExpandTask
        {
            /// <summary>
            /// Runs on the worker: expands the cloned graph J for the request's groups and
            /// direction, then runs WarmEdgeCache on J with the same handler before returning the
            /// changes.
            /// </summary>
            public GraphChanges<De> ExpandInBackground(AsyncWorkerBase asyncHandler)
            {
                var result = J.ExpandNodes(n.F, n.R, asyncHandler);
                n.O.WarmEdgeCache(J, asyncHandler);

                return result;
            }

            /// <summary>
            /// Runs on the callback side. With a result, J is merged back into aan with the
            /// changes, and the merged changes are wrapped in RevertableGraphChanges for h.H. j
            /// then receives them with the nodes of the merged graph that match the requested ones,
            /// the first match as origin. Resume and OnLoadOperationCompleted run even without a
            /// result.
            /// </summary>
            public void CompleteExpansion(AsyncOp<GraphChanges<De>> op)
            {
                GraphCanvas.Y = GraphCanvas.c.Start();
                GraphCanvas.L = true;
                using (n.O.abv.Start())
                {
                    if (op.HasResult)
                    {
                        var graphChanges = op.Result;
                        // MergeClone receives the worker's clone and its changes; the changes it
                        // returns are what h.H and j receive.
                        var ac = n.O.aan.MergeClone(J, graphChanges);
                        n.O.h.H(new RevertableGraphChanges<De>(ac));

                        GraphNode<De> originNode = null;
                        List<GraphNode<De>> newNodes = new List<GraphNode<De>>();

                        // Requested nodes with no match in the merged graph are skipped, and
                        // originNode stays null when none match.
                        foreach (ICollection<GraphNode<De>> nodes in n.F)
                        {
                            foreach (GraphNode<De> origin in nodes)
                            {
                                var newOrigin = n.O.aan.GetMatchingNode(origin);
                                if (newOrigin != null)
                                {
                                    if (originNode == null)
                                        originNode = newOrigin;
                                    newNodes.Add(newOrigin);
                                }
                            }
                        }
                        n.O.j(ac, newNodes, originNode, true);
                    }

                    // These end the suspension taken in ExpandNodeGroups, and
                    // OnLoadOperationCompleted clears aao only if op is the operation stored
                    // there.
                    n.O.Resume();
                    n.O.OnLoadOperationCompleted(op);
                }
            }
        }

        #endregion
    }
}
