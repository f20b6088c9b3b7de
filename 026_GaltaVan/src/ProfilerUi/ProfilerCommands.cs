/*
 * Registers the profiler's UI commands in the static constructor, which runs once before any of
 * the static fields is first read. Each command is created with UICommandManager.AddCommand under
 * a string identifier. Some commands then get default command data that supplies their display
 * text, and the two function-visibility commands get item lists instead. The class cannot be
 * instantiated and only exposes the resulting UICommand objects.
 */
using System;
using GaltaVan.UI;
using GaltaVan.Profiler;
using GaltaVan.NetMemProfiler.Presenters;

namespace ProfilerUi {
    /// <summary>
    /// Collection of commands for presenters.
    /// </summary>
    public sealed class ProfilerCommands {
        /// <summary>
        /// Command used to copy all rows.
        /// </summary>
        public static readonly UICommand CopyAllCommand;
        /// <summary>
        /// Like CopyAllCommand, these fields are assigned only in the static constructor and stay
        /// fixed afterwards.
        /// </summary>
        public static readonly UICommand ShowDetailsCommand;
        public static readonly UICommand ShowSourceCommand;
        public static readonly UICommand ShowTypeDetailsCommand;
        public static readonly UICommand ShowHeldInstancesCommand;
        public static readonly UICommand GotoFunctionCommand;
        public static readonly UICommand TopFunctionVisibilityCommand;
        public static readonly UICommand FunctionsVisibilityCommand;
        public static readonly UICommand ShowColumnChooserCommand;
        public static readonly UICommand ShowIgnoredIssuesCommand;
        public static readonly UICommand IgnoreRuntimeIssuesCommand;
        public static readonly UICommand OnlyNewIssuesCommand;
        public static readonly UICommand NoAutoDetectTrivialDuplicatesCommand;
        public static readonly UICommand OnlyIncludeTrivialDuplicatesCommand;
        public static readonly UICommand AutoDetectAllDuplicatesCommand;
        public static readonly UICommand DetectDuplicatesCommand;
        public static readonly UICommand DetectAllDuplicatesCommand;
        public static readonly UICommand ProfileSilverlightCommand;
        public static readonly UICommand CollectSnapshotCommand;
        public static readonly UICommand CollectGen0SnapshotCommand;
        public static readonly UICommand CollectPeakSnapshotCommand;
        public static readonly UICommand ResetPeakSnapshotCommand;
        public static readonly UICommand TrackPeakSnapshotCommand;
        public static readonly UICommand ManageFiltersCommand;
        public static readonly UICommand ViewTasksCommand;
        public static readonly UICommand CancelAnalysisCommand;

        /// <summary>
        /// Private, so the class is reached only through its static members.
        /// </summary>
        private ProfilerCommands() {
        }

        /// <summary>
        /// Order matters here: every field is assigned by AddCommand before any CommandData refers
        /// to it, since a field read earlier would still be null.
        /// </summary>
        static ProfilerCommands() {
            // The string passed to AddCommand is the command's identifier and need not match the
            // field name, as with showTypeOrResourceDetails for ShowTypeDetailsCommand.
            CopyAllCommand = UICommandManager.AddCommand("copyAll");
            ShowDetailsCommand = UICommandManager.AddCommand("showDetails");
            ShowSourceCommand = UICommandManager.AddCommand("showSource");
            ShowTypeDetailsCommand = UICommandManager.AddCommand("showTypeOrResourceDetails");
            ShowHeldInstancesCommand = UICommandManager.AddCommand("showHeldInstancesDetails");
            GotoFunctionCommand = UICommandManager.AddCommand("gotoFunction");
            TopFunctionVisibilityCommand = UICommandManager.AddCommand("topFunctionVisibilityLevel");
            FunctionsVisibilityCommand = UICommandManager.AddCommand("functionsVisibilityLevel");
            ShowColumnChooserCommand = UICommandManager.AddCommand("showColumnChooser");
            ShowIgnoredIssuesCommand = UICommandManager.AddCommand("showIgnoredIssues");
            IgnoreRuntimeIssuesCommand = UICommandManager.AddCommand("ignoreRuntimeIssues");
            OnlyNewIssuesCommand = UICommandManager.AddCommand("onlyNewIssues");
            NoAutoDetectTrivialDuplicatesCommand = UICommandManager.AddCommand("noAutoDetectTrivialDuplicates");
            OnlyIncludeTrivialDuplicatesCommand = UICommandManager.AddCommand("onlyIncludeTrivialDuplicates");
            AutoDetectAllDuplicatesCommand = UICommandManager.AddCommand("autoDetectAllDuplicates");
            DetectDuplicatesCommand = UICommandManager.AddCommand("detectDuplicates");
            DetectAllDuplicatesCommand = UICommandManager.AddCommand("detectAllDuplicates");
            ProfileSilverlightCommand = UICommandManager.AddCommand("profileSilverlight");
            CollectSnapshotCommand = UICommandManager.AddCommand("collectSnapshot");
            CollectGen0SnapshotCommand = UICommandManager.AddCommand("collectGen0Snapshot");
            CollectPeakSnapshotCommand = UICommandManager.AddCommand("collectPeakSnapshot");
            ResetPeakSnapshotCommand = UICommandManager.AddCommand("resetPeakSnapshot");
            TrackPeakSnapshotCommand = UICommandManager.AddCommand("trackPeakSnapshot");
            ManageFiltersCommand = UICommandManager.AddCommand("manageFilters");
            ViewTasksCommand = UICommandManager.AddCommand("viewTasks");
            CancelAnalysisCommand = UICommandManager.AddCommand("cancelAnalysis");

            // Default display text is registered only for the commands listed here; the other
            // commands get no default command data from this class.
            UICommandManager.AddDefaultCommandData(new CommandData(CopyAllCommand, "Copy all"));
            UICommandManager.AddDefaultCommandData(new CommandData(ShowDetailsCommand, "Show instance details"));
            UICommandManager.AddDefaultCommandData(new CommandData(ShowHeldInstancesCommand, "Show held instances details"));
            UICommandManager.AddDefaultCommandData(new CommandData(ShowTypeDetailsCommand, "Show Type/Resource details"));
            UICommandManager.AddDefaultCommandData(new CommandData(GotoFunctionCommand, "Goto function"));
            UICommandManager.AddDefaultCommandData(new CommandData(ShowSourceCommand, "Show source"));
            UICommandManager.AddDefaultCommandData(new CommandData(DetectDuplicatesCommand, "Detect duplicates"));

            // A single array holding the three levels Always, Normal and Never is shared by both
            // visibility commands below.
            FunctionVisibilityItem[] fvItems = new FunctionVisibilityItem[] {
                new FunctionVisibilityItem(FunctionVisibilityLevel.Always),
                new FunctionVisibilityItem(FunctionVisibilityLevel.Normal),
                new FunctionVisibilityItem(FunctionVisibilityLevel.Never)
            };

            // Both item commands pass null as the third argument, show their items in both menu
            // and list, and set Text through an object initializer.
            UICommandManager.AddDefaultCommandData(new ItemsCommandData(TopFunctionVisibilityCommand, fvItems, null, ItemsPlacement.MenuAndList) {Text = "Top-level functions"});
            UICommandManager.AddDefaultCommandData(new ItemsCommandData(FunctionsVisibilityCommand, fvItems, null, ItemsPlacement.MenuAndList) {Text = "Call stack functions"});
        }
    }
}
