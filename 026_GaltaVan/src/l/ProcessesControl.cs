/*
 * Shows physical and committed memory breakdowns in two tree lists. The data comes from the
 * current snapshot, from the difference between snapshots, or from a live process chosen in a
 * combo box. Radio-button clicks and the aH override all lead to UpdateMemoryInfo, which either
 * fills both trees from E or rebuilds the process list. A change of combo selection then reads
 * that process through UnmanagedMemoryTracker, and ShowMemoryEntries renders each list with its KB
 * total. The combo's ProcessItem entries wrap ProcessInfo objects and are disposed each time the
 * list is rebuilt.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;

namespace L
{
    /// <summary>
    /// Summary description for ProcessesControl.
    /// </summary>
    public class ProcessesControl : RW
    {
        /// <summary>
        /// Win32 process access rights written in decimal. PROCESS_ALL_ACCESS is
        /// STANDARD_RIGHTS_REQUIRED (0xF0000) | SYNCHRONIZE (0x100000) | 0xFFF, which is 0x1F0FFF.
        /// </summary>
        public const int PROCESS_QUERY_INFORMATION = 1024;
        public const int STANDARD_RIGHTS_REQUIRED = 983040;
        public const int SYNCHRONIZE = 1048576;
        public const int PROCESS_ALL_ACCESS = 2035711;

        /// <summary>
        /// PROCESS_SET_QUOTA is requested for trimming the working set, and PROCESS_VM_READ is
        /// combined with PROCESS_QUERY_INFORMATION for ProcessHandleItem's handle.
        /// </summary>
        private const int PROCESS_SET_QUOTA = 0x0100;
        private const int PROCESS_VM_READ = 0x0010;

        /// <summary>
        /// Passing -1 as both the minimum and the maximum to SetProcessWorkingSetSize asks Windows
        /// to remove as many pages as possible from the working set.
        /// </summary>
        public static readonly IntPtr TrimWorkingSetSize = new IntPtr(-1);

        private System.Windows.Forms.Button refreshButton;
        private System.Windows.Forms.ComboBox processCombo;
        private System.Windows.Forms.RadioButton snapshotDiffRadioButton;
        private System.Windows.Forms.RadioButton snapshotRadioButton;
        private System.Windows.Forms.RadioButton processRadioButton;
        private System.ComponentModel.IContainer components;

        private DevExpress.XtraEditors.SplitContainerControl
            splitContainer;
        private Yez physicalTree;
        private DevExpress.XtraEditors.LabelControl physicalTotalLabel;
        private DevExpress.XtraEditors.LabelControl physicalTotalValueLabel;
        private DevExpress.XtraEditors.LabelControl physicalDetailsLabel;
        private System.Windows.Forms.Button trimWorkingSetButton;
        private DevExpress.XtraEditors.LabelControl committedDetailsLabel;
        private DevExpress.XtraEditors.LabelControl committedTotalValueLabel;
        private DevExpress.XtraEditors.LabelControl committedTotalLabel;
        private DevExpress.XtraTreeList.Columns.TreeListColumn nameColumn;
        private DevExpress.XtraTreeList.Columns.TreeListColumn sizeColumn;
        private Yez committedTree;
        private DevExpress.XtraTreeList.Columns.TreeListColumn
            committedNameColumn;
        private DevExpress.XtraTreeList.Columns.
            TreeListColumn committedSizeColumn;
        private DevExpress.Utils.ToolTipController
            processTreeToolTipController;
        private System.Windows.Forms.Panel physicalPanel;
        private System.Windows.Forms.Panel committedPanel;

        [DllImport("Kernel32", EntryPoint = "SetProcessWorkingSetSize")]
        private static extern bool SetProcessWorkingSetSize(
            GaltaVan.WinInterop.SafeProcessHandle process,
            IntPtr minimumWorkingSetSize, IntPtr maximumWorkingSetSize);

        public ProcessesControl()
        {
            InitializeComponent();
        }

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
        }

        private void processControlParent_DisplayStateEvent(object sender,
            GaltaVan.UI.DisplayStateEventArgs e)
        {
            UpdateMemoryInfo();
        }

        /// <summary>
        /// After the base aH handling, the display is rebuilt for whichever mode is selected.
        /// </summary>
        protected override void aH(System.EventArgs e)
        {
            base.aH(e);

            UpdateMemoryInfo();
        }

        /// <summary>
        /// All three radio buttons share this handler through Click. Only a button that is checked
        /// after the click triggers a refresh, so clicking the already selected mode also
        /// refreshes.
        /// </summary>
        private void RadioButton_CheckedChanged(object sender, System.EventArgs e)
        {
            if (((RadioButton)sender).Checked)
            {
                UpdateMemoryInfo();
            }
        }

        /// <summary>
        /// Marks the process profiled by the current ActiveSession, unless that session uses
        /// sampled profiling. If C is not an ActiveSession, nothing is marked. The result is sorted
        /// by ProcessItemComparer.
        /// </summary>
        private ProcessItem[] GetProcessItems(bool profiledOnly)
        {
            ProcessInfo[] processes = ProcessInfo.GetProcesses(profiledOnly ?
                ProcessType.Profiled : ProcessType.All);
            ProcessInfo profiledProcess = null;
            if (base.C is ActiveSession)
            {
                ActiveSession session = (ActiveSession)base.C;
                if (session.StartInfo.ProfilingType != ProfilingType.Sampled)
                {
                    profiledProcess = session.ProfiledProcess;
                }
            }

            ProcessItem[] items = new ProcessItem[processes.Length];
            for (int index = 0; index < processes.Length; index++)
            {
                bool isProfiled = (profiledProcess != null &&
                    processes[index].Id == profiledProcess.Id);
                items[index] = new ProcessItem(processes[index], isProfiled);
            }

            System.Array.Sort(items, new ProcessItemComparer());
            return items;
        }

        /// <summary>
        /// Null or empty entries produce a single placeholder node and an N/A total. Otherwise YeP
        /// fills the tree, and this method computes only the total text.
        /// </summary>
        private void ShowMemoryEntries(ka tree,
            DevExpress.XtraEditors.LabelControl totalLabel,
            MemoryEntry[] entries, bool includeProfilerData)
        {
            if (entries == null || entries.Length == 0)
            {
                tree.ClearNodes();
                tree.AppendNode(new string[] { "No memory data available" },
                    null);
                totalLabel.Text = "N/A";
            }
            else
            {
                YeP populator = new YeP(tree, entries, includeProfilerData);
                populator.XG(true);

                // Calculate the total memory
                long profilerDataSize = 0;
                long otherSize = 0;
                int index;
                // ProfilerData entries are summed apart from all other types, so the total can be
                // shown both with and without them.
                for (index = 0; index < entries.Length; index++)
                {
                    if (entries[index].Type == MemoryType.ProfilerData)
                    {
                        profilerDataSize += entries[index].Size;
                    }
                    else
                    {
                        otherSize += entries[index].Size;
                    }
                }

                string totalText;
                if (includeProfilerData)
                {
                    // Sizes are in bytes. Adding 512 before dividing by 1024 rounds to the nearest
                    // KB: 1,536 bytes gives (1536+512)/1024 = 2 KB, while 1,535 bytes gives 1 KB.
                    totalText = string.Format("{0:N0}KB ({1:N0}KB with profiler data)",
                        (otherSize + 512) / 1024,
                        (otherSize + profilerDataSize + 512) / 1024);
                }
                else
                {
                    // Without profiler data, only the non-profiler sum is shown.
                    totalText = string.Format("{0:N0}KB",
                        (otherSize + 512) / 1024);
                }
                totalLabel.Text = totalText;
            }
        }

        /// <summary>
        /// Acts only in process mode when an item is selected. A session is passed to the tracker
        /// only for the profiled process, and only when its profiling type is not EventBased. That
        /// same non-null session decides whether the totals mention profiler data.
        /// </summary>
        private void UpdateProcessMemoryInfo()
        {
            if (this.processRadioButton.Checked)
            {
                ProcessItem item = (ProcessItem)this.processCombo.SelectedItem;
                if (item != null)
                {
                    ActiveSession session = null;
                    if (item.IsProfiledProcess)
                    {
                        session = this.C as ActiveSession;
                        if (session.StartInfo.ProfilingType ==
                            ProfilingType.EventBased)
                        {
                            session = null;
                        }
                    }

                    try
                    {
                        UnmanagedMemoryTracker tracker = new
                            UnmanagedMemoryTracker(item.Info, session);

                        // Get physical memory
                        MemoryEntry[] entries = tracker.GetPhysicalMemoryInfo();
                        this.ShowMemoryEntries(this.physicalTree,
                            this.physicalTotalValueLabel, entries, (session != null));

                        // Get virtual memory
                        entries = tracker.GetCommittedMemoryInfo();
                        this.ShowMemoryEntries(this.committedTree,
                            this.committedTotalValueLabel, entries, (session != null));
                    }
                    catch (UnmanagedMemoryTrackerException ex)
                    {
                        // On a tracker failure, both trees are reset to the placeholder first, so
                        // data from the previously selected process does not stay on screen under
                        // the error.
                        this.ShowMemoryEntries(this.physicalTree,
                            this.physicalTotalValueLabel,
                            new MemoryEntry[0], (session != null));
                        this.ShowMemoryEntries(this.committedTree,
                            this.committedTotalValueLabel,
                            new MemoryEntry[0], (session != null));

                        string message = ex.Message;

                        // The inner exception's message is appended on its own line when there is
                        // one.
                        if (ex.InnerException != null)
                        {
                            message += "\nDetails: " + ex.InnerException.Message;
                        }

                        System.Windows.Forms.MessageBox.Show(
                          this.TopLevelControl, message,
                          ".NET Memory Profiler",
                          MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the combo from all processes, not just profiled ones, and tries to keep the
        /// previous selection by matching process id.
        /// </summary>
        private void RefreshProcessList()
        {
            bool hadSelection = false;

            int selectedId = 0;
            ProcessItem selectedItem = (ProcessItem)this.processCombo.SelectedItem;
            if (selectedItem != null)
            {
                hadSelection = true;
                selectedId = selectedItem.Info.Id;
            }

            // The selected id was captured above, before the old items and their ProcessInfo
            // objects are disposed here.
            ProcessItem[] items = this.GetProcessItems(false);

            foreach (ProcessItem oldItem in this.processCombo.Items)
            {
                oldItem.Dispose();
            }

            this.processCombo.Items.Clear();

            this.processCombo.Items.AddRange(items);

            if (hadSelection)
            {
                int selectedIndex = 0;
                // Entries whose Id cannot be read are skipped. If no id matches, selectedIndex
                // stays 0, so the first, highest-sorted process is chosen.
                for (int index = 0; index < items.Length; index++)
                {
                    try
                    {
                        if (items[index].Info.Id == selectedId)
                        {
                            selectedIndex = index;
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // Process terminated
                    }
                }
                // After the Clear, the combo has no selection, so setting an index raises
                // SelectedIndexChanged and loads that process's memory.
                this.processCombo.SelectedIndex = selectedIndex;
            }
            else if (items.Length > 0)
            {
                this.processCombo.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Does nothing while the control is hidden. Both snapshot modes read their entries from E
        /// and always include profiler data in the totals. Process mode only rebuilds the list, and
        /// the resulting selection change loads the data.
        /// </summary>
        private void UpdateMemoryInfo()
        {
            if (!this.Visible)
            {
                return;
            }

            bool showProcess = false;
            if (this.snapshotRadioButton.Checked)
            {
                this.ShowMemoryEntries(this.physicalTree, this.physicalTotalValueLabel,
                    this.E.GetPhysicalMemoryEntries(), true);
                this.ShowMemoryEntries(this.committedTree, this.committedTotalValueLabel,
                    this.E.GetCommittedMemoryEntries(), true);
            }
            else if (this.snapshotDiffRadioButton.Checked)
            {
                this.ShowMemoryEntries(this.physicalTree, this.physicalTotalValueLabel,
                    this.E.GetPhysicalMemoryDiffEntries(), true);
                this.ShowMemoryEntries(this.committedTree, this.committedTotalValueLabel,
                    this.E.GetCommittedMemoryDiffEntries(), true);
            }
            else
            {
                showProcess = true;
                this.RefreshProcessList();
            }

            // Refresh, process selection and trimming apply only in process mode, so they are
            // disabled in the snapshot modes.
            this.refreshButton.Enabled = showProcess;
            this.processCombo.Enabled = showProcess;
            this.trimWorkingSetButton.Enabled = showProcess;
        }

        /// <summary>
        /// Opens the selected process with PROCESS_SET_QUOTA and calls SetProcessWorkingSetSize
        /// with -1 for both limits. It then re-reads the memory so the physical figures show the
        /// effect of the trim.
        /// </summary>
        private void trimWorkingSetButton_Click(object sender, System.EventArgs e)
        {
            ProcessItem item = (ProcessItem)this.processCombo.SelectedItem;
            if (item != null)
            {
                SetProcessWorkingSetSize(item.Info.GetHandle(PROCESS_SET_QUOTA),
                    new IntPtr(-1), new IntPtr(-1));

                this.UpdateProcessMemoryInfo();
            }
        }

        private void refreshButton_Click(object sender,
            System.EventArgs e)
        {
            this.RefreshProcessList();
        }

        private void processCombo_SelectedIndexChanged(object sender,
            System.EventArgs e)
        {
            this.UpdateProcessMemoryInfo();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.refreshButton = new System.Windows.Forms.Button();
            this.processCombo = new System.Windows.Forms.ComboBox();
            this.snapshotDiffRadioButton = new System.Windows.Forms.RadioButton();
            this.snapshotRadioButton = new System.Windows.Forms.RadioButton();
            this.processRadioButton = new System.Windows.Forms.RadioButton();
            this.splitContainer = new DevExpress.XtraEditors.SplitContainerControl();
            this.physicalPanel = new System.Windows.Forms.Panel();
            this.physicalTotalLabel = new DevExpress.XtraEditors.LabelControl();
            this.trimWorkingSetButton = new System.Windows.Forms.Button();
            this.physicalTree = new L.Yez();
            this.nameColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.sizeColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.processTreeToolTipController = new DevExpress.Utils.ToolTipController(this.components);
            this.physicalDetailsLabel = new DevExpress.XtraEditors.LabelControl();
            this.physicalTotalValueLabel = new DevExpress.XtraEditors.LabelControl();
            this.committedDetailsLabel = new DevExpress.XtraEditors.LabelControl();
            this.committedTotalValueLabel = new DevExpress.XtraEditors.LabelControl();
            this.committedTotalLabel = new DevExpress.XtraEditors.LabelControl();
            this.committedTree = new L.Yez();
            this.committedNameColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.committedSizeColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.committedPanel = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.SuspendLayout();
            this.physicalPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.physicalTree)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.committedTree)).BeginInit();
            this.committedPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // refreshButton
            // 
            this.refreshButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.refreshButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.refreshButton.Location = new System.Drawing.Point(750, 40);
            this.refreshButton.Name = "refreshButton";
            this.refreshButton.Size = new System.Drawing.Size(75, 23);
            this.refreshButton.TabIndex = 12;
            this.refreshButton.Text = "Refresh";
            this.refreshButton.Click += new System.EventHandler(this.refreshButton_Click);
            // 
            // processCombo
            // 
            this.processCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.processCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.processCombo.Location = new System.Drawing.Point(160, 42);
            this.processCombo.Name = "processCombo";
            this.processCombo.Size = new System.Drawing.Size(584, 21);
            this.processCombo.TabIndex = 11;
            this.processCombo.SelectedIndexChanged += new System.EventHandler(this.processCombo_SelectedIndexChanged);
            // 
            // snapshotDiffRadioButton
            // 
            this.snapshotDiffRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.snapshotDiffRadioButton.Location = new System.Drawing.Point(0, 20);
            this.snapshotDiffRadioButton.Name = "snapshotDiffRadioButton";
            this.snapshotDiffRadioButton.Size = new System.Drawing.Size(254, 24);
            this.snapshotDiffRadioButton.TabIndex = 9;
            this.snapshotDiffRadioButton.Text = "Show memory difference between snapshots";
            this.snapshotDiffRadioButton.Click += new System.EventHandler(this.RadioButton_CheckedChanged);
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
            this.snapshotRadioButton.Click += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // processRadioButton
            // 
            this.processRadioButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.processRadioButton.Location = new System.Drawing.Point(0, 40);
            this.processRadioButton.Name = "processRadioButton";
            this.processRadioButton.Size = new System.Drawing.Size(146, 24);
            this.processRadioButton.TabIndex = 10;
            this.processRadioButton.Text = "Show memory of process:";
            this.processRadioButton.Click += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // splitContainer
            // 
            this.splitContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.None;
            this.splitContainer.Location = new System.Drawing.Point(0, 80);
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Default;
            this.splitContainer.Panel1.Controls.Add(this.physicalPanel);
            this.splitContainer.Panel1.ShowCaption = true;
            this.splitContainer.Panel1.Text = "Physical memory";
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Default;
            this.splitContainer.Panel2.Controls.Add(this.committedPanel);
            this.splitContainer.Panel2.ShowCaption = true;
            this.splitContainer.Panel2.Text = "Committed memory";
            this.splitContainer.Size = new System.Drawing.Size(826, 343);
            this.splitContainer.SplitterPosition = 413;
            this.splitContainer.TabIndex = 16;
            this.splitContainer.Text = "splitContainerControl1";
            // 
            // physicalPanel
            // 
            this.physicalPanel.Controls.Add(this.physicalTotalLabel);
            this.physicalPanel.Controls.Add(this.trimWorkingSetButton);
            this.physicalPanel.Controls.Add(this.physicalTree);
            this.physicalPanel.Controls.Add(this.physicalDetailsLabel);
            this.physicalPanel.Controls.Add(this.physicalTotalValueLabel);
            this.physicalPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.physicalPanel.Location = new System.Drawing.Point(0, 0);
            this.physicalPanel.Name = "physicalPanel";
            this.physicalPanel.Size = new System.Drawing.Size(409, 319);
            this.physicalPanel.TabIndex = 17;
            // 
            // physicalTotalLabel
            // 
            this.physicalTotalLabel.Location = new System.Drawing.Point(10, 10);
            this.physicalTotalLabel.Name = "physicalTotalLabel";
            this.physicalTotalLabel.Size = new System.Drawing.Size(28, 13);
            this.physicalTotalLabel.TabIndex = 3;
            this.physicalTotalLabel.Text = "Total:";
            // 
            // trimWorkingSetButton
            // 
            this.trimWorkingSetButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.trimWorkingSetButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.trimWorkingSetButton.Location = new System.Drawing.Point(10, 287);
            this.trimWorkingSetButton.Name = "trimWorkingSetButton";
            this.trimWorkingSetButton.Size = new System.Drawing.Size(116, 23);
            this.trimWorkingSetButton.TabIndex = 16;
            this.trimWorkingSetButton.Text = "Trim working set";
            this.trimWorkingSetButton.Click += new System.EventHandler(this.trimWorkingSetButton_Click);
            // 
            // physicalTree
            // 
            this.physicalTree.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.physicalTree.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.nameColumn,
            this.sizeColumn});
            this.physicalTree.i = System.Drawing.SystemColors.Control;
            this.physicalTree.W = System.Drawing.SystemColors.ControlDark;
            this.physicalTree.Location = new System.Drawing.Point(10, 48);
            this.physicalTree.Name = "physicalTree";
            this.physicalTree.OptionsBehavior.AutoChangeParent = false;
            this.physicalTree.OptionsBehavior.AutoPopulateColumns = false;
            this.physicalTree.OptionsBehavior.Editable = false;
            this.physicalTree.OptionsMenu.EnableColumnMenu = false;
            this.physicalTree.OptionsMenu.EnableFooterMenu = false;
            this.physicalTree.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.physicalTree.OptionsView.ShowIndicator = false;
            this.physicalTree.OptionsView.ShowVertLines = false;
            this.physicalTree.Size = new System.Drawing.Size(390, 233);
            this.physicalTree.TabIndex = 0;
            this.physicalTree.ToolTipController = this.processTreeToolTipController;
            this.physicalTree.f = null;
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
            // processTreeToolTipController
            // 
            this.processTreeToolTipController.GetActiveObjectInfo += new DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventHandler(this.processTreeToolTipController_GetActiveObjectInfo);
            // 
            // physicalDetailsLabel
            // 
            this.physicalDetailsLabel.Location = new System.Drawing.Point(10, 30);
            this.physicalDetailsLabel.Name = "physicalDetailsLabel";
            this.physicalDetailsLabel.Size = new System.Drawing.Size(36, 13);
            this.physicalDetailsLabel.TabIndex = 5;
            this.physicalDetailsLabel.Text = "Details:";
            // 
            // physicalTotalValueLabel
            // 
            this.physicalTotalValueLabel.Location = new System.Drawing.Point(74, 10);
            this.physicalTotalValueLabel.Name = "physicalTotalValueLabel";
            this.physicalTotalValueLabel.Size = new System.Drawing.Size(183, 13);
            this.physicalTotalValueLabel.TabIndex = 4;
            this.physicalTotalValueLabel.Text = "34567 KB (56789KB with profiler data)";
            // 
            // committedDetailsLabel
            // 
            this.committedDetailsLabel.Location = new System.Drawing.Point(10, 30);
            this.committedDetailsLabel.Name = "committedDetailsLabel";
            this.committedDetailsLabel.Size = new System.Drawing.Size(36, 13);
            this.committedDetailsLabel.TabIndex = 9;
            this.committedDetailsLabel.Text = "Details:";
            // 
            // committedTotalValueLabel
            // 
            this.committedTotalValueLabel.Location = new System.Drawing.Point(74, 10);
            this.committedTotalValueLabel.Name = "committedTotalValueLabel";
            this.committedTotalValueLabel.Size = new System.Drawing.Size(183, 13);
            this.committedTotalValueLabel.TabIndex = 8;
            this.committedTotalValueLabel.Text = "34567 KB (56789KB with profiler data)";
            // 
            // committedTotalLabel
            // 
            this.committedTotalLabel.Location = new System.Drawing.Point(10, 10);
            this.committedTotalLabel.Name = "committedTotalLabel";
            this.committedTotalLabel.Size = new System.Drawing.Size(28, 13);
            this.committedTotalLabel.TabIndex = 7;
            this.committedTotalLabel.Text = "Total:";
            // 
            // committedTree
            // 
            this.committedTree.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.committedTree.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.committedNameColumn,
            this.committedSizeColumn});
            this.committedTree.i = System.Drawing.SystemColors.Control;
            this.committedTree.W = System.Drawing.SystemColors.ControlDark;
            this.committedTree.Location = new System.Drawing.Point(10, 48);
            this.committedTree.Name = "committedTree";
            this.committedTree.OptionsBehavior.AutoChangeParent = false;
            this.committedTree.OptionsBehavior.AutoPopulateColumns = false;
            this.committedTree.OptionsBehavior.Editable = false;
            this.committedTree.OptionsMenu.EnableColumnMenu = false;
            this.committedTree.OptionsMenu.EnableFooterMenu = false;
            this.committedTree.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.committedTree.OptionsView.ShowIndicator = false;
            this.committedTree.Size = new System.Drawing.Size(384, 262);
            this.committedTree.TabIndex = 10;
            this.committedTree.ToolTipController = this.processTreeToolTipController;
            this.committedTree.f = null;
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
            // committedPanel
            // 
            this.committedPanel.Controls.Add(this.committedDetailsLabel);
            this.committedPanel.Controls.Add(this.committedTotalValueLabel);
            this.committedPanel.Controls.Add(this.committedTree);
            this.committedPanel.Controls.Add(this.committedTotalLabel);
            this.committedPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.committedPanel.Location = new System.Drawing.Point(0, 0);
            this.committedPanel.Name = "committedPanel";
            this.committedPanel.Size = new System.Drawing.Size(404, 319);
            this.committedPanel.TabIndex = 11;
            // 
            // ProcessesControl
            // 
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.refreshButton);
            this.Controls.Add(this.processCombo);
            this.Controls.Add(this.snapshotDiffRadioButton);
            this.Controls.Add(this.snapshotRadioButton);
            this.Controls.Add(this.processRadioButton);
            this.Name = "ProcessesControl";
            this.Size = new System.Drawing.Size(826, 425);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.physicalPanel.ResumeLayout(false);
            this.physicalPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.physicalTree)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.committedTree)).EndInit();
            this.committedPanel.ResumeLayout(false);
            this.committedPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Shows a tooltip for a node in either tree only when its Tag is a YeG whose v string
        /// differs from the node's first-column display text.
        /// </summary>
        private void processTreeToolTipController_GetActiveObjectInfo(object sender,
            DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventArgs e)
        {
            if (e.SelectedControl == this.physicalTree || e.SelectedControl == this.committedTree)
            {
                DevExpress.XtraTreeList.TreeListHitInfo hitInfo =
                    ((DevExpress.XtraTreeList.TreeList)e.
                    SelectedControl).CalcHitInfo(e.ControlMousePosition);
                if (hitInfo != null && hitInfo.Node != null)
                {
                    if (hitInfo.Node.Tag is YeG)
                    {
                        YeG toolTip = (YeG)hitInfo.Node.Tag;

                        string nodeText = hitInfo.Node.GetDisplayText(0);
                        if (toolTip.v != nodeText)
                        {
                            e.Info = new DevExpress.Utils.ToolTipControlInfo();
                            e.Info.Object = hitInfo.Node;
                            e.Info.Text = toolTip.v;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sort order: the profiled process first, then managed processes before unmanaged ones,
        /// then by process name using string.Compare. Two profiled items compare as equal.
        /// </summary>
        private sealed class ProcessItemComparer : System.Collections.IComparer
        {
            public int Compare(object x, object y)
            {
                ProcessItem first = (ProcessItem)x;
                ProcessItem second = (ProcessItem)y;
                if (first.IsProfiledProcess)
                {
                    if (!second.IsProfiledProcess)
                    {
                        return -1;
                    }
                    return 0;
                }
                if (second.IsProfiledProcess)
                {
                    return 1;
                }

                if (first.Info.IsManaged && !second.Info.IsManaged)
                {
                    return -1;
                }
                if (second.Info.IsManaged && !first.Info.IsManaged)
                {
                    return 1;
                }

                return string.Compare(first.Info.ProcessName, second.Info.ProcessName);
            }
        }

        /// <summary>
        /// Combo entry that pairs a ProcessInfo with the profiled flag. The combo displays
        /// ToString, and Dispose disposes the wrapped ProcessInfo.
        /// </summary>
        private sealed class ProcessItem : System.IDisposable
        {
            private GaltaVan.Diagnostics.ProcessInfo info;
            private bool isProfiled;

            internal ProcessItem(GaltaVan.Diagnostics.ProcessInfo info,
                bool isProfiled)
            {
                this.info = info;
                this.isProfiled = isProfiled;
            }

            internal bool IsProfiledProcess
            {
                get { return isProfiled; }
            }

            public override string ToString()
            {
                string name = info.ProcessName;
                try
                {
                    // Strips any directory part from the process name. A non-fatal exception
                    // leaves the name as it was, while a fatal one is rethrown.
                    name = Path.GetFileName(name);
                }
                catch (Exception ex)
                {
                    if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(
                        ex))
                    {
                        throw;
                    }
                }
                // Produces text such as "Profiled process [app.exe, PID:1234]". The profiled label
                // takes precedence over the managed or unmanaged label.
                if (isProfiled)
                {
                    return string.Format(
                        "Profiled process [{0}, PID:{1}]", name, info.Id);
                }

                if (info.IsManaged)
                {
                    return string.Format(
                        ".NET process [{0}, PID:{1}]", name, info.Id);
                }

                return string.Format(
                    "Unmanaged process [{0}, PID:{1}]", name, info.Id);
            }

            internal GaltaVan.Diagnostics.ProcessInfo Info
            {
                get { return info; }
            }

            public void Dispose()
            {
                info.Dispose();
            }
        }

        /// <summary>
        /// Caches the process name and id, and opens a handle with PROCESS_QUERY_INFORMATION |
        /// PROCESS_VM_READ once, in the constructor. The ProcessInfo is disposed only when
        /// disposeInfo is true.
        /// </summary>
        private sealed class ProcessHandleItem : System.IDisposable
        {
            private GaltaVan.Diagnostics.ProcessInfo info;
            private string processName;
            private int id;
            private bool isProfiledProcess;
            private bool isManaged;
            private GaltaVan.WinInterop.SafeProcessHandle handle;
            private bool disposeInfo;

            internal ProcessHandleItem(GaltaVan.Diagnostics.ProcessInfo info,
                bool isProfiledProcess, bool isManaged, bool disposeInfo)
            {
                this.info = info;
                this.disposeInfo = disposeInfo;

                this.isProfiledProcess = isProfiledProcess;
                this.isManaged = isManaged;
                // The name read is logged before and after, so the log shows whether retrieving it
                // completed.
                log.Info("Getting process name");
                processName = info.ProcessName;
                log.Info("Retrieved process name: " + processName);
                handle = info.GetHandle(PROCESS_QUERY_INFORMATION |
                    PROCESS_VM_READ);
                id = info.Id;
            }

            public string ProcessName
            {
                get { return processName; }
            }

            public int Id
            {
                get { return id; }
            }

            public GaltaVan.WinInterop.SafeProcessHandle Handle
            {
                get { return handle; }
            }

            public bool IsProfiledProcess
            {
                get { return isProfiledProcess; }
            }

            public bool IsManaged
            {
                get { return isManaged; }
            }

            public GaltaVan.Diagnostics.ProcessInfo Info
            {
                get { return info; }
            }

            public void Dispose()
            {
                if (disposeInfo)
                {
                    info.Dispose();
                }
            }

            /// <summary>
            /// Same format as ProcessItem.ToString, but built from the cached name and id instead
            /// of querying ProcessInfo again.
            /// </summary>
            public override string ToString()
            {
                string name = ProcessName;
                try
                {
                    name = Path.GetFileName(name);
                }
                catch (Exception ex)
                {
                    if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(
                        ex))
                    {
                        throw;
                    }
                }

                if (isProfiledProcess)
                {
                    return string.Format(
                        "Profiled process [{0}, PID:{1}]", name, Id);
                }

                if (isManaged)
                {
                    return string.Format(
                        ".NET process [{0}, PID:{1}]", name, Id);
                }

                return string.Format(
                    "Unmanaged process [{0}, PID:{1}]", name, Id);
            }

            /// <summary>
            /// Shared logger for all ProcessHandleItem instances.
            /// </summary>
            private static readonly GaltaVan.Diagnostics.ILogger log =
                GaltaVan.Diagnostics.LoggerManager.GetLogger(
                typeof(ProcessHandleItem));
        }
    }
}
