/*
 * Defines the commands used by the graph window and graph panel as shared static instances that
 * any code can refer to. Four are plain WPF RoutedCommand objects created directly. The rest are
 * UICommand objects, each obtained from UICommandManager.AddCommand under its own string key. The
 * static constructor then attaches default display text to three of the UICommand objects through
 * AddDefaultCommandData.
 */
#region Using Directives

using System;
using System.Windows.Input;

using GaltaVan.UI;

using MemoryGraph = GaltaVan.Profiler.Memory.Graph;

#endregion

namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// Commands specific for graph window and graph panel.
    /// </summary>
    internal class GraphCommands
    {
        #region Static Fields

        /// <summary>
        /// Command to show or hide the balloon magnifier for the graph.
        /// </summary>
        public static readonly RoutedCommand BalloonMagnifier = new RoutedCommand();

        /// <summary>
        /// Command to show or hide the magnifier for the graph.
        /// </summary>
        public static readonly RoutedCommand Magnifier = new RoutedCommand();

        /// <summary>
        /// Each key is passed exactly as written, with no normalization, and the keys vary in
        /// casing (for example "CenterHighlightedPath" and "centerRootPath"), so code that refers
        /// to a command by key should use the string shown here.
        /// </summary>
        internal static readonly UICommand CenterHighlightedPath =
            UICommandManager.AddCommand("CenterHighlightedPath");

        internal static readonly UICommand CenterRootPath =
            UICommandManager.AddCommand("centerRootPath");

        internal static readonly UICommand ClearHighlight =
            UICommandManager.AddCommand("clearHighlight");

        internal static readonly UICommand ExpandAllInstances =
            UICommandManager.AddCommand("expandAllInstances");

        internal static readonly UICommand ExpandHighlightedPath =
            UICommandManager.AddCommand("ExpandHighlightedPath");

        internal static readonly UICommand FieldAtEdge =
            UICommandManager.AddCommand("FieldAtEdge");

        internal static readonly UICommand FieldInNode =
            UICommandManager.AddCommand("FieldInNode");

        internal static readonly UICommand FieldNone =
            UICommandManager.AddCommand("FieldNone");

        internal static readonly UICommand GotoReference =
            UICommandManager.AddCommand("GotoReference");

        internal static readonly UICommand GotoReferrer =
            UICommandManager.AddCommand("GotoReferrer");

        internal static readonly UICommand HighlightRootPath =
            UICommandManager.AddCommand("highlightRootPath");

        internal static readonly UICommand IncludeHeld =
            UICommandManager.AddCommand("IncludeHeld");

        /// <summary>
        /// IncludeNonShortest1 to IncludeNonShortest5, together with Max and None below, are
        /// separate commands, one per option, not one command with a parameter.
        /// </summary>
        internal static readonly UICommand IncludeNonShortest1 =
            UICommandManager.AddCommand("IncludeNonShortest1");

        internal static readonly UICommand IncludeNonShortest2 =
            UICommandManager.AddCommand("IncludeNonShortest2");

        internal static readonly UICommand IncludeNonShortest3 =
            UICommandManager.AddCommand("IncludeNonShortest3");

        internal static readonly UICommand IncludeNonShortest4 =
            UICommandManager.AddCommand("IncludeNonShortest4");

        internal static readonly UICommand IncludeNonShortest5 =
            UICommandManager.AddCommand("IncludeNonShortest5");

        internal static readonly UICommand IncludeNonShortestMax =
            UICommandManager.AddCommand("IncludeNonShortestMax");

        internal static readonly UICommand IncludeNonShortestNone =
            UICommandManager.AddCommand("IncludeNonShortestNone");

        internal static readonly UICommand IncludeReachable =
            UICommandManager.AddCommand("IncludeReachable");

        internal static readonly UICommand IncludeReferrer =
            UICommandManager.AddCommand("IncludeReferrer");

        internal static readonly UICommand RedoExpand =
            UICommandManager.AddCommand("RedoExpand");

        internal static readonly UICommand ReduceDynamicEdges =
            UICommandManager.AddCommand("ReduceDynamicEdges");

        /// <summary>
        /// Command to refresh the graph layout.
        /// </summary>
        public static readonly RoutedCommand RefreshLayout = new RoutedCommand();

        /// <summary>
        /// Command to reset the graph to its initial state.
        /// </summary>
        public static readonly RoutedCommand ResetLayout = new RoutedCommand();

        /// <summary>
        /// The key here is "startStopGraphOperations", not the field name, so a lookup by the field
        /// name would not match it.
        /// </summary>
        internal static readonly UICommand StartStopOperations =
            UICommandManager.AddCommand("startStopGraphOperations");

        internal static readonly UICommand SyncGraphView =
            UICommandManager.AddCommand("SyncGraphView");

        internal static readonly UICommand UndoExpand =
            UICommandManager.AddCommand("UndoExpand");

        /// <summary>
        /// The key "GraphZoomFactor" differs from the field name ZoomFactor.
        /// </summary>
        internal static readonly UICommand ZoomFactor =
            UICommandManager.AddCommand("GraphZoomFactor");

        #endregion

        /// <summary>
        /// C# runs every static field initializer above before this body, so the three UICommand
        /// fields passed below already hold their instances. Because an explicit static constructor
        /// is declared, it runs on the first access to any GraphCommands member. Only three
        /// commands receive default text here.
        /// </summary>
        static GraphCommands()
        {
            UICommandManager.AddDefaultCommandData(new CommandData(
                GraphCommands.HighlightRootPath, "Highlight root path"));

            // The display text "Align root path" differs from the command name CenterRootPath.
            UICommandManager.AddDefaultCommandData(new CommandData(
                GraphCommands.CenterRootPath, "Align root path"));

            UICommandManager.AddDefaultCommandData(new CommandData(
                GraphCommands.ExpandAllInstances, "Expand all instances"));
        }
    }
}
