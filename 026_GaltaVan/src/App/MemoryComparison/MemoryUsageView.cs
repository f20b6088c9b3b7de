/*
 * Shows memory usage either from a profiler snapshot, from the difference between two snapshots,
 * or live from a running process picked in a combo box. DoRefresh is the hub: it is called when
 * visibility, display state or the mode radio buttons change, and it decides which source fills
 * the two trees and labels. The physical memory tree and its total label fill the left panel, and
 * the committed memory tree, its label and an info box fill the right. In process mode, reloading
 * the combo box selects an item, which triggers RefreshUnmanagedMemory to query that process.
 * ProcessItem wraps each listed process and owns its ProcessInfo, so the list must dispose old
 * items before replacing them.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.Utils;

using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.WinInterop;
using GaltaVan.UI;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Presenters;

namespace App.MemoryComparison
{
	public class MemoryUsageView : ProfilerViewBase
	{
		/// <summary>
		/// Passed as both minimum and maximum to SetProcessWorkingSetSize, which Windows treats as
		/// a request to trim the working set as far as possible.
		/// </summary>
		public static readonly IntPtr UnlimitedSize = (IntPtr)(-1);

		public const int QueryAccess = 1024;
		public const int StandardRights = 983040;
		public const int SynchronizeAccess = 1048576;
		public const int AllAccess = 2035711;

		private System.Windows.Forms.Button refreshButton;
		private System.Windows.Forms.ComboBox processComboBox;
		private RadioButton snapshotDiffRadioButton;
		private RadioButton snapshotRadioButton;
		private RadioButton processRadioButton;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
        private SplitContainerControl splitContainerControl1;
        /// <summary>
        /// Despite its name, this tree shows the physical memory entries in the left "Physical
        /// memory" panel.
        /// </summary>
        private MemoryTree managedMemoryList;
        private DevExpress.XtraEditors.LabelControl label1;
        private DevExpress.XtraEditors.LabelControl managedTotalLabel;
        private DevExpress.XtraEditors.LabelControl label2;
        private System.Windows.Forms.Button memTrimButton;
        private DevExpress.XtraEditors.LabelControl label3;
        private DevExpress.XtraEditors.LabelControl unmanagedMemoryLabel;
        private DevExpress.XtraEditors.LabelControl label5;
        private TreeListColumn treeListColumn1;
        private TreeListColumn treeListColumn2;
        /// <summary>
        /// Shows the committed memory entries in the right "Committed memory" panel, above
        /// infoControl.
        /// </summary>
        private MemoryTree unmanagedMemoryTree1;
        private TreeListColumn treeListColumn3;
        private TreeListColumn treeListColumn4;
        private DevExpress.Utils.ToolTipController toolTipController;
        private Panel panel13;
        private InfoControl infoControl;
        private Panel panel14;

		/// <summary>
		/// Used only by memTrimButton_Click on a handle from the selected process; the result is
		/// not checked.
		/// </summary>
		[DllImport("Kernel32", EntryPoint = "SetProcessWorkingSetSize")]
		private static extern bool SetProcessWorkingSetSize(SafeProcessHandle process, IntPtr minimumWorkingSetSize, IntPtr maximumWorkingSetSize);

		/// <summary>
		/// GetByteString switches from KB to MB output at this threshold, 100 MB.
		/// </summary>
		private long minSizeSwichBetweenEnBytesAndKb = 100 * 1024 * 1024;

		public MemoryUsageView()
		{
			InitializeComponent();
		}

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

		/// <summary>
		/// Must run before the view is refreshed, because DoRefresh reads base.Comparison, which
		/// depends on the session passed to Init.
		/// </summary>
		internal void BindSnapshot(SnapshotArgs args)
		{
			base.Init( args.Session );
			this.snapshotArgs = args;

			DisplayStateTracker.AddOnDisplayStateChanged( this, new DisplayStateEventHandler(baseForm_OnDisplayStateChanged));
		}

		/// <summary>
		/// Refreshes the view when the display state changes.
		/// </summary>
		private void baseForm_OnDisplayStateChanged(object sender, DisplayStateEventArgs ee)
		{
			// Mode and visibility checks are left to DoRefresh.
			DoRefresh();
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged (e);
			// Runs on both show and hide; DoRefresh does nothing while the view is hidden.
			DoRefresh();			
		}

		private void snapshotRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			// All three radio buttons route their Click events here; only the button that ends up
			// checked triggers a refresh.
			if (((RadioButton)sender).Checked)
				DoRefresh();
		}

		/// <summary>
		/// Builds the combo box items: every process of the chosen kind, with the session's
		/// profiled process flagged, sorted by ProcessComparer so that the profiled process comes
		/// first, then managed processes, then the rest, each group ordered by name.
		/// </summary>
		private ProcessItem[] GetTrimProcessInfos( bool managedOnly )
		{
			ProcessInfo[] processes = ProcessInfo.GetProcesses( managedOnly ? ProcessType.ManagedApplications : ProcessType.Any);

			ProcessInfo profiledProcess = null;
			
			ActiveSession activeSession = this.Session as ActiveSession;
			// The profiled process is flagged only for an active session that is not
			// instrumenting; otherwise no item is marked as profiled.
			if ( activeSession != null && activeSession.StartInfo.ProfilingType != ProfilingType.Instrumenting)
			{
				profiledProcess = activeSession.ProfiledProcess;
			}

			ProcessItem[] res = new ProcessItem[processes.Length];

            for (int i = 0; i < processes.Length; i++)
            {
                bool isProfiled = profiledProcess != null && processes[i].Id == profiledProcess.Id;

                res[i] = new ProcessItem(processes[i], isProfiled);
            }

			Array.Sort( res, new ProcessComparer() );

			return res;
		}

		/// <summary>
		/// Fills one tree and its total label. Empty or null input clears the tree to a single
		/// placeholder node and shows "N/A". Otherwise MemoryTreeBuilder appends the nodes, and the
		/// label shows the sum of entry sizes rounded to the nearest KB.
		/// </summary>
		private void AppendTreeListMemoryEntries( MemoryTreeBase list, DevExpress.XtraEditors.LabelControl totalLabel,
            MemoryEntry[] memoryEntries, bool showUnmanagedAllocations, bool appendProfilingOverhead )
		{
			if ( memoryEntries == null || memoryEntries.Length == 0 )
			{
				list.ClearNodes();
				list.AppendNode( new string[] {"No memory data available"}, null );
				totalLabel.Text = "N/A";
				return;
			}
			
			MemoryTreeBuilder constructor = new MemoryTreeBuilder( 
				list, memoryEntries, showUnmanagedAllocations, appendProfilingOverhead );
			constructor.AppendAllData(true);


			// The rest of this function calculates the total memory of memoryEntries
			// and displays it on totalLabel. When appendProfilingOverhead 
			// is specified the profiling overhead is also taken into account and displayed 
			// inside parentheses.
			
			long totalOverhead = 0;
			long totalMemoryUsed = 0;

			for ( int i = 0; i < memoryEntries.Length; i++ )
			{
				// Example: a 10,000-byte entry plus a 2,048-byte overhead entry gives
				// (10000+512)/1024 = 10 and (12048+512)/1024 = 12, so the label reads "10KB (12KB
				// with profiler data)".
				if ( memoryEntries[i].Type == MemoryType.PrivateProfilingOverhead )
					totalOverhead += memoryEntries[i].Size;
				else
					totalMemoryUsed += memoryEntries[i].Size;
			}

			string s;
			
			if ( appendProfilingOverhead )
			{
				s = string.Format( "{0:N0}KB ({1:N0}KB with profiler data)", 
					(totalMemoryUsed + 512) / 1024,
					(totalMemoryUsed + totalOverhead + 512) / 1024 );
			}
			else
			{
				s = string.Format( "{0:N0}KB", 
					(totalMemoryUsed + 512) / 1024 );
			}

			totalLabel.Text = s;
		}

        /// <summary>
        /// Splits the statistics into two texts: InfoText for managed heap share, utilization, free
        /// virtual memory and largest block, and DetailsText for the large object heap. Passing
        /// null blanks both.
        /// </summary>
        private void UpdateGeneralMemoryInfo(NativeMemoryStatistics memoryStatistics)
        {
            if (memoryStatistics != null)
            {
                StringBuilder sbTotalManaged = new StringBuilder();
                StringBuilder sbLengedManaged = new StringBuilder();
                if (memoryStatistics.ManagedHeapsSize != null)
                {
                    // Example: 50 MB of managed heaps over 200 MB of private committed memory
                    // gives 0.25, which {0:p0} prints as "25%".
                    double nTotalManagedRatio = (double)memoryStatistics.ManagedHeapsSize.Value / (double)memoryStatistics.TotalPrivateCommittedMemory;
                    sbTotalManaged.AppendFormat(Formats.Culture,
                        "Total managed heaps usage: {0:p0} of private committed memory\r\n",
                        nTotalManagedRatio);

                    // Relies on ManagedHeapsReachableSize being set whenever ManagedHeapsSize is,
                    // since .Value on an empty nullable throws.
                    double nManagedHeapUtilization = memoryStatistics.ManagedHeapsReachableSize.Value / (double)memoryStatistics.ManagedHeapsSize.Value;
                    sbTotalManaged.AppendFormat(Formats.Culture,
                        "Managed heaps utilization: {0:p0}\r\n",
                        nManagedHeapUtilization);
                }

                if (memoryStatistics.AvailableVirtualMemory != null)
                {
                    sbTotalManaged.AppendFormat(Formats.Culture,
                        "Available virtual memory: {0}\r\n",
                        this.GetByteString(memoryStatistics.AvailableVirtualMemory.Value, false));
                }

                long? maxFreeMemory = memoryStatistics.LargestManagedAlloc;
                // When no managed value is present, the native largest allocation is reported
                // under the same caption.
                if (maxFreeMemory == null)
                    maxFreeMemory = memoryStatistics.LargestNativeAlloc;
                if (maxFreeMemory != null)
                {
                    // Has no trailing line break because it is the last line of InfoText.
                    sbTotalManaged.AppendFormat(Formats.Culture,
                        "Largest allocatable block: {0}",
                        this.GetByteString(maxFreeMemory.Value, false));
                }

                if (memoryStatistics.LargeHeapSize != null)
                {
                    double nlLargeHeapUsage = (double)memoryStatistics.LargeHeapSize.Value / (double)memoryStatistics.TotalPrivateCommittedMemory;
                    sbLengedManaged.AppendFormat(Formats.Culture,
                        "Large heap usage: {0:p0} of private committed memory\r\n",
                        nlLargeHeapUsage);

                    // Relies on LargeHeapReachableSize and LohCommitteddWaste being set whenever
                    // LargeHeapSize is.
                    double nLargeHeapUtilization = memoryStatistics.LargeHeapReachableSize.Value / (double)memoryStatistics.LargeHeapSize.Value;
                    sbLengedManaged.AppendFormat(Formats.Culture,
                        "Large heap utilization: {0:p0}\r\n",
                        nLargeHeapUtilization);

                    sbLengedManaged.AppendFormat(Formats.Culture,
                        "Large heap fragments: {0:N0}\r\n",
                        memoryStatistics.LargeHeapFragmentsCount);

                    sbLengedManaged.AppendFormat(Formats.Culture,
                        "Wasted large heap memory (small gaps): {0} ({1:p0} of large heap memory)",
                        this.GetByteString(memoryStatistics.LohCommitteddWaste.Value, true),
                        (double)memoryStatistics.LohCommitteddWaste.Value / memoryStatistics.LargeHeapSize);
                }

                this.infoControl.InfoText = GaltaVan.Presenters.FormattedText.FromPlain(sbTotalManaged.ToString());
                this.infoControl.DetailsText = GaltaVan.Presenters.FormattedText.FromPlain(sbLengedManaged.ToString());
            }
            else
            {
                this.infoControl.InfoText = FormattedText.Empty;
                this.infoControl.DetailsText = FormattedText.Empty;
            }
        }

		/// <summary>
		/// Rounds to the nearest unit by adding half a unit before integer division. Example: 1,536
		/// bytes gives (1536+512)/1024 = 2 KB, and 157,286,400 bytes (150 MB) gives
		/// (157286400+524288)/1024/1024 = 150 MB. Passing toKb forces KB output at any size.
		/// </summary>
		private string GetByteString(long size, bool toKb)
		{
			if (toKb || size < this.minSizeSwichBetweenEnBytesAndKb)
			{
				return string.Format(
					Formats.Culture, "{0:N0} KB",
					(size + 512) / 1024 );
			}
			else
			{
				return string.Format(
					Formats.Culture, "{0:N0} MB",
					(size + 512 * 1024) / 1024 / 1024);
			}
		}

        /// <summary>
        /// Queries the process selected in the combo box, but only in process mode. The tracker's
        /// physical memory goes to the left tree with unmanaged allocations shown, and its
        /// committed memory goes to the right tree.
        /// </summary>
        private void RefreshUnmanagedMemory()
        {
            if (this.processRadioButton.Checked)
            {
                ProcessItem pi = (ProcessItem)this.processComboBox.SelectedItem;

                if (pi != null)
                {
                    ActiveSession session = null;
                    try
                    {
                        UnmanagedMemoryTracker tracker = new UnmanagedMemoryTracker(pi.Process, session);

                        MemoryEntry[] entries = tracker.GetPhysicalMemoryInfo();
                        this.AppendTreeListMemoryEntries(this.managedMemoryList,
                            this.managedTotalLabel, entries, true, session != null);

                        entries = tracker.GetCommittedMemoryInfo();
                        this.AppendTreeListMemoryEntries(this.unmanagedMemoryTree1,
                            this.unmanagedMemoryLabel, entries, false, session != null);

                        this.UpdateGeneralMemoryInfo(tracker.MemoryStatistics);
                    }
                    catch (UnmanagedMemoryTrackerException ex)
                    {
                        this.AppendTreeListMemoryEntries(this.managedMemoryList,
                            this.managedTotalLabel, new MemoryEntry[0], true, session != null);
                        this.AppendTreeListMemoryEntries(this.unmanagedMemoryTree1,
                            this.unmanagedMemoryLabel, new MemoryEntry[0], false, session != null);
                        this.UpdateGeneralMemoryInfo(null);

                        string message = ex.Message;
                        // The inner exception's message is appended because it usually carries the
                        // cause reported by the tracker.
                        if (ex.InnerException != null)
                            message = message + "\nDetails: " + ex.InnerException.Message;

                        MessageBox.Show(this.TopLevelControl, message, ".NET Memory Profiler",
                            MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
            }
        }

		private void RefreshByProcessRadio()
		{
			// try to store currently selected process id so it can be seleceted later
			bool hasSelectedPid = false;
			int selectedPid = 0;

			// The PID is read here, before the old items are disposed below.
			ProcessItem profiledPi = (ProcessItem)this.processComboBox.SelectedItem;
			if ( profiledPi != null )
			{
				hasSelectedPid = true;
				selectedPid = profiledPi.Process.Id;
			}

			ProcessItem[] pis = this.GetTrimProcessInfos(false);

			// Each ProcessItem owns a ProcessInfo, so the old items are disposed before the list
			// is replaced.
			foreach ( ProcessItem pi in this.processComboBox.Items )
				pi.Dispose();
			
			this.processComboBox.Items.Clear();

			this.processComboBox.Items.AddRange( pis );

			if ( hasSelectedPid )
			{
				int i = 0;
				for ( int k = 0; k < pis.Length; k++ )
				{
					try
					{
						// Keeps index 0, the top of the sorted list, when the earlier PID is no
						// longer present.
						if ( pis[k].Process.Id == selectedPid )
							i = k;
					}
					catch ( InvalidOperationException ) 
					{
						// happens when the process has 'expired'
					}
				}

				// Changing SelectedIndex raises processComboBox_SelectedIndexChanged, which loads
				// the memory of the newly selected process.
				this.processComboBox.SelectedIndex = i;
			}
			else
			{
				if ( pis.Length > 0 )
					this.processComboBox.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Acts only while visible. Snapshot mode shows the comparison's memory and statistics.
		/// Diff mode shows the differences and clears the statistics, because no statistics are
		/// computed for a difference. Any other case is process mode.
		/// </summary>
		private void DoRefresh()
		{
            if (this.Visible)
            {
                bool refreshProcess = false;
                if (this.snapshotRadioButton.Checked)
                {
                    // Update physical memory
                    this.AppendTreeListMemoryEntries(this.managedMemoryList,
                        this.managedTotalLabel, base.Comparison.GetPhysicalMemoryEntries(), true, true);
                    // Update committed memory
                    this.AppendTreeListMemoryEntries(this.unmanagedMemoryTree1,
                        this.unmanagedMemoryLabel, base.Comparison.GetCommittedMemoryEntries(), false, true);

                    // update the size information texts
                    this.UpdateGeneralMemoryInfo(base.Comparison.NativeMemoryStatistics);
                }
                else if (this.snapshotDiffRadioButton.Checked)
                {
                     // Update physical memory diffs
                    this.AppendTreeListMemoryEntries(this.managedMemoryList,
                        this.managedTotalLabel, base.Comparison.GetPhysicalMemoryDiffEntries(), true, true);
                    // Update committed memory diffs
                    this.AppendTreeListMemoryEntries(this.unmanagedMemoryTree1,
                        this.unmanagedMemoryLabel, base.Comparison.GetCommittedMemoryDiffEntries(), false, true);
                    // clear the memory statistics info text
                    this.UpdateGeneralMemoryInfo(null);
                }
                else
                {
                    refreshProcess = true;
                    this.RefreshByProcessRadio();
                }

                // Refresh, process selection and trimming apply only to a live process, so they
                // are disabled in both snapshot modes.
                this.refreshButton.Enabled = refreshProcess;
                this.processComboBox.Enabled = refreshProcess;
                this.memTrimButton.Enabled = refreshProcess;
            }
        }

		private void memTrimButton_Click(object sender, EventArgs e)
		{
			ProcessItem pi = (ProcessItem)this.processComboBox.SelectedItem;
			
			if ( pi != null )
			{
				// The number passed to GetHandle is the access requested for the handle. After
				// trimming, the view is reloaded so the reduced physical memory is visible.
				SetProcessWorkingSetSize( pi.Process.GetHandle( 256 ),
					UnlimitedSize, UnlimitedSize );

				this.RefreshUnmanagedMemory();
			}
		}

		private void refreshButton_Click(object sender, EventArgs e)
		{
			// Reloads the process list; the reselection inside refreshes the selected process's
			// memory.
			this.RefreshByProcessRadio();
		}

		private void processComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Also fires while RefreshByProcessRadio repopulates the list; RefreshUnmanagedMemory
			// skips a null selection.
			this.RefreshUnmanagedMemory();
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing && components != null )
				components.Dispose();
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
            this.processComboBox = new System.Windows.Forms.ComboBox();
            this.snapshotDiffRadioButton = new System.Windows.Forms.RadioButton();
            this.snapshotRadioButton = new System.Windows.Forms.RadioButton();
            this.processRadioButton = new System.Windows.Forms.RadioButton();
            this.splitContainerControl1 = new DevExpress.XtraEditors.SplitContainerControl();
            this.panel13 = new System.Windows.Forms.Panel();
            this.label1 = new DevExpress.XtraEditors.LabelControl();
            this.memTrimButton = new System.Windows.Forms.Button();
            this.managedMemoryList = new MemoryTree();
            this.treeListColumn1 = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumn2 = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.toolTipController = new DevExpress.Utils.ToolTipController(this.components);
            this.label2 = new DevExpress.XtraEditors.LabelControl();
            this.managedTotalLabel = new DevExpress.XtraEditors.LabelControl();
            this.panel14 = new System.Windows.Forms.Panel();
            this.unmanagedMemoryTree1 = new MemoryTree();
            this.treeListColumn3 = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumn4 = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.infoControl = new InfoControl();
            this.label3 = new DevExpress.XtraEditors.LabelControl();
            this.unmanagedMemoryLabel = new DevExpress.XtraEditors.LabelControl();
            this.label5 = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).BeginInit();
            ((System.Windows.Forms.Control)this.splitContainerControl1).SuspendLayout();
            this.panel13.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.managedMemoryList)).BeginInit();
            this.panel14.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.unmanagedMemoryTree1)).BeginInit();
            this.SuspendLayout();
            // 
            // refreshButton
            // 
            this.refreshButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.refreshButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.refreshButton.Location = new System.Drawing.Point(989, 40);
            this.refreshButton.Name = "refreshButton";
            this.refreshButton.Size = new System.Drawing.Size(75, 23);
            this.refreshButton.TabIndex = 12;
            this.refreshButton.Text = "Refresh";
            this.refreshButton.Click += new System.EventHandler(this.refreshButton_Click);
            // 
            // processComboBox
            // 
            this.processComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.processComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.processComboBox.Location = new System.Drawing.Point(160, 42);
            this.processComboBox.Name = "processComboBox";
            this.processComboBox.Size = new System.Drawing.Size(823, 21);
            this.processComboBox.TabIndex = 11;
            this.processComboBox.SelectedIndexChanged += new System.EventHandler(this.processComboBox_SelectedIndexChanged);
            // 
            // snapshotDiffRadioButton
            // 
            this.snapshotDiffRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.snapshotDiffRadioButton.Location = new System.Drawing.Point(0, 20);
            this.snapshotDiffRadioButton.Name = "snapshotDiffRadioButton";
            this.snapshotDiffRadioButton.Size = new System.Drawing.Size(254, 24);
            this.snapshotDiffRadioButton.TabIndex = 9;
            this.snapshotDiffRadioButton.Text = "Show memory difference between snapshots";
            this.snapshotDiffRadioButton.Click += new System.EventHandler(this.snapshotRadioButton_CheckedChanged);
            // 
            // snapshotRadioButton
            // 
            this.snapshotRadioButton.Checked = true;
            this.snapshotRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.snapshotRadioButton.Location = new System.Drawing.Point(0, 0);
            this.snapshotRadioButton.Name = "snapshotRadioButton";
            this.snapshotRadioButton.Size = new System.Drawing.Size(192, 24);
            this.snapshotRadioButton.TabIndex = 8;
            this.snapshotRadioButton.TabStop = true;
            this.snapshotRadioButton.Text = "Show memory of snapshot";
            this.snapshotRadioButton.Click += new System.EventHandler(this.snapshotRadioButton_CheckedChanged);
            // 
            // processRadioButton
            // 
            this.processRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.processRadioButton.Location = new System.Drawing.Point(0, 40);
            this.processRadioButton.Name = "processRadioButton";
            this.processRadioButton.Size = new System.Drawing.Size(146, 24);
            this.processRadioButton.TabIndex = 10;
            this.processRadioButton.Text = "Show memory of process:";
            this.processRadioButton.Click += new System.EventHandler(this.snapshotRadioButton_CheckedChanged);
            // 
            // splitContainerControl1
            // 
            this.splitContainerControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainerControl1.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.None;
            this.splitContainerControl1.Location = new System.Drawing.Point(0, 80);
            this.splitContainerControl1.Name = "splitContainerControl1";
            // 
            // splitContainerControl1.Panel1
            // 
            this.splitContainerControl1.Panel1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Default;
            this.splitContainerControl1.Panel1.Controls.Add(this.panel13);
            this.splitContainerControl1.Panel1.ShowCaption = true;
            this.splitContainerControl1.Panel1.Text = "Physical memory";
            // 
            // splitContainerControl1.Panel2
            // 
            this.splitContainerControl1.Panel2.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Default;
            this.splitContainerControl1.Panel2.Controls.Add(this.panel14);
            this.splitContainerControl1.Panel2.Controls.Add(this.label3);
            this.splitContainerControl1.Panel2.Controls.Add(this.unmanagedMemoryLabel);
            this.splitContainerControl1.Panel2.Controls.Add(this.label5);
            this.splitContainerControl1.Panel2.ShowCaption = true;
            this.splitContainerControl1.Panel2.Text = "Committed memory";
            this.splitContainerControl1.Size = new System.Drawing.Size(1065, 430);
            this.splitContainerControl1.SplitterPosition = 533;
            this.splitContainerControl1.TabIndex = 16;
            this.splitContainerControl1.Text = "splitContainerControl1";
            // 
            // panel13
            // 
            this.panel13.Controls.Add(this.label1);
            this.panel13.Controls.Add(this.memTrimButton);
            this.panel13.Controls.Add(this.managedMemoryList);
            this.panel13.Controls.Add(this.label2);
            this.panel13.Controls.Add(this.managedTotalLabel);
            this.panel13.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel13.Location = new System.Drawing.Point(0, 0);
            this.panel13.Name = "panel13";
            this.panel13.Size = new System.Drawing.Size(529, 406);
            this.panel13.TabIndex = 17;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(10, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(28, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Total:";
            // 
            // memTrimButton
            // 
            this.memTrimButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.memTrimButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.memTrimButton.Location = new System.Drawing.Point(10, 374);
            this.memTrimButton.Name = "memTrimButton";
            this.memTrimButton.Size = new System.Drawing.Size(116, 23);
            this.memTrimButton.TabIndex = 16;
            this.memTrimButton.Text = "Trim working set";
            this.memTrimButton.Click += new System.EventHandler(this.memTrimButton_Click);
            // 
            // managedMemoryList
            // 
            this.managedMemoryList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.managedMemoryList.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.treeListColumn1,
            this.treeListColumn2});
            this.managedMemoryList.DisabledBackColor = System.Drawing.SystemColors.Control;
            this.managedMemoryList.DisabledForeColor = System.Drawing.SystemColors.ControlDark;
            this.managedMemoryList.Location = new System.Drawing.Point(10, 48);
            this.managedMemoryList.Name = "managedMemoryList";
            this.managedMemoryList.OptionsBehavior.AutoChangeParent = false;
            this.managedMemoryList.OptionsBehavior.AutoPopulateColumns = false;
            this.managedMemoryList.OptionsBehavior.Editable = false;
            this.managedMemoryList.OptionsMenu.EnableColumnMenu = false;
            this.managedMemoryList.OptionsMenu.EnableFooterMenu = false;
            this.managedMemoryList.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.managedMemoryList.OptionsView.ShowIndicator = false;
            this.managedMemoryList.OptionsView.ShowVertLines = false;
            this.managedMemoryList.Size = new System.Drawing.Size(510, 320);
            this.managedMemoryList.TabIndex = 0;
            this.managedMemoryList.ToolTipController = this.toolTipController;
            this.managedMemoryList.TreeImages = null;
            this.managedMemoryList.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.managedMemoryList_FocusedNodeChanged);
            // 
            // treeListColumn1
            // 
            this.treeListColumn1.Caption = "Name";
            this.treeListColumn1.FieldName = "treeListColumn1";
            this.treeListColumn1.Name = "nameColumn";
            this.treeListColumn1.Visible = true;
            this.treeListColumn1.VisibleIndex = 0;
            // 
            // treeListColumn2
            // 
            this.treeListColumn2.AppearanceCell.Options.UseTextOptions = true;
            this.treeListColumn2.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.treeListColumn2.Caption = "Size";
            this.treeListColumn2.FieldName = "treeListColumn2";
            this.treeListColumn2.Format.FormatString = "#,0 KB";
            this.treeListColumn2.Format.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.treeListColumn2.Name = "sizeColumn";
            this.treeListColumn2.OptionsColumn.AllowFocus = false;
            this.treeListColumn2.OptionsColumn.AllowSize = false;
            this.treeListColumn2.OptionsColumn.FixedWidth = true;
            this.treeListColumn2.OptionsColumn.ShowInCustomizationForm = false;
            this.treeListColumn2.Visible = true;
            this.treeListColumn2.VisibleIndex = 1;
            this.treeListColumn2.Width = 150;
            // 
            // toolTipController
            // 
            this.toolTipController.GetActiveObjectInfo += new DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventHandler(this.GetActiveObjectInfo);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(10, 30);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(36, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Details:";
            // 
            // managedTotalLabel
            // 
            this.managedTotalLabel.Location = new System.Drawing.Point(74, 10);
            this.managedTotalLabel.Name = "managedTotalLabel";
            this.managedTotalLabel.Size = new System.Drawing.Size(183, 13);
            this.managedTotalLabel.TabIndex = 4;
            this.managedTotalLabel.Text = "34567 KB (56789KB with profiler data)";
            // 
            // panel14
            // 
            this.panel14.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel14.Controls.Add(this.unmanagedMemoryTree1);
            this.panel14.Controls.Add(this.infoControl);
            this.panel14.Location = new System.Drawing.Point(10, 48);
            this.panel14.Name = "panel14";
            this.panel14.Size = new System.Drawing.Size(506, 349);
            this.panel14.TabIndex = 11;
            this.panel14.Paint += new System.Windows.Forms.PaintEventHandler(this.panel14_Paint);
            // 
            // unmanagedMemoryTree1
            // 
            this.unmanagedMemoryTree1.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.treeListColumn3,
            this.treeListColumn4});
            this.unmanagedMemoryTree1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.unmanagedMemoryTree1.DisabledBackColor = System.Drawing.SystemColors.Control;
            this.unmanagedMemoryTree1.DisabledForeColor = System.Drawing.SystemColors.ControlDark;
            this.unmanagedMemoryTree1.Location = new System.Drawing.Point(0, 0);
            this.unmanagedMemoryTree1.Name = "unmanagedMemoryTree1";
            this.unmanagedMemoryTree1.OptionsBehavior.AutoChangeParent = false;
            this.unmanagedMemoryTree1.OptionsBehavior.AutoPopulateColumns = false;
            this.unmanagedMemoryTree1.OptionsBehavior.Editable = false;
            this.unmanagedMemoryTree1.OptionsMenu.EnableColumnMenu = false;
            this.unmanagedMemoryTree1.OptionsMenu.EnableFooterMenu = false;
            this.unmanagedMemoryTree1.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.unmanagedMemoryTree1.OptionsView.ShowIndicator = false;
            this.unmanagedMemoryTree1.Size = new System.Drawing.Size(506, 308);
            this.unmanagedMemoryTree1.TabIndex = 10;
            this.unmanagedMemoryTree1.ToolTipController = this.toolTipController;
            this.unmanagedMemoryTree1.TreeImages = null;
            // 
            // treeListColumn3
            // 
            this.treeListColumn3.Caption = "Name";
            this.treeListColumn3.FieldName = "treeListColumn1";
            this.treeListColumn3.Name = "treeListColumn1";
            this.treeListColumn3.Visible = true;
            this.treeListColumn3.VisibleIndex = 0;
            // 
            // treeListColumn4
            // 
            this.treeListColumn4.AppearanceCell.Options.UseTextOptions = true;
            this.treeListColumn4.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.treeListColumn4.Caption = "Size";
            this.treeListColumn4.FieldName = "treeListColumn2";
            this.treeListColumn4.Format.FormatString = "#,0 KB";
            this.treeListColumn4.Format.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.treeListColumn4.Name = "treeListColumn2";
            this.treeListColumn4.OptionsColumn.AllowFocus = false;
            this.treeListColumn4.OptionsColumn.AllowSize = false;
            this.treeListColumn4.OptionsColumn.FixedWidth = true;
            this.treeListColumn4.OptionsColumn.ShowInCustomizationForm = false;
            this.treeListColumn4.Visible = true;
            this.treeListColumn4.VisibleIndex = 1;
            this.treeListColumn4.Width = 150;
            // 
            // infoControl
            // 
            this.infoControl.BackColor = System.Drawing.SystemColors.Info;
            this.infoControl.Clickable = "";
            this.infoControl.ControlName = "committedInfoControl";
            this.infoControl.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.infoControl.IsClicked = true;
            this.infoControl.Label = new System.Windows.Forms.Padding(1);
            this.infoControl.Location = new System.Drawing.Point(0, 308);
            this.infoControl.MaxHeight = int.MaxValue;
            this.infoControl.Name = "infoControl";
            this.infoControl.Size = new System.Drawing.Size(506, 41);
            this.infoControl.TabIndex = 11;
            this.infoControl.Text = "committedInfoControl";
            this.infoControl.TextPadding = new System.Windows.Forms.Padding(4);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(10, 30);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(36, 13);
            this.label3.TabIndex = 9;
            this.label3.Text = "Details:";
            // 
            // unmanagedMemoryLabel
            // 
            this.unmanagedMemoryLabel.Location = new System.Drawing.Point(74, 10);
            this.unmanagedMemoryLabel.Name = "unmanagedMemoryLabel";
            this.unmanagedMemoryLabel.Size = new System.Drawing.Size(183, 13);
            this.unmanagedMemoryLabel.TabIndex = 8;
            this.unmanagedMemoryLabel.Text = "34567 KB (56789KB with profiler data)";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(10, 10);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(28, 13);
            this.label5.TabIndex = 7;
            this.label5.Text = "Total:";
            // 
            // MemoryUsageView
            // 
            this.Controls.Add(this.splitContainerControl1);
            this.Controls.Add(this.refreshButton);
            this.Controls.Add(this.processComboBox);
            this.Controls.Add(this.snapshotDiffRadioButton);
            this.Controls.Add(this.snapshotRadioButton);
            this.Controls.Add(this.processRadioButton);
            this.Name = "MemoryUsageView";
            this.Size = new System.Drawing.Size(1065, 512);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).EndInit();
            ((System.Windows.Forms.Control)this.splitContainerControl1).ResumeLayout(false);
            this.panel13.ResumeLayout(false);
            this.panel13.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.managedMemoryList)).EndInit();
            this.panel14.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.unmanagedMemoryTree1)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// Supplies tooltips for both trees from the hovered node's MemoryNodeTag.
        /// </summary>
        private void GetActiveObjectInfo(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e)
        {
            if (e.SelectedControl == this.managedMemoryList ||
                e.SelectedControl == this.unmanagedMemoryTree1)
            {
                TreeListHitInfo treeListHit =
                    ((TreeList)e.SelectedControl).CalcHitInfo(e.ControlMousePosition);

                if ((treeListHit != null) && (treeListHit.Node != null) && treeListHit.Node.Tag is MemoryNodeTag)
                {
                    MemoryNodeTag ttc = (MemoryNodeTag)treeListHit.Node.Tag;

                    string name = treeListHit.Node.GetDisplayText(0);

                    // No tooltip is shown when the details equal the text already displayed in the
                    // first column.
                    if (ttc.Details != name)
                    {
                        e.Info = new DevExpress.Utils.ToolTipControlInfo();
                        e.Info.Object = treeListHit.Node; //Reference to the hovered item
                        e.Info.Text = ttc.Details;//Text to be shown within the tooltip
                    }
                }
            }
        }

        private void panel14_Paint(object sender, PaintEventArgs e)
        {

        }

        private void managedMemoryList_FocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
        {

        }

		/// <summary>
		/// Orders the profiled process first, then managed before unmanaged, then by process name.
		/// Two profiled items compare equal without looking at names.
		/// </summary>
		private sealed class ProcessComparer : IComparer
		{
			public int Compare( object x, object y )
			{
				ProcessItem first = (ProcessItem)x;
				ProcessItem second = (ProcessItem)y;

				if ( first.IsProfiled )
				{
					if ( !second.IsProfiled )
						return -1;
					return 0;
				}

				if ( second.IsProfiled )
					return 1;

				if ( first.Process.IsManaged && !second.Process.IsManaged )
					return -1;

				if ( second.Process.IsManaged && !first.Process.IsManaged )
					return 1;

				return string.Compare( first.Process.ProcessName, second.Process.ProcessName );
			}
		}

		/// <summary>
		/// One combo box entry. Its ToString supplies the displayed text, and it owns the wrapped
		/// ProcessInfo until Dispose.
		/// </summary>
		private sealed class ProcessItem : IDisposable
		{
			private ProcessInfo process;
			private bool isProfiled;

			internal ProcessItem( ProcessInfo process, bool isProfiled )
			{
				this.process = process;
				this.isProfiled = isProfiled;
			}

			internal bool IsProfiled
			{
				get { return this.isProfiled; }
			}

			internal ProcessInfo Process
			{
				get { return this.process; }
			}

			public override string ToString()
			{
				string name = this.process.ProcessName;
				try
				{
					// Strips any directory part from the name. Non-fatal failures keep the raw
					// name, and fatal exceptions are rethrown.
					name = Path.GetFileName( name );
				}
				catch ( Exception ex )
				{
					if ( ExceptionManager.IsFatalException( ex ) )
						throw;
				}

				// Example: a flagged process gives "Profiled process [app.exe, PID:1234]"; the
				// profiled label takes precedence over the managed one.
				if ( this.isProfiled )
					return string.Format( "Profiled process [{0}, PID:{1}]", name, this.process.Id );

				if ( this.process.IsManaged )
					return string.Format( ".NET process [{0}, PID:{1}]", name, this.process.Id );

				return string.Format( "Unmanaged process [{0}, PID:{1}]", name, this.process.Id );
			}

			public void Dispose()
			{
				this.process.Dispose();
			}
		}
    }
}
