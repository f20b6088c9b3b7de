/*
 * Shows a memory breakdown in two tree lists, physical and committed, with a summary panel under
 * the committed tree. The data comes from the current snapshot, from the difference between
 * snapshots, or from a live process. UpdateInfo is the hub. It runs when the view becomes visible,
 * when a mode radio button is clicked and on display-state events, and it picks the data source
 * from the radio buttons. FillNodeTable hands entries to MemoryTreePopulator and writes the
 * rounded totals. ProcessEntry and ProcessTarget wrap a ProcessInfo and supply its label for
 * display. CultureHelper supplies the culture used to format the numbers.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Globalization;
using System.Runtime.InteropServices;
using DevExpress.Utils;
using DevExpress.XtraTreeList;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList.Nodes;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Presenters;
using GaltaVan.UI;
using GaltaVan.UI.Controls;
using GaltaVan.WinInterop;

using GaltaVan.UI.ToolTip;

namespace App.Profiling.Ui
{
	public partial class MemoryStatisticsView : ProfilerViewBase
	{
		/// <summary>
		/// The refresh button, process combo and trim button are enabled only while the
		/// live-process mode is active; UpdateInfo sets all three together.
		/// </summary>
		private System.Windows.Forms.Button m_GetSnapshotButton;
		private System.Windows.Forms.ComboBox m_ProcessCombobox;
		/// <summary>
		/// UpdateInfo tests the snapshot button first, then the diff button, and treats any other
		/// state as live-process mode; InitializeComponent checks the snapshot button by default.
		/// </summary>
		private System.Windows.Forms.RadioButton diffMemoryRadioButton;
		private System.Windows.Forms.RadioButton snapshotMemoryRadioButton;
		private System.Windows.Forms.RadioButton processMemoryRadioButton;
		private System.ComponentModel.IContainer components = null;

		private DevExpress.XtraEditors.SplitContainerControl splitContainerControl;
		private MemoryTreeList physicalMemoryTree;
		private DevExpress.XtraEditors.LabelControl physicalTotalLabel;
		private DevExpress.XtraEditors.LabelControl physicalSizeLabel;
		private DevExpress.XtraEditors.LabelControl physicalDetailsLabel;
		private Button m_TrimWorkingSetButton;

		/// <summary>
		/// 1 &lt;&lt; 10 is 1,024 and 1 &lt;&lt; 20 is 1,048,576.
		/// </summary>
		public const int BytesPerKilobyte = 1 << 10;
		public const int StandardRightsRequired = 15 * (1 << 16);
		public const int BytesPerMegabyte = 1 << 20;
		public const int ProcessAllAccess = 0x1F0FFF;

		private DevExpress.XtraEditors.LabelControl committedDetailsLabel;
		private DevExpress.XtraEditors.LabelControl committedSizeLabel;
		private DevExpress.XtraEditors.LabelControl committedTotalLabel;
		private DevExpress.XtraTreeList.Columns.TreeListColumn nameColumn;
		private DevExpress.XtraTreeList.Columns.TreeListColumn sizeColumn;
		private MemoryTreeList committedMemoryTree;
		private DevExpress.XtraTreeList.Columns.TreeListColumn committedNameColumn;
		private DevExpress.XtraTreeList.Columns.TreeListColumn committedSizeColumn;
		/// <summary>
		/// FormatSize shows byte counts below this value in KB and all others in MB; 104,857,600 is
		/// 100 × 1,048,576.
		/// </summary>
		private long megabyteThreshold = 104857600;
		private DevExpress.Utils.ToolTipController toolTipController;
		private System.Windows.Forms.Panel physicalPanel;
		private InfoControl committedInfoControl;
		private System.Windows.Forms.Panel committedPanel;

		public static readonly IntPtr InvalidHandle = (IntPtr)(-1);

		/// <summary>
		/// P/Invoke into Kernel32; the SafeProcessHandle parameter lets the marshaller pass the
		/// underlying handle while the SafeHandle keeps it alive for the call.
		/// </summary>
		[DllImport("Kernel32")]
		static extern bool SetProcessWorkingSetSize(
		  SafeProcessHandle process,
		  IntPtr minimumWorkingSetSize,
		  IntPtr maximumWorkingSetSize);

		public MemoryStatisticsView()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
		}

		private void UpdateSnapshots_DisplayStateChanged(object sender, DisplayStateEventArgs e)
		{
			UpdateInfo();
		} 

		/// <summary>
		/// UpdateInfo runs after the base call so that Visible already holds the new state; hiding
		/// the view therefore does no work, while showing it refreshes the trees.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			UpdateInfo();
		}

		/// <summary>
		/// The radio buttons are wired to Click, so the Checked test keeps a refresh from running
		/// for a button that did not end up checked.
		/// </summary>
		private void MemoryMode_Checked(object sender, EventArgs e)
		{
			RadioButton rb = (RadioButton)(sender);
			if (rb.Checked)
				UpdateInfo();
		}

		private sealed partial class ProcessEntryComparer : IComparer
		{
			/// <summary>
			/// Stateless; GetProcesses creates one per sort.
			/// </summary>
			public ProcessEntryComparer()
			{
			}
		}

		/// <summary>
		/// Pairs a ProcessInfo with a flag marking it as the profiled process; Dispose passes on to
		/// the ProcessInfo, so the entry owns it.
		/// </summary>
		private sealed class ProcessEntry : IDisposable
		{
			ProcessInfo m_ProcessInfo;

			bool m_Profiled;

			internal ProcessEntry(ProcessInfo processInfo, bool profiled)
			{
				m_ProcessInfo = processInfo;
				m_Profiled = profiled;
			}

			/// <summary>
			/// Path.GetFileName strips the directory; a non-fatal exception leaves the raw name in
			/// place, fatal ones are rethrown. The profiled label wins over .NET, which wins over
			/// unmanaged, e.g. "C:\apps\foo.exe", PID 42, managed, not profiled gives ".NET process
			/// [foo.exe, PID:42]".
			/// </summary>
			public override string ToString()
			{
				string name = m_ProcessInfo.ProcessName;
				try
				{
					name = System.IO.Path.GetFileName(name);
				}
				catch (Exception ex)
				{
					if (ExceptionManager.IsFatalException(ex))
						throw;
				}
				if (m_Profiled)
					return string.Format("Profiled process [{0}, PID:{1}]", name,
					  m_ProcessInfo.Id);
				else if (m_ProcessInfo.IsManaged)
					return string.Format(".NET process [{0}, PID:{1}]", name, m_ProcessInfo.Id);
				else
					return string.Format("Unmanaged process [{0}, PID:{1}]", name,
					  m_ProcessInfo.Id);
			}

			internal ProcessInfo ProcessInfo
			{
				get { return m_ProcessInfo; }
			}

			public void Dispose()
			{
				m_ProcessInfo.Dispose();
			}

			internal bool IsProfiled
			{
				get { return m_Profiled; }
			}
		}

		/// <summary>
		/// Caches a process's name, id and kind at construction and opens a handle to it; Dispose
		/// disposes the ProcessInfo only when ownsProcessInfo was true.
		/// </summary>
		private sealed class ProcessTarget : IDisposable
		{
			private ProcessInfo m_ProcessInfo;
			private string m_ProcessName;
			private int m_ProcessId;
			private bool m_IsProfiled;
			private bool m_IsNetProcess;
			private SafeProcessHandle m_Handle;
			private bool m_OwnsProcessInfo;

			/// <summary>
			/// The two log lines bracket the ProcessName read, so the log shows whether that read
			/// returned. The name is fetched before the handle is opened and before the id is read.
			/// </summary>
			internal ProcessTarget(ProcessInfo processInfo, bool isProfiled, bool isNetProcess, bool ownsProcessInfo)
			{
				m_ProcessInfo = processInfo;
				m_OwnsProcessInfo = ownsProcessInfo;
				m_IsProfiled = isProfiled;
				m_IsNetProcess = isNetProcess;
				s_Log.Info("Getting process name");
				m_ProcessName = processInfo.ProcessName;
				s_Log.Info("Retrieved process name: " + m_ProcessName);
				// PROCESS_QUERY_INFORMATION | PROCESS_VM_READ
				m_Handle = processInfo.GetHandle(0x0410);
				m_ProcessId = processInfo.Id;
			}

			public string ProcessName
			{
				get { return m_ProcessName; }
			}

			public int ProcessId
			{
				get { return m_ProcessId; }
			}

			public SafeProcessHandle Handle
			{
				get { return m_Handle; }
			}

			public bool IsProfiled
			{
				get { return m_IsProfiled; }
			}

			public bool IsNetProcess
			{
				get { return m_IsNetProcess; }
			}

			public ProcessInfo ProcessInfo
			{
				get { return m_ProcessInfo; }
			}

			public void Dispose()
			{
				if (m_OwnsProcessInfo)
					m_ProcessInfo.Dispose();
			}

			/// <summary>
			/// Same labelling rule as ProcessEntry, but the .NET case uses the flag stored at
			/// construction rather than asking ProcessInfo.IsManaged.
			/// </summary>
			public override string ToString()
			{
				string name = ProcessName;
				try
				{
					name = System.IO.Path.GetFileName(name);
				}
				catch (Exception ex)
				{
					if (ExceptionManager.IsFatalException(ex))
						throw;
				}
				if (m_IsProfiled)
					return string.Format("Profiled process [{0}, PID:{1}]", name, ProcessId);
				else if (m_IsNetProcess)
					return string.Format(".NET process [{0}, PID:{1}]", name, ProcessId);
				else
					return string.Format("Unmanaged process [{0}, PID:{1}]", name, ProcessId);
			}

			private static readonly ILogger s_Log = LoggerManager.GetLogger(typeof(ProcessTarget));
		}

		/// <summary>
		/// Lists applications only when applications is true, otherwise all processes. Each
		/// returned entry owns its ProcessInfo.
		/// </summary>
		ProcessEntry[] GetProcesses(bool applications)
		{
			ProcessInfo[] processes = ProcessInfo.GetProcesses(
			  applications ? ProcessType.App : ProcessType.All);

			ProcessInfo profiledProcess = null;
			// A profiled process is marked only inside an ActiveSession whose profiling type is
			// not Target; it is matched by Id, so at most one process id is flagged.
			ActiveSession session = Session as ActiveSession;
			if (session != null)
				if (session.StartInfo.ProfilingType != ProfilingType.Target)
					profiledProcess = session.ProfiledProcess;

			ProcessEntry[] processLists = new ProcessEntry[processes.Length];
			for (int i = 0; i < processes.Length; i++)
			{
				bool profiled = profiledProcess != null
				  && processes[i].Id == profiledProcess.Id;
				processLists[i] = new ProcessEntry(processes[i], profiled);
			}

			Array.Sort(processLists, new ProcessEntryComparer());

			return processLists;
		}

		/// <summary>
		/// A null or empty array clears the tree, adds one placeholder node and sets the label to
		/// "N/A". Otherwise MemoryTreePopulator fills the tree, and the sizes are summed with
		/// ProfilerData entries kept apart.
		/// </summary>
		void FillNodeTable(MemoryTreeList table, LabelControl memLabel, MemoryEntry[] memoryEntries,
		  bool showThreadsAsMemory,
		  bool makeStacksUncommitted)
		{
			if (memoryEntries == null || memoryEntries.Length == 0)
			{
				table.ClearNodes();
				TreeListNode panelNode = table.AppendNode(
				  new string[] { "No memory data available" }, null);
				memLabel.Text = "N/A";
				return;
			}

			MemoryTreePopulator filler =
			  new MemoryTreePopulator(table, memoryEntries, showThreadsAsMemory, makeStacksUncommitted);
			filler.Fill(true);

			long nonClassifiedEntries = 0;
			long classifiedEntries = 0;
			for (int i = 0; i < memoryEntries.Length; i++)
			{
				if (memoryEntries[i].Type == MemoryType.ProfilerData)
					nonClassifiedEntries += memoryEntries[i].Size;
				else
					classifiedEntries += memoryEntries[i].Size;
			}

			string totalText;
			// Adding 512 before dividing by 1024 rounds to the nearest KB. Example: classified
			// 1,000,000 bytes and profiler data 300,000 bytes give 1,000,512 / 1024 = 977 and
			// 1,300,512 / 1024 = 1,270. The label then reads 977KB (1,270KB with profiler data) in
			// a culture that groups digits with commas.
			if (makeStacksUncommitted)
				totalText = string.Format("{0:N0}KB ({1:N0}KB with profiler data)", (classifiedEntries + 512) / 1024,
				  (classifiedEntries + nonClassifiedEntries + 512) / 1024);
			else
				totalText = string.Format("{0:N0}KB", (classifiedEntries + 512) / 1024);

			memLabel.Text = totalText;
		}

		/// <summary>
		/// Builds the two text blocks of committedInfoControl; diff mode passes null, which empties
		/// both blocks. Ratios print with p0, so 0.456 shows as 46 percent.
		/// </summary>
		void FillNodeTable(NativeMemoryStatistics memoryStatistics)
		{
			if (memoryStatistics != null)
			{
				StringBuilder sb = new StringBuilder();
				StringBuilder sb2 = new StringBuilder();

				if (memoryStatistics.ManagedHeapsSize != null)
				{
					// When ManagedHeapsSize has a value, ManagedHeapsReachableSize must have one
					// too, or .Value throws InvalidOperationException.
					double ratio = memoryStatistics.ManagedHeapsSize.Value
						/ (double)memoryStatistics.TotalPrivateCommittedMemory;

					sb.AppendFormat(CultureHelper.FormatCulture, "Total managed heaps usage: {0:p0} of private committed memory\r\n", ratio);

					double reachableRatio = memoryStatistics.ManagedHeapsReachableSize.Value
						/ (double)memoryStatistics.ManagedHeapsSize.Value;

					sb.AppendFormat(CultureHelper.FormatCulture, "Managed heaps utilization: {0:p0}\r\n", reachableRatio);
				}

				if (memoryStatistics.AvailableVirtualMemory != null)
				{
					sb.AppendFormat(CultureHelper.FormatCulture, "Available virtual memory: {0}\r\n",
						FormatSize(memoryStatistics.AvailableVirtualMemory.Value, false));
				}

				// The managed figure is preferred and the native one is the fallback; this is the
				// last line of the primary text, so it has no trailing line break.
				long? largestBlockSize = memoryStatistics.LargestManagedAlloc;
				if (largestBlockSize == null)
					largestBlockSize = memoryStatistics.LargestNativeAlloc;

				if (largestBlockSize != null)
				{
					sb.AppendFormat(CultureHelper.FormatCulture, "Largest allocatable block: {0}",
						FormatSize(largestBlockSize.Value, false));
				}

				// Same precondition as above: LargeHeapReachableSize and LohCommitteddWaste must
				// have values whenever LargeHeapSize does.
				if (memoryStatistics.LargeHeapSize != null)
				{
					double ratio = memoryStatistics.LargeHeapSize.Value
						/ (double)memoryStatistics.TotalPrivateCommittedMemory;

					sb2.AppendFormat(CultureHelper.FormatCulture, "Large heap usage: {0:p0} of private committed memory\r\n", ratio);

					double reachableRatio = memoryStatistics.LargeHeapReachableSize.Value
						/ (double)memoryStatistics.LargeHeapSize.Value;

					sb2.AppendFormat(CultureHelper.FormatCulture, "Large heap utilization: {0:p0}\r\n", reachableRatio);

					sb2.AppendFormat(CultureHelper.FormatCulture, "Large heap fragments: {0:N0}\r\n", memoryStatistics.LargeHeapFragmentsCount);

					sb2.AppendFormat(CultureHelper.FormatCulture, "Wasted large heap memory (small gaps): {0} ({1:p0} of large heap memory)",
						FormatSize(memoryStatistics.LohCommitteddWaste.Value, true),
						memoryStatistics.LohCommitteddWaste.Value / (double?)memoryStatistics.LargeHeapSize);

				}

				committedInfoControl.PrimaryText = FormattedText.FromPlain(sb.ToString());
				committedInfoControl.SecondaryText = FormattedText.FromPlain(sb2.ToString());
			}
			else
			{
				committedInfoControl.PrimaryText = FormattedText.Empty;
				committedInfoControl.SecondaryText = FormattedText.Empty;
			}
		}

		/// <summary>
		/// Rounds to the nearest unit. Example: 157,286,400 bytes is at least megabyteThreshold, so
		/// (157,286,400 + 524,288) / 1024 = 154,112 and then / 1024 = 150 MB. kbOnly forces KB
		/// whatever the size.
		/// </summary>
		string FormatSize(long size, bool kbOnly)
		{
			if (kbOnly || size < megabyteThreshold)
				return string.Format(CultureHelper.FormatCulture, "{0:N0} KB", (size + 512) / 1024);
			else
				return string.Format(CultureHelper.FormatCulture, "{0:N0} MB", (size + 512 * 1024) / 1024 / 1024);
		}

		/// <summary>
		/// Returns at once while hidden. Snapshot and diff modes fill both trees straight from
		/// TargetPresenter, and the live-process mode hands off to GetMemorySnapshot.
		/// </summary>
		private void UpdateInfo()
		{
			if (!Visible)
				return;

			bool isLockable = false;
			if (snapshotMemoryRadioButton.Checked)
			{
				// showThreadsAsMemory is true only for the physical tree; both trees pass true for
				// makeStacksUncommitted, so both totals show the sum with profiler data.
				FillNodeTable(physicalMemoryTree, physicalSizeLabel, TargetPresenter.GetPhysicalMemoryEntries(),
				  true, true);
				FillNodeTable(committedMemoryTree, committedSizeLabel, TargetPresenter.GetCommittedMemoryEntries(),
				  false, true);

				FillNodeTable(TargetPresenter.NativeMemoryStatistics);
			}
			else if (diffMemoryRadioButton.Checked)
			{
				FillNodeTable(physicalMemoryTree, physicalSizeLabel, TargetPresenter.GetPhysicalMemoryDiffEntries(), true, true);
				FillNodeTable(committedMemoryTree, committedSizeLabel, TargetPresenter.GetCommittedMemoryDiffEntries(), false, true);
				FillNodeTable(null);
			}
			else
			{
				isLockable = true;
				GetMemorySnapshot();
			}

			m_GetSnapshotButton.Enabled = isLockable;
			m_ProcessCombobox.Enabled = isLockable;
			m_TrimWorkingSetButton.Enabled = isLockable;
		}

		private void m_GetSnapshotButton_Click(object sender, EventArgs e)
		{
			GetMemorySnapshot();
		}

		private void m_ProcessCombobox_SelectedIndexChanged(object sender, EventArgs e)
		{
			SelectProcess();
		}

		/// <summary>
		/// components owns toolTipController, which was created with the container, so disposing
		/// components releases it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Both trees share one toolTipController, and their size columns format values with "#,0
		/// KB".
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.m_GetSnapshotButton = new System.Windows.Forms.Button();
			this.m_ProcessCombobox = new System.Windows.Forms.ComboBox();
			this.diffMemoryRadioButton = new System.Windows.Forms.RadioButton();
			this.snapshotMemoryRadioButton = new System.Windows.Forms.RadioButton();
			this.processMemoryRadioButton = new System.Windows.Forms.RadioButton();
			this.splitContainerControl = new DevExpress.XtraEditors.SplitContainerControl();
			this.physicalPanel = new System.Windows.Forms.Panel();
			this.physicalTotalLabel = new DevExpress.XtraEditors.LabelControl();
			this.m_TrimWorkingSetButton = new System.Windows.Forms.Button();
			this.physicalMemoryTree = new MemoryTreeList();
			this.nameColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.sizeColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.toolTipController = new DevExpress.Utils.ToolTipController(this.components);
			this.physicalDetailsLabel = new DevExpress.XtraEditors.LabelControl();
			this.physicalSizeLabel = new DevExpress.XtraEditors.LabelControl();
			this.committedPanel = new System.Windows.Forms.Panel();
			this.committedMemoryTree = new MemoryTreeList();
			this.committedNameColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.committedSizeColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.committedInfoControl = new InfoControl();
			this.committedDetailsLabel = new DevExpress.XtraEditors.LabelControl();
			this.committedSizeLabel = new DevExpress.XtraEditors.LabelControl();
			this.committedTotalLabel = new DevExpress.XtraEditors.LabelControl();
			((System.ComponentModel.ISupportInitialize)(this.splitContainerControl)).BeginInit();
			this.splitContainerControl.SuspendLayout();
			this.physicalPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.physicalMemoryTree)).BeginInit();
			this.committedPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.committedMemoryTree)).BeginInit();
			this.SuspendLayout();
			// 
			// m_GetSnapshotButton
			// 
			this.m_GetSnapshotButton.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.m_GetSnapshotButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_GetSnapshotButton.Location = new System.Drawing.Point(989, 40);
			this.m_GetSnapshotButton.Name = "a";
			this.m_GetSnapshotButton.Size = new System.Drawing.Size(75, 23);
			this.m_GetSnapshotButton.TabIndex = 12;
			this.m_GetSnapshotButton.Text = "Refresh";
			this.m_GetSnapshotButton.Click += new System.EventHandler(this.m_GetSnapshotButton_Click);
			// 
			// m_ProcessCombobox
			// 
			this.m_ProcessCombobox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.m_ProcessCombobox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_ProcessCombobox.Location = new System.Drawing.Point(160, 42);
			this.m_ProcessCombobox.Name = "m";
			this.m_ProcessCombobox.Size = new System.Drawing.Size(823, 21);
			this.m_ProcessCombobox.TabIndex = 11;
			this.m_ProcessCombobox.SelectedIndexChanged += new System.EventHandler(this.m_ProcessCombobox_SelectedIndexChanged);
			// 
			// diffMemoryRadioButton
			// 
			this.diffMemoryRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.diffMemoryRadioButton.Location = new System.Drawing.Point(0, 20);
			this.diffMemoryRadioButton.Name = "X";
			this.diffMemoryRadioButton.Size = new System.Drawing.Size(254, 24);
			this.diffMemoryRadioButton.TabIndex = 9;
			this.diffMemoryRadioButton.Text = "Show memory difference between snapshots";
			this.diffMemoryRadioButton.Click += new System.EventHandler(this.MemoryMode_Checked);
			// 
			// snapshotMemoryRadioButton
			// 
			this.snapshotMemoryRadioButton.Checked = true;
			this.snapshotMemoryRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.snapshotMemoryRadioButton.Location = new System.Drawing.Point(0, 0);
			this.snapshotMemoryRadioButton.Name = "Q";
			this.snapshotMemoryRadioButton.Size = new System.Drawing.Size(192, 24);
			this.snapshotMemoryRadioButton.TabIndex = 8;
			this.snapshotMemoryRadioButton.TabStop = true;
			this.snapshotMemoryRadioButton.Text = "Show memory of snapshot";
			this.snapshotMemoryRadioButton.Click += new System.EventHandler(this.MemoryMode_Checked);
			// 
			// processMemoryRadioButton
			// 
			this.processMemoryRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.processMemoryRadioButton.Location = new System.Drawing.Point(0, 40);
			this.processMemoryRadioButton.Name = "i";
			this.processMemoryRadioButton.Size = new System.Drawing.Size(146, 24);
			this.processMemoryRadioButton.TabIndex = 10;
			this.processMemoryRadioButton.Text = "Show memory of process:";
			this.processMemoryRadioButton.Click += new System.EventHandler(this.MemoryMode_Checked);
			// 
			// splitContainerControl
			// 
			this.splitContainerControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
			this.splitContainerControl.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.None;
			this.splitContainerControl.Location = new System.Drawing.Point(0, 80);
			this.splitContainerControl.Name = "R";
			// 
			// splitContainerControl.Panel1
			// 
			this.splitContainerControl.Panel1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Default;
			this.splitContainerControl.Panel1.Controls.Add(this.physicalPanel);
			this.splitContainerControl.Panel1.ShowCaption = true;
			this.splitContainerControl.Panel1.Text = "Physical memory";
			// 
			// splitContainerControl.Panel2
			// 
			this.splitContainerControl.Panel2.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Default;
			this.splitContainerControl.Panel2.Controls.Add(this.committedPanel);
			this.splitContainerControl.Panel2.Controls.Add(this.committedDetailsLabel);
			this.splitContainerControl.Panel2.Controls.Add(this.committedSizeLabel);
			this.splitContainerControl.Panel2.Controls.Add(this.committedTotalLabel);
			this.splitContainerControl.Panel2.ShowCaption = true;
			this.splitContainerControl.Panel2.Text = "Committed memory";
			this.splitContainerControl.Size = new System.Drawing.Size(1065, 430);
			this.splitContainerControl.SplitterPosition = 533;
			this.splitContainerControl.TabIndex = 16;
			this.splitContainerControl.Text = "splitContainerControl1";
			// 
			// physicalPanel
			// 
			this.physicalPanel.Controls.Add(this.physicalTotalLabel);
			this.physicalPanel.Controls.Add(this.m_TrimWorkingSetButton);
			this.physicalPanel.Controls.Add(this.physicalMemoryTree);
			this.physicalPanel.Controls.Add(this.physicalDetailsLabel);
			this.physicalPanel.Controls.Add(this.physicalSizeLabel);
			this.physicalPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.physicalPanel.Location = new System.Drawing.Point(0, 0);
			this.physicalPanel.Name = "Z";
			this.physicalPanel.Size = new System.Drawing.Size(529, 406);
			this.physicalPanel.TabIndex = 17;
			// 
			// physicalTotalLabel
			// 
			this.physicalTotalLabel.Location = new System.Drawing.Point(10, 10);
			this.physicalTotalLabel.Name = "G";
			this.physicalTotalLabel.Size = new System.Drawing.Size(28, 13);
			this.physicalTotalLabel.TabIndex = 3;
			this.physicalTotalLabel.Text = "Total:";
			// 
			// m_TrimWorkingSetButton
			//
			this.m_TrimWorkingSetButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.m_TrimWorkingSetButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_TrimWorkingSetButton.Location = new System.Drawing.Point(10, 374);
			this.m_TrimWorkingSetButton.Name = "h";
			this.m_TrimWorkingSetButton.Size = new System.Drawing.Size(116, 23);
			this.m_TrimWorkingSetButton.TabIndex = 16;
			this.m_TrimWorkingSetButton.Text = "Trim working set";
			this.m_TrimWorkingSetButton.Click += new System.EventHandler(this.m_TrimWorkingSetButton_Click);
			// 
			// physicalMemoryTree
			// 
			this.physicalMemoryTree.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)); this.physicalMemoryTree.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.nameColumn,
            this.sizeColumn});
			this.physicalMemoryTree.GroupBackColor = System.Drawing.SystemColors.Control;
			this.physicalMemoryTree.GroupLineColor = System.Drawing.SystemColors.ControlDark;
			this.physicalMemoryTree.Location = new System.Drawing.Point(10, 48);
			this.physicalMemoryTree.Name = "U";
			this.physicalMemoryTree.OptionsBehavior.AutoChangeParent = false;
			this.physicalMemoryTree.OptionsBehavior.AutoPopulateColumns = false;
			this.physicalMemoryTree.OptionsBehavior.Editable = false;
			this.physicalMemoryTree.OptionsMenu.EnableColumnMenu = false;
			this.physicalMemoryTree.OptionsMenu.EnableFooterMenu = false;
			this.physicalMemoryTree.OptionsSelection.EnableAppearanceFocusedCell = false;
			this.physicalMemoryTree.OptionsView.ShowIndicator = false;
			this.physicalMemoryTree.OptionsView.ShowVertLines = false;
			this.physicalMemoryTree.Size = new System.Drawing.Size(510, 320);
			this.physicalMemoryTree.TabIndex = 0;
			this.physicalMemoryTree.ToolTipController = this.toolTipController;
			this.physicalMemoryTree.ViewContext = null;
			this.physicalMemoryTree.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.physicalMemoryTree_FocusedNodeChanged);
			// 
			// nameColumn
			// 
			this.nameColumn.Caption = "Name";
			this.nameColumn.FieldName = "treeListColumn1";
			this.nameColumn.Name = "nameColumn";
			this.nameColumn.Visible = true;
			this.nameColumn.VisibleIndex = 0;
			// 
			// sizeColumn
			// 
			this.sizeColumn.AppearanceCell.Options.UseTextOptions = true;
			this.sizeColumn.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
			this.sizeColumn.Caption = "Size";
			this.sizeColumn.FieldName = "treeListColumn2";
			this.sizeColumn.Format.FormatString = "#,0 KB";
			this.sizeColumn.Format.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.sizeColumn.Name = "sizeColumn";
			this.sizeColumn.OptionsColumn.AllowFocus = false;
			this.sizeColumn.OptionsColumn.AllowSize = false;
			this.sizeColumn.OptionsColumn.FixedWidth = true;
			this.sizeColumn.OptionsColumn.ShowInCustomizationForm = false;
			this.sizeColumn.Visible = true;
			this.sizeColumn.VisibleIndex = 1;
			this.sizeColumn.Width = 150;
			// 
			// toolTipController
			// 
			this.toolTipController.GetActiveObjectInfo += new DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventHandler(this.toolTipController_GetActiveObjectInfo);
			// 
			// physicalDetailsLabel
			// 
			this.physicalDetailsLabel.Location = new System.Drawing.Point(10, 30);
			this.physicalDetailsLabel.Name = "n";
			this.physicalDetailsLabel.Size = new System.Drawing.Size(36, 13);
			this.physicalDetailsLabel.TabIndex = 5;
			this.physicalDetailsLabel.Text = "Details:";
			// 
			// physicalSizeLabel
			// 
			this.physicalSizeLabel.Location = new System.Drawing.Point(74, 10);
			this.physicalSizeLabel.Name = "P";
			this.physicalSizeLabel.Size = new System.Drawing.Size(183, 13);
			this.physicalSizeLabel.TabIndex = 4;
			this.physicalSizeLabel.Text = "34567 KB (56789KB with profiler data)";
			// 
			// committedPanel
			// 
			this.committedPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
			this.committedPanel.Controls.Add(this.committedMemoryTree);
			this.committedPanel.Controls.Add(this.committedInfoControl);
			this.committedPanel.Location = new System.Drawing.Point(10, 48);
			this.committedPanel.Name = "SS";
			this.committedPanel.Size = new System.Drawing.Size(506, 349);
			this.committedPanel.TabIndex = 11;
			this.committedPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
			// 
			// committedMemoryTree
			// 
			this.committedMemoryTree.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.committedNameColumn,
            this.committedSizeColumn});
			this.committedMemoryTree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.committedMemoryTree.GroupBackColor = System.Drawing.SystemColors.Control;
			this.committedMemoryTree.GroupLineColor = System.Drawing.SystemColors.ControlDark;
			this.committedMemoryTree.Location = new System.Drawing.Point(0, 0);
			this.committedMemoryTree.Name = "Y";
			this.committedMemoryTree.OptionsBehavior.AutoChangeParent = false;
			this.committedMemoryTree.OptionsBehavior.AutoPopulateColumns = false;
			this.committedMemoryTree.OptionsBehavior.Editable = false;
			this.committedMemoryTree.OptionsMenu.EnableColumnMenu = false;
			this.committedMemoryTree.OptionsMenu.EnableFooterMenu = false;
			this.committedMemoryTree.OptionsSelection.EnableAppearanceFocusedCell = false;
			this.committedMemoryTree.OptionsView.ShowIndicator = false;
			this.committedMemoryTree.Size = new System.Drawing.Size(506, 308);
			this.committedMemoryTree.TabIndex = 10;
			this.committedMemoryTree.ToolTipController = this.toolTipController;
			this.committedMemoryTree.ViewContext = null;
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
			// committedInfoControl
			// 
			this.committedInfoControl.BackColor = System.Drawing.SystemColors.Info;
			this.committedInfoControl.HeaderText = "";
			this.committedInfoControl.DescriptionText = "committedInfoControl";
			this.committedInfoControl.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.committedInfoControl.AutoHeight = true;
			this.committedInfoControl.BorderPadding = new System.Windows.Forms.Padding(1);
			this.committedInfoControl.Location = new System.Drawing.Point(0, 308);
			this.committedInfoControl.MaximumHeight = 2147483647;
			this.committedInfoControl.Name = "Sw";
			this.committedInfoControl.Size = new System.Drawing.Size(506, 41);
			this.committedInfoControl.TabIndex = 11;
			this.committedInfoControl.Text = "committedInfoControl";
			this.committedInfoControl.TextPadding = new System.Windows.Forms.Padding(4);
			// 
			// committedDetailsLabel
			// 
			this.committedDetailsLabel.Location = new System.Drawing.Point(10, 30);
			this.committedDetailsLabel.Name = "l";
			this.committedDetailsLabel.Size = new System.Drawing.Size(36, 13);
			this.committedDetailsLabel.TabIndex = 9;
			this.committedDetailsLabel.Text = "Details:";
			// 
			// committedSizeLabel
			// 
			this.committedSizeLabel.Location = new System.Drawing.Point(74, 10);
			this.committedSizeLabel.Name = "d";
			this.committedSizeLabel.Size = new System.Drawing.Size(183, 13);
			this.committedSizeLabel.TabIndex = 8;
			this.committedSizeLabel.Text = "34567 KB (56789KB with profiler data)";
			// 
			// committedTotalLabel
			// 
			this.committedTotalLabel.Location = new System.Drawing.Point(10, 10);
			this.committedTotalLabel.Name = "T";
			this.committedTotalLabel.Size = new System.Drawing.Size(28, 13);
			this.committedTotalLabel.TabIndex = 7;
			this.committedTotalLabel.Text = "Total:";
			// 
			// MemoryStatisticsView
			// 
			this.Controls.Add(this.splitContainerControl);
			this.Controls.Add(this.m_GetSnapshotButton);
			this.Controls.Add(this.m_ProcessCombobox);
			this.Controls.Add(this.diffMemoryRadioButton);
			this.Controls.Add(this.snapshotMemoryRadioButton);
			this.Controls.Add(this.processMemoryRadioButton);
			this.Name = "AqG";
			this.Size = new System.Drawing.Size(1065, 512);
			((System.ComponentModel.ISupportInitialize)(this.splitContainerControl)).EndInit();
			this.splitContainerControl.ResumeLayout(false);
			this.physicalPanel.ResumeLayout(false);
			this.physicalPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.physicalMemoryTree)).EndInit();
			this.committedPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.committedMemoryTree)).EndInit();
			this.ResumeLayout(false);

		}

		/// <summary>
		/// A tooltip is produced only when the mouse is over a node of either tree whose Tag is a
		/// MemoryNodeTag and whose column 0 display text differs from FullText. In every other case
		/// e.Info stays unset, so no tooltip appears.
		/// </summary>
		private void toolTipController_GetActiveObjectInfo(object sender, DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventArgs e)
		{
			if (e.SelectedControl == this.physicalMemoryTree || 
				e.SelectedControl == this.committedMemoryTree)
			{
				TreeList treeList = (TreeList)e.SelectedControl;
				TreeListHitInfo hitInfo = treeList.CalcHitInfo(e.ControlMousePosition);
				if (hitInfo != null && hitInfo.Node != null 
					&& hitInfo.Node.Tag is MemoryNodeTag)
				{
					MemoryNodeTag info = (MemoryNodeTag)hitInfo.Node.Tag;
					string currentText = hitInfo.Node.GetDisplayText((object)0);
					if (info.FullText != currentText)
					{
						e.Info = new ToolTipControlInfo();
						e.Info.Object = hitInfo.Node;
						e.Info.Text = info.FullText;
					}
				}
			}
		}

		private void panel1_Paint(object sender, PaintEventArgs e)
		{

		}

		private void physicalMemoryTree_FocusedNodeChanged(object sender, DevExpress.XtraTreeList.FocusedNodeChangedEventArgs e)
		{

		}
	}


	/// <summary>
	/// Holds a process-wide formatting culture. Before InitializeCulture runs, the properties fall
	/// back to the current thread's cultures.
	/// </summary>
	public sealed class CultureHelper
	{
		private static System.Globalization.CultureInfo s_Culture;
		private static System.Globalization.CultureInfo s_OriginalCulture;

		private CultureHelper() { }

		/// <summary>
		/// Only the first call has any effect because s_Culture is set from then on. It stores a
		/// clone of the invariant culture, records the caller's culture in OriginalCulture and
		/// switches only the calling thread.
		/// </summary>
		public static void InitializeCulture()
		{
			if (s_Culture == null)
			{
				s_Culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
				s_OriginalCulture = CultureInfo.CurrentCulture;

				System.Threading.Thread.CurrentThread.CurrentCulture = s_Culture;
			}
		}

		/// <summary>
		/// Before initialization this returns CurrentCulture, so FormatSize and the info texts
		/// follow the thread's locale until then.
		/// </summary>
		public static System.Globalization.CultureInfo FormatCulture
		{
			get
			{
				if (s_Culture == null)
					return CultureInfo.CurrentCulture;

				return s_Culture;
			}
		}
		public static System.Globalization.CultureInfo UiCulture
		{
			get
			{
				if (s_Culture == null)
					return CultureInfo.CurrentUICulture;

				return s_Culture;
			}
		}
		/// <summary>
		/// Null until InitializeCulture has run.
		/// </summary>
		public static System.Globalization.CultureInfo OriginalCulture { get { return s_OriginalCulture; } }
	}
}
