/*
 * Collects the executable, command-line arguments and working directory for launching a process.
 * It also hosts a SettingsPanel, and its options, saved state and project pass straight through
 * this page. Each edit in the three combo editors runs EditorTextChanged, which may blank the
 * dependent fields, reruns ValidateControls without adding error icons, and notifies the host
 * through OnControlsChanged. BrowseForExecutable is a static helper that opens a file dialog
 * positioned at an existing path. SettingsChanged from the panel is raised again with this page as
 * the sender.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DevExpress.Utils;
using DevExpress.XtraEditors;

namespace Profiler.Views
{
    public partial class StartOptionsPage : PageBase, IStartPage
    {
        new private System.ComponentModel.IContainer components;

        private DevExpress.XtraEditors.GroupControl startOptionsGroup;
        private DevExpress.XtraEditors.LabelControl workingDirLabel;
        private DevExpress.XtraEditors.LabelControl argumentsLabel;
        private DevExpress.XtraEditors.LabelControl executableLabel;
        private DevExpress.XtraEditors.LabelControl descriptionLabel;
        private DevExpress.XtraEditors.PanelControl headerPanel;
        private DevExpress.XtraEditors.LabelControl headerLabel;
        private System.Windows.Forms.PictureBox headerPictureBox;
        private DevExpress.XtraEditors.ComboBoxEdit ApplicationDirEdit;
        private DevExpress.XtraEditors.ComboBoxEdit ArgumentsEdit;
        private DevExpress.XtraEditors.SimpleButton ApplicationDirBrowseButton;
        private DevExpress.XtraEditors.SimpleButton ExecutableBrowseButton;
        private DevExpress.XtraEditors.ComboBoxEdit ExecutableEdit;
        private System.Windows.Forms.ErrorProvider nmpErrorProvider;
        private SettingsPanel settingsPanel;

        /// <summary>
        /// Set once the working directory or arguments editor has raised TextChanged. After that,
        /// changing the executable no longer blanks that editor.
        /// </summary>
        bool appDirChanged;
        bool argsChanged;

        public event EventHandler SettingsChanged;

        public StartOptionsPage()
            : base()
        {
            InitializeComponent();
        }

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);
        }

        public string WorkingDirectory
        {
            get { return ApplicationDirEdit.Text; }
            set { ApplicationDirEdit.Text = value; }
        }

        public string Arguments
        {
            get { return ArgumentsEdit.Text; }
            set { ArgumentsEdit.Text = value; }
        }

        public string ExecutablePath
        {
            get { return this.ExecutableEdit.Text; }
            set { this.ExecutableEdit.Text = value; }
        }

        public ProfileOptions Options
        {
            get { return this.settingsPanel.Options; }
            set { this.settingsPanel.Options = value; }
        }

        public bool IsSaved
        {
            get { return this.settingsPanel.IsSaved; }
            set { this.settingsPanel.IsSaved = value; }
        }

        public GaltaVan.Profiler.ProfilerProject Project
        {
            get { return this.settingsPanel.Project; }
            set { this.settingsPanel.Project = value; }
        }

        /// <summary>
        /// Both checks always run, so every invalid field can be marked in one call. The executable
        /// must be non-empty and an existing file. The working directory may be empty, but
        /// otherwise it must exist. Errors are shown only when updateErrorProvider is true, while
        /// valid fields are cleared either way. A silent call can therefore remove stale icons but
        /// never add one. For example, an empty executable and a missing directory return false
        /// and, when passed true, set two errors.
        /// </summary>
        public override bool ValidateControls(bool updateErrorProvider)
        {
            bool returnValue = true;

            if (ExecutablePath.Length == 0)
            {
                if (updateErrorProvider) 
                    this.nmpErrorProvider.SetError(ExecutableEdit, "You must specify an executable to profile.");
                returnValue = false;
            }
            else if (!System.IO.File.Exists(ExecutablePath))
            {
                if (updateErrorProvider) 
                    this.nmpErrorProvider.SetError(ExecutableEdit, "The specified executable does not exist.");
                returnValue = false;
            }
            else
            {
                this.nmpErrorProvider.SetError(ExecutableEdit, null);
            }

            if (WorkingDirectory.Length > 0 && 
                !System.IO.Directory.Exists(WorkingDirectory))
            {
                if (updateErrorProvider) 
                    this.nmpErrorProvider.SetError(ApplicationDirEdit, "The specified working directory does not exist.");
                returnValue = false;                
            }
            else
            {
                this.nmpErrorProvider.SetError(ApplicationDirEdit, null);
            }

            return returnValue;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartOptionsPage));
            this.startOptionsGroup = new DevExpress.XtraEditors.GroupControl();
            this.ApplicationDirEdit = new DevExpress.XtraEditors.ComboBoxEdit();
            this.workingDirLabel = new DevExpress.XtraEditors.LabelControl();
            this.ArgumentsEdit = new DevExpress.XtraEditors.ComboBoxEdit();
            this.argumentsLabel = new DevExpress.XtraEditors.LabelControl();
            this.ApplicationDirBrowseButton = new DevExpress.XtraEditors.SimpleButton();
            this.ExecutableBrowseButton = new DevExpress.XtraEditors.SimpleButton();
            this.ExecutableEdit = new DevExpress.XtraEditors.ComboBoxEdit();
            this.executableLabel = new DevExpress.XtraEditors.LabelControl();
            this.descriptionLabel = new DevExpress.XtraEditors.LabelControl();
            this.headerPanel = new DevExpress.XtraEditors.PanelControl();
            this.headerLabel = new DevExpress.XtraEditors.LabelControl();
            this.headerPictureBox = new System.Windows.Forms.PictureBox();
            this.nmpErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.settingsPanel = new SettingsPanel();
            ((System.ComponentModel.ISupportInitialize)(this.startOptionsGroup)).BeginInit();
            this.startOptionsGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ApplicationDirEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ArgumentsEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ExecutableEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.headerPanel)).BeginInit();
            this.headerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.headerPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nmpErrorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // startOptionsGroup
            // 
            this.startOptionsGroup.Controls.Add(this.ApplicationDirEdit);
            this.startOptionsGroup.Controls.Add(this.workingDirLabel);
            this.startOptionsGroup.Controls.Add(this.ArgumentsEdit);
            this.startOptionsGroup.Controls.Add(this.argumentsLabel);
            this.startOptionsGroup.Controls.Add(this.ApplicationDirBrowseButton);
            this.startOptionsGroup.Location = new System.Drawing.Point(20, 158);
            this.startOptionsGroup.Name = "startOptionsGroup";
            this.startOptionsGroup.Size = new System.Drawing.Size(480, 114);
            this.startOptionsGroup.TabIndex = 5;
            this.startOptionsGroup.Text = "Start options";
            // 
            // ApplicationDirEdit
            // 
            this.nmpErrorProvider.SetIconAlignment(this.ApplicationDirEdit, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            this.ApplicationDirEdit.Location = new System.Drawing.Point(18, 84);
            this.ApplicationDirEdit.Name = "ApplicationDirEdit";
            this.ApplicationDirEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.ApplicationDirEdit.Properties.ShowPopupShadow = false;
            this.ApplicationDirEdit.Size = new System.Drawing.Size(384, 20);
            this.ApplicationDirEdit.TabIndex = 3;
            this.ApplicationDirEdit.TextChanged += new System.EventHandler(this.EditorTextChanged);
            // 
            // workingDirLabel
            // 
            this.workingDirLabel.Location = new System.Drawing.Point(18, 68);
            this.workingDirLabel.Name = "workingDirLabel";
            this.workingDirLabel.Size = new System.Drawing.Size(89, 13);
            this.workingDirLabel.TabIndex = 2;
            this.workingDirLabel.Text = "Working directory:";
            // 
            // ArgumentsEdit
            // 
            this.nmpErrorProvider.SetIconAlignment(this.ArgumentsEdit, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            this.ArgumentsEdit.Location = new System.Drawing.Point(18, 42);
            this.ArgumentsEdit.Name = "ArgumentsEdit";
            this.ArgumentsEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.ArgumentsEdit.Properties.ShowPopupShadow = false;
            this.ArgumentsEdit.Size = new System.Drawing.Size(384, 20);
            this.ArgumentsEdit.TabIndex = 1;
            this.ArgumentsEdit.TextChanged += new System.EventHandler(this.EditorTextChanged);
            // 
            // argumentsLabel
            // 
            this.argumentsLabel.Location = new System.Drawing.Point(18, 26);
            this.argumentsLabel.Name = "argumentsLabel";
            this.argumentsLabel.Size = new System.Drawing.Size(124, 13);
            this.argumentsLabel.TabIndex = 0;
            this.argumentsLabel.Text = "Command line arguments:";
            // 
            // ApplicationDirBrowseButton
            // 
            this.ApplicationDirBrowseButton.Location = new System.Drawing.Point(406, 82);
            this.ApplicationDirBrowseButton.Name = "ApplicationDirBrowseButton";
            this.ApplicationDirBrowseButton.Size = new System.Drawing.Size(68, 23);
            this.ApplicationDirBrowseButton.TabIndex = 4;
            this.ApplicationDirBrowseButton.Text = "Browse...";
            this.ApplicationDirBrowseButton.Click += new System.EventHandler(this.ApplicationDirBrowseButton_Click);
            // 
            // ExecutableBrowseButton
            // 
            this.ExecutableBrowseButton.Location = new System.Drawing.Point(426, 128);
            this.ExecutableBrowseButton.Name = "ExecutableBrowseButton";
            this.ExecutableBrowseButton.Size = new System.Drawing.Size(68, 23);
            this.ExecutableBrowseButton.TabIndex = 4;
            this.ExecutableBrowseButton.Text = "Browse...";
            this.ExecutableBrowseButton.Click += new System.EventHandler(this.ExecutableBrowseButton_Click);
            // 
            // ExecutableEdit
            // 
            this.nmpErrorProvider.SetIconAlignment(this.ExecutableEdit, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            this.ExecutableEdit.Location = new System.Drawing.Point(20, 130);
            this.ExecutableEdit.Name = "ExecutableEdit";
            this.ExecutableEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.ExecutableEdit.Properties.ShowPopupShadow = false;
            this.ExecutableEdit.Size = new System.Drawing.Size(402, 20);
            this.ExecutableEdit.TabIndex = 3;
            this.ExecutableEdit.TextChanged += new System.EventHandler(this.EditorTextChanged);
            // 
            // executableLabel
            // 
            this.executableLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.executableLabel.Location = new System.Drawing.Point(20, 112);
            this.executableLabel.Name = "executableLabel";
            this.executableLabel.Size = new System.Drawing.Size(132, 13);
            this.executableLabel.TabIndex = 2;
            this.executableLabel.Text = "Full path to executable:";
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.descriptionLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.descriptionLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.descriptionLabel.Location = new System.Drawing.Point(20, 74);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(474, 34);
            this.descriptionLabel.TabIndex = 1;
            this.descriptionLabel.Text = ".NET Memory Profiler will launch the executable you specify.  Memory usage data will be presented when a heap snapshot is collected, and optionally also in real-time.";
            // 
            // headerPanel
            // 
            this.headerPanel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.headerPanel.Appearance.Options.UseBackColor = true;
            this.headerPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.headerPanel.Controls.Add(this.headerLabel);
            this.headerPanel.Controls.Add(this.headerPictureBox);
            this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.headerPanel.Location = new System.Drawing.Point(0, 0);
            this.headerPanel.Name = "headerPanel";
            this.headerPanel.Size = new System.Drawing.Size(512, 60);
            this.headerPanel.TabIndex = 0;
            // 
            // headerLabel
            // 
            this.headerLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.headerLabel.Location = new System.Drawing.Point(54, 20);
            this.headerLabel.Name = "headerLabel";
            this.headerLabel.Size = new System.Drawing.Size(240, 13);
            this.headerLabel.TabIndex = 0;
            this.headerLabel.Text = "Specify executable of application to profile";
            // 
            // headerPictureBox
            // 
            this.headerPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("S.Image")));
            this.headerPictureBox.Location = new System.Drawing.Point(8, 12);
            this.headerPictureBox.Name = "headerPictureBox";
            this.headerPictureBox.Size = new System.Drawing.Size(32, 32);
            this.headerPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.headerPictureBox.TabIndex = 0;
            this.headerPictureBox.TabStop = false;
            // 
            // nmpErrorProvider
            // 
            this.nmpErrorProvider.ContainerControl = this;
            // 
            // settingsPanel
            // 
            this.settingsPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.settingsPanel.Location = new System.Drawing.Point(0, 316);
            this.settingsPanel.Name = "settingsPanel";
            this.settingsPanel.Size = new System.Drawing.Size(512, 44);
            this.settingsPanel.TabIndex = 6;
            this.settingsPanel.SettingsChanged += new System.EventHandler(this.settingsPanel_SettingsChanged);
            // 
            // StartOptionsPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.settingsPanel);
            this.Controls.Add(this.startOptionsGroup);
            this.Controls.Add(this.ExecutableBrowseButton);
            this.Controls.Add(this.ExecutableEdit);
            this.Controls.Add(this.executableLabel);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.headerPanel);
            this.Name = "StartOptionsPage";
            ((System.ComponentModel.ISupportInitialize)(this.startOptionsGroup)).EndInit();
            this.startOptionsGroup.ResumeLayout(false);
            this.startOptionsGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ApplicationDirEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ArgumentsEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ExecutableEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.headerPanel)).EndInit();
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.headerPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nmpErrorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        static internal string BrowseForExecutable(string caption, string fileName, string initialDir,
            string filter, string defaultFileExt, IWin32Window parent)
        {
            // The using block disposes the dialog on every path out of it, including a cancel.
            using (System.Windows.Forms.OpenFileDialog openDialog = new System.Windows.Forms.OpenFileDialog())
            {
                // fileName must not be null, because its Length is read.
                string path = fileName;

                openDialog.InitialDirectory = initialDir;

                // A non-empty fileName overrides initialDir. For C:\apps\tool.exe, the dialog
                // opens in C:\apps with tool.exe filled in. For a root such as C:\,
                // GetDirectoryName returns null and initialDir is kept.
                if (path.Length > 0)
                {
                    try
                    {
                        string dir = System.IO.Path.GetDirectoryName(path);
                        string file = System.IO.Path.GetFileName(path);
                        if (dir != null)
                        {
                            openDialog.InitialDirectory = dir;
                            openDialog.FileName = file;
                        }
                    }
                    catch (Exception error)
                    {
                        // A failure to parse the path, such as invalid characters, leaves the
                        // dialog at initialDir. Only exceptions for which IsFatalException returns
                        // true propagate.
                        if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(error))
                            throw;
                    }
                }

                openDialog.DefaultExt = defaultFileExt;
                openDialog.Filter = filter;
                openDialog.Title = caption;

                if (openDialog.ShowDialog(parent) == System.Windows.Forms.DialogResult.OK)
                {
                    return openDialog.FileName;
                }
            }

            // An empty string, not null, signals that the dialog was cancelled.
            return "";
        }


        private void ApplicationDirBrowseButton_Click(object sender, System.EventArgs e)
        {

            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.SelectedPath = ApplicationDirEdit.Text;
                if (dialog.ShowDialog(this.TopLevelControl) == System.Windows.Forms.DialogResult.OK)
                {
                    // This assignment raises EditorTextChanged, which revalidates the page and
                    // sets appDirChanged.
                    ApplicationDirEdit.Text = dialog.SelectedPath;
                }
            }
        }

        private void EditorTextChanged(object sender, System.EventArgs e)
        {
            if (sender == ApplicationDirEdit)
                appDirChanged = true;
            if (sender == ArgumentsEdit)
                argsChanged = true;
            // Changing the executable blanks the working directory and the arguments, unless that
            // editor has already raised its own TextChanged.
            if (sender == ExecutableEdit)
            {
                if (!appDirChanged)
                    ApplicationDirEdit.Text = "";
                if (!argsChanged)
                    ArgumentsEdit.Text = "";
            }

            // Passing false clears icons on fields that have become valid, without adding new
            // ones.
            ValidateControls(false);
            this.OnControlsChanged(EventArgs.Empty);
        }

        private void settingsPanel_SettingsChanged(object sender, System.EventArgs e)
        {
            // Raised again with this page as the sender. Nothing happens when there are no
            // subscribers.
            if (SettingsChanged != null)
                SettingsChanged(this, e);
        }
    }
}
