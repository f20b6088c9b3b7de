/*
 * Shows a memory overview in two tree lists, physical memory on one side and committed memory on
 * the other. Each tree has a rounded KB total, and the committed side also has a text panel of
 * managed and large-heap statistics. A radio group picks the source: the profiler's current
 * snapshot, the difference between snapshots, or a live process chosen from a combo box.
 * UpdateView is the common refresh path, run on visibility changes and radio clicks. It fills both
 * trees through UpdateTreeList and the panel through UpdateNativeMemoryLabels, or, in process
 * mode, rebuilds the process list, whose selection change then loads the live snapshot. The combo
 * box owns its ProcessItem entries and disposes them whenever the list is rebuilt.
 */
using System;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using GaltaVan.Diagnostics;
using GaltaVan.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.UI;
using GaltaVan.WinInterop;

namespace MemoryProfilerUi
{
    public class MemoryOverviewControl : ProfilerViewBase
    {
        /// <summary>
        /// Access-right masks for opening process handles; AllAccess combines the standard required
        /// and synchronize rights with the low twelve bits set.
        /// </summary>
        public const int QueryInformationAccess = 0x0400;
        public const int StandardRightsRequired = 0x000F0000;
        public const int SynchronizeAccess = 0x00100000;
        public const int AllAccess = StandardRightsRequired | SynchronizeAccess | 0xFFF;

        /// <summary>
        /// Passed as both working-set bounds in the trim call, where -1 for minimum and maximum
        /// asks Windows to remove as many pages as it can from the target process.
        /// </summary>
        public static readonly IntPtr PseudoHandleValue = new IntPtr( -1 );

        private System.Windows.Forms.Button cmdRefreshProcesses;
        private System.Windows.Forms.ComboBox processCombo;
        private System.Windows.Forms.RadioButton radioShowDiff;
        private System.Windows.Forms.RadioButton radioShowData;
        private System.Windows.Forms.RadioButton radioShowProcess;
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.SplitContainerControl splitContainer;
        private MemoryTreeList physMemGraph;
        private DevExpress.XtraEditors.LabelControl lblPhysTotalCaption;
        private DevExpress.XtraEditors.LabelControl lblPhysMem;
        private DevExpress.XtraEditors.LabelControl lblPhysDetails;
        private System.Windows.Forms.Button cmdTrimProcess;
        private DevExpress.XtraEditors.LabelControl lblCommitDetails;
        private DevExpress.XtraEditors.LabelControl lblCommitMem;
        private DevExpress.XtraEditors.LabelControl lblCommitTotalCaption;
        private DevExpress.XtraTreeList.Columns.TreeListColumn physNameColumn;
        private DevExpress.XtraTreeList.Columns.TreeListColumn physSizeColumn;
        private MemoryTreeList commitMemGraph;
        private DevExpress.XtraTreeList.Columns.TreeListColumn commitNameColumn;
        private DevExpress.XtraTreeList.Columns.TreeListColumn commitSizeColumn;
        private DevExpress.Utils.ToolTipController toolTipController;
        private System.Windows.Forms.Panel physPanel;
        private InfoControl committedInfoControl;
        private System.Windows.Forms.Panel committedPanel;

        /// <summary>
        /// Win32 import used by the trim button; the handle comes from ProcessInfo.GetHandle with
        /// an access mask.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute( "Kernel32", EntryPoint = "SetProcessWorkingSetSize" )]
        private static extern bool SetProcessWorkingSetSize( SafeProcessHandle hProcess,
            IntPtr dwMinimumWorkingSetSize, IntPtr dwMaximumWorkingSetSize );

        /// <summary>
        /// Byte threshold for FormatSizeString: 104857600 is 100 * 1024 * 1024, so sizes under 100
        /// MB print in KB and larger ones in MB.
        /// </summary>
        private long sizeLimit = 104857600L;

        public MemoryOverviewControl( )
        {
            this.InitializeComponent(  );
        }

        protected override void OnLoad( EventArgs e )
        {
            base.OnLoad( e );
        }

        /// <summary>
        /// Re-runs UpdateView when the hosting document's visibility changes; UpdateView itself
        /// does nothing while the control is hidden.
        /// </summary>
        void Document_DocumentIsVisibleChanged( object sender, DisplayStateEventArgs e )
        {
            UpdateView(  );
        }

        /// <summary>
        /// The base call comes first so Visible already holds its new value when UpdateView tests
        /// it.
        /// </summary>
        protected override void OnVisibleChanged( EventArgs e )
        {
            base.OnVisibleChanged( e );
            UpdateView(  );
        }

        /// <summary>
        /// Wired to the Click event of all three radio buttons; only a checked sender triggers a
        /// refresh.
        /// </summary>
        void ProcessSnapshot_CheckedChanged( object sender, System.EventArgs e )
        {
            if( ((RadioButton) sender).Checked )
            {
                UpdateView(  );
            }
        }

