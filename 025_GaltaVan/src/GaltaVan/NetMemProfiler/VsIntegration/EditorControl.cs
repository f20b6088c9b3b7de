/*
 * Hosts the profiler's main view and a dockable Tasks panel in one user control, keeping the main
 * view sized to a fill panel and keeping the docking layout between sessions. The constructor
 * builds the designer controls, creates the main view for the given pane, and connects the tasks
 * control to a container view over the dock manager and its panel. When the handle is first
 * created, the main view is laid out and the saved dock layout is restored once; later layout
 * passes refit the main view through a queued call. Dispose saves the dock layout and the
 * auto-hide option before releasing the main view, and ResetLayout deletes the saved layout and
 * restores again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

using GaltaVan.Profiler;
using GaltaVan.Profiler.Host;
using GaltaVan.NetMemProfiler.VsIntegration.Common;
using GaltaVan.NetMemProfiler.VsIntegration.Properties;
using GaltaVan.UI;

using GaltaVan.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
	/// <summary>
	///   The main UserControl displayed in (for example) the MainViewPane window.
	/// </summary>
	[SuppressMessage( "Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling" )]
	public class EditorControl : UserControl
	{
        private static readonly ILogger dbgLogger = LoggerManager.GetLogger( "GaltaVan.NetMemProfiler.VsIntegration.EditorControl" );

        private const string DockLayoutName = "DevEnvDockWindowsLayout.xml";
        
        private MainViewControl m_mainViewControl;
        private TasksContainerView m_tasksContainerView;

        /// <summary>
        /// Set after the first restore in OnHandleCreated, so a recreated handle does not restore
        /// the dock layout a second time.
        /// </summary>
        private bool m_layoutRestored;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel viewPanel;
        private DevExpress.XtraBars.Docking.DockManager dockManager;
        private DevExpress.XtraBars.Docking.DockPanel tasksPanel;
        private DevExpress.XtraBars.Docking.ControlContainer dockPanel1_Container;
        private TasksControl tasksControl;

        public EditorControl( MainViewPane viewPane )
		{
			InitializeComponent();

			m_mainViewControl = new MainViewControl();
            m_mainViewControl.InitializePaneManager( viewPane );

            m_tasksContainerView = new TasksContainerView( this.dockManager, this.tasksPanel );

            this.tasksControl.SetContainerView( this.m_tasksContainerView );

			LayoutMainViewControl();

			viewPanel.Controls.Add( m_mainViewControl );
			// The view is fitted again now that it is a child of viewPanel.
			LayoutMainViewControl();
		}

		protected override void Dispose( bool disposing )
		{
            if( disposing )
            {
                // Saved first, while the dock manager and tasks view are still live; this is the
                // same path that ResetLayout deletes.
                this.dockManager.SaveLayoutToXml( System.IO.Path.Combine( ProfilerFolders.LocalApplicationDataFolder, DockLayoutName ) );

                MemProfilerPackage.Default.Options.TasksAutoHideDevEnv = m_tasksContainerView.IsAutoHide();

                // The main view is told of closing before it and the designer components are
                // disposed.
                MainViewControl mainViewControl = m_mainViewControl;
                mainViewControl.NotifyAppClosing();

                // The active form is cleared only if it still refers to this control, so another
                // form's registration is left alone.
                if( UICommandManager.ActiveForm == this )
                    UICommandManager.ActiveForm = null;
                
				if( components != null )
				{
					components.Dispose();
				}
				if( m_mainViewControl != null )
				{
					m_mainViewControl.Dispose();
				}
				this.ActiveControl = null;

                m_mainViewControl = null;
				components = null;

                try
                {
                    // If the non-public field is not found, nothing is set; exceptions that are
                    // not fatal are swallowed so Dispose still reaches base.Dispose.
                    FieldInfo fieldInfo = typeof( Control ).GetField( "cachedLayoutEventArgs", BindingFlags.Instance | BindingFlags.NonPublic );
                    if( fieldInfo != null )
                        fieldInfo.SetValue( this, null );
                }
                catch( Exception ex )
                {
                    // Avoid failure as we are only messing about in other people's
                    // internal data, which we should try to avoid doing.
                    if( ExceptionManager.IsFatalException( ex ) )
                        throw;
                }
            }

			base.Dispose( disposing );
		}

		internal MainViewControl MainViewControl
		{
			get { return m_mainViewControl; }
		}

		internal TasksContainerView TasksContainerView
		{
			get { return this.m_tasksContainerView; }
		}


        internal TasksView TasksView
        {
            get { return this.tasksControl; }
        }


		protected override void OnLayout( LayoutEventArgs levent )
		{
			base.OnLayout( levent );
            if( this.IsHandleCreated )
            {
                // Deferred until the current layout pass ends; BeginInvoke needs a window handle,
                // hence the check.
                BeginInvoke( new MethodInvoker( LayoutMainViewControl ) );
            }
		}

		protected override void OnHandleCreated( EventArgs e )
		{
			base.OnHandleCreated( e );
			// A null main view means Dispose has already run, so neither layout nor restore is
			// attempted.
			if ( this.IsHandleCreated && m_mainViewControl != null && !m_layoutRestored)
			{
				LayoutMainViewControl();
                RestoreDockLayout();
                m_layoutRestored = true;
			}
		}

        private void RestoreDockLayout()
        {
            // Force the dock manager to initialize the panels before the layout is restored.
            this.dockManager.ForceInitialize();

            string dockLayoutFile;

            // Folders are tried in order, and the first layout file found is restored and ends the
            // loop. If restoring from one folder throws, the error is logged and the next folder
            // is tried.
            foreach( string dataFolder in ProfilerFolders.LocalApplicationDataFolders )
            {
                try
                {
                    dockLayoutFile = Path.Combine( dataFolder, DockLayoutName );

                    if( File.Exists( dockLayoutFile ) )
                    {
                        m_tasksContainerView.RestoreLayout( dockLayoutFile, MemProfilerPackage.Default.Options.TasksAutoHideDevEnv );
                        break;
                    }
                }
                catch( Exception ex )
                {
                    if( ExceptionManager.IsFatalException( ex ) )
                        throw;

                    EditorControl.dbgLogger.Error( "Failed to restore RestoreDockLayout", ex );
                }
            }
        }

		private void LayoutMainViewControl()
		{
			// The field is read once and checked, as a pass queued by OnLayout can run after
			// Dispose has cleared it.
			MainViewControl mainView = m_mainViewControl;
			if ( mainView != null )
			{
				mainView.Bounds = viewPanel.ClientRectangle;
			}

            dbgLogger.Info( "Restoring main view layout" );
			if ( mainView != null )
			{
				mainView.RestoreLayout();
			}

		}

        internal void HideAutoHidePanels()
        {
            // Only a panel in auto-hide state is slid back in; a docked or floating panel is left
            // unchanged.
            if( this.tasksPanel.Visibility == DevExpress.XtraBars.Docking.DockVisibility.AutoHide )
            {
                this.tasksPanel.HideSliding();
            }
        }

        internal void ResetLayout()
        {
            // Declared outside the try so the warning can name the path; if Combine itself throws,
            // the name is still null in the message.
            string tasksLayoutFile = null;

            try
            {
                tasksLayoutFile = Path.Combine( ProfilerFolders.LocalApplicationDataFolder, DockLayoutName );
                File.Delete( tasksLayoutFile );
            }
            catch( Exception ex )
            {
                if( ExceptionManager.IsFatalException( ex ) )
                    throw;
                
                // No idea why this would happen, but it
                // might happen if the file is locked.
                EditorControl.dbgLogger.Warn( string.Format( "Failed to delete dockwindows layout file '{0}'.", tasksLayoutFile ), ex );
            }

            // Auto-hide is reset before restoring. RestoreDockLayout then searches the folders
            // again and restores the first layout file it still finds; if none is found, the
            // panels keep their initialized state.
            MemProfilerPackage.Default.Options.TasksAutoHideDevEnv = false;
            
            RestoreDockLayout();
        }

        /// <summary>
        /// Designer setup: the Tasks panel docks right at 250 wide, may only dock left, right or
        /// float, and has no close or maximize button, while viewPanel fills the remaining space.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.viewPanel = new System.Windows.Forms.Panel();
            this.dockManager = new DevExpress.XtraBars.Docking.DockManager( this.components );
            this.tasksPanel = new DevExpress.XtraBars.Docking.DockPanel();
            this.dockPanel1_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            this.tasksControl = new TasksControl();
            ( (System.ComponentModel.ISupportInitialize)( this.dockManager ) ).BeginInit();
            this.tasksPanel.SuspendLayout();
            this.dockPanel1_Container.SuspendLayout();
            this.SuspendLayout();
            // 
            // viewPanel
            // 
            this.viewPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.viewPanel.Location = new System.Drawing.Point( 0, 0 );
            this.viewPanel.Name = "viewPanel";
            this.viewPanel.Size = new System.Drawing.Size( 608, 508 );
            this.viewPanel.TabIndex = 0;
            // 
            // dockManager
            // 
            this.dockManager.DockingOptions.ShowCloseButton = false;
            this.dockManager.DockingOptions.ShowMaximizeButton = false;
            this.dockManager.Form = this;
            this.dockManager.RootPanels.AddRange( new DevExpress.XtraBars.Docking.DockPanel[] {
                this.tasksPanel} );
            this.dockManager.TopZIndexControls.AddRange( new string[] {
                "DevExpress.XtraBars.BarDockControl",
                "DevExpress.XtraBars.StandaloneBarDockControl",
                "System.Windows.Forms.StatusBar",
                "DevExpress.XtraBars.Ribbon.RibbonStatusBar",
                "DevExpress.XtraBars.Ribbon.RibbonControl"} );
            // 
            // tasksPanel
            // 
            this.tasksPanel.Controls.Add( this.dockPanel1_Container );
            this.tasksPanel.Dock = DevExpress.XtraBars.Docking.DockingStyle.Right;
            this.tasksPanel.FloatSize = new System.Drawing.Size( 250, 600 );
            this.tasksPanel.ID = new System.Guid( "a06d552e-5fd5-4037-b5d1-9338372fc52a" );
            this.tasksPanel.Location = new System.Drawing.Point( 608, 0 );
            this.tasksPanel.Name = "tasksPanel";
            this.tasksPanel.Options.AllowDockBottom = false;
            this.tasksPanel.Options.AllowDockFill = false;
            this.tasksPanel.Options.AllowDockTop = false;
            this.tasksPanel.OriginalSize = new System.Drawing.Size( 250, 200 );
            this.tasksPanel.Size = new System.Drawing.Size( 250, 508 );
            this.tasksPanel.Text = "Tasks";
            // 
            // dockPanel1_Container
            // 
            this.dockPanel1_Container.Controls.Add( this.tasksControl );
            this.dockPanel1_Container.Location = new System.Drawing.Point( 3, 20 );
            this.dockPanel1_Container.Name = "dockPanel1_Container";
            this.dockPanel1_Container.Size = new System.Drawing.Size( 244, 485 );
            this.dockPanel1_Container.TabIndex = 0;
            // 
            // tasksControl
            // 
            this.tasksControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tasksControl.Location = new System.Drawing.Point( 0, 0 );
            this.tasksControl.Name = "tasksControl";
            this.tasksControl.Size = new System.Drawing.Size( 244, 485 );
            this.tasksControl.TabIndex = 0;
            // 
            // EditorControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size( 858, 508 );
            this.Controls.Add( this.viewPanel );
            this.Controls.Add( this.tasksPanel );
            this.Name = "EditorControl";
            ( (System.ComponentModel.ISupportInitialize)( this.dockManager ) ).EndInit();
            this.tasksPanel.ResumeLayout( false );
            this.dockPanel1_Container.ResumeLayout( false );
            this.ResumeLayout( false );
        }
	}
}
