#region Using Directives

using System.Windows.Input;
using System.Windows;
using GaltaVan.Mvvm;

#endregion

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// The global profiler specific commands.
    /// </summary>
    public static class ProfilerCommands
    {
        /// <summary>
        /// Command for showing help contents.
        /// </summary>
        public static readonly DirectCommand HelpContents = new DirectCommand("Open online help contents");

        /// <summary>
        /// Command for showing the user manual.
        /// </summary>
        public static readonly DirectCommand ShowManual = new DirectCommand("Open PDF version of the user manual");
        
        /// <summary>
        /// Command for showing the about window.
        /// </summary>
        public static readonly DirectCommand About = new DirectCommand("About window");

        /// <summary>
        /// Command for showing the license information window.
        /// </summary>
        public static readonly DirectCommand LicenseInformation = new DirectCommand("License Information window");

        /// <summary>
        /// Command for exiting the program.
        /// </summary>
        public static readonly DirectCommand Exit = new DirectCommand("Exit the profiler");

        /// <summary>
        /// Command for showing the project or selected item properties.
        /// </summary>
        public static readonly DirectCommand ShowPropertiesWindow = new DirectCommand("Show the properties window");

        /// <summary>
        /// Command for saving the current project.
        /// </summary>
        public static readonly RoutedCommand SaveProject = new RoutedCommand("SaveProject", typeof(ProfilerCommands));

        /// <summary>
        /// Command for saving the current project to a new location.
        /// </summary>
        public static readonly RoutedCommand SaveProjectAs = new RoutedCommand("SaveProjectAs", typeof(ProfilerCommands));

        /// <summary>
        /// Command for stopping the profiling or acquisition currently in progress.
        /// </summary>
        public static readonly RoutedCommand Stop = new RoutedCommand("Stop", typeof(ProfilerCommands));
        /// <summary>
        /// Stop has no bound template state, so it uses a single "Stop" template.
        /// </summary>
        public static readonly UiCommandState StopState = new UiCommandState();

        /// <summary>
        /// Display data shown by UI elements bound to the Stop command.
        /// </summary>
        public static readonly UiCommandData StopData = new UiCommandData( 
            new UiCommandDataTemplate("Stop"));
               
        /// <summary>
        /// Command for resetting the layout.
        /// </summary>
        public static readonly RoutedCommand ResetLayout = new RoutedCommand("ResetLayout", typeof(ProfilerCommands));

        /// <summary>
        /// Command for auto adjusting the tree list view columns to their view width.
        /// </summary>
        public static readonly RoutedCommand AutoAdjustColumns = new RoutedCommand("AutoAdjustColumns", typeof(ProfilerCommands));

        /// <summary>
        /// Command for showing or hiding the detail view.
        /// </summary>
        public static readonly RoutedCommand ShowDetails = new RoutedCommand("ShowDetails", typeof(ProfilerCommands));        
        /// <summary>
        /// The state toggles between the two ShowDetails templates below.
        /// </summary>
        public static readonly UiCommandState ShowDetailsState = new UiCommandState();

        /// <summary>
        /// The first template is the default. The second applies when the state is true, so the
        /// caption reads "Hide Details" while details are shown.
        /// </summary>
        public static readonly UiCommandData ShowDetailsData = new UiCommandData(
                new UiCommandDataTemplate("Show Details"),
                new UiCommandDataTemplate("Hide Details", new UiCommandDataState(true)));


        /// <summary>
        /// Command for showing the source view for a selected stack frame.
        /// </summary>
        public static readonly RoutedCommand ShowSource = new RoutedCommand("ShowSource", typeof(ProfilerCommands));

        /// <summary>
        /// Command for showing details related to the currently selected type,
        /// resource or instance.
        /// </summary>
        public static readonly RoutedCommand ShowTypeOrResourceDetails = new RoutedCommand("ShowTypeOrResourceDetails", typeof(ProfilerCommands));

        /// <summary>
        /// Shows details for the instances held by the current selection.
        /// </summary>
        public static readonly RoutedCommand ShowHeldInstancesDetails = new RoutedCommand("ShowHeldInstancesDetails", typeof(ProfilerCommands));

        /// <summary>
        /// Command for showing the call stacks or imports view focused on the current function (or first frame of the current call stack).
        /// </summary>
        public static readonly RoutedCommand GotoFunction = new RoutedCommand("GotoFunction", typeof(ProfilerCommands));

        /// <summary>
        /// Command for setting the hierarchy level to top function.
        /// </summary>
        public static readonly RoutedCommand TopFunctionVisibilityLevel = new RoutedCommand("TopFunctionVisibilityLevel", typeof(ProfilerCommands));

        /// <summary>
        /// Command for setting the hierarchy level to frames.
        /// </summary>
        public static readonly RoutedCommand FramesVisibilityLevel = new RoutedCommand("FramesVisibilityLevel", typeof(ProfilerCommands));        

        /// <summary>
        /// The command for the 'ColumnChooser' menu item.
        /// </summary>
        public static readonly RoutedCommand ColumnChooser = new RoutedCommand("ColumnChooser", typeof(ProfilerCommands));

        /// <summary>
        /// The command for the ProfileSilverlight menu item.
        /// </summary>
        public static readonly RoutedCommand ProfileSilverlight = new RoutedCommand("ProfileSilverlight", typeof(ProfilerCommands));

        /// <summary>
        /// Peak snapshot commands are routed, so the focused view decides whether they can execute.
        /// </summary>
        public static readonly RoutedCommand CollectPeakSnapshot = new RoutedCommand("CollectPeakSnapshot", typeof(ProfilerCommands));

        public static readonly RoutedCommand ResetPeakSnapshot = new RoutedCommand("ResetPeakSnapshot", typeof(ProfilerCommands));

        public static readonly RoutedCommand ManageFilters = new RoutedCommand("ManageFilters", typeof(ProfilerCommands));

        public static readonly RoutedCommand ViewTasks = new RoutedCommand("ViewTasks", typeof(ProfilerCommands));

        public static readonly RoutedCommand AssociateMemory = new RoutedCommand("AssociateMemory", typeof(ProfilerCommands));

        public static readonly RoutedCommand ShowPerSec = new RoutedCommand("ShowPerSec", typeof(ProfilerCommands));

        public static readonly RoutedCommand ShowPercent = new RoutedCommand("ShowPercent", typeof(ProfilerCommands));

        public static readonly RoutedCommand ShowMemLeaks = new RoutedCommand("ShowMemLeaks", typeof(ProfilerCommands));

        /// <summary>
        /// DirectCommand instances run without routing, unlike the RoutedCommand fields, which need
        /// a handler in the element tree.
        /// </summary>
        public static readonly DirectCommand StartProfiling = new DirectCommand("StartProfiling");

        public static readonly DirectCommand StartGuidedProfiling = new DirectCommand("StartGuidedProfiling");

        public static readonly DirectCommand CollectSnapshot = new DirectCommand("CollectSnapshot");

        public static readonly DirectCommand CollectGen0Snapshot = new DirectCommand("CollectGen0Snapshot");

        public static readonly RoutedCommand FieldSets = new RoutedCommand("FieldSets", typeof(ProfilerCommands));

        public static readonly RoutedCommand Export = new RoutedCommand("Export", typeof(ProfilerCommands));

        /// <summary>
        /// Raised by links inside info views; the handler receives the link as the parameter.
        /// </summary>
        public static readonly RoutedCommand LinkClick = new RoutedCommand("LinkClick", typeof(ProfilerCommands));

        public static readonly RoutedCommand CopyAll = new RoutedCommand("CopyAll", typeof(ProfilerCommands));

        public static readonly RoutedCommand CopyValue = new RoutedCommand("CopyValue", typeof(ProfilerCommands));
    }
}