        /// <summary>
        /// Lists processes as ProcessItems sorted with the profiled process first, then managed
        /// ones, then by name; allProcesses chooses between all processes and .NET ones only.
        /// </summary>
        private ProcessItem[] GetProcessList( bool allProcesses )
        {
            ProcessInfo[] processes = ProcessInfo.GetProcesses(
                allProcesses ? ProcessType.All : ProcessType.NET );

            // A process counts as profiled only when the session is an ActiveSession whose
            // profiling type is not None; any other session leaves this null and no item is
            // flagged.
            ProcessInfo profiledProcessInfo = null;
            ActiveSession activeSession = base.Session as ActiveSession;
            if( activeSession != null &&
                activeSession.StartInfo.ProfilingType != ProfilingType.None )
            {
                profiledProcessInfo = activeSession.ProfiledProcess;
            }

            ProcessItem[] procs = new ProcessItem[ processes.Length ];
            for( int i = 0; i < processes.Length; i++ )
            {
                bool isProfiled = profiledProcessInfo != null &&
                 processes[ i ].Id == profiledProcessInfo.Id;

                procs[ i ] = new ProcessItem( processes[ i ], isProfiled );
            }

            // ProcessListComparer is a non-generic IComparer, so it casts both arguments to
            // ProcessItem and the array must hold only those.
            Array.Sort( procs, new ProcessListComparer(  ) );

            return procs;
        }

        /// <summary>
        /// Fills one tree and its total label. A null or empty entry array replaces the tree with a
        /// single placeholder row and shows "N/A"; otherwise MemoryTreeBuilder builds the nodes and
        /// the label shows the summed entry sizes.
        /// </summary>
        private void UpdateTreeList( TreeNodeHost treeList, DevExpress.XtraEditors.LabelControl lblTotal,
            MemoryEntry[] memoryEntries, bool isPhysMem, bool isProfiled )
        {
            if( memoryEntries == null || memoryEntries.Length == 0 )
            {
                treeList.ClearNodes(  );
                treeList.AppendNode( new string[] { "No memory data available" }, null );
                lblTotal.Text = "N/A";
            }
            else
            {
                MemoryTreeBuilder t = new MemoryTreeBuilder( treeList, memoryEntries, isPhysMem, isProfiled );
                t.Build( true );

                // Calculate total memory, and show it above
                long totalProfilerOverhead = 0;
                // ProfilerData entries are summed apart so the headline total excludes memory used
                // by the profiler itself; only the profiled case shows it added back.
                long total = 0;
                for( int i = 0; i < memoryEntries.Length; i++ )
                {
                    if( memoryEntries[ i ].Type == MemoryType.ProfilerData )
                    {
                        totalProfilerOverhead += memoryEntries[ i ].Size;
                    }
                    else
                    {
                        total += memoryEntries[ i ].Size;
                    }
                }

                String memoryString;
                if( isProfiled )
                {
                    // Each byte count is rounded to the nearest KB by adding 512 before dividing:
                    // 3,145,728 bytes of process memory plus 1,048,576 of profiler data show as
                    // "3,072KB (4,096KB with profiler data)".
                    memoryString = String.Format( "{0:N0}KB ({1:N0}KB with profiler data)",
                        (total + 1024 / 2) / 1024, (total + totalProfilerOverhead + 1024 / 2) / 1024 );
                }
                else
                {
                    memoryString = String.Format( "{0:N0}KB",
                        (total + 1024 / 2) / 1024 );
                }
                lblTotal.Text = memoryString;
            }
        }

        /// <summary>
        /// Builds the two text blocks of committedInfoControl. The main text covers managed heaps,
        /// virtual memory and the largest allocatable block, and the body text covers the large
        /// heap. Each line appears only when its nullable statistic has a value; a null statistics
        /// object clears both blocks.
        /// </summary>
        private void UpdateNativeMemoryLabels( NativeMemoryStatistics memStats )
        {
            if( memStats != null )
            {
                StringBuilder heapInfoBuilder = new StringBuilder(  );
                StringBuilder largeHeapInfoBuilder = new StringBuilder(  );

                if( memStats.ManagedHeapsSize.HasValue )
                {
                    // Ratios print with {0:p0}, a whole percentage: 50 MB of managed heaps in 200
                    // MB of private committed memory shows as 25 percent.
                    double managedHeapsUsage =
                        (double) memStats.ManagedHeapsSize.Value /
                        memStats.TotalPrivateCommittedMemory;
                    heapInfoBuilder.AppendFormat( Localization.Culture,
                     "Total managed heaps usage: {0:p0} of private committed memory\r\n",
                     managedHeapsUsage );
                    // Utilization compares reachable size with heap size, so a 40 MB heap with 30
                    // MB reachable reads 75 percent.
                    double managedHeapUtilization =
                        (double) memStats.ManagedHeapsReachableSize.Value /
                        memStats.ManagedHeapsSize.Value;
                    heapInfoBuilder.AppendFormat( Localization.Culture,
                     "Managed heaps utilization: {0:p0}\r\n",
                     managedHeapUtilization );
                }

                if( memStats.AvailableVirtualMemory.HasValue )
                {
                    heapInfoBuilder.AppendFormat( Localization.Culture,
                     "Available virtual memory: {0}\r\n",
                     this.FormatSizeString( memStats.AvailableVirtualMemory.Value, false ) );
                }

                // Prefers the largest managed allocation and falls back to the native one when the
                // managed figure is missing; the line is skipped only when both are null.
                long? largestFree = memStats.LargestManagedAlloc;
                if( largestFree == null )
                    largestFree = memStats.LargestNativeAlloc;
                if( largestFree.HasValue )
                {
                    // This line and the last large-heap line carry no trailing newline because
                    // each ends its block.
                    heapInfoBuilder.AppendFormat( Localization.Culture,
                     "Largest allocatable block: {0}",
                     this.FormatSizeString( largestFree.Value, false ) );
                }

                if( memStats.LargeHeapSize.HasValue )
                {
                    double lohUsage =
                        (double) memStats.LargeHeapSize.Value /
                        memStats.TotalPrivateCommittedMemory;
                    largeHeapInfoBuilder.AppendFormat( Localization.Culture,
                     "Large heap usage: {0:p0} of private committed memory\r\n",
                     lohUsage );
                    double lohUtilization =
                        (double) memStats.LargeHeapReachableSize.Value /
                        memStats.LargeHeapSize.Value;
                    largeHeapInfoBuilder.AppendFormat( Localization.Culture,
                     "Large heap utilization: {0:p0}\r\n",
                     lohUtilization );

                    largeHeapInfoBuilder.AppendFormat( Localization.Culture,
                     "Large heap fragments: {0:N0}\r\n",
                     memStats.LargeHeapFragmentsCount );
                    // The waste is always printed in KB through forceKB, while its share is taken
                    // against the large heap size.
                    largeHeapInfoBuilder.AppendFormat( Localization.Culture,
                     "Wasted large heap memory (small gaps): {0} ({1:p0} of large heap memory)",
                     this.FormatSizeString( memStats.LohCommitteddWaste.Value, true ),
                     memStats.LohCommitteddWaste.Value / (double) memStats.LargeHeapSize );
                }

                committedInfoControl.MainText = FormattedText.FromPlain( heapInfoBuilder.ToString(  ) );
                committedInfoControl.BodyText = FormattedText.FromPlain( largeHeapInfoBuilder.ToString(  ) );
            }
            else
            {
                committedInfoControl.MainText = FormattedText.Empty;
                committedInfoControl.BodyText = FormattedText.Empty;
            }
        }

