/*
 * Hosts the profiler projects tree in a Visual Studio tool window and mirrors its selection into
 * the Properties window. The constructor builds a ProjectsView bound to the view model of the
 * application's shared ProjectsPresenter and subscribes to its PropertyChanged event. Once the
 * window is created, the selection-tracking service is obtained, and every later SelectedNodes
 * change pushes a new selection list to it. Project nodes are wrapped in ProjectProperties; other
 * node data is passed through unchanged.
 */
using System;
using System.Collections;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Windows;
using GaltaVan.Profiler;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using EnvDTE;
using System.Collections.Generic;
using System.Windows.Controls;
using GaltaVan.NetMemProfiler.Views;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.ViewModels;
using System.ComponentModel;
using GaltaVan.Diagnostics;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
    [Guid("75be0ded-34d2-4be6-a787-f017018e0d32")]
    public class ProjectsToolWindow : ToolWindowPane
    {
        static readonly ILogger dbgLogger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.VsIntegration.ProjectsToolWindow");
        /// <summary>
        /// Holds the view of the first tool window constructed; later instances never replace it.
        /// It is readable through GlobalProjectsControl.
        /// </summary>
        private static ProjectsView s_projectsControl;
        private ProjectsView m_projectsControl;
        private ProjectsPresenter projectsPresenter;
        private ProjectsViewModel projectsModel;
        private ITrackSelection trackSelection;
        private Microsoft.VisualStudio.Shell.SelectionContainer selectionContainer = new Microsoft.VisualStudio.Shell.SelectionContainer();

        public ProjectsToolWindow()
            : base(null)
        {
            dbgLogger.Info("ProjectsToolWindow .ctor");
            // Construction fails in the Standard edition, and also before the application
            // singleton exists, since the presenter is taken from that singleton below.
            if (GaltaVan.Profiler.ProfilerSettings.Edition == ProfilerEdition.Standard)
            {
                throw new System.InvalidOperationException("Cannot create a projects tool window in the Standard edition.");
            }
            if (VsProfilerApplication.Instance == null)
            {
                throw new InvalidOperationException("VsProfilerApplication.Instance must be initialized.");
            }

            this.BitmapResourceID = 301;
            this.BitmapIndex = 18;


            m_projectsControl = new ProjectsView();
            projectsPresenter = VsProfilerApplication.Instance.ProjectsPresenter;
            projectsModel = projectsPresenter.ViewModel;
            m_projectsControl.DataContext = projectsModel;
            projectsModel.PropertyChanged += projectsViewModel_PropertyChanged;

            if (s_projectsControl == null)
            {
                s_projectsControl = m_projectsControl;
            }
            dbgLogger.Info("ProjectsToolWindow .ctor leave");
        }

        public ProfilerProject SelectedProject
        {
            get {
                // Delegates to the shared presenter, passing true.
                return projectsPresenter.GetSelectedProject(true);
            }
        }

        public static ProjectsView GlobalProjectsControl
        {
            get {
                return s_projectsControl; 
            }
        }

        protected override void OnCreate()
        {
            base.OnCreate();
        }

        public override void OnToolWindowCreated()
        {
            dbgLogger.Info("OnToolWindowCreated");
            base.OnToolWindowCreated();
            this.Caption = "Profiler Projects Explorer";
            
            // The service is fetched only here, so UpdateSelectionContainer ignores any selection
            // change raised before the window is created.
            trackSelection = (ITrackSelection)GetService(typeof(STrackSelection));
            // An empty selection is published first, and the current nodes are pushed right after
            // it.
            selectionContainer.SelectableObjects = null;
            selectionContainer.SelectedObjects = null;
            trackSelection.OnSelectChange(selectionContainer);
            UpdateSelectionContainer();
            dbgLogger.Info("OnToolWindowCreated leave");
        }

        private void projectsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only SelectedNodes changes refresh the selection; changes to other view-model
            // properties are ignored.
            if (e.PropertyName == "SelectedNodes")
            {
                UpdateSelectionContainer();
            }
        }

        private void UpdateSelectionContainer()
        {
            if (trackSelection != null)
            {
                // A null collection publishes an empty selection. For example, nodes holding a
                // project item, an item with null Data and a non-ProjectTreeItem object yield a
                // one-entry list holding the project's ProjectProperties.
                ICollection nodes = projectsModel.SelectedNodes;

                ArrayList projProps = new ArrayList();
                if (nodes != null)
                {

                    foreach (object o in nodes)
                    {
                        ProjectTreeItem item = o as ProjectTreeItem;
                        if (item != null)
                        {
                            if (item.Data is ProfilerProject)
                            {
                                projProps.Add(new ProjectProperties((ProfilerProject)item.Data));
                            }
                            else if (item.Data != null)
                            {
                                projProps.Add(item.Data);
                            }
                        }
                    }
                }
                // The same list serves as both the selected and the selectable objects, so the
                // Properties window offers only the current selection.
                selectionContainer.SelectedObjects = projProps;
                selectionContainer.SelectableObjects = projProps;
                trackSelection.OnSelectChange(selectionContainer);
            }
        }

        public override object Content
        {
            get
            {
                return m_projectsControl;
                
            }
            set
            {
                // The content is fixed to the view built in the constructor; any assignment
                // throws.
                throw new InvalidOperationException("Cannot change Projects tool window content");
            }
        }
    }
}
