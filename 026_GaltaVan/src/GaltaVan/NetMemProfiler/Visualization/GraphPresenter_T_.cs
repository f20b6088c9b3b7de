/*
 * Builds the command sets that a DualGraphViewModel shows (tools, expand/undo, layout, copy,
 * canvas) and runs the async graph operations behind them. Command handlers mostly change
 * presenter Settings, Mode or MagnifierStyle, and their Update callbacks read the check state back
 * from the same values. The expand, reset, redo and undo operations clone a collapsed graph,
 * change the clone inside Task.Run and pass it to OnNodesExpanded, so the presenter's current
 * graph is not touched while they run. The layout paths build a VisualGraph, check opInfo for
 * cancellation, and then call either PerformLayoutAsync or FinishLayout when the visual graph is
 * unchanged.
 */
using DevExpress.Xpf.Docking;
using GaltaVan.Diagnostics;
using DevExpress.Mvvm;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.ViewModels.Messages;
using GaltaVan.NetMemProfiler.Visualization;
using GaltaVan.NetMemProfiler.Visualization.Highlighting;
using GaltaVan.NetMemProfiler.Visualization.ViewModels;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Threading;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public abstract partial class GraphPresenter<T> : GraphPresenterBase, IVisualGraphAppearanceProvider, IGraphPresenter<T>
        where T : IEquatable<T>
    {
        #region Commands

        protected void CreateCommands(DualGraphViewModel vm)
        {
            // When a context menu closes, its command list is replaced by a single-entry array
            // that holds only the balloon magnifier command.
            vm.ContextMenuClosedCommand = new DelegateCommand<CancelEventArgs>(ce =>
            {
                vm.ContextMenuCommands = new[] { vm.BalloonMagnifierCommandData };
            });

            CreateToolCommands(vm);
            CreateExpandCommands(vm);
            CreateLayoutCommands(vm);
            CreateCopyCommands(vm);
            CreateCanvasCommands(vm);
        }

        private void CreateCanvasCommands(DualGraphViewModel vm)
        {
            // The null entries sit between the centering/zoom entries, the reset entry and the
            // full-layout entry. CreateFullLayoutCmd is called again here, so this full-layout
            // command is a separate instance from the one in LayoutCommands.
            vm.CanvasCommands = new NewCommandData[] {
            vm.CenterCommandData,
            vm.ZoomToFitCommandData,
            vm.ToggleAutoZoomToFitCommandData,
            null,
            vm.ResetCanvasCommandData,
                null,
                CreateFullLayoutCmd(),
            };
        }

        private void CreateCopyCommands(DualGraphViewModel vm)
        {
            // Ctrl+C calls ToClipBoard(true) and Ctrl+Shift+C, the "with annotations" entry, calls
            // ToClipBoard(false).
            vm.CopyCommands = new[]
        {
            new SimpleNewCommandData("Copy Focused Graph Selection",  CopyCmd_Executed,  null, Keys.Control|Keys.C),
            new SimpleNewCommandData("Copy Focused Graph Selection (with annotations)",  Copy2Cmd_Executed,  null, Keys.Control|Keys.Shift|Keys.C),
        };
        }

        private void CopyCmd_Executed()
        {
            // With no Canvas the null-conditional call does nothing, so the command is a no-op
            // rather than an exception.
            Canvas?.ToClipBoard(true);
        }

        private void Copy2Cmd_Executed()
        {
            Canvas?.ToClipBoard(false);
        }

        private void CreateLayoutCommands(DualGraphViewModel vm)
        {
            vm.LayoutCommands = new[] { CreateFullLayoutCmd() };

            // The three field-name entries are mutually exclusive: each Execute sets
            // IncludeFieldNames to one value and each Update checks only its own value, so at most
            // one shows as checked. The fourth entry toggles ReduceGraph independently, and it is
            // the only entry with UseCommandName set to false.
            vm.LayoutFieldCommands = new MenuCommandData(new NewCommandData("Include Field Names"),
                new CheckCommandData("None", FieldNamesNoneCmd_Executed, FieldNamesNoneCmd_Update, Keys.Control | Keys.Home),
                new CheckCommandData("In Node", FieldNamesInNodeCmd_Executed, FieldNamesInNodeCmd_Update, Keys.Control | Keys.I),
                new CheckCommandData("At Edge", FieldNamesAtEdgeCmd_Executed, FieldNamesAtEdgeCmd_Update, Keys.Control | Keys.E),
                new CheckCommandData("Reduced Field Size Sum", ReducedSizeSumCmd_Executed, ReducedSizeSumCmd_Update, Keys.Control | Keys.R) { UseCommandName = false });
        }

        private void FieldNamesNoneCmd_Executed(CheckCommandData cmdData)
        {
            Settings.IncludeFieldNames = GraphFieldNames.None;
        }

        private bool FieldNamesNoneCmd_Update(CheckCommandData cmdData)
        {
            // Update callbacks always return true and only refresh the check mark from Settings,
            // so the state stays right even when Settings is changed elsewhere.
            cmdData.IsChecked = Settings.IncludeFieldNames == GraphFieldNames.None;
            return true;
        }

        private void FieldNamesInNodeCmd_Executed(CheckCommandData cmdData)
        {
            Settings.IncludeFieldNames = GraphFieldNames.InNode;
        }

        private bool FieldNamesInNodeCmd_Update(CheckCommandData cmdData)
        {
            cmdData.IsChecked = Settings.IncludeFieldNames == GraphFieldNames.InNode;
            return true;
        }

        private void FieldNamesAtEdgeCmd_Executed(CheckCommandData cmdData)
        {
            Settings.IncludeFieldNames = GraphFieldNames.AtEdge;
        }

        private bool FieldNamesAtEdgeCmd_Update(CheckCommandData cmdData)
        {
            cmdData.IsChecked = Settings.IncludeFieldNames == GraphFieldNames.AtEdge;
            return true;
        }

        private void ReducedSizeSumCmd_Executed(CheckCommandData cmdData)
        {
            // A toggle, not a set: pressing Ctrl+R twice restores the original ReduceGraph value.
            Settings.ReduceGraph = !Settings.ReduceGraph;

        }

        private bool ReducedSizeSumCmd_Update(CheckCommandData cmdData)
        {
            cmdData.IsChecked = Settings.ReduceGraph;
            return true;
        }

        private void CreateExpandCommands(DualGraphViewModel vm)
        {
            // ResetCollapsedNodesCmdData comes from the presenter, while the undo and redo entries
            // come from the view model.
            vm.ExpandCommands = new NewCommandData[] {
            vm.UndoExpandCommandData,
            vm.RedoExpandCommandData,
            null,
            ResetCollapsedNodesCmdData,
        };
        }

        private void CreateToolCommands(DualGraphViewModel vm)
        {
            vm.ToolCommands = new NewCommandData[]
            {
                CreatePanCmd(),
                CreateMagnifierCmd(MagnifierStyle.Balloon),
                CreateMagnifierCmd(MagnifierStyle.MagnifyingGlass)
            };
        }

        private SimpleNewCommandData CreateFullLayoutCmd()
        {
            return new SimpleNewCommandData("Do &Full Layout", DoFullLayout_Executed, null, Keys.Control | Keys.L);
        }

        private void DoFullLayout_Executed()
        {
            // Passes no visual or graph changes and the full selection, so the current VisualGraph
            // is laid out again from scratch.
            PerformLayoutAsync(VisualGraph, null, null, FullSelection);
        }

        private CheckCommandData CreateMagnifierCmd(MagnifierStyle style)
        {
            CheckCommandData magnifierCmdData = null;
            // Each magnifier command switches to its own style in Zoom mode unless that style is
            // already active in Zoom, in which case it returns to Pan. Example: in Zoom with
            // Balloon, Ctrl+M switches to MagnifyingGlass and stays in Zoom, and a second Ctrl+M
            // goes to Pan.
            switch (style)
            {
                case MagnifierStyle.MagnifyingGlass:
                    magnifierCmdData = new CheckCommandData("Magnifier", cmdData =>
                    {
                        if (MagnifierStyle != MagnifierStyle.MagnifyingGlass || Mode != GraphPresenterMode.Zoom)
                        {
                            MagnifierStyle = MagnifierStyle.MagnifyingGlass;
                            Mode = GraphPresenterMode.Zoom;
                        }
                        else
                        {
                            Mode = GraphPresenterMode.Pan;
                        }
                    }, cmdData => UpdateMagnifierCmd(cmdData, MagnifierStyle.MagnifyingGlass), Keys.Control | Keys.M);
                    break;
                case MagnifierStyle.Balloon:
                    magnifierCmdData = new CheckCommandData("Magnifying &Glass/Balloon", cmdData =>
                    {
                        if (MagnifierStyle != MagnifierStyle.Balloon || Mode != GraphPresenterMode.Zoom)
                        {
                            MagnifierStyle = MagnifierStyle.Balloon;
                            Mode = GraphPresenterMode.Zoom;
                        }
                        else
                        {
                            Mode = GraphPresenterMode.Pan;
                        }
                    }, cmdData => UpdateMagnifierCmd(cmdData, MagnifierStyle.Balloon), Keys.Control | Keys.B);
                    break;
                default:
                    // Only Balloon and MagnifyingGlass have commands; any other style throws.
                    throw new InvalidOperationException($"Unexpected magnifier style {style}");
            }
            return magnifierCmdData;
        }

        private bool UndoExpandCmd_CanExecute()
        {
            return CanUndoExpand;
        }

        private bool RedoExpandCmd_CanExecute()
        {
            return CanRedoExpand;
        }

        private bool ResetCollapsedNodesCmd_CanExecute()
        {
            return HasAnyHighLight;
        }

        private void ResetCollapsedNodesCmd_Executed()
        {
            this.RootPathHighlighter.GroupRootPaths(null, null);
        }

        private bool ExpandRootPathsCmd_UpdateCmd()
        {
            return this.RootPathHighlighter.HasHighLight;
        }

        private void ExpandRootPathsCmd_Executed()
        {
            // Expands the root-path nodes that are still collapsed, passing true for
            // collapseExpandedNodes.
            ExpandNodes(GetCollapsedRootPathNodes(), true);
        }

        private void IncludeBackwardCmd_Executed(CheckCommandData cmdData)
        {
            InvokeIncludeRelated(GraphElementType.Backward);
        }

        private bool IncludeBackwardCmd_Update(CheckCommandData cmdData)
        {
            // includeGraphContents is a flag set and each include command tests only its own bit,
            // so several can be checked at once. Example: Backward|Forward checks Backward and
            // Forward and leaves Weak unchecked.
            cmdData.IsChecked = (this.includeGraphContents & GraphElementType.Backward) != 0;
            return true;
        }

        private void IncludeForwardCmd_Executed(CheckCommandData cmdData)
        {
            InvokeIncludeRelated(GraphElementType.Forward);
        }

        private bool IncludeForwardCmd_Update(CheckCommandData cmdData)
        {
            cmdData.IsChecked = (includeGraphContents & GraphElementType.Forward) != 0;
            return true;
        }

        private void IncludeWeakCmd_Executed(CheckCommandData cmdData)
        {
            InvokeIncludeRelated(GraphElementType.WeakReference);
        }

        private bool IncludeWeakCmd_Update(CheckCommandData cmdData)
        {
            cmdData.IsChecked = (includeGraphContents & GraphElementType.WeakReference) != 0;
            return true;
        }

        #endregion
        #region Graph operations

        /// <summary>
        /// Builds the selection from the graph changes and looks up the stable node by id in the
        /// new visual graph. If that id is not present, FindStableNode picks one from the changes
        /// and selection. The incremental layout then runs, and its results are bundled with the
        /// inputs for the caller.
        /// </summary>
        private async Task<AsyncGraphLayoutData> RetrieveIncrementalLayout(VisualGraph visualGraph,
            CollapsedRootGraph<T> collapsedGraph,
            GraphChanges<T> graphChanges,
            ICollection<GraphNode<T>> selectNodes,
            VisualGraphChanges visualGraphChanges,
            GraphNodeId stableNodeId,
            OpInfoToken opInfo)
        {
            GraphSelection selection = CreateChangesSelection(
                collapsedGraph, graphChanges, selectNodes, true, false);

            NodeLayer[] nodeLayers = GetNodeLayers(visualGraph);

            VisualNode stableNode = visualGraph.GetVisualNode(stableNodeId);
            if (stableNode == null)
            {
                stableNode = FindStableNode(visualGraph, graphChanges, selection);
            }

            // Progress is reported before the await, so the status shows while the incremental
            // layout runs.
            opInfo.Start("Performing incremental layout", true);
            VisualGraphLayout layout = await PerformIncrementalLayoutAsync(
                visualGraph, visualGraphChanges, nodeLayers,
                stableNode, opInfo);
            return new AsyncGraphLayoutData()
            {
                VisualGraph = visualGraph,
                VisualGraphChanges = visualGraphChanges,
                GraphChanges = graphChanges,
                Layout = layout,
                Selection = selection
            };
        }


        /// <summary>
        /// Builds a visual graph without graph changes. If onlyLayoutOnChange is false, layout
        /// always runs. If it is true and the build reports SameAsPrevious, layout is skipped and
        /// FinishLayout gets the existing this.VisualGraph, not the one just built.
        /// </summary>
        private async Task DoLayoutChanges(CollapsedRootGraph<T> collapsedGraph, bool onlyLayoutOnChange, OpInfoToken opInfo)
        {
            VisualGraphChanges visualGraphChanges = new VisualGraphChanges();
            VisualGraph visualGraph = await BuildVisualGraphAsync(collapsedGraph, false, null, visualGraphChanges, opInfo);

            // Cancellation is checked after the possibly long build and before any layout work
            // starts.
            opInfo.CheckCancelled();

            if (!onlyLayoutOnChange || !visualGraphChanges.SameAsPrevious)
            {
                await PerformLayoutAsync(visualGraph, visualGraphChanges, null, this.FullSelection, opInfo);
            }
            else
            {
                FinishLayout(this.VisualGraph, GraphAnimation.None, visualGraphChanges, null,
                    this.FullSelection);
            }
        }

        private async Task DoLayoutChanges(CollapsedRootGraph<T> collapsedGraph, GraphElementType wantedContents, int wantedLevel, OpInfoToken opInfo)
        {
            // Collapses to the wanted level and contents on a background task, then compares the
            // result with the presenter's current collapsed graph, which has not been replaced yet
            // at this point.
            opInfo.Start("Collapsing root graph");
            await Task.Run(() => UpdateCollapsedGraph(collapsedGraph, wantedLevel, wantedContents, opInfo));
            opInfo.CheckCancelled();
            CollapsedRootGraph<T> oldCollapsedGraph = this.collapsedRootGraph;
            GraphChanges<T> graphChanges = new GraphChanges<T>(collapsedGraph, oldCollapsedGraph);

            // We only show it when adding backward nodes, as adding backward references can easily lead a lot of uninteresting paths, which expand the graph a lot.
            if (!this.hasSingleOrigin && !initialLayoutPerformed && (collapsedGraph.CollapsedContents & GraphElementType.Root)>0 && (collapsedGraph.CollapsedContents & GraphElementType.Backward)==0 && (this.includeGraphContents & GraphElementType.Backward)>0)
            {
                // The flag is set before the timer is created, so this branch runs at most once
                // while initialLayoutPerformed stays true. It needs the root in the collapsed
                // contents, no Backward content collapsed yet, but Backward requested.
                initialLayoutPerformed = true;

                // The timer fires InitialLayoutHandler once one second has elapsed.
                initialLayoutTimer = Canvas.CreateTimer(TimeSpan.FromMilliseconds(1000), InitialLayoutHandler);
                initialLayoutTimer.Start();
            }

            // The graph is frozen in the background after the timer setup and before
            // CheckInitialLayout or any visual graph is built from it.
            await Task.Run(() => collapsedGraph.Freeze());
            opInfo.CheckCancelled();

            // Only when CheckInitialLayout returns true is a visual graph built and laid out;
            // otherwise this method ends after the freeze.
            if (CheckInitialLayout(collapsedGraph, graphChanges))
            {
                // Each node id of the current full selection is mapped through GetNewNodeId, so
                // the selection follows its nodes into the new collapsed graph.
                GraphSelection newSelection = this.FullSelection.CreateNewSelection(nodeId => graphChanges.GetNewNodeId(nodeId));

                VisualGraphChanges visualGraphChanges = new VisualGraphChanges();
                VisualGraph visualGraph = await BuildVisualGraphAsync(collapsedGraph, false, graphChanges, visualGraphChanges, opInfo);

                VisualGraphSelectionEventArgs<T> ea = new VisualGraphSelectionEventArgs<T>(
                    visualGraph, visualGraphChanges, collapsedGraph, newSelection);
                // The steps after this read ea.Selection, not newSelection, so the layout uses
                // whatever selection the event args hold after this call.
                OnCustomUpdateGraphSelection(ea);

                if (!visualGraphChanges.SameAsPrevious)
                {
                    await PerformLayoutAsync(visualGraph, visualGraphChanges,
                        graphChanges, ea.Selection, opInfo);
                }
                else
                {
                    // Unlike the other overload, FinishLayout here gets the newly built visual
                    // graph.
                    FinishLayout(visualGraph, GraphAnimation.None, visualGraphChanges, null, ea.Selection);
                }
            }
        }

        /// <summary>
        /// Always performs layout, whether or not the visual graph changed, starting from an empty
        /// selection that OnCustomUpdateGraphSelection can replace through ea.
        /// </summary>
        private async Task DoLoadOrLayout(CollapsedRootGraph<T> collapsedGraph, GraphChanges<T> graphChanges, OpInfoToken opInfo)
        {
            VisualGraphChanges visualGraphChanges = new VisualGraphChanges();
            VisualGraph visualGraph = await BuildVisualGraphAsync(collapsedGraph, false, graphChanges, visualGraphChanges, opInfo);

            opInfo.CheckCancelled();

            VisualGraphSelectionEventArgs<T> ea = new VisualGraphSelectionEventArgs<T>(visualGraph, visualGraphChanges, collapsedGraph, new GraphSelection());
            OnCustomUpdateGraphSelection(ea);

            await PerformLayoutAsync(visualGraph, visualGraphChanges, graphChanges, ea.Selection, opInfo);
        }

        private Task DoRedo(RevertableGraphChanges<T> graphChanges, OpInfoToken opInfo)
        {
            return this.RedoChangesAsync(graphChanges, opInfo);
        }

        private Task DoLayout(VisualGraph visualGraph, VisualGraphChanges visualGraphChanges,
            GraphChanges<T> graphChanges, GraphSelection newSelection, OpInfoToken opInfo)
        {
            return PerformLayoutAsync(visualGraph, visualGraphChanges, graphChanges, newSelection, opInfo);
        }

        private async Task ExpandGraph(CollapsedRootGraph<T> collapsedGraph, RevertableGraphChanges<T> graphChanges, OpInfoToken opInfo)
        {
            // Starts from a clone of the changes' OldGraph and replays the redo on it, so the
            // presenter's current graph is not mutated. The cast throws InvalidCastException if
            // the clone is not a CollapsedRootGraph<T>.
            CollapsedRootGraph<T> clonedCollapsedGraph = (CollapsedRootGraph < T >) ((IGraph < T >) graphChanges.OldGraph).Clone();

            await Task.Run(() =>
            {
                clonedCollapsedGraph.RedoChanges(graphChanges);
                // Cancellation is checked between replaying the changes and handing the clone to
                // OnNodesExpanded.
                opInfo.CheckCancelled();
                OnNodesExpanded(clonedCollapsedGraph, opInfo);
            });
        }

        private async Task ExpandNodes(ICollection<ICollection<GraphNode<T>>> expandedNodeGroups, bool collapseExpandedNodes, OpInfoToken opInfo)
        {
            // Clones the current collapsed graph so the background task can expand nodes without
            // changing the graph the presenter is still showing.
            CollapsedRootGraph<T> clonedCollapsedGraph = (CollapsedRootGraph<T>) collapsedRootGraph.Clone();

            await Task.Run(() =>
            {
                clonedCollapsedGraph.ExpandNodes(expandedNodeGroups, collapseExpandedNodes, opInfo);
                OnNodesExpanded(clonedCollapsedGraph, opInfo);
            });

        }


        private async Task ResetExpand(OpInfoToken opInfo)
        {
            CollapsedRootGraph<T> clonedCollapsedGraph = (CollapsedRootGraph < T >) ((IGraph < T >) this.collapsedRootGraph).Clone();

            await Task.Run(() =>
            {
                // Resets collapsed nodes on the clone only; the result reaches the presenter
                // through OnNodesExpanded.
                clonedCollapsedGraph.ResetCollapsedNodes();
                OnNodesExpanded(clonedCollapsedGraph, opInfo);
            });
        }


        private Task UndoChangesStep(RevertableGraphChanges<T> undoEntry, OpInfoToken opInfo)
        {
            return UndoChangesAsync(undoEntry, opInfo);
        }


        private async Task UndoGraph(RevertableGraphChanges<T> undoEntry, OpInfoToken opInfo)
        {
            // The entry's NewGraph is cloned as the starting point for undoing undoEntry.
            CollapsedRootGraph<T> clonedCollapsedGraph = (CollapsedRootGraph<T>) undoEntry.NewGraph.Clone();

            // This is the only Task.Run here that gets the cancellation token, and the only
            // operation that also calls InitGraphCache on the result.
            await Task.Run(() =>
            {
                clonedCollapsedGraph.UndoChanges(undoEntry);
                OnNodesExpanded(clonedCollapsedGraph, opInfo);
                InitGraphCache(clonedCollapsedGraph, opInfo);
            }, opInfo.CancellationToken);
        }

        private void RetrieveUndoEntry(AsyncOp op)
        {
            bool graphReused = false;
            // The last undo entry's NewGraph is captured when this is called, not when the
            // operation completes.
            RootGraph<T>? asyncGraph = this.undoStack.LastOrDefault()?.NewGraph;

            op.Completed += res =>
            {
                // Only the operation that is still active may apply its result. A newer operation
                // stored in activeOperation makes this completion do nothing.
                if (op == this.activeOperation)
                {
                    this.activeOperation = null;

                    // With a result and a graph whose version is still valid, the interactive
                    // operation is cancelled, retrievingHotPaths is cleared, and the captured
                    // graph is applied with graphReused false. Otherwise only operationCancelled
                    // is set.
                    if (res.HasResult && asyncGraph.IsGraphValid(Comparison.Version))
                    {
                        this.CancelInteractiveOp();
                        this.retrievingHotPaths = false;

                        UpdateFromAsyncGraph(asyncGraph, graphReused);
                    }
                    else
                    {
                        operationCancelled = true;
                    }
                }
            };

            // The completion handler is attached before op becomes the active operation, and the
            // check inside it compares against whatever activeOperation holds when op completes.
            activeOperation = op;
        }

        #endregion
    }
}