        /// <summary>
        /// Rounds a byte count to the nearest KB or MB. Below sizeLimit, or whenever forceKB is
        /// set, 52,428,800 bytes give "51,200 KB"; at or above the limit, 157,286,400 bytes give
        /// "150 MB", the added half unit rounding to the nearest.
        /// </summary>
        private string FormatSizeString( long size, bool forceKB )
        {
            if( forceKB || (size < sizeLimit) )
            {
                return String.Format( Localization.Culture,
                 "{0:N0} KB", (size + 1024 / 2) / 1024 );
            }
            else
            {
                return String.Format( Localization.Culture,
                 "{0:N0} MB", (size + 1024 * 1024 / 2) / 1024 / 1024 );
            }
        }

        /// <summary>
        /// Acts only in process mode with an item selected. It reads physical and committed memory
        /// of the chosen process through UnmanagedMemoryTracker, then fills both trees and the
        /// statistics panel.
        /// </summary>
        private void UpdateProcessSnapshot(  )
        {
            if( radioShowProcess.Checked )
            {
                ProcessItem info = (ProcessItem) processCombo.SelectedItem;
                if( info != null )
                {
                    // The session stays null here, so the tracker gets no session and both trees
                    // are built with isProfiled false, showing plain totals.
                    ActiveSession activeSession = null;

                    try
                    {
                        UnmanagedMemoryTracker memTracker =
                            new UnmanagedMemoryTracker( info.Process, activeSession );
                        MemoryEntry[] memInfo = memTracker.GetPhysicalMemoryInfo(  );

                        this.UpdateTreeList( physMemGraph, lblPhysMem, memInfo, true,
                         (activeSession != null) );
                        memInfo = memTracker.GetCommittedMemoryInfo(  );
                        this.UpdateTreeList( commitMemGraph, lblCommitMem, memInfo, false,
                         (activeSession != null) );

                        this.UpdateNativeMemoryLabels( memTracker.MemoryStatistics );
                    }
                    catch( UnmanagedMemoryTrackerException ex )
                    {
                        // On a tracker failure both trees are reset to their placeholder rows and
                        // the panel is cleared before the warning appears, so no data from the
                        // previous process stays on screen.
                        this.UpdateTreeList( physMemGraph, lblPhysMem, new MemoryEntry[ 0 ], true,
                         (activeSession != null) );
                        this.UpdateTreeList( commitMemGraph, lblCommitMem, new MemoryEntry[ 0 ], false,
                         (activeSession != null) );

                        this.UpdateNativeMemoryLabels( null );

                        // Display error message to user
                        string message = ex.Message;
                        // The inner exception's message is appended when present, on a new line
                        // after "Details:".
                        if( ex.InnerException != null )
                            message = message + "\nDetails: " + ex.InnerException.Message;
                        MessageBox.Show( this.TopLevelControl, message,
                         ".NET Memory Profiler",
                         MessageBoxButtons.OK, MessageBoxIcon.Warning );
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the combo box from the .NET process list while keeping the previous selection
        /// by process id. Without an earlier selection the first item is chosen, and when the old
        /// process is no longer listed selectedIndex stays 0.
        /// </summary>
        private void UpdateProcessList( )
        {
            bool hadSelectedItem = false;
            // The id is captured now because the old items are disposed before the new list is
            // searched.
            int selectedProcessId = 0;
            ProcessItem selectedInfo = (ProcessItem) processCombo.SelectedItem;
            if( selectedInfo != null )
            {
                hadSelectedItem = true;
                selectedProcessId = selectedInfo.Process.Id;
            }

            ProcessItem[] infos = this.GetProcessList( false );

            // The combo box owns its ProcessItems, so each is disposed before Clear drops it; the
            // new array takes over that ownership.
            foreach (ProcessItem processInfo in this.processCombo.Items)
                processInfo.Dispose();
            processCombo.Items.Clear(  );
            processCombo.Items.AddRange( infos );

            if( hadSelectedItem )
            {
                int selectedIndex = 0;
                for( int i = 0; i < infos.Length; i++ )
                {
                    // Reading Id may throw InvalidOperationException, caught per item so one
                    // unreadable process does not stop the search.
                    try
                    {
                        if( infos[ i ].Process.Id == selectedProcessId )
                            selectedIndex = i;
                    }
                    catch( InvalidOperationException )
                    {
                        // Ignore, process wasn't found.
                    }
                }
                // Setting the index after the clear changes the selection, which raises
                // SelectedIndexChanged and loads the snapshot of the chosen process.
                processCombo.SelectedIndex = selectedIndex;
            }
            else if( infos.Length > 0 )
            {
                processCombo.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Does nothing while hidden. Snapshot and diff modes read entry arrays from the profiler
        /// and treat the data as profiled; process mode refreshes the process list instead. The
        /// refresh button, combo box and trim button are enabled only in process mode.
        /// </summary>
        private void UpdateView( )
        {
            if( Visible )
            {
                bool changeProcess = false;
                if( radioShowData.Checked )
                {
                    this.UpdateTreeList( physMemGraph, lblPhysMem,
                        base.Profiler.GetPhysicalMemoryEntries(  ), true, true );
                    this.UpdateTreeList( commitMemGraph, lblCommitMem,
                        base.Profiler.GetCommittedMemoryEntries(  ), false, true );

                    this.UpdateNativeMemoryLabels( base.Profiler.NativeMemoryStatistics );
                }
                else if( radioShowDiff.Checked )
                {
                    this.UpdateTreeList( physMemGraph, lblPhysMem,
                        base.Profiler.GetPhysicalMemoryDiffEntries(  ), true, true );
                    this.UpdateTreeList( commitMemGraph, lblCommitMem,
                        base.Profiler.GetCommittedMemoryDiffEntries(  ), false, true );

                    // Diff mode has no native statistics to show, so the panel is cleared.
                    this.UpdateNativeMemoryLabels( null );
                }
                else
                {
                    changeProcess = true;
                    this.UpdateProcessList(  );
                }
                cmdRefreshProcesses.Enabled = changeProcess;
                processCombo.Enabled = changeProcess;
                cmdTrimProcess.Enabled = changeProcess;
            }
        }

        /// <summary>
        /// Trims the selected process's working set, then reloads its snapshot so the physical
        /// memory tree shows the new figures.
        /// </summary>
        private void cmdTrimProcess_Click(object sender, EventArgs e)
        {
            ProcessItem info = (ProcessItem) processCombo.SelectedItem;
            if( info != null )
            {
                bool trimmed = SetProcessWorkingSetSize(
                    info.Process.GetHandle( 0x0100 ), PseudoHandleValue, PseudoHandleValue );
                this.UpdateProcessSnapshot(  );
            }
        }

        /// <summary>
        /// Rebuilds the list on demand; the selection is kept by process id.
        /// </summary>
        private void cmdRefreshProcesses_Click(object sender, EventArgs e)
        {
            this.UpdateProcessList(  );
        }

        /// <summary>
        /// Any selection change, including the one made by UpdateProcessList, reloads the live
        /// snapshot.
        /// </summary>
        void ProcessCombo_SelectedIndexChanged( object sender, System.EventArgs e )
        {
            this.UpdateProcessSnapshot(  );
        }

        /// <summary>
        /// components holds the tooltip controller; child controls are disposed by the base
        /// Control.Dispose.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if( components != null )
                {
                    components.Dispose(  );
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Creates and lays out the child controls. The BeginInit and SuspendLayout calls at the
        /// top pair with EndInit and ResumeLayout at the end, so the tree lists and panels apply
        /// their settings once. radioShowData starts checked, so the first view is the profiler
        /// snapshot.
        /// </summary>
        private void InitializeComponent( )
        {
            this.components = new System.ComponentModel.Container(  );
            this.cmdRefreshProcesses = new System.Windows.Forms.Button(  );
            this.processCombo = new System.Windows.Forms.ComboBox(  );
            this.radioShowDiff = new System.Windows.Forms.RadioButton(  );
            this.radioShowData = new System.Windows.Forms.RadioButton(  );
            this.radioShowProcess = new System.Windows.Forms.RadioButton(  );
            this.splitContainer = new DevExpress.XtraEditors.SplitContainerControl(  );
            this.physPanel = new System.Windows.Forms.Panel(  );
            this.lblPhysTotalCaption = new DevExpress.XtraEditors.LabelControl(  );
            this.cmdTrimProcess = new System.Windows.Forms.Button(  );
            this.physMemGraph = new MemoryTreeList(  );
            this.physNameColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn(  );
            this.physSizeColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn(  );
            this.toolTipController = new DevExpress.Utils.ToolTipController( this.components );
            this.lblPhysDetails = new DevExpress.XtraEditors.LabelControl(  );
            this.lblPhysMem = new DevExpress.XtraEditors.LabelControl(  );
            this.committedPanel = new System.Windows.Forms.Panel(  );
            this.commitMemGraph = new MemoryTreeList(  );
            this.commitNameColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn(  );
            this.commitSizeColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn(  );
            this.committedInfoControl = new InfoControl(  );
            this.lblCommitDetails = new DevExpress.XtraEditors.LabelControl(  );
            this.lblCommitMem = new DevExpress.XtraEditors.LabelControl(  );
            this.lblCommitTotalCaption = new DevExpress.XtraEditors.LabelControl(  );
            ((System.ComponentModel.ISupportInitialize) this.splitContainer).BeginInit(  );
            this.splitContainer.SuspendLayout(  );
            this.physPanel.SuspendLayout(  );
            ((System.ComponentModel.ISupportInitialize) this.physMemGraph).BeginInit(  );
            this.committedPanel.SuspendLayout(  );
            ((System.ComponentModel.ISupportInitialize) this.commitMemGraph).BeginInit(  );
            this.SuspendLayout(  );
            //
            // cmdRefreshProcesses
            //
            this.cmdRefreshProcesses.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.cmdRefreshProcesses.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cmdRefreshProcesses.Location = new System.Drawing.Point( 989, 40 );
            this.cmdRefreshProcesses.Name = "cmdRefreshProcesses";
            this.cmdRefreshProcesses.Size = new System.Drawing.Size( 75, 23 );
            this.cmdRefreshProcesses.TabIndex = 12;
            this.cmdRefreshProcesses.Text = "Refresh";
            this.cmdRefreshProcesses.Click += new System.EventHandler( this.cmdRefreshProcesses_Click );
            //
            // processCombo
            //
            this.processCombo.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.processCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.processCombo.Location = new System.Drawing.Point( 160, 42 );
            this.processCombo.Name = "processCombo";
            this.processCombo.Size = new System.Drawing.Size( 823, 21 );
            this.processCombo.TabIndex = 11;
            this.processCombo.SelectedIndexChanged += new System.EventHandler( this.ProcessCombo_SelectedIndexChanged );
            //
            // radioShowDiff
            //
            this.radioShowDiff.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.radioShowDiff.Location = new System.Drawing.Point( 0, 20 );
            this.radioShowDiff.Name = "radioShowDiff";
            this.radioShowDiff.Size = new System.Drawing.Size( 254, 24 );
            this.radioShowDiff.TabIndex = 9;
            this.radioShowDiff.Text = "Show memory difference between snapshots";
            this.radioShowDiff.Click += new System.EventHandler( this.ProcessSnapshot_CheckedChanged );
            //
            // radioShowData
            //
            this.radioShowData.Checked = true;
            this.radioShowData.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.radioShowData.Location = new System.Drawing.Point( 0, 0 );
            this.radioShowData.Name = "radioShowData";
            this.radioShowData.Size = new System.Drawing.Size( 192, 24 );
            this.radioShowData.TabIndex = 8;
            this.radioShowData.TabStop = true;
            this.radioShowData.Text = "Show memory of snapshot";
            this.radioShowData.Click += new System.EventHandler( this.ProcessSnapshot_CheckedChanged );
            //
            // radioShowProcess
            //
            this.radioShowProcess.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.radioShowProcess.Location = new System.Drawing.Point( 0, 40 );
            this.radioShowProcess.Name = "radioShowProcess";
            this.radioShowProcess.Size = new System.Drawing.Size( 146, 24 );
            this.radioShowProcess.TabIndex = 10;
            this.radioShowProcess.Text = "Show memory of process:";
            this.radioShowProcess.Click += new System.EventHandler( this.ProcessSnapshot_CheckedChanged );
            //
            // splitContainer
            //
            this.splitContainer.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.splitContainer.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.None;
            this.splitContainer.Location = new System.Drawing.Point( 0, 80 );
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Panel1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Default;
            this.splitContainer.Panel1.Controls.Add( this.physPanel );
            this.splitContainer.Panel1.ShowCaption = true;
            this.splitContainer.Panel1.Text = "Physical memory";
            this.splitContainer.Panel2.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Default;
            this.splitContainer.Panel2.Controls.Add( this.committedPanel );
            this.splitContainer.Panel2.Controls.Add( this.lblCommitDetails );
            this.splitContainer.Panel2.Controls.Add( this.lblCommitMem );
            this.splitContainer.Panel2.Controls.Add( this.lblCommitTotalCaption );
            this.splitContainer.Panel2.ShowCaption = true;
            this.splitContainer.Panel2.Text = "Committed memory";
            this.splitContainer.Size = new System.Drawing.Size( 1065, 430 );
            this.splitContainer.SplitterPosition = 533;
            this.splitContainer.TabIndex = 16;
            this.splitContainer.Text = "splitContainerControl1";
            //
            // physPanel
            //
            this.physPanel.Controls.Add( this.lblPhysTotalCaption );
            this.physPanel.Controls.Add( this.cmdTrimProcess );
            this.physPanel.Controls.Add( this.physMemGraph );
            this.physPanel.Controls.Add( this.lblPhysDetails );
            this.physPanel.Controls.Add( this.lblPhysMem );
            this.physPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.physPanel.Location = new System.Drawing.Point( 0, 0 );
            this.physPanel.Name = "physPanel";
            this.physPanel.Size = new System.Drawing.Size( 529, 406 );
            this.physPanel.TabIndex = 17;
            //
            // lblPhysTotalCaption
            //
            this.lblPhysTotalCaption.Location = new System.Drawing.Point( 10, 10 );
            this.lblPhysTotalCaption.Name = "lblPhysTotalCaption";
            this.lblPhysTotalCaption.Size = new System.Drawing.Size( 28, 13 );
            this.lblPhysTotalCaption.TabIndex = 3;
            this.lblPhysTotalCaption.Text = "Total:";
            //
            // cmdTrimProcess
            //
            this.cmdTrimProcess.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.cmdTrimProcess.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cmdTrimProcess.Location = new System.Drawing.Point( 10, 374 );
            this.cmdTrimProcess.Name = "cmdTrimProcess";
            this.cmdTrimProcess.Size = new System.Drawing.Size( 116, 23 );
            this.cmdTrimProcess.TabIndex = 16;
            this.cmdTrimProcess.Text = "Trim working set";
            this.cmdTrimProcess.Click += new System.EventHandler( this.cmdTrimProcess_Click );
            //
            // physMemGraph
            //
            this.physMemGraph.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.physMemGraph.Columns.AddRange( new DevExpress.XtraTreeList.Columns.TreeListColumn[] { this.physNameColumn, this.physSizeColumn } );
            this.physMemGraph.BarBackColor = System.Drawing.SystemColors.Control;
            this.physMemGraph.BarBorderColor = System.Drawing.SystemColors.ControlDark;
            this.physMemGraph.Location = new System.Drawing.Point( 10, 48 );
            this.physMemGraph.Name = "physMemGraph";
            this.physMemGraph.OptionsBehavior.AutoChangeParent = false;
            this.physMemGraph.OptionsBehavior.AutoPopulateColumns = false;
            this.physMemGraph.OptionsBehavior.Editable = false;
            this.physMemGraph.OptionsMenu.EnableColumnMenu = false;
            this.physMemGraph.OptionsMenu.EnableFooterMenu = false;
            this.physMemGraph.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.physMemGraph.OptionsView.ShowIndicator = false;
            this.physMemGraph.OptionsView.ShowVertLines = false;
            this.physMemGraph.Size = new System.Drawing.Size( 510, 320 );
            this.physMemGraph.TabIndex = 0;
            this.physMemGraph.ToolTipController = this.toolTipController;
            this.physMemGraph.BarImage = null;
            this.physMemGraph.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler( this.pageNodeChanged );
            //
            // physNameColumn
            //
            this.physNameColumn.Caption = "Name";
            this.physNameColumn.FieldName = "treeListColumn1";
            this.physNameColumn.Name = "nameColumn";
            this.physNameColumn.Visible = true;
            this.physNameColumn.VisibleIndex = 0;
            //
            // physSizeColumn
            //
            this.physSizeColumn.AppearanceCell.Options.UseTextOptions = true;
            this.physSizeColumn.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.physSizeColumn.Caption = "Size";
            this.physSizeColumn.FieldName = "treeListColumn2";
            this.physSizeColumn.Format.FormatString = "#,0 KB";
            this.physSizeColumn.Format.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.physSizeColumn.Name = "sizeColumn";
            this.physSizeColumn.OptionsColumn.AllowFocus = false;
            this.physSizeColumn.OptionsColumn.AllowSize = false;
            this.physSizeColumn.OptionsColumn.FixedWidth = true;
            this.physSizeColumn.OptionsColumn.ShowInCustomizationForm = false;
            this.physSizeColumn.Visible = true;
            this.physSizeColumn.VisibleIndex = 1;
            this.physSizeColumn.Width = 150;
            //
            // toolTipController
            //
            this.toolTipController.GetActiveObjectInfo += new DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventHandler( this.Name_GetActiveObjectInfo );
            //
            // lblPhysDetails
            //
            this.lblPhysDetails.Location = new System.Drawing.Point( 10, 30 );
            this.lblPhysDetails.Name = "lblPhysDetails";
            this.lblPhysDetails.Size = new System.Drawing.Size( 36, 13 );
            this.lblPhysDetails.TabIndex = 5;
            this.lblPhysDetails.Text = "Details:";
            //
            // lblPhysMem
            //
            this.lblPhysMem.Location = new System.Drawing.Point( 74, 10 );
            this.lblPhysMem.Name = "lblPhysMem";
            this.lblPhysMem.Size = new System.Drawing.Size( 183, 13 );
            this.lblPhysMem.TabIndex = 4;
            this.lblPhysMem.Text = "34567 KB (56789KB with profiler data)";
            //
            // committedPanel
            //
            this.committedPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.committedPanel.Controls.Add( this.commitMemGraph );
            this.committedPanel.Controls.Add( this.committedInfoControl );
            this.committedPanel.Location = new System.Drawing.Point( 10, 48 );
            this.committedPanel.Name = "committedPanel";
            this.committedPanel.Size = new System.Drawing.Size( 506, 349 );
            this.committedPanel.TabIndex = 11;
            this.committedPanel.Paint += new System.Windows.Forms.PaintEventHandler( this.committedPanel_Paint );
            //
            // commitMemGraph
            //
            this.commitMemGraph.Columns.AddRange( new DevExpress.XtraTreeList.Columns.TreeListColumn[] { this.commitNameColumn, this.commitSizeColumn } );
            this.commitMemGraph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.commitMemGraph.BarBackColor = System.Drawing.SystemColors.Control;
            this.commitMemGraph.BarBorderColor = System.Drawing.SystemColors.ControlDark;
            this.commitMemGraph.Location = new System.Drawing.Point( 0, 0 );
            this.commitMemGraph.Name = "commitMemGraph";
            this.commitMemGraph.OptionsBehavior.AutoChangeParent = false;
            this.commitMemGraph.OptionsBehavior.AutoPopulateColumns = false;
            this.commitMemGraph.OptionsBehavior.Editable = false;
            this.commitMemGraph.OptionsMenu.EnableColumnMenu = false;
            this.commitMemGraph.OptionsMenu.EnableFooterMenu = false;
            this.commitMemGraph.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.commitMemGraph.OptionsView.ShowIndicator = false;
            this.commitMemGraph.Size = new System.Drawing.Size( 506, 308 );
            this.commitMemGraph.TabIndex = 10;
            this.commitMemGraph.ToolTipController = this.toolTipController;
            this.commitMemGraph.BarImage = null;
            //
            // commitNameColumn
            //
            this.commitNameColumn.Caption = "Name";
            this.commitNameColumn.FieldName = "treeListColumn1";
            this.commitNameColumn.Name = "treeListColumn1";
            this.commitNameColumn.Visible = true;
            this.commitNameColumn.VisibleIndex = 0;
            //
            // commitSizeColumn
            //
            this.commitSizeColumn.AppearanceCell.Options.UseTextOptions = true;
            this.commitSizeColumn.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.commitSizeColumn.Caption = "Size";
            this.commitSizeColumn.FieldName = "treeListColumn2";
            this.commitSizeColumn.Format.FormatString = "#,0 KB";
            this.commitSizeColumn.Format.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.commitSizeColumn.Name = "treeListColumn2";
            this.commitSizeColumn.OptionsColumn.AllowFocus = false;
            this.commitSizeColumn.OptionsColumn.AllowSize = false;
            this.commitSizeColumn.OptionsColumn.FixedWidth = true;
            this.commitSizeColumn.OptionsColumn.ShowInCustomizationForm = false;
            this.commitSizeColumn.Visible = true;
            this.commitSizeColumn.VisibleIndex = 1;
            this.commitSizeColumn.Width = 150;
            //
            // committedInfoControl
            //
            this.committedInfoControl.BackColor = System.Drawing.SystemColors.Info;
            this.committedInfoControl.BodyPlainText = "";
            this.committedInfoControl.PlainText = "committedInfoControl";
            this.committedInfoControl.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.committedInfoControl.AutoHide = true;
            this.committedInfoControl.ContentPadding = new System.Windows.Forms.Padding( 1 );
            this.committedInfoControl.Location = new System.Drawing.Point( 0, 308 );
            this.committedInfoControl.MaxHeight = int.MaxValue;
            this.committedInfoControl.Name = "committedInfoControl";
            this.committedInfoControl.Size = new System.Drawing.Size( 506, 41 );
            this.committedInfoControl.TabIndex = 11;
            this.committedInfoControl.Text = "committedInfoControl";
            this.committedInfoControl.HtmlMargin = new System.Windows.Forms.Padding( 4 );
            //
            // lblCommitDetails
            //
            this.lblCommitDetails.Location = new System.Drawing.Point( 10, 30 );
            this.lblCommitDetails.Name = "lblCommitDetails";
            this.lblCommitDetails.Size = new System.Drawing.Size( 36, 13 );
            this.lblCommitDetails.TabIndex = 9;
            this.lblCommitDetails.Text = "Details:";
            //
            // lblCommitMem
            //
            this.lblCommitMem.Location = new System.Drawing.Point( 74, 10 );
            this.lblCommitMem.Name = "lblCommitMem";
            this.lblCommitMem.Size = new System.Drawing.Size( 183, 13 );
            this.lblCommitMem.TabIndex = 8;
            this.lblCommitMem.Text = "34567 KB (56789KB with profiler data)";
            //
            // lblCommitTotalCaption
            //
            this.lblCommitTotalCaption.Location = new System.Drawing.Point( 10, 10 );
            this.lblCommitTotalCaption.Name = "lblCommitTotalCaption";
            this.lblCommitTotalCaption.Size = new System.Drawing.Size( 28, 13 );
            this.lblCommitTotalCaption.TabIndex = 7;
            this.lblCommitTotalCaption.Text = "Total:";
            //
            // MemoryOverviewControl
            //
            this.Controls.Add( this.splitContainer );
            this.Controls.Add( this.cmdRefreshProcesses );
            this.Controls.Add( this.processCombo );
            this.Controls.Add( this.radioShowDiff );
            this.Controls.Add( this.radioShowData );
            this.Controls.Add( this.radioShowProcess );
            this.Name = "MemoryOverviewControl";
            this.Size = new System.Drawing.Size( 1065, 512 );
            ((System.ComponentModel.ISupportInitialize) this.splitContainer).EndInit(  );
            this.splitContainer.ResumeLayout( false );
            this.physPanel.ResumeLayout( false );
            this.physPanel.PerformLayout(  );
            ((System.ComponentModel.ISupportInitialize) this.physMemGraph).EndInit(  );
            this.committedPanel.ResumeLayout( false );
            ((System.ComponentModel.ISupportInitialize) this.commitMemGraph).EndInit(  );
            this.ResumeLayout( false );
        }

        /// <summary>
        /// Shows a tooltip with the full node name only over nodes of either tree whose tag is a
        /// MemoryNodeTag and whose first-column text differs from that name. Otherwise e.Info stays
        /// unset and no tooltip appears.
        /// </summary>
        void Name_GetActiveObjectInfo(object sender, DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventArgs e)
        {
            if( e.SelectedControl == this.physMemGraph || e.SelectedControl == this.commitMemGraph )
            {
                TreeListHitInfo hitInfo = ((TreeList) e.SelectedControl).CalcHitInfo( e.ControlMousePosition );
                if( hitInfo != null && hitInfo.Node != null && hitInfo.Node.Tag is MemoryNodeTag )
                {
                    MemoryNodeTag info = (MemoryNodeTag) hitInfo.Node.Tag;
                    String treeDisplay = hitInfo.Node.GetDisplayText( 0 );

                    if( info.FullName != treeDisplay )
                    {
                        e.Info = new DevExpress.Utils.ToolTipControlInfo(  );
                        e.Info.Object = hitInfo.Node;
                        e.Info.Text = info.FullName;
                    }
                }
            }
        }

        private void MemoryOverviewControl_Paint(object sender, PaintEventArgs e)
        {
        }

        private void committedPanel_Paint(object sender, PaintEventArgs e)
        {
        }

        private void pageNodeChanged(object sender, FocusedNodeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Orders profiled processes first, then managed before unmanaged, then by name with
        /// culture-sensitive String.Compare. Two profiled items compare equal regardless of name. A
        /// profiled "b", a managed "c" and an unmanaged "a" sort as b, c, a.
        /// </summary>
        private sealed class ProcessListComparer : System.Collections.IComparer
        {
            public int Compare(
                object x,
                object y)
            {
                ProcessItem info1 = (ProcessItem)x;
                ProcessItem info2 = (ProcessItem)y;
                if (info1.IsProfiled)
                {
                    if (!info2.IsProfiled)
                        return -1;
                    return 0;
                }
                else if (info2.IsProfiled)
                {
                    return 1;
                }
                else if (info1.Process.IsManaged && !info2.Process.IsManaged)
                {
                    return -1;
                }
                else if (info2.Process.IsManaged && !info1.Process.IsManaged)
                {
                    return 1;
                }
                else
                {
                    return String.Compare(info1.Process.ProcessName, info2.Process.ProcessName);
                }
            }
        }

        /// <summary>
        /// Combo box entry pairing a ProcessInfo with its profiled flag; it owns the ProcessInfo
        /// and disposes it.
        /// </summary>
        private sealed class ProcessItem : IDisposable
        {
            private ProcessInfo processInfo;
            private bool isProfiled;

            internal ProcessItem( ProcessInfo processInfo, bool isProfiled )
            {
                this.processInfo = processInfo;
                this.isProfiled = isProfiled;
            }

            internal bool IsProfiled
            {
                get { return isProfiled; }
            }

            /// <summary>
            /// Supplies the combo box text. GetFileName strips any directory from the name, and a
            /// non-fatal failure keeps the raw name. Profiled takes precedence over managed when
            /// the label is chosen.
            /// </summary>
            public override string ToString( )
            {
                string name = processInfo.ProcessName;

                try
                {
                    name = System.IO.Path.GetFileName( name );
                }
                catch( Exception ex )
                {
                    if( ExceptionManager.IsFatalException( ex ) )
                        throw;
                }

                if( isProfiled )
                {
                    return String.Format( "Profiled process [{0}, PID:{1}]",
                     name, processInfo.Id );
                }
                else if( processInfo.IsManaged )
                {
                    return String.Format( ".NET process [{0}, PID:{1}]",
                     name, processInfo.Id );
                }
                else
                {
                    return String.Format( "Unmanaged process [{0}, PID:{1}]",
                     name, processInfo.Id );
                }
            }

            internal ProcessInfo Process
            {
                get { return processInfo; }
            }

            #region IDisposable Members

            public void Dispose( )
            {
                processInfo.Dispose(  );
            }
            #endregion
        }

        /// <summary>
        /// Holds a process's name, id and flags together with a handle opened at construction with
        /// QueryInformationAccess and one more access bit.
        /// </summary>
        private sealed class ProcessHandleInfo : IDisposable
        {
            private static readonly ILogger log =
                LoggerManager.GetLogger( typeof( ProcessHandleInfo ) );

            private ProcessInfo processInfo;

            private string name;
            private int id;
            private bool isProfiled;
            private bool isDotNet;
            private SafeProcessHandle handle;
            /// <summary>
            /// Decides whether Dispose also disposes the wrapped ProcessInfo, letting callers keep
            /// ownership of it.
            /// </summary>
            private bool shouldDispose;

            internal ProcessHandleInfo( ProcessInfo processInfo, bool isProfiled, bool isDotNet, bool shouldDispose )
            {
                this.processInfo = processInfo;
                this.shouldDispose = shouldDispose;

                this.isProfiled = isProfiled;
                this.isDotNet = isDotNet;

                // The name is read between two log lines, so a stall or failure while reading it
                // shows in the log right after "Getting process name".
                log.Info( "Getting process name" );
                this.name = processInfo.ProcessName;
                log.Info( "Retrieved process name: " + this.name );

                // The handle is opened once here and returned unchanged by Handle.
                this.handle = processInfo.GetHandle( QueryInformationAccess | 0x0010 );
                this.id = processInfo.Id;
            }

            public string ProcessName
            {
                get { return name; }
            }

            public int ProcessId
            {
                get { return id; }
            }

            public SafeProcessHandle Handle
            {
                get { return handle; }
            }

            public bool Profiled
            {
                get { return isProfiled; }
            }

            public bool Managed
            {
                get { return isDotNet; }
            }

            public ProcessInfo Process
            {
                get { return processInfo; }
            }

            #region IDisposable Members

            /// <summary>
            /// Releases the ProcessInfo only when this object was given ownership of it.
            /// </summary>
            public void Dispose( )
            {
                if( shouldDispose )
                    processInfo.Dispose(  );
            }
            #endregion

            /// <summary>
            /// Same labels as ProcessItem.ToString, built from values captured at construction
            /// rather than read from the live ProcessInfo.
            /// </summary>
            public override string ToString( )
            {
                string name = this.ProcessName;

                try
                {
                    name = System.IO.Path.GetFileName( name );
                }
                catch( Exception ex )
                {
                    if( ExceptionManager.IsFatalException( ex ) )
                        throw;
                }

                if( isProfiled )
                {
                    return String.Format( "Profiled process [{0}, PID:{1}]",
                     name, ProcessId );
                }
                else if( isDotNet )
                {
                    return String.Format( ".NET process [{0}, PID:{1}]",
                     name, ProcessId );
                }
                else
                {
                    return String.Format( "Unmanaged process [{0}, PID:{1}]",
                     name, ProcessId );
                }
            }
        }
    }
}
