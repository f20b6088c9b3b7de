/*
 * Shows a process's memory as two trees, physical and committed, plus a box of managed heap
 * statistics. Three radio buttons pick the source: the current snapshot, the difference between
 * snapshots, or a live process chosen in a combo box. UpdateMemory is the hub, and it runs on
 * visibility changes, display-state changes and radio clicks. In the snapshot modes it reads
 * MemoryResources directly. In process mode it rebuilds the combo, and the combo's selection
 * change drives UpdateProcessMemory through UnmanagedMemoryTracker. UpdateMemoryDescription and
 * UpdateManagedHeapInfo turn the entries and statistics into tree nodes and label text, and the
 * combo's ProcessItem objects own ProcessInfo instances that are disposed on each rebuild.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList;
using DevExpress.XtraGrid;
using DevExpress.Utils;

using GaltaVan.Diagnostics;
using GaltaVan.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.UI;

using GaltaVan.WinInterop;

namespace ProfilerUi
{
	/// <summary>
	/// Control for inspecting the overall process memory usage.
	/// </summary>
	public class MemoryForm : DetailPanelBase
	{

		#region Static Members

		/// <summary>
		/// Used as the divisor when rounding byte counts to the nearest kilobyte: adding KbUnit / 2
		/// before the integer division turns truncation into rounding, so 1,535,600 bytes gives
		/// (1,535,600 + 512) / 1024 = 1500 KB rather than 1499.
		/// </summary>
		public const int KbUnit = 1024;
		public const int HandleAccessMask = 983040;
		public const int MbUnit = 1048576;
		public const int ProcessAccessMask = 2035711;

		/// <summary>
		/// Pseudo-handle of the current process.
		/// </summary>
		public static readonly IntPtr PseudoHandle = new IntPtr(-1);

		#endregion

		#region Instance Members

		private System.Windows.Forms.Button refreshButton;
		private System.Windows.Forms.ComboBox processFilterCombo;
		private System.Windows.Forms.RadioButton snapshotRadioButton;
		private System.Windows.Forms.RadioButton differenceRadioButton;
		private System.Windows.Forms.RadioButton processRadioButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private SplitContainerControl splitContainer;
		private MemoryTree physicalMemoryTreeListControl;
		private LabelControl physicalMemoryLabel;
		private LabelControl physicalMemoryInfoLabel;
		private LabelControl physicalMemoryDescLabel;
		private System.Windows.Forms.Button trimWorkingSetButton;
		private LabelControl committedMemoryDescLabel;
		private LabelControl committedMemoryInfoLabel;
		private LabelControl committedMemoryLabel;
		private TreeListColumn physicalNameColumn;
		private TreeListColumn physicalSizeColumn;
		private MemoryTree committedMemoryTreeListControl;
		private TreeListColumn committedNameColumn;
		private TreeListColumn committedSizeColumn;
		private ToolTipController memoryItemTooltipController;
		private System.Windows.Forms.Panel leftPanel;
		private InfoControl processMemoryStatisticsControl;
		private System.Windows.Forms.Panel rightPanel;

		/// <summary>
		/// Used in FormatInBytes to determine whether to show sizes in MB or KB.
		/// </summary>
		private long showInMBLimit = 100L * 1024 * 1024; // Default to 100 MB

		#endregion

		/// <summary>
		/// Creates a new instance of MemoryForm.
		/// </summary>
		public MemoryForm() : base()
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Binds this panel to the host's session and presenter, then subscribes OnDisplayChanged
		/// so that every later display-state change refreshes the trees through UpdateMemory.
		/// </summary>
		internal void ApplySnapshot( ReferencesPresenterHost host )
		{
			base.SetSession( host.Session );
			PresenterHost = host;
			DisplayStateTracker.AddOnDisplayStateChanged( this, OnDisplayChanged );
		}

		private void OnDisplayChanged( Object sender, DisplayStateEventArgs e )
		{
			// UpdateMemory returns at once while the panel is hidden, so state changes that arrive
			// while hidden cost nothing; the data is rebuilt on the next OnVisibleChanged instead.
			UpdateMemory();
		}

		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad( e );
		}

		protected override void OnVisibleChanged( EventArgs e )
		{
			base.OnVisibleChanged( e );
			// Refreshes whenever visibility flips; when the panel is being hidden, the Visible
			// check inside UpdateMemory makes this a no-op.
			UpdateMemory();
		}

		#region Setup Combobox and Command Handling

		/// <summary>
		/// Handles the Click events for the snapshot, difference and process options.
		/// </summary>
		/// <param name="sender">radioButton(or one of its subclasses) that called the method</param>
		/// <param name="eventArgs"></param>
		private void OnOptionsCheckedChanged( object sender, EventArgs eventArgs )
		{
			RadioButton sourceButton = (RadioButton)sender;
			// The same handler is wired to the Click event of all three radio buttons, so the
			// refresh runs only for the button that ended up checked.
			if( sourceButton.Checked )
				UpdateMemory();
		}

		/// <summary>
		/// Combo box item wrapping one ProcessInfo; the combo shows ToString as its text, and
		/// RepopulateProcessCombo disposes each item before discarding it, which releases the
		/// wrapped ProcessInfo.
		/// </summary>
		private sealed class ProcessItem : IDisposable
		{
			GaltaVan.Diagnostics.ProcessInfo process;
			bool isProfilerProcess;

			internal ProcessItem( ProcessInfo process, bool isProfilerProcess )
			{
				this.process = process;
				this.isProfilerProcess = isProfilerProcess;
			}

			internal bool IsProfiled
			{
				get { return isProfilerProcess; }
			}

			public override string ToString()
			{
				string processName = process.ProcessName;
				try
				{
					// Strips any directory part from the name; a non-fatal exception such as
					// invalid path characters is swallowed, and the raw name is kept for display.
					processName = Path.GetFileName( processName );
				}
				catch( Exception e )
				{
					if( ExceptionManager.IsFatalException( e ) )
						throw;
				}

				// Label precedence is profiled, then managed, then unmanaged, so the profiled
				// process is labelled "Profiled" even when it is also a .NET process.
				if( isProfilerProcess )
					return String.Format( "Profiled process [{0}, PID:{1}]",
						processName, process.Id );
				else if( process.IsManaged )
					return String.Format( ".NET process [{0}, PID:{1}]",
						processName, process.Id );
				else
					return String.Format( "Unmanaged process [{0}, PID:{1}]",
						processName, process.Id );
			}

			internal ProcessInfo Process
			{
				get { return process; }
			}

			#region IDisposable Members

			public void Dispose()
			{
				process.Dispose();
			}

			#endregion
		}

		/// <summary>
		/// Wraps every process matching the filter in a ProcessItem, marks the one whose Id equals
		/// the profiled process, and returns them in ProcessComparer order; this file calls it only
		/// with false, listing all processes.
		/// </summary>
		private ProcessItem[] GetSortedProcesses( bool managedOnly )
		{
			ProcessInfo[] processes = ProcessInfo.GetProcesses(
				managedOnly ? ProcessType.DotNetProcess : ProcessType.Any );

			ProcessInfo profiledProcess = null;

			// The property is cast to the ActiveSession type; if the session is absent or of
			// another type, no process is marked as profiled.
			ActiveSession session = ActiveSession as ActiveSession;
			// Sessions with ProfilingType.Monitored mark no process, so in that case every entry
			// falls back to the managed or unmanaged label.
			if( session != null && session.StartInfo.ProfilingType !=
				ProfilingType.Monitored )
			{
				profiledProcess = session.ProfiledProcess;
			}

			ProcessItem[] displayList =
				new ProcessItem[processes.Length];
			for( int i = 0; i < processes.Length; i++ )
			{
				bool isProfilerProcess = profiledProcess != null &&
					processes[i].Id == profiledProcess.Id;

				displayList[i] = new ProcessItem( processes[i],
					isProfilerProcess );
			}

			// The resulting order puts the profiled process first, then managed processes, then
			// unmanaged ones, with each group ordered by name.
			Array.Sort( displayList, new ProcessComparer() );
			return displayList;
		}

		private sealed class ProcessComparer : System.Collections.IComparer
		{
			#region IComparer Members

			/// <summary>
			/// Examples: profiled vs. not profiled gives -1; two managed processes fall through to
			/// a culture-sensitive, case-sensitive comparison of ProcessName; a managed vs. an
			/// unmanaged process gives -1; two profiled items compare as equal.
			/// </summary>
			public int Compare( object first, object second )
			{
				ProcessItem x = (ProcessItem)first;
				ProcessItem y = (ProcessItem)second;

				if( x.IsProfiled )
				{
					if( !y.IsProfiled )
						return -1;
					else
						return 0;
				}
				else if( y.IsProfiled )
					return 1;

				if( x.Process.IsManaged && !y.Process.IsManaged )
					return -1;
				else if( y.Process.IsManaged && !x.Process.IsManaged )
					return 1;

				return String.Compare( x.Process.ProcessName, y.Process.ProcessName );
			}

			#endregion
		}

		/// <summary>
		/// Captures a process's name, Id and a query/read handle once at construction, so the
		/// property getters return those captured values rather than re-querying the process.
		/// </summary>
		private sealed class ProcessEntry : IDisposable
		{
			private static readonly ILogger processLogger = LoggerManager.GetLogger( typeof( ProcessEntry ) );

			/// <summary>
			/// The process for which the data is captured.
			/// </summary>
			private ProcessInfo process;

			/// <summary>
			/// The name of the process for which the data is captured.
			/// </summary>
			private String processName;

			/// <summary>
			/// The Id of the process for which the data is captured.
			/// </summary>
			private int processId;

			/// <summary>
			/// Whether the data is captured from the currently profiled process.
			/// </summary>
			private bool isProfiledProcess;

			/// <summary>
			/// Whether the data is captured from the managed process.
			/// </summary>
			private bool isDotNetProcess;

			/// <summary>
			/// The WinAPI process handle (when run on a real process).
			/// </summary>
			private SafeProcessHandle processHandle;

			private bool isLocalProcess;

			internal ProcessEntry( ProcessInfo process
				, bool isProfiledProcess, bool isDotNetProcess, bool live )
			{
				this.process = process;
				// Dispose releases the ProcessInfo only when live was passed as true; otherwise
				// the ProcessInfo remains the caller's to dispose.
				this.isLocalProcess = live;
				this.isProfiledProcess = isProfiledProcess;
				this.isDotNetProcess = isDotNetProcess;

				processLogger.Info( "Getting process name" );
				this.processName = process.ProcessName;
				processLogger.Info( "Retrieved process name: " + this.processName );
				// The handle is opened once, with read and query rights, and handed out unchanged
				// by the Handle property.
				this.processHandle = process.GetHandle( NativeMethods.PROCESS_VM_READ |
					NativeMethods.PROCESS_QUERY_INFORMATION );
				this.processId = process.Id;
			}

			public String ProcessName
			{
				get { return processName; }
			}

			public int ProcessId
			{
				get { return processId; }
			}

			public SafeProcessHandle Handle
			{
				get { return processHandle; }
			}

			public bool IsProfiled
			{
				get { return isProfiledProcess; }
			}

			public bool IsManaged
			{
				get { return isDotNetProcess; }
			}

			public ProcessInfo Process
			{
				get { return process; }
			}

			public void Dispose()
			{
				if( isLocalProcess )
					process.Dispose();
			}

			public override string ToString()
			{
				string processName = ProcessName;
				try
				{
					processName = Path.GetFileName( processName );
				}
				catch( Exception e )
				{
					if( ExceptionManager.IsFatalException( e ) )
						throw;
				}

				if( isProfiledProcess )
					return String.Format( "Profiled process [{0}, PID:{1}]",
						processName, ProcessId );
				else if( isDotNetProcess )
					return String.Format( ".NET process [{0}, PID:{1}]",
						processName, ProcessId );
				else
					return String.Format( "Unmanaged process [{0}, PID:{1}]",
						processName, ProcessId );
			}
		}

		#endregion

		/// <summary>
		/// Fills one tree and its total label. Null or empty input produces a single placeholder
		/// node and "N/A". Otherwise MemoryTreeBuilder is created for the tree, entries of type
		/// Profiler are summed apart from the rest, and both sums are rounded to KB.
		/// </summary>
		private void UpdateMemoryDescription( MemoryTree treeControl,
			LabelControl descLabel, MemoryEntry[] memory, bool physical, bool hasData )
		{
			if( ( memory == null ) || ( memory.Length == 0 ) )
			{
				treeControl.ClearNodes();
				treeControl.AppendNode( new string[] { "No memory data available" }, null );
				descLabel.Text = "N/A";
				return;
			}

			MemoryTreeBuilder pop = new MemoryTreeBuilder( treeControl, memory, physical, hasData );

			// Example totals: 1,535,600 non-profiler bytes and 2,048 profiler bytes give "1,500KB
			// (1,502KB with profiler data)" when hasData is true, and just "1,500KB" when it is
			// false.
			pop.SortMemory( true );
			long profilerSizeValue = 0;
			long sizeValue = 0;
			for( int i = 0; i < memory.Length; i++ )
			{
				if( memory[i].Type == MemoryType.Profiler )
					profilerSizeValue += memory[i].Size;
				else
					sizeValue += (long)memory[i].Size;
			}
			string toolTip;
			if( hasData )
				toolTip = String.Format( "{0:N0}KB ({1:N0}KB with profiler data)",
					( sizeValue + KbUnit / 2 ) / KbUnit,
					( sizeValue + profilerSizeValue + KbUnit / 2 ) / KbUnit );
			else
				toolTip = String.Format( "{0:N0}KB",
					( sizeValue + KbUnit / 2 ) / KbUnit );

			descLabel.Text = toolTip;
		}

		/// <summary>
		/// Null statistics clear both text areas. Otherwise domainInfo, the heap usage, free
		/// virtual memory and largest block, goes to ContentText, and largeObjectInfo, the
		/// large-heap figures, goes to HeaderText.
		/// </summary>
		private void UpdateManagedHeapInfo( NativeMemoryStatistics heapStatistics )
		{
			if( heapStatistics != null )
			{
				StringBuilder domainInfo = new StringBuilder();
				StringBuilder largeObjectInfo = new StringBuilder();
				CultureInfo culture = CultureHelper.FormatCulture;

				long? heapsSize = heapStatistics.ManagedHeapsSize;
				long? largeHeapSize = heapStatistics.LargeHeapSize;
				long? largeHeapReachableSize = heapStatistics.LargeHeapReachableSize;
				long? largeHeapCommittedWaste = heapStatistics.LohCommitteddWaste;

				if( heapsSize != null )
				{
					// Usage is a share of private committed memory; a 50 MB heap against 200 MB
					// committed prints "25 %" under the format culture. ManagedHeapsReachableSize
					// is read with .Value, so it must be non-null whenever ManagedHeapsSize is.
					double usage = heapStatistics.ManagedHeapsSize.Value / (double)heapStatistics.TotalPrivateCommittedMemory;
					domainInfo.AppendFormat( culture, "Total managed heaps usage: {0:p0} of private committed memory\r\n",
						usage );

					double utilization = (double)heapStatistics.ManagedHeapsReachableSize.Value / (double)heapStatistics.ManagedHeapsSize.Value;
					domainInfo.AppendFormat( culture, "Managed heaps utilization: {0:p0}\r\n",
						utilization );
				}
				if( heapStatistics.AvailableVirtualMemory != null )
				{
					domainInfo.AppendFormat( culture, "Available virtual memory: {0}\r\n",
						FormatInBytes( heapStatistics.AvailableVirtualMemory.Value, false ) );
				}

				// Prefers the largest managed allocation and falls back to the native one; when
				// both are null the line is omitted.
				long? allocatableBlockSize = heapStatistics.LargestManagedAlloc;
				if( allocatableBlockSize == null )
					allocatableBlockSize = heapStatistics.LargestNativeAlloc;

				if( allocatableBlockSize != null )
					domainInfo.AppendFormat( culture, "Largest allocatable block: {0}", FormatInBytes( allocatableBlockSize.Value, false ) );

				if( heapStatistics.LargeHeapSize != null )
				{
					// LargeHeapReachableSize and LohCommitteddWaste are read with .Value here, so
					// they must be present whenever LargeHeapSize is.
					double usage = largeHeapSize.Value / (double)heapStatistics.TotalPrivateCommittedMemory;
					largeObjectInfo.AppendFormat( culture, "Large heap usage: {0:p0} of private committed memory\r\n",
						usage );

					double utilization = largeHeapReachableSize.Value / (double)largeHeapSize.Value;
					largeObjectInfo.AppendFormat( culture, "Large heap utilization: {0:p0}\r\n",
						utilization );

					largeObjectInfo.AppendFormat( culture, "Large heap fragments: {0:N0}\r\n",
						heapStatistics.LargeHeapFragmentsCount );

					largeObjectInfo.AppendFormat( culture, "Wasted large heap memory (small gaps): {0} ({1:p0} of large heap memory)",
						FormatInBytes( largeHeapCommittedWaste.Value, true ), largeHeapCommittedWaste.Value / (double)largeHeapSize.Value );

				}

				processMemoryStatisticsControl.ContentText = FormattedText.FromPlain( domainInfo.ToString() );
				processMemoryStatisticsControl.HeaderText = FormattedText.FromPlain( largeObjectInfo.ToString() );
			}
			else
			{
				processMemoryStatisticsControl.ContentText = FormattedText.Empty;
				processMemoryStatisticsControl.HeaderText = FormattedText.Empty;
			}
		}

		/// <summary>
		/// Sizes below showInMBLimit, or any size when inKB is true, print in rounded KB. For
		/// example, 99 MB is 103,809,024 bytes and prints as "101,376 KB". Larger sizes print in
		/// MB, rounded by adding half a megabyte before the two divisions.
		/// </summary>
		private string FormatInBytes( long size, bool inKB )
		{
			if( inKB || size < showInMBLimit )
				return String.Format( CultureHelper.FormatCulture, "{0:N0} KB", ( size + KbUnit / 2 ) / KbUnit );
			else
				return String.Format( CultureHelper.FormatCulture, "{0:N0} MB", ( size + KbUnit * ( KbUnit / 2 ) ) / KbUnit / KbUnit );
		}

		/// <summary>
		/// Updates the memory information of the currently selected process
		/// </summary>
		private void UpdateProcessMemory()
		{
			// Does nothing outside process mode. The session stays null in this method, so both
			// trees are built with hasData false and each total shows a single figure.
			if( processRadioButton.Checked )
			{
				ProcessItem selected = (ProcessItem)processFilterCombo.SelectedItem;
				if( selected != null )
				{
					ActiveSession session = null;

					try
					{
						UnmanagedMemoryTracker memoryTracker = new UnmanagedMemoryTracker( selected.Process, session );

						MemoryEntry[] entries = memoryTracker.GetPhysicalMemoryInfo();
						UpdateMemoryDescription( physicalMemoryTreeListControl, physicalMemoryInfoLabel, entries, true, session != null );
						entries = memoryTracker.GetCommittedMemoryInfo();
						UpdateMemoryDescription( committedMemoryTreeListControl, committedMemoryInfoLabel, entries, false, session != null );

						UpdateManagedHeapInfo( memoryTracker.MemoryStatistics );
					}
					catch( UnmanagedMemoryTrackerException er )
					{
						// On tracker failure, empty arrays reset both trees to the "No memory data
						// available" placeholder, the statistics are cleared, and the warning text
						// includes the inner exception's message if there is one.
						UpdateMemoryDescription( physicalMemoryTreeListControl, physicalMemoryInfoLabel, new MemoryEntry[0], true, session != null );
						UpdateMemoryDescription( committedMemoryTreeListControl, committedMemoryInfoLabel, new MemoryEntry[0], false, session != null );
						UpdateManagedHeapInfo( null );

						string message = er.Message;
						if( er.InnerException != null )
							message += "\nDetails: " + er.InnerException.Message;

						MessageBox.Show( TopLevelControl, message,
							".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Warning );
					}
				}
			}
		}

		/// <summary>
		/// Updates the displayed memory information according to the selected option
		/// </summary>
		internal void UpdateMemory()
		{
			// Hidden panels are skipped entirely; OnVisibleChanged calls this again when the panel
			// is shown.
			if( !Visible )
				return;

			bool anySnapshot = false;
			if( snapshotRadioButton.Checked )
			{
				UpdateMemoryDescription( physicalMemoryTreeListControl, physicalMemoryInfoLabel, MemoryResources.GetPhysicalMemoryEntries(), true, true );
				UpdateMemoryDescription( committedMemoryTreeListControl, committedMemoryInfoLabel, MemoryResources.GetCommittedMemoryEntries(), false, true );
				UpdateManagedHeapInfo( MemoryResources.NativeMemoryStatistics );
			}
			else if( differenceRadioButton.Checked )
			{
				UpdateMemoryDescription( physicalMemoryTreeListControl, physicalMemoryInfoLabel, MemoryResources.GetPhysicalMemoryDiffEntries(), true, true );
				UpdateMemoryDescription( committedMemoryTreeListControl, committedMemoryInfoLabel, MemoryResources.GetCommittedMemoryDiffEntries(), false, true );
				// Difference mode has no heap statistics, so the statistics box is emptied rather
				// than left showing the previous mode's figures.
				UpdateManagedHeapInfo( null );
			}
			else
			{
				// The flag is true only in process mode, and it enables the refresh button, the
				// process combo and the trim button solely there.
				anySnapshot = true;
				// The process trees are not filled here; selecting an item in
				// RepopulateProcessCombo raises SelectedIndexChanged, which calls
				// UpdateProcessMemory.
				RepopulateProcessCombo();
			}

			refreshButton.Enabled = anySnapshot;
			processFilterCombo.Enabled = anySnapshot;
			trimWorkingSetButton.Enabled = anySnapshot;
		}

		/// <summary>
		/// Passing -1 for both sizes asks Windows to remove as many pages as possible from the
		/// target's working set.
		/// </summary>
		[DllImport("Kernel32")]
		static extern bool SetProcessWorkingSetSize(
			SafeProcessHandle hProcess,    //  handle to process
			IntPtr dwMinimumWorkingSetSize,  //  minimum working set
			IntPtr dwMaximumWorkingSetSize   //  maximum working set
			);

		/// <summary>
		/// Opens the selected process with set-quota rights, trims its working set, and then
		/// re-reads its memory so the physical tree shows the reduced figures.
		/// </summary>
		private void OnTrimWorkingSet(object sender, EventArgs e)
		{
			ProcessItem selected = (ProcessItem)processFilterCombo.SelectedItem;
			if( selected != null )
			{
				SetProcessWorkingSetSize( selected.Process.GetHandle(
					NativeMethods.PROCESS_SET_QUOTA ), (IntPtr)( -1 ), (IntPtr)( -1 ) );
				UpdateProcessMemory();
			}
		}


		/// <summary>
		/// Clears and repopulates combo box
		/// </summary>
		private void RepopulateProcessCombo()
		{
			// Rebuilds the combo while keeping the selection by PID. If the previously selected
			// process is no longer listed, index 0 (the profiled process when present) is chosen.
			bool reselect = false;
			int prevPid = 0;

			ProcessItem selected = (ProcessItem)
				processFilterCombo.SelectedItem;
			if( selected != null )
			{
				reselect = true;
				prevPid = selected.Process.Id;
			}

			ProcessItem[] displayList = GetSortedProcesses( false );

			// Old items are disposed before Clear, because once removed from the combo nothing
			// else references them and their ProcessInfo would stay open.
			foreach( ProcessItem display in processFilterCombo.Items )
				display.Dispose();

			processFilterCombo.Items.Clear();

			processFilterCombo.Items.AddRange( displayList );
			if( reselect )
			{
				int selectIndex = 0;
				for( int i = 0; i < displayList.Length; i++ )
				{
					try
					{
						if( displayList[i].Process.Id == prevPid )
							selectIndex = i;
					}
					catch( InvalidOperationException )
					{
						// Do nothing - the previous process may have exited
					}
				}
				processFilterCombo.SelectedIndex = selectIndex;
			}
			else if( displayList.Length > 0 )
			{
				processFilterCombo.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Refreshes the list of processes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnRefreshClick(object sender, System.EventArgs e)
		{
			RepopulateProcessCombo();
		}

		/// <summary>
		/// Handles process selection change (recompute memory info)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void processFilterCombo_SelectedIndexChanged( object sender,
			System.EventArgs e )
		{
			// Each selection change, whether from the user or from RepopulateProcessCombo, reloads
			// both trees and the statistics for the newly selected process.
			UpdateProcessMemory();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					// The container holds memoryItemTooltipController, which InitializeComponent
					// created with this.components.
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.refreshButton = new System.Windows.Forms.Button();
			this.processFilterCombo = new System.Windows.Forms.ComboBox();
			this.differenceRadioButton = new System.Windows.Forms.RadioButton();
			this.snapshotRadioButton = new System.Windows.Forms.RadioButton();
			this.processRadioButton = new System.Windows.Forms.RadioButton();
			this.splitContainer = new DevExpress.XtraEditors.SplitContainerControl();
			this.leftPanel = new System.Windows.Forms.Panel();
			this.physicalMemoryLabel = new DevExpress.XtraEditors.LabelControl();
			this.trimWorkingSetButton = new System.Windows.Forms.Button();
			this.physicalMemoryTreeListControl = new MemoryTree();
			this.physicalNameColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.physicalSizeColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.memoryItemTooltipController = new DevExpress.Utils.ToolTipController( this.components );
			this.physicalMemoryDescLabel = new DevExpress.XtraEditors.LabelControl();
			this.physicalMemoryInfoLabel = new DevExpress.XtraEditors.LabelControl();
			this.rightPanel = new System.Windows.Forms.Panel();
			this.committedMemoryTreeListControl = new MemoryTree();
			this.committedNameColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.committedSizeColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.processMemoryStatisticsControl = new InfoControl();
			this.committedMemoryDescLabel = new DevExpress.XtraEditors.LabelControl();
			this.committedMemoryInfoLabel = new DevExpress.XtraEditors.LabelControl();
			this.committedMemoryLabel = new DevExpress.XtraEditors.LabelControl();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
			this.splitContainer.SuspendLayout();
			this.leftPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.physicalMemoryTreeListControl)).BeginInit();
			this.rightPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.committedMemoryTreeListControl)).BeginInit();
			this.SuspendLayout();
			// 
			// refreshButton
			// 
			this.refreshButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.refreshButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.refreshButton.Location = new System.Drawing.Point( 989, 40 );
			this.refreshButton.Name = "refreshButton";
			this.refreshButton.Size = new System.Drawing.Size( 75, 23 );
			this.refreshButton.TabIndex = 12;
			this.refreshButton.Text = "Refresh";
			this.refreshButton.Click += new System.EventHandler( this.OnRefreshClick );
			// 
			// processFilterCombo
			// 
			this.processFilterCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.processFilterCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.processFilterCombo.Location = new System.Drawing.Point( 160, 42 );
			this.processFilterCombo.Name = "processFilterCombo";
			this.processFilterCombo.Size = new System.Drawing.Size( 823, 21 );
			this.processFilterCombo.TabIndex = 11;
			this.processFilterCombo.SelectedIndexChanged += new System.EventHandler( this.processFilterCombo_SelectedIndexChanged );
			// 
			// differenceRadioButton
			// 
			this.differenceRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.differenceRadioButton.Location = new System.Drawing.Point( 0, 20 );
			this.differenceRadioButton.Name = "differenceRadioButton";
			this.differenceRadioButton.Size = new System.Drawing.Size( 254, 24 );
			this.differenceRadioButton.TabIndex = 9;
			this.differenceRadioButton.Text = "Show memory difference between snapshots";
			this.differenceRadioButton.Click += new System.EventHandler( this.OnOptionsCheckedChanged );
			// 
			// snapshotRadioButton
			// 
			this.snapshotRadioButton.Checked = true;
			this.snapshotRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.snapshotRadioButton.Location = new System.Drawing.Point( 0, 0 );
			this.snapshotRadioButton.Name = "snapshotRadioButton";
			this.snapshotRadioButton.Size = new System.Drawing.Size( 192, 24 );
			this.snapshotRadioButton.TabIndex = 8;
			this.snapshotRadioButton.TabStop = true;
			this.snapshotRadioButton.Text = "Show memory of snapshot";
			this.snapshotRadioButton.Click += new System.EventHandler( this.OnOptionsCheckedChanged );
			// 
			// processRadioButton
			// 
			this.processRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.processRadioButton.Location = new System.Drawing.Point( 0, 40 );
			this.processRadioButton.Name = "processRadioButton";
			this.processRadioButton.Size = new System.Drawing.Size( 146, 24 );
			this.processRadioButton.TabIndex = 10;
			this.processRadioButton.Text = "Show memory of process:";
			this.processRadioButton.Click += new System.EventHandler( this.OnOptionsCheckedChanged );
			// 
			// splitContainer
			// 
			this.splitContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.splitContainer.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.None;
			this.splitContainer.Location = new System.Drawing.Point( 0, 80 );
			this.splitContainer.Name = "splitContainer";
			// 
			// splitContainer.Panel1
			// 
			this.splitContainer.Panel1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.splitContainer.Panel1.Controls.Add( this.leftPanel );
			this.splitContainer.Panel1.ShowCaption = true;
			this.splitContainer.Panel1.Text = "Physical memory";
			// 
			// splitContainer.Panel2
			// 
			this.splitContainer.Panel2.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.splitContainer.Panel2.Controls.Add( this.rightPanel );
			this.splitContainer.Panel2.Controls.Add( this.committedMemoryDescLabel );
			this.splitContainer.Panel2.Controls.Add( this.committedMemoryInfoLabel );
			this.splitContainer.Panel2.Controls.Add( this.committedMemoryLabel );
			this.splitContainer.Panel2.ShowCaption = true;
			this.splitContainer.Panel2.Text = "Committed memory";
			this.splitContainer.Size = new System.Drawing.Size( 1065, 430 );
			this.splitContainer.SplitterPosition = 533;
			this.splitContainer.TabIndex = 16;
			this.splitContainer.Text = "splitContainerControl1";
			// 
			// leftPanel
			// 
			this.leftPanel.Controls.Add( this.physicalMemoryLabel );
			this.leftPanel.Controls.Add( this.trimWorkingSetButton );
			this.leftPanel.Controls.Add( this.physicalMemoryTreeListControl );
			this.leftPanel.Controls.Add( this.physicalMemoryDescLabel );
			this.leftPanel.Controls.Add( this.physicalMemoryInfoLabel );
			this.leftPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.leftPanel.Location = new System.Drawing.Point( 0, 0 );
			this.leftPanel.Name = "leftPanel";
			this.leftPanel.Size = new System.Drawing.Size( 529, 406 );
			this.leftPanel.TabIndex = 17;
			// 
			// physicalMemoryLabel
			// 
			this.physicalMemoryLabel.Location = new System.Drawing.Point( 10, 10 );
			this.physicalMemoryLabel.Name = "physicalMemoryLabel";
			this.physicalMemoryLabel.Size = new System.Drawing.Size( 28, 13 );
			this.physicalMemoryLabel.TabIndex = 3;
			this.physicalMemoryLabel.Text = "Total:";
			// 
			// trimWorkingSetButton
			// 
			this.trimWorkingSetButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.trimWorkingSetButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.trimWorkingSetButton.Location = new System.Drawing.Point( 10, 374 );
			this.trimWorkingSetButton.Name = "trimWorkingSetButton";
			this.trimWorkingSetButton.Size = new System.Drawing.Size( 116, 23 );
			this.trimWorkingSetButton.TabIndex = 16;
			this.trimWorkingSetButton.Text = "Trim working set";
			this.trimWorkingSetButton.Click += new System.EventHandler( this.OnTrimWorkingSet );
			// 
			// physicalMemoryTreeListControl
			// 
			this.physicalMemoryTreeListControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.physicalMemoryTreeListControl.Columns.AddRange( new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
			this.physicalNameColumn,
			this.physicalSizeColumn} );
			this.physicalMemoryTreeListControl.ExpandedButtonColor = System.Drawing.SystemColors.Control;
			this.physicalMemoryTreeListControl.GridColor = System.Drawing.SystemColors.ControlDark;
			this.physicalMemoryTreeListControl.Location = new System.Drawing.Point( 10, 48 );
			this.physicalMemoryTreeListControl.Name = "physicalMemoryTreeListControl";
			this.physicalMemoryTreeListControl.OptionsBehavior.AutoChangeParent = false;
			this.physicalMemoryTreeListControl.OptionsBehavior.AutoPopulateColumns = false;
			this.physicalMemoryTreeListControl.OptionsBehavior.Editable = false;
			this.physicalMemoryTreeListControl.OptionsMenu.EnableColumnMenu = false;
			this.physicalMemoryTreeListControl.OptionsMenu.EnableFooterMenu = false;
			this.physicalMemoryTreeListControl.OptionsSelection.EnableAppearanceFocusedCell = false;
			this.physicalMemoryTreeListControl.OptionsView.ShowIndicator = false;
			this.physicalMemoryTreeListControl.OptionsView.ShowVertLines = false;
			this.physicalMemoryTreeListControl.Size = new System.Drawing.Size( 510, 320 );
			this.physicalMemoryTreeListControl.TabIndex = 0;
			this.physicalMemoryTreeListControl.ToolTipController = this.memoryItemTooltipController;
			this.physicalMemoryTreeListControl.NodeCellStyle = null;
			this.physicalMemoryTreeListControl.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler( this.physicalMemoryTreeListControl_FocusedNodeChanged );
			// 
			// physicalNameColumn
			// 
			this.physicalNameColumn.Caption = "Name";
			this.physicalNameColumn.FieldName = "treeListColumn1";
			this.physicalNameColumn.Name = "nameColumn";
			this.physicalNameColumn.Visible = true;
			this.physicalNameColumn.VisibleIndex = 0;
			// 
			// physicalSizeColumn
			// 
			this.physicalSizeColumn.AppearanceCell.Options.UseTextOptions = true;
			this.physicalSizeColumn.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
			this.physicalSizeColumn.Caption = "Size";
			this.physicalSizeColumn.FieldName = "treeListColumn2";
			this.physicalSizeColumn.Format.FormatString = "#,0 KB";
			this.physicalSizeColumn.Format.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.physicalSizeColumn.Name = "sizeColumn";
			this.physicalSizeColumn.OptionsColumn.AllowFocus = false;
			this.physicalSizeColumn.OptionsColumn.AllowSize = false;
			this.physicalSizeColumn.OptionsColumn.FixedWidth = true;
			this.physicalSizeColumn.OptionsColumn.ShowInCustomizationForm = false;
			this.physicalSizeColumn.Visible = true;
			this.physicalSizeColumn.VisibleIndex = 1;
			this.physicalSizeColumn.Width = 150;
			// 
			// memoryItemTooltipController
			// 
			this.memoryItemTooltipController.GetActiveObjectInfo += new DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventHandler( this.HandleTooltipController );
			// 
			// physicalMemoryDescLabel
			// 
			this.physicalMemoryDescLabel.Location = new System.Drawing.Point( 10, 30 );
			this.physicalMemoryDescLabel.Name = "physicalMemoryDescLabel";
			this.physicalMemoryDescLabel.Size = new System.Drawing.Size( 36, 13 );
			this.physicalMemoryDescLabel.TabIndex = 5;
			this.physicalMemoryDescLabel.Text = "Details:";
			// 
			// physicalMemoryInfoLabel
			// 
			this.physicalMemoryInfoLabel.Location = new System.Drawing.Point( 74, 10 );
			this.physicalMemoryInfoLabel.Name = "physicalMemoryInfoLabel";
			this.physicalMemoryInfoLabel.Size = new System.Drawing.Size( 183, 13 );
			this.physicalMemoryInfoLabel.TabIndex = 4;
			this.physicalMemoryInfoLabel.Text = "34567 KB (56789KB with profiler data)";
			// 
			// rightPanel
			// 
			this.rightPanel.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
			| System.Windows.Forms.AnchorStyles.Left )
			| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.rightPanel.Controls.Add( this.committedMemoryTreeListControl );
			this.rightPanel.Controls.Add( this.processMemoryStatisticsControl );
			this.rightPanel.Location = new System.Drawing.Point( 10, 48 );
			this.rightPanel.Name = "rightPanel";
			this.rightPanel.Size = new System.Drawing.Size( 506, 349 );
			this.rightPanel.TabIndex = 11;
			this.rightPanel.Paint += new System.Windows.Forms.PaintEventHandler( this.rightPanel_Paint );
			// 
			// committedMemoryTreeListControl
			// 
			this.committedMemoryTreeListControl.Columns.AddRange( new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
			this.committedNameColumn,
			this.committedSizeColumn} );
			this.committedMemoryTreeListControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.committedMemoryTreeListControl.ExpandedButtonColor = System.Drawing.SystemColors.Control;
			this.committedMemoryTreeListControl.GridColor = System.Drawing.SystemColors.ControlDark;
			this.committedMemoryTreeListControl.Location = new System.Drawing.Point( 0, 0 );
			this.committedMemoryTreeListControl.Name = "committedMemoryTreeListControl";
			this.committedMemoryTreeListControl.OptionsBehavior.AutoChangeParent = false;
			this.committedMemoryTreeListControl.OptionsBehavior.AutoPopulateColumns = false;
			this.committedMemoryTreeListControl.OptionsBehavior.Editable = false;
			this.committedMemoryTreeListControl.OptionsMenu.EnableColumnMenu = false;
			this.committedMemoryTreeListControl.OptionsMenu.EnableFooterMenu = false;
			this.committedMemoryTreeListControl.OptionsSelection.EnableAppearanceFocusedCell = false;
			this.committedMemoryTreeListControl.OptionsView.ShowIndicator = false;
			this.committedMemoryTreeListControl.Size = new System.Drawing.Size( 506, 308 );
			this.committedMemoryTreeListControl.TabIndex = 10;
			this.committedMemoryTreeListControl.ToolTipController = this.memoryItemTooltipController;
			this.committedMemoryTreeListControl.NodeCellStyle = null;
			// 
			// committedNameColumn
			// 
			this.committedNameColumn.Caption = "Name";
			this.committedNameColumn.FieldName = "treeListColumn1";
			this.committedNameColumn.Name = "treeListColumn1";
			this.committedNameColumn.Visible = true;
			this.committedNameColumn.VisibleIndex = 0;
			// 
			// committedSizeColumn
			// 
			this.committedSizeColumn.AppearanceCell.Options.UseTextOptions = true;
			this.committedSizeColumn.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
			this.committedSizeColumn.Caption = "Size";
			this.committedSizeColumn.FieldName = "treeListColumn2";
			this.committedSizeColumn.Format.FormatString = "#,0 KB";
			this.committedSizeColumn.Format.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.committedSizeColumn.Name = "treeListColumn2";
			this.committedSizeColumn.OptionsColumn.AllowFocus = false;
			this.committedSizeColumn.OptionsColumn.AllowSize = false;
			this.committedSizeColumn.OptionsColumn.FixedWidth = true;
			this.committedSizeColumn.OptionsColumn.ShowInCustomizationForm = false;
			this.committedSizeColumn.Visible = true;
			this.committedSizeColumn.VisibleIndex = 1;
			this.committedSizeColumn.Width = 150;
			// 
			// processMemoryStatisticsControl
			// 
			this.processMemoryStatisticsControl.BackColor = System.Drawing.SystemColors.Info;
			this.processMemoryStatisticsControl.PlainHeader = "";
			this.processMemoryStatisticsControl.PlainContent = "committedInfoControl";
			this.processMemoryStatisticsControl.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.processMemoryStatisticsControl.Active = true;
			this.processMemoryStatisticsControl.OuterPadding = new System.Windows.Forms.Padding( 1 );
			this.processMemoryStatisticsControl.Location = new System.Drawing.Point( 0, 308 );
			this.processMemoryStatisticsControl.MaxHeight = int.MaxValue;
			this.processMemoryStatisticsControl.Name = "processMemoryStatisticsControl";
			this.processMemoryStatisticsControl.Size = new System.Drawing.Size( 506, 41 );
			this.processMemoryStatisticsControl.TabIndex = 11;
			this.processMemoryStatisticsControl.Text = "committedInfoControl";
			this.processMemoryStatisticsControl.InnerPadding = new System.Windows.Forms.Padding( 4 );
			// 
			// committedMemoryDescLabel
			// 
			this.committedMemoryDescLabel.Location = new System.Drawing.Point( 10, 30 );
			this.committedMemoryDescLabel.Name = "committedMemoryDescLabel";
			this.committedMemoryDescLabel.Size = new System.Drawing.Size( 36, 13 );
			this.committedMemoryDescLabel.TabIndex = 9;
			this.committedMemoryDescLabel.Text = "Details:";
			// 
			// committedMemoryInfoLabel
			// 
			this.committedMemoryInfoLabel.Location = new System.Drawing.Point( 74, 10 );
			this.committedMemoryInfoLabel.Name = "committedMemoryInfoLabel";
			this.committedMemoryInfoLabel.Size = new System.Drawing.Size( 183, 13 );
			this.committedMemoryInfoLabel.TabIndex = 8;
			this.committedMemoryInfoLabel.Text = "34567 KB (56789KB with profiler data)";
			// 
			// committedMemoryLabel
			// 
			this.committedMemoryLabel.Location = new System.Drawing.Point( 10, 10 );
			this.committedMemoryLabel.Name = "committedMemoryLabel";
			this.committedMemoryLabel.Size = new System.Drawing.Size( 28, 13 );
			this.committedMemoryLabel.TabIndex = 7;
			this.committedMemoryLabel.Text = "Total:";
			// 
			// MemoryForm
			// 
			this.Controls.Add( this.splitContainer );
			this.Controls.Add( this.refreshButton );
			this.Controls.Add( this.processFilterCombo );
			this.Controls.Add( this.differenceRadioButton );
			this.Controls.Add( this.snapshotRadioButton );
			this.Controls.Add( this.processRadioButton );
			this.Name = "MemoryForm";
			this.Size = new System.Drawing.Size( 1065, 512 );
			((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
			this.splitContainer.ResumeLayout( false );
			this.leftPanel.ResumeLayout( false );
			this.leftPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.physicalMemoryTreeListControl)).EndInit();
			this.rightPanel.ResumeLayout( false );
			((System.ComponentModel.ISupportInitialize)(this.committedMemoryTreeListControl)).EndInit();
			this.ResumeLayout( false );

		}

		#endregion

		/// <summary>
		/// Supplies node tooltips for both memory trees by hit-testing the mouse position. A node's
		/// NodeInfo.Tooltip is shown only when it differs from the text already visible in the
		/// first column, so a tooltip that would repeat the cell is suppressed.
		/// </summary>
		private void HandleTooltipController( object sender, ToolTipControllerGetActiveObjectInfoEventArgs e )
		{
			if( ( e.SelectedControl == physicalMemoryTreeListControl ) ||
				( e.SelectedControl == committedMemoryTreeListControl ) )
			{
				TreeListHitInfo hitInfo = ( (TreeList)e.SelectedControl ).CalcHitInfo( e.ControlMousePosition );
				if( hitInfo != null && hitInfo.Node != null && hitInfo.Node.Tag is NodeInfo )
				{
					NodeInfo info = (NodeInfo)hitInfo.Node.Tag;
					string nodeText = hitInfo.Node.GetDisplayText( 0 );
					if( info.Tooltip != nodeText )
					{
						e.Info = new ToolTipControlInfo();
						e.Info.Object = hitInfo.Node;
						e.Info.Text = info.Tooltip;
					}
				}
			}
		}

		private void rightPanel_Paint( object sender, PaintEventArgs e )
		{

		}

		private void physicalMemoryTreeListControl_FocusedNodeChanged( object sender, FocusedNodeChangedEventArgs e )
		{
		}
	}
}
