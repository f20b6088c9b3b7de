/*
 * Hosts a .NET memory profiler session as a Visual Studio document window. The pane owns one
 * EditorControl and one ProfilerMainPresenter, and routes shell commands, persistence calls,
 * window-frame notifications and status-bar requests into that presenter. QueryStatus and Exec
 * first look up a package-level UICommand for the command id and otherwise switch over standard
 * and package command ids, turning presenter and view-model state into OLECMDF flags or actions.
 * Status text comes from presenter events and SetStatus, is throttled to about one write per
 * second, and is shown only while this pane is the status bar's current user. All panes on one
 * thread share a thread-static window hook, installed by the first pane and removed with the last,
 * that hides auto-hide panels when focus moves into a pane's main view.
 */
using System;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Controls;
using GaltaVan.Profiler.Controls.VisualStudio;
using GaltaVan.Threading;
using GaltaVan.WinInterop.Kernel;
using GaltaVan.WinInterop.User;
using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.Controls;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
	using UI = GaltaVan.UI;

	/// <summary>
	/// The constructor runs PrivateInit before the pane has a site, so everything needing shell
	/// services waits for Initialize; the shell then drives the pane through the persistence,
	/// frame-notification and command-target interfaces listed here.
	/// </summary>
	[ComVisible( true )]
	public sealed class EditorPane2 : WindowPane, IVsPersistDocData, IPersistFileFormat,
		IPersist, IVsStatusbarUser, IVsWindowFrameNotify, IVsWindowFrameNotify2, IMemProfilerView, IOleCommandTarget
	{
		/// <summary>
		/// Shared by all panes; used for command-routing failures, field-set combo traffic and
		/// status animation transitions.
		/// </summary>
		private static readonly ILogger dbgLogger = LoggerManager.GetLogger( "GaltaVan.NetMemProfiler.VsIntegration.EditorPane" );

		/// <summary>
		/// Minimum gap between status bar writes requested through UpdateStatusBar; a request 300
		/// ms after the last write is deferred by 700 ms.
		/// </summary>
		private static readonly TimeSpan MinStatusUpdateDuration = TimeSpan.FromSeconds( 1 );

		/// <summary>
		/// Standard OLE command-target results: the first for an unknown id in a known group, the
		/// second for an unknown group.
		/// </summary>
		private const int OLECMDERR_E_NOTSUPPORTED = unchecked( (int)0x80040100 );
		private const int OLECMDERR_E_UNKNOWNGROUP = unchecked( (int)0x80040104 );

		/// <summary>
		/// The only format index; InitNew rejects any other and GetCurFile always reports it.
		/// </summary>
		public const uint myFormat = 0;
		/// <summary>
		/// Appended by SaveDocData when missing and listed as the filter by GetFormatList.
		/// </summary>
		public const string myExtension = ".prfsession";
		private EditorControl editorControl;
		/// <summary>
		/// Starts empty; Load and Save replace it, and Dispose sets it to null.
		/// </summary>
		private string fileName = String.Empty;

		/// <summary>
		/// When false, Load only records the file name and refreshes the caption instead of loading
		/// a session.
		/// </summary>
		private bool openSession;

		private VsProfilerApplication m_application;

		/// <summary>
		/// This member variable is used to keep track of selection changes.
		/// </summary>
		private SelectionContainer selectionContainer = new SelectionContainer();

		private MemProfilerVSPackage m_package;
		private ProfilerMainPresenter m_mainPresenter;
		/// <summary>
		/// Field-set list last handed to the shell's combo box; filled lazily by
		/// CreateClassesViewVariant and cleared when the presenter's available field sets change,
		/// so an index coming back through Exec refers to the same list the shell displayed.
		/// </summary>
		private ProfilerMainView.FieldSet[] m_currentFieldSets;

		private ITrackSelection trackSelection;

		/// <summary>
		/// Every pane on the thread registers its EditorControl here; the count decides when the
		/// hook is installed and removed.
		/// </summary>
		[ThreadStatic]
		private static List<EditorControl> m_hookedControls;

		/// <summary>
		/// Hook state is per thread because the hook is bound to the current thread id; m_hHook is
		/// the handle CallNextHookEx and UnhookWindowsHookEx need, and m_hookData is one buffer
		/// reused for every hooked message.
		/// </summary>
		[ThreadStatic]
		private static HookProc m_hookProc;
		[ThreadStatic]
		private static CWPSTRUCT m_hookData;
		[ThreadStatic]
		private static IntPtr m_hHook;

		/// <summary>
		/// OLE Automation calls used to build the SAFEARRAY of BSTRs for the field-set combo and to
		/// clear output VARIANTs before writing into them.
		/// </summary>
		[DllImport( "oleaut32", EntryPoint = "SafeArrayCreate" )]
		private static extern IntPtr SafeArrayCreate( short vt, int cDims, SAFEARRAYBOUND[] rgsabound );

		[DllImport( "oleaut32", EntryPoint = "SafeArrayAccessData" )]
		private static extern int SafeArrayAccessData( IntPtr psa, out IntPtr ppvData );

		[DllImport( "oleaut32", EntryPoint = "SafeArrayUnaccessData" )]
		private static extern int SafeArrayUnaccessData( IntPtr psa );

		[DllImport( "oleaut32", EntryPoint = "VariantClear" )]
		private static extern int VariantClear( IntPtr pvarg );

		/// <summary>
		/// WindowPane gets no service provider here; the site, and with it GetService, arrives
		/// later from the shell.
		/// </summary>
		internal EditorPane2( VsProfilerApplication application, bool openSession )
			: base( null )
		{
			this.PrivateInit( application, openSession );
		}

		protected override void Initialize()
		{
			base.Initialize();

			// Selection tracking is a shell service, so it can only be fetched once the pane is
			// sited, which is why this happens here and not in the constructor.
			this.trackSelection = (ITrackSelection)this.GetService( typeof( STrackSelection ) );

			// An empty selection is published first, so the tracker sees a cleared selection
			// before the presenter's properties object is pushed.
			this.selectionContainer.SelectableObjects = null;
			this.selectionContainer.SelectedObjects = null;
			this.trackSelection.OnSelectChange( this.selectionContainer );

			ProfilerMainViewProperties properties =
				new ProfilerMainViewProperties( this.m_mainPresenter );

			// The same wrapper is both selected and selectable, so the Properties window shows the
			// presenter-backed properties of this pane.
			this.selectionContainer.SelectedObjects = new object[] { properties };
			this.selectionContainer.SelectableObjects = new object[] { properties };

			this.trackSelection.OnSelectChange( this.selectionContainer );

			// The caption needs the window frame service, which is only reachable after siting.
			this.UpdateCaption();
		}

		/// <summary>
		/// A session in any state other than Shutdown or Idle is stopped before the application is
		/// told the view closed; idle or finished sessions are left as they are.
		/// </summary>
		protected override void OnClose()
		{
			var state = this.m_mainPresenter.CurrentSession as ActiveSession;
			if( state != null && ( state.State != ActiveSessionState.Shutdown &&
				state.State != GaltaVan.Profiler.ActiveSessionState.Idle ) )
			{
				this.m_mainPresenter.Close( ProfilerTaskOption.Stop );
			}

			this.m_application.ViewClosed( this.m_mainPresenter );
			base.OnClose();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// The control leaves the hook list before it is disposed, so HookProc never
				// iterates over a disposed control; the last pane on the thread also unhooks here.
				RemoveHook();

				// Passing false means "not the current user": it disposes any pending throttle
				// timer and clears the status bar only if it still shows this pane's last message.
				PerformStatusBarUpdate( false );

				// The presenter is disposed before the control it was built on.
				if( m_mainPresenter != null )
					this.m_mainPresenter.Dispose();

				if( this.editorControl != null )
					this.editorControl.Dispose();

				m_application = null;
				this.editorControl = null;
				this.m_mainPresenter = null;
				this.fileName = null;
				this.m_currentFieldSets = null;
				this.m_lastStatusMessage = null;

				this.trackSelection = null;

				this.selectionContainer = null;

			}

			base.Dispose( disposing );

			// Dropping the site after base disposal releases the pane's link to the shell's
			// service provider.
			if( disposing )
			{
				( (IVsWindowPane)this ).SetSite( null );
			}
		}

		// This points to the user control that implements our editor.
		public override System.Windows.Forms.IWin32Window Window
		{
			get
			{
				return this.editorControl;
			}
		}

		/// <summary>
		/// Builds the control, creates the presenter over the control's main view and subscribes to
		/// its events; AddHook comes last because it registers editorControl, which must exist.
		/// </summary>
		void PrivateInit( VsProfilerApplication application, bool openSession )
		{
			this.m_application = application;
			this.m_package = application.Package;
			this.openSession = openSession;

			editorControl = new EditorControl( this );

			// The default UI provider is process-wide and is set only when none exists yet, so the
			// first pane decides it.
			if( UI.UICommandManager.DefaultCommandUIProvider == null )
			{
				UI.UICommandManager.DefaultCommandUIProvider =
					UI.DevExpressCommandUIProvider.Current;
			}

			this.m_mainPresenter = new ProfilerMainPresenter( this.m_application,
				editorControl.MainViewControl, null, null );
			this.m_mainPresenter.ActiveStatusMessageChanged +=
				new EventHandler( profilerMainView_ActiveStatusMessageChanged );
			this.m_mainPresenter.SessionChanged +=
				new EventHandler( profilerMainView_SessionChanged );
			this.m_mainPresenter.AvailableFieldSetsChanged +=
				new EventHandler( profilerMainView_AvailableFieldSetsChanged );

			editorControl.Visible = true;

			// Display state of the control is tracked by the UI library's DisplayStateTracker.
			UI.DisplayStateTracker.TrackForm( editorControl );

			this.AddHook();
		}

		public string FileName
		{
			get
			{
				return this.fileName;
			}
		}

		public ProfilerMainPresenter MainPresenter
		{
			get { return this.m_mainPresenter; }
		}

		internal void ResetLayout()
		{
			this.editorControl.ResetLayout();
		}

		/// <summary>
		/// No frame means no caption change; an empty or null session title falls back to a fixed
		/// caption.
		/// </summary>
		void UpdateCaption()
		{
			IVsWindowFrame windowFrame = (IVsWindowFrame)GetService( typeof( SVsWindowFrame ) );
			if( windowFrame != null )
			{
				string caption = this.m_mainPresenter.CurrentSessionTitle;
				if( String.IsNullOrEmpty( caption ) )
					caption = "New Profiler Session";

				windowFrame.SetProperty( (int)__VSFPROPID.VSFPROPID_Caption, caption );
			}
		}

		/// <summary>
		/// Example: for the first pane on a thread the list is created, the count is 0, so the hook
		/// is installed and the count becomes 1; a second pane only raises the count to 2.
		/// </summary>
		void AddHook()
		{
			if( m_hookedControls == null )
				m_hookedControls = new List<EditorControl>();
			if( m_hookedControls.Count == 0 )
			{
				// Don't allow ourselves to be collected.
				m_hookProc = new HookProc( HookProc );
				m_hHook = GaltaVan.WinInterop.User.UnsafeNativeMethods.SetWindowsHookEx( HookType.CALLWNDPROC,
					m_hookProc, IntPtr.Zero,
					GaltaVan.WinInterop.Kernel.UnsafeNativeMethods.GetCurrentThreadId() );
			}

			m_hookedControls.Add( editorControl );
		}

		/// <summary>
		/// Example: closing one of two panes drops the count to 1 and keeps the hook; closing the
		/// last drops it to 0, unhooks and resets the handle.
		/// </summary>
		void RemoveHook()
		{
			m_hookedControls.Remove( editorControl );
			if( m_hookedControls.Count == 0 )
			{
				GaltaVan.WinInterop.User.UnsafeNativeMethods.UnhookWindowsHookEx( m_hHook );
				m_hHook = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Called for each message sent to a window on this thread. lParam points at a CWPSTRUCT
		/// that is copied into the reused buffer; a WM_SETFOCUS whose target window belongs to a
		/// pane's MainViewControl, or to the control itself, hides that pane's auto-hide panels.
		/// </summary>
		static IntPtr HookProc( int nCode, IntPtr wParam, IntPtr lParam )
		{
			if( m_hookData == null )
				m_hookData = new CWPSTRUCT();

			Marshal.PtrToStructure( lParam, m_hookData );

			const int WM_SETFOCUS = 7;
			if( m_hookData.message == WM_SETFOCUS )
			{
				// FromChildHandle yields null for windows that are not WinForms controls, and such
				// focus changes are ignored.
				Control control = Control.FromChildHandle( m_hookData.hwnd );
				if( control != null )
				{
					foreach( EditorControl editorControl in m_hookedControls )
					{
						if( editorControl.MainViewControl == control ||
							editorControl.MainViewControl.Contains( control ) )
						{
							editorControl.HideAutoHidePanels();
						}
					}

				}
			}

			// Every message, focus or not, is passed on to the next hook in the chain.
			GaltaVan.WinInterop.User.UnsafeNativeMethods.CallNextHookEx(
				m_hHook, nCode, wParam, lParam );
			return (IntPtr)1;
		}

		/// <summary>
		/// Goes through the throttled path, so bursts of presenter messages produce at most about
		/// one write per second.
		/// </summary>
		void profilerMainView_ActiveStatusMessageChanged( object sender, EventArgs e )
		{
			this.UpdateStatusBar();
		}

		/// <summary>
		/// A new session brings a new title, which becomes the window caption.
		/// </summary>
		void profilerMainView_SessionChanged( object sender, EventArgs e )
		{
			this.UpdateCaption();
		}

		/// <summary>
		/// Dropping the cache makes the next field-set list request rebuild it; UpdateCommandUI(0)
		/// asks the shell to requery command states without forcing an immediate update.
		/// </summary>
		void profilerMainView_AvailableFieldSetsChanged( object sender, EventArgs e )
		{
			this.m_currentFieldSets = null;

			IVsUIShell shell = (IVsUIShell)GetService( typeof( SVsUIShell ) );
			if( shell != null )
				shell.UpdateCommandUI( 0 );
		}

		#region IOleCommandTarget Members

		/// <summary>
		/// Only prgCmds[0] is handled. Commands with a package-level UICommand map Enabled, Visible
		/// and Checked straight to flags; all others go through the switch below, which adds flags
		/// to OLECMDF_SUPPORTED.
		/// </summary>
		public int QueryStatus( ref Guid guidCmdGroup,
			uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText )
		{
			try
			{
				// Should never be more than one command in the list
				if( prgCmds == null )
					return VSConstants.E_INVALIDARG;
				uint cmdId = prgCmds[0].cmdID;

				// The lookup always uses the package command-set guid with the incoming id,
				// whichever group the shell passed.
				CommandID vsxCmdId = new CommandID( GuidList.guidMemProfilerVSPackageCmdSet, (int)cmdId );
				UI.UICommand cmd = this.m_package.GetAssociatedCommand( vsxCmdId );

				if( cmd != null )
				{
					OLECMDF status = OLECMDF.OLECMDF_SUPPORTED;
					var updater = UI.UICommandManager.UpdateCommand(
						cmd, editorControl, null );
					if( updater.Enabled )
						status |= OLECMDF.OLECMDF_ENABLED;
					if( !updater.Visible )
						status |= OLECMDF.OLECMDF_INVISIBLE;
					if( updater.Checked )
						status |= OLECMDF.OLECMDF_LATCHED;

					prgCmds[0].cmdf = (uint)status;
					return VSConstants.S_OK;
				}
				else
				{
					// While the session context is being modified, every remaining command reports
					// no flags at all.
					if( this.m_mainPresenter.SessionContext.IsModifying )
					{
						prgCmds[0].cmdf = 0;
						return VSConstants.S_OK;
					}

					ProfilerViewModel vm = this.m_mainPresenter.ViewModel;

					var activeSession = this.m_mainPresenter.SessionContext.PrimarySession as ActiveSession;

					// Profiling counts as active for any active session that is neither Idle nor
					// Shutdown.
					bool profilingIsActive = activeSession != null &&
						(activeSession.State != ActiveSessionState.Idle &&
						activeSession.State != ActiveSessionState.Shutdown);

					bool trackPerformanceCounters;

					bool hasMemoryLeaks = false;
					bool isAttached = false;

					// Without a session, performance tracking follows the default settings, while
					// leak and attach flags stay false.
					var session = m_mainPresenter.SessionContext.PrimarySession;
					if( session != null )
					{
						trackPerformanceCounters = session.TrackHeapUtilization;
						hasMemoryLeaks = session.HasMemoryLeaks;
						isAttached = session.IsAttached;
					}
					else
					{
						// Just use default values
						var settings = this.m_application.DefaultSettings;

						trackPerformanceCounters = settings.TrackHeapUtilization;
					}

					OLECMDF status = OLECMDF.OLECMDF_SUPPORTED;

					if( guidCmdGroup == VSConstants.GUID_VSStandardCommandSet97 )
					{
						switch( (VSConstants.VSStd97CmdID)cmdId )
						{
							case VSConstants.VSStd97CmdID.Copy:
								using( UI.CommandUpdater updater = UI.UICommandManager.UpdateCommand(
									UI.UICommand.COPY, editorControl, null ) )
								{
									if( updater.Enabled )
										status |= OLECMDF.OLECMDF_ENABLED;
								}
								break;
							default:
								return OLECMDERR_E_NOTSUPPORTED;
						}

					}
					else if( guidCmdGroup == GuidList.guidMemProfilerVSPackageCmdSet )
					{
						bool isProEdition =
							ProfilerSettings.Edition ==
							ProfilerEdition.Professional;
						bool isWin2000 = ProfilerSettings.IsWin2000;
						switch( cmdId )
						{
							case PkgCmdIDList.cmdidStopProfiling:
								if( profilingIsActive )
									status |= OLECMDF.OLECMDF_ENABLED;
								break;

							case PkgCmdIDList.cmdidDetachProfiler:
								// Detach is only offered for an active session that is not already
								// attached.
								if( profilingIsActive && !isAttached )
									status |= OLECMDF.OLECMDF_ENABLED;
								break;
							// Performance tracking is enabled only when heap utilization tracking
							// is on, and latched while the performance view is visible.
							case PkgCmdIDList.cmdidPerfTracking:
								if( trackPerformanceCounters )
								{
									status |= OLECMDF.OLECMDF_ENABLED;
									if( vm.IsPerfVisible )
										status |= OLECMDF.OLECMDF_LATCHED;
								}
								break;
							case PkgCmdIDList.cmdidShowClasses:
								status |= OLECMDF.OLECMDF_ENABLED;
								if( vm.IsClassesVisible )
									status |= OLECMDF.OLECMDF_LATCHED;
								break;
							// Professional edition: enabled and latched by source-log visibility,
							// except on Windows 2000 where it stays supported but disabled; other
							// editions hide the command.
							case PkgCmdIDList.cmdidLogSource:
								if( isProEdition )
								{
									if( isWin2000 )
										break;

									status |= OLECMDF.OLECMDF_ENABLED;

									if( vm.IsSourceLogVisible )
										status |= OLECMDF.OLECMDF_LATCHED;
								}
								else
								{
									status |= OLECMDF.OLECMDF_INVISIBLE;
								}
								break;
							// Resume is shown and enabled only for an Idle or Shutdown session
							// that was started with a profiling type other than None; otherwise it
							// is hidden.
							case PkgCmdIDList.cmdidResumeSession:
								{
									if( activeSession != null &&
										(activeSession.State == ActiveSessionState.Idle ||
										activeSession.State == ActiveSessionState.Shutdown))
									{
										if( activeSession.StartInfo.ProfilingType != ProfilingType.None )
										{
											status |= OLECMDF.OLECMDF_ENABLED;
											break;
										}
									}

									status |= OLECMDF.OLECMDF_INVISIBLE;
									break;
								}
							// Restart is enabled while profiling is active, hidden for an inactive
							// session, and left merely supported when there is no active session.
							case PkgCmdIDList.cmdidRestart:
								if( profilingIsActive )
								{
									status |= OLECMDF.OLECMDF_ENABLED;
								}
								else if( activeSession != null )
								{
									status |= OLECMDF.OLECMDF_INVISIBLE;
								}
								break;

							case PkgCmdIDList.cmdidSaveSnapshot:
								// A snapshot is saveable whenever the primary snapshot differs
								// from SnapshotHeader.Empty.
								if( m_mainPresenter.SessionContext.PrimarySnapshot !=
									SnapshotHeader.Empty )
									status |= OLECMDF.OLECMDF_ENABLED;
								break;

							case PkgCmdIDList.cmdidRegEnv:
								if( hasMemoryLeaks )
									status |= OLECMDF.OLECMDF_ENABLED;
								else
									status = OLECMDF.OLECMDF_INVISIBLE;
								break;

							case PkgCmdIDList.cmdidViewSummary:
								using( UI.CommandUpdater updater = UI.UICommandManager.UpdateCommand(
									ProfilerMainPresenter.SummaryViewCommand, editorControl, null ) )
								{
									if( updater.Enabled )
										status |= OLECMDF.OLECMDF_ENABLED;
								}
								break;

							case PkgCmdIDList.cmdidViewHelp:
								using( UI.CommandUpdater updater = UI.UICommandManager.UpdateCommand(
									ProfilerMainPresenter.HelpViewCommand, editorControl, null ) )
								{
									if( updater.Enabled )
										status |= OLECMDF.OLECMDF_ENABLED;

									// When the shell supplies a text buffer, the help command's
									// text is written straight into the native OLECMDTEXT.
									var textObject = updater.Text;
									if( textObject != null && pCmdText != IntPtr.Zero )
									{
										// Offsets come from the managed OLECMDTEXT mirror at the
										// end of this class, so they match the native field order.
										int textOffset = Marshal.OffsetOf( typeof( OLECMDTEXT ), "rgwz" ).ToInt32();
										int cwBuf = Marshal.ReadInt32( pCmdText, Marshal.OffsetOf( typeof( OLECMDTEXT ), "cwBuf" ).ToInt32() );
										if( cwBuf > 0 )
										{
											// One slot is kept for the terminator: with cwBuf 10
											// and an 11-character text, 9 characters are copied, a
											// zero char is written at slot 9 and cwActual becomes
											// 10.
											int count = Math.Min( cwBuf - 1, textObject.Length );
											Marshal.Copy( textObject.ToCharArray(), 0, new IntPtr( pCmdText.ToInt64() + textOffset ), count );
											Marshal.WriteInt16( pCmdText, textOffset + count * 2, 0 );
											Marshal.WriteInt32( pCmdText, Marshal.OffsetOf( typeof( OLECMDTEXT ), "cwActual" ).ToInt32(), count + 1 );
										}
									}
								}
								break;

							case PkgCmdIDList.cmdidViewCallersCallees:
								if( m_mainPresenter.ViewTaskCallersCalleesEnabled )
									status |= OLECMDF.OLECMDF_ENABLED;
								break;

							case PkgCmdIDList.cmdidViewSourceFile:
								if( m_mainPresenter.ViewTaskFileEnabled )
									status |= OLECMDF.OLECMDF_ENABLED;
								break;

							case PkgCmdIDList.cmdidCompareSnapshot:
								using( UI.CommandUpdater updater = UI.UICommandManager.UpdateCommand(
									ProfilerMainPresenter.CompareSnapshotCommand, editorControl, null ) )
								{
									if( updater.Enabled )
										status |= OLECMDF.OLECMDF_ENABLED;
								}
								break;

							case PkgCmdIDList.cmdidOpenSession:
								status = this.UpdateCommandFlags( ProfilerMainPresenter.OpenSessionCommand );
								break;

							// Latched only when ValidationResult is true; null and false both show
							// it unlatched.
							case PkgCmdIDList.cmdidTaskTreeSelectedOnlyToggle:
								{
									status |= OLECMDF.OLECMDF_ENABLED;
									bool? state = this.m_application.ValidationResult;
									if( state != null && state.Value )
									{
										status |= OLECMDF.OLECMDF_LATCHED;
									}
								}
								break;

							case PkgCmdIDList.cmdidExportSessionItems:
								using( UI.CommandUpdater updater =
									UI.UICommandManager.UpdateCommand( ProfilerMainPresenter.ExportSessionItemsCommand, editorControl, null ) )
								{
									if( updater.Enabled )
										status |= OLECMDF.OLECMDF_ENABLED;
								}
								break;

							case  PkgCmdIDList.cmdidExportView:
								using( UI.CommandUpdater updater =
									UI.UICommandManager.UpdateCommand( ProfilerMainPresenter.ExportViewCommand, editorControl, null ) )
								{
									if( updater.Enabled )
										status |= OLECMDF.OLECMDF_ENABLED;
								}
								break;

							case PkgCmdIDList.cmdidResetLayout:
								status |= OLECMDF.OLECMDF_ENABLED;
								break;

							case PkgCmdIDList.cmdidSortOrder:
							case PkgCmdIDList.cmdidSortOrderHeap:
							case PkgCmdIDList.cmdidSortOrderLine:
								{
									ItemsCommandUpdater updater =
										(ItemsCommandUpdater)UI.UICommandManager.UpdateCommand(
										ProfilerMainPresenter.TaskSortOrderCommand,
										editorControl, null );
									using( updater )
									{
										if( updater.Enabled )
											status |= OLECMDF.OLECMDF_ENABLED;

										// Latched when the selected visibility item's level equals
										// the level GetVisibilityItemFromCmd assigns to this id,
										// so exactly one of the three sort commands shows as
										// checked.
										var visItem = updater.SelectedItem as FunctionVisibilityItem;
										if( visItem != null &&
											visItem.VisibilityLevel == this.GetVisibilityItemFromCmd( cmdId ) )
											status |= OLECMDF.OLECMDF_LATCHED;
									}
								}
								break;
							case PkgCmdIDList.cmdidFieldSets:
								status |= OLECMDF.OLECMDF_ENABLED;
								break;
							// The list request is only expected through Exec; seeing it here is
							// logged and reported as unsupported.
							case PkgCmdIDList.cmdidFieldSetsGetList:
								dbgLogger.Error( "Unexpected query status of fieldset: " + cmdId );
								return OLECMDERR_E_NOTSUPPORTED;
							case PkgCmdIDList.cmdidFieldSetStandard:
								status = this.UpdateCommandFlags( ProfilerMainPresenter.StandardFieldSetCommand );
								break;
							case PkgCmdIDList.cmdidFieldSetDisposeInfo:
								status = this.UpdateCommandFlags( ProfilerMainPresenter.DisposeFieldSetCommand );
								break;
							case PkgCmdIDList.cmdidFieldSetHeapUtilization:
								status = this.UpdateCommandFlags( ProfilerMainPresenter.HeapUtilizationFieldSetCommand );
								break;
							case PkgCmdIDList.cmdidFieldSetMemLeaks:
								status = this.UpdateCommandFlags( ProfilerMainPresenter.MemoryLeaksFieldSetCommand );
								break;
							default:
								return OLECMDERR_E_NOTSUPPORTED;
						}
					}
					else
					{
						return OLECMDERR_E_NOTSUPPORTED;
					}

					prgCmds[0].cmdf = (uint)status;
					return VSConstants.S_OK;
				}
			}
			catch( Exception ex )
			{
				// Fatal exceptions are rethrown; any other leaves the command with no flags and
				// still returns S_OK.
				if( ExceptionManager.IsFatalException( ex ) )
					throw;
				// Something went wrong, but we don't want to crash the whole IDE
				// just because we failed to update our command status.
				dbgLogger.Warn( "Exception caught in QueryStatus", ex );
				prgCmds[0].cmdf = 0;
				return VSConstants.S_OK;
			}
		}

		/// <summary>
		/// Unlike the package-command pass in QueryStatus, Visible is not consulted, so these
		/// commands are never reported invisible.
		/// </summary>
		private OLECMDF UpdateCommandFlags( UI.UICommand cmd )
		{
			OLECMDF status = OLECMDF.OLECMDF_SUPPORTED;

			using( var updater = UI.UICommandManager.UpdateCommand(
				cmd, editorControl, null ) )
			{
				if( updater.Enabled )
					status |= OLECMDF.OLECMDF_ENABLED;
				if( updater.Checked )
					status |= OLECMDF.OLECMDF_LATCHED;
			}

			return status;
		}

		/// <summary>
		/// Shared by QueryStatus latching and Exec invocation so both agree on which level each
		/// sort command stands for; any other id throws ArgumentException.
		/// </summary>
		private FunctionVisibilityLevel GetVisibilityItemFromCmd( uint cmdId )
		{
			switch( cmdId )
			{
				case PkgCmdIDList.cmdidSortOrderLine:
					return FunctionVisibilityLevel.Member;
				case PkgCmdIDList.cmdidSortOrderHeap:
					return FunctionVisibilityLevel.Public;
				case PkgCmdIDList.cmdidSortOrder:
					return FunctionVisibilityLevel.CodeLine;
				default:
					throw new ArgumentException( "", "cmdId" );
			}
		}

		/// <summary>
		/// Answers the shell's list request for the field-set combo with a VARIANT holding a
		/// SAFEARRAY of BSTR names, in the order of the cached field-set list.
		/// </summary>
		unsafe private void CreateClassesViewVariant( IntPtr pvaOut )
		{
			using( var methodScope = Logger.LogScope( dbgLogger, "CreateFieldSetVariant" ) )
			{
				if( m_currentFieldSets == null )
					m_currentFieldSets = this.m_mainPresenter.GetAvailableFieldSets();

				// One dimension, zero-based, one element per field set: three field sets give an
				// array of three strings.
				SAFEARRAYBOUND[] bounds = new SAFEARRAYBOUND[1];
				bounds[0].cElements = (uint)m_currentFieldSets.Length;
				bounds[0].lLbound = 0;

				var safeArray = SafeArrayCreate( (short)VarEnum.VT_BSTR, 1, bounds );
				IntPtr pData;
				SafeArrayAccessData( safeArray, out pData );
				// Each slot receives a newly allocated BSTR through the raw data pointer, between
				// the access and unaccess calls.
				IntPtr* pStrings = (IntPtr*)pData;

				for( int i = 0; i < m_currentFieldSets.Length; i++ )
				{
					pStrings[i] = Marshal.StringToBSTR( FieldSetToString( m_currentFieldSets[i] ) );
				}

				SafeArrayUnaccessData( safeArray );

				// The output VARIANT is cleared first so whatever it held is released; the type
				// tag goes at offset 0 and the SAFEARRAY pointer at offset 8, where VARIANT data
				// begins.
				VariantClear( pvaOut ); ;
				Marshal.WriteInt16( pvaOut, (short)( VarEnum.VT_BSTR | VarEnum.VT_ARRAY ) );
				Marshal.WriteIntPtr( pvaOut, 8, safeArray );
			}
		}

		/// <summary>
		/// Display names used both for the combo list and for the current-value reply, so the shell
		/// can match the current text against the list; an unknown value throws.
		/// </summary>
		private static string FieldSetToString( ProfilerMainView.FieldSet view )
		{
			switch( view )
			{
				case ProfilerMainView.FieldSet.Standard:
					return "Standard";
				case ProfilerMainView.FieldSet.DisposeInfo:
					return "Dispose Info";
				case ProfilerMainView.FieldSet.MemLeaks:
					return "Memory Leaks";
				case ProfilerMainView.FieldSet.HeapUtilization:
					return "Heap Utilization";
				default:
					throw new InvalidOperationException( "Invalid view." );
			}
		}

		/// <summary>
		/// Same two-stage routing as QueryStatus: a package-level UICommand is invoked directly,
		/// otherwise the group and id select an action. Returns 0 (S_OK) when handled, the
		/// not-supported code for unknown ids and the unknown-group code for other groups.
		/// </summary>
		public int Exec( ref Guid guidCmdGroup, uint nCmdID, uint nCmdexecopt,
			IntPtr pvaIn, IntPtr pvaOut )
		{
			try
			{
				CommandID cmd = new CommandID( GuidList.guidMemProfilerVSPackageCmdSet, (int)nCmdID );
				UI.UICommand vsxCommand = this.m_package.GetAssociatedCommand( cmd );

				if( vsxCommand != null )
				{
					UI.UICommandManager.InvokeCommand( vsxCommand, null,
						editorControl, null );
				}
				else
				{
					if( guidCmdGroup == VSConstants.GUID_VSStandardCommandSet97 )
					{
						switch( (VSConstants.VSStd97CmdID)nCmdID )
						{
							case VSConstants.VSStd97CmdID.Copy:
								UI.UICommandManager.InvokeCommand( UI.UICommand.COPY, null, editorControl, null );
								break;
							default:
								return OLECMDERR_E_NOTSUPPORTED;
						}
					}
					else if( guidCmdGroup == GuidList.guidMemProfilerVSPackageCmdSet )
					{
						switch( nCmdID )
						{
							case PkgCmdIDList.cmdidViewSummary:
								UI.UICommandManager.InvokeCommand(
									ProfilerMainPresenter.SummaryViewCommand, null,
									editorControl, null );
								break;
							case PkgCmdIDList.cmdidViewHelp:
								UI.UICommandManager.InvokeCommand(
									ProfilerMainPresenter.HelpViewCommand, null,
									editorControl, null );
								break;

							case PkgCmdIDList.cmdidOpenSession:
								UI.UICommandManager.InvokeCommand(
									ProfilerMainPresenter.OpenSessionCommand, null,
									editorControl, null );
								break;

							case PkgCmdIDList.cmdidStopProfiling:
								UI.UICommandManager.InvokeCommand(
									ProfilerMainPresenter.StopSessionCommand, null,
									editorControl, null );
								break;

							case PkgCmdIDList.cmdidDetachProfiler:
								UI.UICommandManager.InvokeCommand(
									ProfilerMainPresenter.DetachSessionCommand, null,
									editorControl, null );
								break;

							case PkgCmdIDList.cmdidFieldSetsGetList:
								this.CreateClassesViewVariant( pvaOut );
								break;
							// Shell combo protocol: a non-null pvaIn carries the chosen index;
							// otherwise a non-null pvaOut asks for the current text.
							case PkgCmdIDList.cmdidFieldSets:
								using( var methodScope = Logger.LogScope( dbgLogger, "Exec field set" ) )
								{
									if( pvaIn != IntPtr.Zero )
									{
										dbgLogger.Info( "Field set selected" );
										var inValue = Marshal.ReadInt16( pvaIn );

										if( (VarEnum)inValue == VarEnum.VT_I4 )
										{
											// The VT_I4 value sits at offset 8 of the VARIANT; an
											// index outside the cached list, or no cached list, is
											// ignored, so with two field sets index 2 changes
											// nothing.
											int index = Marshal.ReadInt32( pvaIn, 8 );
											if( this.m_currentFieldSets != null &&
												index >= 0 &&
												index < this.m_currentFieldSets.Length )
											{
												// The second argument is true when the list holds
												// exactly one field set.
												this.m_mainPresenter.ViewModel.SetCurrentFieldSet(
													this.m_currentFieldSets[index],
													this.m_currentFieldSets.Length == 1 );
											}
										}
										else
										{
											dbgLogger.Error( "Selected field set not VT_I4" );
										}
									}
									else if( pvaOut != IntPtr.Zero )
									{
										dbgLogger.Info( "Field set requested" );
										// The previous content of pvaOut is released before a
										// fresh BSTR with the current field-set name is written.
										VariantClear( pvaOut ); ;
										Marshal.WriteInt16( pvaOut, (short)VarEnum.VT_BSTR );
										string fieldSetName = FieldSetToString(
											this.m_mainPresenter.ViewModel.GetCurrentFieldSet() );
										var pString = Marshal.StringToBSTR( fieldSetName );
										Marshal.WriteIntPtr( pvaOut, 8, pString );
									}
								}
								break;
							case PkgCmdIDList.cmdidPerfTracking:
								this.m_mainPresenter.ViewModel.ShowPerfCounters(
									!this.m_mainPresenter.ViewModel.IsPerfVisible );
								break;

							case PkgCmdIDList.cmdidShowClasses:
								this.m_mainPresenter.ViewModel.ShowClasses(
									!this.m_mainPresenter.ViewModel.IsClassesVisible );
								break;

							case PkgCmdIDList.cmdidLogSource:
								// The source log toggles only when the application's
								// professional-edition check passes.
								if( m_application.ValidateProfessional() )
									this.m_mainPresenter.ViewModel.ShowSourceLog(
										!this.m_mainPresenter.ViewModel.IsSourceLogVisible );
								break;

							case PkgCmdIDList.cmdidResumeSession:
								var sessionPlaying = this.m_mainPresenter.SessionContext.PrimarySession as ActiveSession;
								// Resume runs only for a session in Shutdown; QueryStatus may show
								// it enabled for Idle sessions too, but here those fall through
								// with no action.
								if( sessionPlaying == null ||
									sessionPlaying.State != ActiveSessionState.Shutdown )
								{
									break;
								}

								ProfilerSession session;
								// The session is created inside the presenter's modify scope,
								// which ends before OpenCurrentSession; Release runs even if
								// opening throws.
								using( this.m_mainPresenter.SessionModifier.BeginModify() )
								{
									session = this.m_application.CreateSession(
										sessionPlaying.Project,
										sessionPlaying.StartInfo,
										sessionPlaying.Settings,
										sessionPlaying.InstanceDataCollectionRules,
										sessionPlaying.Comparison,
										sessionPlaying.LoadSymbols );
								}
								try
								{
									this.m_mainPresenter.OpenCurrentSession();
								}
								finally
								{
									session.Release();
								}
								break;

							case PkgCmdIDList.cmdidRestart:
								var sessionRestart = this.m_mainPresenter.SessionContext.PrimarySession as ActiveSession;
								// Restart acts only on a Running session and closes it with the
								// Restart option.
								if( sessionRestart == null ||
									sessionRestart.State != ActiveSessionState.Running )
								{
									break;
								}

								this.m_mainPresenter.Close( ProfilerTaskOption.Restart );
								break;

							case PkgCmdIDList.cmdidSaveSnapshot:
								this.m_application.DetachableSaveSnapshot(
									this.m_mainPresenter.SessionContext.PrimarySnapshot );
								break;

							case  PkgCmdIDList.cmdidRegEnv:
								this.m_mainPresenter.ShowMemoryLeaks();
								break;


							case PkgCmdIDList.cmdidViewCallersCallees:
								this.m_mainPresenter.ViewTaskCallersCallees();
								break;

							case PkgCmdIDList.cmdidViewSourceFile:
								this.m_mainPresenter.ViewTaskSourceFile();
								break;

							case PkgCmdIDList.cmdidExportSessionItems:
								UI.UICommandManager.InvokeCommand(
									ProfilerMainPresenter.ExportSessionItemsCommand,
									null, editorControl, null );
								break;
							case PkgCmdIDList.cmdidExportView:
								UI.UICommandManager.InvokeCommand(
									ProfilerMainPresenter.ExportViewCommand,
									null, editorControl, null );
								break;

							case PkgCmdIDList.cmdidResetLayout:
								this.m_application.ResetLayout();
								break;

							case PkgCmdIDList.cmdidCompareSnapshot:
								UI.UICommandManager.InvokeCommand(
									ProfilerMainPresenter.CompareSnapshotCommand,
									null, editorControl, null );
								break;

							// Three-state toggle: null becomes true, and after that true and false
							// alternate.
							case PkgCmdIDList.cmdidTaskTreeSelectedOnlyToggle:
								bool? state = this.m_application.ValidationResult;
								if( state != null )
								{
									this.m_application.ValidationResult =
										!this.m_application.ValidationResult;
								}
								else
								{
									m_application.ValidationResult = true;
								}
								break;

							case PkgCmdIDList.cmdidFieldSetStandard:
								UI.UICommandManager.InvokeCommand(
									ProfilerMainPresenter.StandardFieldSetCommand,
									null, editorControl, null );
								break;
							case PkgCmdIDList.cmdidFieldSetDisposeInfo:
								UI.UICommandManager.InvokeCommand(
									ProfilerMainPresenter.DisposeFieldSetCommand,
									null, editorControl, null );
								break;
							case PkgCmdIDList.cmdidFieldSetMemLeaks:
								UI.UICommandManager.InvokeCommand(
									ProfilerMainPresenter.MemoryLeaksFieldSetCommand,
									null, editorControl, null );
								break;
							case PkgCmdIDList.cmdidFieldSetHeapUtilization:
								UI.UICommandManager.InvokeCommand(
									ProfilerMainPresenter.HeapUtilizationFieldSetCommand,
									null, editorControl, null );
								break;
							case PkgCmdIDList.cmdidSortOrder:
							case PkgCmdIDList.cmdidSortOrderHeap:
							case PkgCmdIDList.cmdidSortOrderLine:
								// The requested sort level is wrapped in a FunctionVisibilityItem
								// and passed as command state, as if chosen from the sort-order
								// item list.
								ItemsCommandData data =
									(ItemsCommandData)UI.UICommandManager.GetCommandData(
									ProfilerMainPresenter.TaskSortOrderCommand );

								ItemsCommandState state2 = new ItemsCommandState( data,
									new FunctionVisibilityItem(
										this.GetVisibilityItemFromCmd( nCmdID ) ), null, true );
								UI.UICommandManager.InvokeCommand(
									ProfilerMainPresenter.TaskSortOrderCommand,
									state2, editorControl, null );
								break;

							default:
								return OLECMDERR_E_NOTSUPPORTED;
						}
					}
					else
					{
						return OLECMDERR_E_UNKNOWNGROUP;
					}
				}
				return 0;
			}
			catch( Exception ex )
			{
				// Any exception is handed to ExceptionManager and reported to the shell as E_FAIL.
				ExceptionManager.UnexpectedException( ex );
				return VSConstants.E_FAIL;
			}
		}

		#endregion

		/// <summary>
		/// The remaining wait is last write + 1 s - now; if positive, one timer fires after that
		/// wait, otherwise the write happens at once. Example: last write at t=0, call at t=0.3 s
		/// gives a 700 ms timer.
		/// </summary>
		private void UpdateStatusBar()
		{
			TimeSpan timeSinceLastUpdate = this.m_lastStatusUpdate + MinStatusUpdateDuration - DateTime.UtcNow;
			int updateTimeout = (int)timeSinceLastUpdate.TotalMilliseconds;
			if( updateTimeout > 0 )
			{
				// Further calls during the wait add no timer; the pending tick reads the latest
				// state when it fires.
				if( this.m_statusUpdateTimer == null )
				{
					this.m_statusUpdateTimer = new Timer();
					this.m_statusUpdateTimer.Interval = updateTimeout;
					this.m_statusUpdateTimer.Tick +=
						delegate( object o, EventArgs e )
					{
						this.PerformStatusBarUpdate( true );
					};

					this.m_statusUpdateTimer.Enabled = true;
				}
			}
			else
			{
				this.PerformStatusBarUpdate( true );
			}
		}

		#region IVsStatusbarUser Members

		/// <summary>
		/// Live-instance summary built by SetStatus; shown when the presenter has no task message.
		/// </summary>
		string m_statusInfoText;

		DateTime m_lastStatusUpdate;
		Timer m_statusUpdateTimer;

		/// <summary>
		/// Last AllowCancel value pushed to the cancel command, so its UI refreshes only on change.
		/// </summary>
		bool m_lastStatusAllowCancel;

		/// <summary>
		/// Writes this pane's status text. Passing true asks to show the pane's message if the
		/// status bar confirms the pane is its current user; passing false only clears text this
		/// pane wrote earlier. Records the write time used for throttling.
		/// </summary>
		private void PerformStatusBarUpdate( bool isCurrentUser )
		{
			// Any direct call cancels a pending throttled tick, since it writes the current state
			// itself.
			if( this.m_statusUpdateTimer != null )
			{
				this.m_statusUpdateTimer.Dispose();
				this.m_statusUpdateTimer = null;
			}

			m_lastStatusUpdate = DateTime.UtcNow;
			try
			{
				IVsStatusbar statusBar = this.GetService( typeof( SVsStatusbar ) ) as IVsStatusbar;
				if( statusBar != null )
				{
					// A true argument is only a request; the status bar's own answer decides, and
					// a failed query counts as not current.
					if( isCurrentUser )
					{
						int isCurrentUserInt = 0;
						var queryIsCurrentUserResult = statusBar.IsCurrentUser( this, ref isCurrentUserInt );
						isCurrentUser = queryIsCurrentUserResult == VSConstants.S_OK && isCurrentUserInt != 0;
					}

					string generalStatusMessage = String.Empty;

					bool isAnimating = false;

					if( this.m_mainPresenter != null )
					{
						// Nothing is shown while the presenter is modifying; the task message then
						// takes precedence and turns animation on, with the static info text as
						// fallback.
						if( !this.m_mainPresenter.IsModifying )
						{
							if( isCurrentUser )
							{
								generalStatusMessage = this.m_mainPresenter.TaskStatusMessage;
								if( String.IsNullOrEmpty( generalStatusMessage ) )
								{
									generalStatusMessage = this.m_statusInfoText;
								}
								else
								{
									isAnimating = true;
								}
							}
						}
					}

					// The bar is written when this pane is current, or when the new message is
					// empty and the bar still shows exactly what this pane wrote last. Example:
					// after "Collecting..." the pane loses focus; a later call with false finds
					// "Collecting..." still displayed and clears it, while another pane's text
					// would be left alone.
					bool changedMessage = isCurrentUser;
					if( String.IsNullOrEmpty( generalStatusMessage ) && !String.IsNullOrEmpty( this.m_lastStatusMessage ) )
					{
						string currentStatus;
						int hr = statusBar.GetText( out currentStatus );
						if( hr == VSConstants.S_OK && String.Equals( currentStatus, m_lastStatusMessage ) )
							changedMessage = true;
					}

					if( changedMessage )
					{
						if( !String.IsNullOrEmpty( generalStatusMessage ) )
						{
							statusBar.SetText( generalStatusMessage );
							this.UpdateStatusAnimation( statusBar, isAnimating );
						}
						else
						{
							statusBar.SetText( "" );
							this.UpdateStatusAnimation( statusBar, false );
						}

						// Also blanks the insert-mode and line/column fields, which this editor
						// does not use.
						object empty = "";
						statusBar.SetInsMode( ref empty );
						object oNull = null;
						statusBar.SetLineChar( ref oNull, ref oNull );
					}

					// Stored even when nothing was written, so the next clearing check compares
					// against the latest message.
					this.m_lastStatusMessage = generalStatusMessage;

				}

				if( m_mainPresenter != null )
				{
					// Cancel command UI refreshes only when AllowCancel actually flips.
					if( this.m_lastStatusAllowCancel != this.m_mainPresenter.AllowCancel )
					{
						m_lastStatusAllowCancel = m_mainPresenter.AllowCancel;
						m_mainPresenter.StatusCancelCommand.UpdateUI();
					}
				}
			}
			catch( Exception ex )
			{
				if( GaltaVan.Diagnostics.ExceptionManager.IsFatalException( ex ) )
					throw;
				dbgLogger.Error( "Exception caught in UpdateStatusBar", ex );
			}
		}

		bool m_isAnimating;

		/// <summary>
		/// Tracks the current animation state so the status bar is only called on transitions:
		/// start when off and wanted, stop when on and not wanted; repeated calls with the same
		/// value make no call.
		/// </summary>
		private object UpdateStatusAnimation( IVsStatusbar statusBar, bool wantAnimation )
		{
			object empty = (short)0;

			if( wantAnimation )
			{
				if( !m_isAnimating )
				{
					dbgLogger.Info( "Starting status animation" );
					statusBar.Animation( 1, ref empty );
				}

				m_isAnimating = true;
			}
			else
			{
				if( m_isAnimating )
				{
					dbgLogger.Info( "Stopping status animation" );
					statusBar.Animation( 0, ref empty );
				}

				m_isAnimating = false;
			}

			return empty;
		}

		#endregion

		#region IPersist Members

		/// <summary>
		/// The editor factory guid is this document's class id; IPersistFileFormat.GetClassID and
		/// GetGuidEditorType both return it.
		/// </summary>
		int IPersist.GetClassID( out Guid pClassID )
		{
			pClassID = GuidList.guidEditorFactory;
			return VSConstants.S_OK;
		}

		#endregion

		#region IMemProfilerView Members

		UI.UICommandBindingCollection IMemProfilerView.CommandBindings
		{
			get
			{
				return UI.UICommandManager.GetCommandBindings( this.editorControl );
			}
		}

		ITasksView IMemProfilerView.TasksView
		{
			get { return this.editorControl.TasksView; }
		}

		/// <summary>
		/// Null clears the info text. The peak-bytes clause is included only when MaxBytes has a
		/// value. Change values use a signed pattern whose first section also covers zero, so with
		/// comma grouping 1234 shows "+1,234", -5 shows "-5" and 0 shows "+0".
		/// </summary>
		void IMemProfilerView.SetStatus( StatusInformation status )
		{
			if( status != null )
			{
				string format;
				long? maxBytes = status.MaxBytes;
				if( maxBytes != null )
				{
					format = "Number of live instances: {0:N0} ({1:+#,0;-#,0}); Number of live bytes: {2:N0} ({3:+#,0;-#,0}); Instance data bytes collected: {4:N0}; Peak bytes: {5:N0}";
				}
				else
				{
					format = "Number of live instances: {0:N0} ({1:+#,0;-#,0}); Number of live bytes: {2:N0} ({3:+#,0;-#,0}); Instance data bytes collected: {4:N0}";
				}

				this.m_statusInfoText = String.Format( GaltaVan.NumberFormatterHolder.LocalFormatter, format,
					status.InstanceCount,
					status.InstanceCountChange,
					status.TotalBytes,
					status.TotalBytesChange,
					status.InstanceDataSize,
					status.MaxBytes );
			}
			else
			{
				this.m_statusInfoText = null;
			}

			this.UpdateStatusBar();
		}

		private string m_lastStatusMessage;

		public event EventHandler StatusCancelClick
		{
			add { }
			remove { }
		}

		/// <summary>
		/// Null once Dispose has cleared the application reference.
		/// </summary>
		IWin32Window IMemProfilerView.Owner
		{
			get
			{
				if( this.m_application != null )
				{
					return this.m_application.TopLevelWindow;
				}
				else
				{
					return null;
				}
			}
		}

		#endregion

		#region IPersistFileFormat Members

		int IPersistFileFormat.SaveCompleted( string pszFilename )
		{
			return VSConstants.S_OK;
		}

		int IPersistFileFormat.GetCurFile( out string ppszFilename, out uint pnFormatIndex )
		{
			pnFormatIndex = 0;
			ppszFilename = this.fileName;
			return VSConstants.S_OK;
		}

		/// <summary>
		/// Only format index 0 is accepted; nothing else is initialized for a new document.
		/// </summary>
		int IPersistFileFormat.InitNew( uint nFormatIndex )
		{
			if( nFormatIndex != myFormat )
				return VSConstants.E_INVALIDARG;

			return VSConstants.S_OK;
		}

		int IPersistFileFormat.GetClassID( out Guid pClassID )
		{
			ErrorHandler.ThrowOnFailure( ( (IPersist)this ).GetClassID( out pClassID ) );
			return VSConstants.S_OK;
		}

		int IPersistFileFormat.GetFormatList( out string ppszFormatList )
		{
			// Produces ".NET Memory Profiler Session (*.prfsession)", a newline, "*.prfsession",
			// then two newlines: a description and filter pair followed by an empty terminating
			// entry.
			var format = String.Format( ".NET Memory Profiler Session (*{0}){1}*{0}{1}{1}", myExtension, '\n' );

			ppszFormatList = format;
			return VSConstants.S_OK;
		}

		/// <summary>
		/// A non-null name is recorded first. Without openSession that is all, apart from the
		/// caption. With openSession, a null name means reloading the current file, which needs a
		/// non-empty file name already, and the loaded session becomes the presenter's primary
		/// session.
		/// </summary>
		int IPersistFileFormat.Load( string pszFilename, uint grfMode, int fReadOnly )
		{
			if( pszFilename != null )
				this.fileName = pszFilename;

			if( !this.openSession )
			{
				this.UpdateCaption();
				return VSConstants.S_OK;
			}

			if( pszFilename == null )
			{
				if( this.fileName == null || this.fileName.Length == 0 )
					return VSConstants.E_INVALIDARG;
			}

			bool reload = false;
			if( pszFilename == null )
				reload = true;

			IVsUIShell uiShell = (IVsUIShell)GetService( typeof( SVsUIShell ) );
			if( uiShell != null )
				uiShell.SetWaitCursor();

			if( !reload )
				this.fileName = pszFilename;

			// The local session reference is disposed once it has been handed to the presenter's
			// session context.
			using( var session = this.m_application.LoadSession( this.fileName ) )
			{
				this.m_mainPresenter.SessionContext.PrimarySession = session;
			}

			return VSConstants.S_OK;
		}

		int IPersistFileFormat.IsDirty( out int pfIsDirty )
		{
			// Always reports clean, so the shell never prompts to save because of dirtiness.
			pfIsDirty = 0;
			return VSConstants.S_OK;
		}

		/// <summary>
		/// The remembered file name changes only after the presenter saved successfully; any
		/// exception becomes E_FAIL.
		/// </summary>
		int IPersistFileFormat.Save( string pszFilename, int fRemember, uint nFormatIndex )
		{
			try
			{
				m_mainPresenter.Save( pszFilename, true );
				this.fileName = pszFilename;
			}
			catch( Exception )
			{
				return VSConstants.E_FAIL;
			}
			return VSConstants.S_OK;
		}

		#endregion

		#region IVsPersistDocData Members

		int IVsPersistDocData.IsDocDataDirty( out int pfDirty )
		{
			return ( (IPersistFileFormat)this ).IsDirty( out pfDirty );
		}

		/// <summary>
		/// Save, SilentSave and SaveAs all end in a silent shell save of this pane under the
		/// current file name; SaveCopyAs does nothing and reports success; any other flag is
		/// E_UNEXPECTED.
		/// </summary>
		int IVsPersistDocData.SaveDocData( VSSAVEFLAGS dwSave, out string pbstrMkDocumentNew,
			out int pfSaveCanceled )
		{
			pbstrMkDocumentNew = null;
			pfSaveCanceled = 0;
			int hr = VSConstants.S_OK;

			switch( dwSave )
			{
				case VSSAVEFLAGS.VSSAVE_Save:
				case VSSAVEFLAGS.VSSAVE_SilentSave:
				case VSSAVEFLAGS.VSSAVE_SaveAs:
					// A name without the extension gets it appended, so "leak" is saved as
					// "leak.prfsession".
					if( !fileName.EndsWith( myExtension ) )
						fileName += myExtension;
					IVsUIShell uiShell = (IVsUIShell)GetService( typeof( SVsUIShell ) );
					hr = uiShell.SaveDocDataToFile( VSSAVEFLAGS.VSSAVE_SilentSave, this,
						this.fileName, out pbstrMkDocumentNew,
						out pfSaveCanceled );
					break;
				case VSSAVEFLAGS.VSSAVE_SaveCopyAs:
					break;
				default:
					return VSConstants.E_UNEXPECTED;
			}

			return hr;
		}

		int IVsPersistDocData.LoadDocData( string pszMkDocument )
		{
			// Delegates to the file-format Load with mode and read-only flag zero.
			return ( (IPersistFileFormat)this ).Load( pszMkDocument, 0, 0 );
		}

		/// <summary>
		/// An untitled document is treated as a new document in format 0, with the caption
		/// refreshed for the current session.
		/// </summary>
		int IVsPersistDocData.SetUntitledDocPath( string pszDocDataPath )
		{
			( (IPersistFileFormat)this ).InitNew( myFormat );
			this.UpdateCaption();
			return VSConstants.S_OK;
		}

		int IVsPersistDocData.GetGuidEditorType( out Guid pClassID )
		{
			return ( (IPersistFileFormat)this ).GetClassID( out pClassID );
		}

		int IVsPersistDocData.Close()
		{
			return VSConstants.S_OK;
		}

		int IVsPersistDocData.IsDocDataReloadable( out int pfReloadable )
		{
			// Reports that the document cannot be reloaded in place.
			pfReloadable = 0;
			return VSConstants.S_OK;
		}

		int IVsPersistDocData.RenameDocData( uint grfAttribs,
			IVsHierarchy pHierNew, uint itemidNew, string pszMkDocumentNew )
		{
			return VSConstants.S_OK;
		}

		int IVsPersistDocData.ReloadDocData( uint grfFlags )
		{
			return VSConstants.S_OK;
		}

		int IVsPersistDocData.OnRegisterDocData( uint docCookie,
			IVsHierarchy pHierNew, uint itemidNew )
		{
			return VSConstants.S_OK;
		}

		#endregion

		#region IVsWindowFrameNotify// IVsWindowFrameNotify2 Members

		/// <summary>
		/// Asks the presenter to finalize the session first; if it refuses, E_ABORT keeps the frame
		/// open. Without the shell service the close proceeds unchanged.
		/// </summary>
		public int OnClose( ref uint pgrfSaveOptions )
		{
			IVsUIShell uiShell = (IVsUIShell)GetService( typeof( SVsUIShell ) );
			if( uiShell != null )
			{
				if( this.m_mainPresenter.FinalizeCurrentSession() )
				{
					// Saving is handled separately, but we don't want to prompt the user to save
					// the snapshot
					pgrfSaveOptions = 0x10100;
					return VSConstants.S_OK;
				}
				else
				{
					return VSConstants.E_ABORT;
				}
			}
			else
			{
				return VSConstants.S_OK;
			}
		}

		public int OnMove()
		{
			return VSConstants.S_OK;
		}

		public int OnSize()
		{
			return VSConstants.S_OK;
		}

		public int OnDockableChange( int fDockable )
		{
			return VSConstants.S_OK;
		}

		#endregion

		#region IVsWindowFrameNotify2 Members

		/// <summary>
		/// Showing or activating makes this pane the application's current view and the active
		/// command form, and asks for the status bar as current user; hiding or deactivating clears
		/// both and only clears this pane's own stale status text. Exceptions are reported and S_OK
		/// is still returned.
		/// </summary>
		public int OnShow( int fShow )
		{
			try
			{
				bool updateStatus = false;
				switch( (__FRAMESHOW)fShow )
				{
					case __FRAMESHOW.FRAMESHOW_WinShown:
					case __FRAMESHOW.FRAMESHOW_TabActivated:
						// Tab activated or window shown
						this.m_application.AssignCurrentView( this.m_mainPresenter );
						UI.UICommandManager.ActiveForm = editorControl;
						updateStatus = true;
						break;
					case __FRAMESHOW.FRAMESHOW_WinHidden:
					case __FRAMESHOW.FRAMESHOW_TabDeactivated:
						// Tab deactivated or hidden
						this.m_application.AssignCurrentView( null );

						// ActiveForm is cleared only if it still points at this pane's control, so
						// a pane activated in the meantime keeps it.
						if( UI.UICommandManager.ActiveForm == editorControl )
							UI.UICommandManager.ActiveForm = null;
						break;
					default:
						break;
				}

				this.PerformStatusBarUpdate( updateStatus );
			}
			catch( Exception ex )
			{
				ExceptionManager.UnexpectedException( ex );
			}

			return VSConstants.S_OK;
		}

		/// <summary>
		/// Called when the status bar hands this pane the current-user role; the pane writes its
		/// status immediately, bypassing the throttle.
		/// </summary>
		int IVsStatusbarUser.SetInfo()
		{
			this.PerformStatusBarUpdate( true );

			return VSConstants.S_OK;
		}

		#endregion

		/// <summary>
		/// Mirrors the native OLECMDTEXT layout; text is written within the caller's buffer size,
		/// so longer text is cut off.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode )]
		private sealed class OLECMDTEXT
		{
			/// <summary>
			/// Field order mirrors the native structure so Marshal.OffsetOf yields the offsets
			/// QueryStatus writes to; rgwz marks where the text buffer starts.
			/// </summary>
			internal uint cmdtextf;
			internal int cwActual;
			internal uint cwBuf;
			[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 32 )]
			internal string rgwz;
		}
	}
}
