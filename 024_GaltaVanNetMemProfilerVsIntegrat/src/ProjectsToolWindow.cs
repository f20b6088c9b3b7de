using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Controls;
using GaltaVan.Profiler;
using System.Windows.Forms;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
    /// <summary>
    /// This class implements the tool window exposed by this package and hosts a user control.
    ///
    /// In Visual Studio tool windows are composed of a frame (implemented by the shell) and a pane, 
    /// usually implemented by the package implementer.
    ///
    /// This class derives from the ToolWindowPane class provided from the MPF in order to use its 
    /// implementation of the IVsWindowPane interface.
    /// </summary>
    [Guid(GuidList.guidToolWindowPersistanceString)]
    public class ProjectsToolWindow : ToolWindowPane
    {
        private static readonly ILogger dbgLogger = LoggerManager.GetLogger(typeof(ProjectsToolWindow));

        /// <summary>
        /// Points to the first control created and is never replaced, so later windows do not
        /// change GlobalProjectsControl.
        /// </summary>
        static DProjectsTreeView s_projectsControl;

        private DProjectsTreeView m_projectsControl;

        private ITrackSelection trackSelection;
        SelectionContainer selectionContainer = new SelectionContainer();

        /// <summary>
        /// Standard constructor for the tool window.
        /// </summary>
        public ProjectsToolWindow() :
            base( null )
        {
            dbgLogger.Info( "ProjectsToolWindow .ctor" );

            // Projects exist only in the Professional edition, so the window refuses to be built
            // otherwise.
            if ( ProfilerSettings.Edition != ProfilerEdition.Professional )
                throw new InvalidOperationException( "Cannot create a projects tool window in the Standard edition.");

            // Need explicit Instance check to avoid creating the VsProfilerApplication
            if ( VsProfilerApplication.Instance == null )
                throw new InvalidOperationException( "VsProfilerApplication.Instance must be initialized." );

			// Set the image that will appear on the tab of the window frame
			// when docked with an other window
			// The resource ID correspond to the one defined in the resx file
			// while the Index is the offset in the bitmap strip. Each image in
			// the strip being 16x16.
            base.BitmapResourceID = 301;
            // Index 18 of the 16x16 strip in bitmap resource 301.
            base.BitmapIndex = 18;

            m_projectsControl = new DProjectsTreeView();
            m_projectsControl.SelectionChanged += new EventHandler(projectsControl_SelectionChanged);
            if ( s_projectsControl == null )
            {
                s_projectsControl = m_projectsControl;
            }

            // Instance was checked just above; it must not be null here.
            this.Application = VsProfilerApplication.Instance;

            dbgLogger.Info( "ProjectsToolWindow .ctor leave" );
        }

        /// <remarks>
        /// Forwards to the inner control.
        /// </remarks>
        public IDProfilerApplication Application
        {
            get { return m_projectsControl.Application; }
            set { m_projectsControl.Application = value; }
        }

        public ProfilerProject SelectedProject
        {
            // Returns whatever project GetProject gives for the current tree selection.
            get { return m_projectsControl.GetProject( true ); }
        }

        public static DProjectsTreeView GlobalProjectsControl
        {
            get { return s_projectsControl; }
        }

        /// <summary>
        /// This method is called during the initialization of the Window class instance.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();
        }

        /// <summary>
        /// This overridden method is called right after OnCreate
        /// </summary>
        public override void OnToolWindowCreated()
        {
            dbgLogger.Info( "OnToolWindowCreated" );
            base.OnToolWindowCreated();
            this.Caption = "Profiler Projects Explorer";

            // Get interface to ITrackSelection

            this.trackSelection = (ITrackSelection)this.GetService(
                    typeof(STrackSelection));

            // Set our initial Selection

            this.selectionContainer.SelectableObjects = null;
            this.selectionContainer.SelectedObjects = null;
            // Publishes an empty selection first so the property browser clears anything left from
            // before.
            trackSelection.OnSelectChange((ISelectionContainer)
                    this.selectionContainer);

            UpdateSelectionContainer();

            dbgLogger.Info( "OnToolWindowCreated leave" );
        }

        private void projectsControl_SelectionChanged(object sender, EventArgs e)
        {
            UpdateSelectionContainer();
        }

        private void UpdateSelectionContainer()
        {
            // Selection events can fire before OnToolWindowCreated; until the service is fetched
            // they are ignored.
            if (this.trackSelection != null)
            {
                object[] selection = m_projectsControl.SelectedObjects;

                // Projects are swapped for ProjectProperties in place so the browser shows their
                // page list; other objects pass through unchanged.
                for (int i=0; i < selection.Length; i++)
                {
                    if ( selection[i] is ProfilerProject )
                    {
                        selection[i] = new ProjectProperties((ProfilerProject)selection[i]);
                    }
                }

                // Selectable and selected are the same set, so the browser offers only the current
                // selection.
                this.selectionContainer.SelectedObjects = selection;
                this.selectionContainer.SelectableObjects = selection;
                trackSelection.OnSelectChange((ISelectionContainer)
                        this.selectionContainer);
            }
        }

        /// <summary>
        /// This property returns the handle to the user control that should
        /// be hosted in the Tool Window.
        /// </summary>
        override public IWin32Window Window
        {
            get
            {
                return m_projectsControl;
            }
        }
    }
}
