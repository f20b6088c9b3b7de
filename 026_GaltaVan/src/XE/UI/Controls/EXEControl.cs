/*
 * Provides a wizard page that collects the executable to profile, its command-line arguments and
 * its working directory. OnLoad fills the three combo boxes from the ProfilerSettings history
 * lists and, unless the page is static, selects each list's first entry. Every text change runs a
 * silent validation and calls OnActiveChanged, and a new executable clears the arguments and
 * working directory unless the user has edited them. Wizard, Project and StaticPage are forwarded
 * to the embedded profilePage1, whose profile button click is raised again as ActiveChanged.
 */
namespace XE.UI.Controls {
	using System;
	using System.IO;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using GaltaVan.Diagnostics;
	using GaltaVan.Profiler;

	using DevExpress.Utils;
	using DevExpress.XtraEditors;
	using DevExpress.XtraEditors.Repository;
	
	public class EXEControl : NextControl, IWizardPage {
		private GroupControl startOptionsGroup;
		private LabelControl label1;
		private ComboBoxEdit workingDirTextBox;
		private LabelControl label2;
		private ComboBoxEdit argsTextBox;
		private LabelControl label3;
		private SimpleButton browseButton2;
		private SimpleButton browseButton1;
		private ComboBoxEdit startupTextBox;
		private LabelControl helpLabel;
		private PanelControl BasePanel;
		private LabelControl titleLabel;
		private PictureBox titleBoxBitmap;
		private ErrorProvider errorProvider;
		private System.ComponentModel.IContainer components;
		private ProfilePage profilePage1;

		/// <summary>
		/// Set once the user edits the matching box, so a later change of executable no longer
		/// wipes that box.
		/// </summary>
		private bool WorkingDirModified;
		private bool ArgTextModified;

		public EXEControl() {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);

			// The executable box is filled first: if its selection fires textBox_TextChanged, the
			// clearing of the arguments and working directory happens before those boxes get their
			// own history entries.
			StringHistory appHist = ProfilerSettings.MostRecentApp;
			this.startupTextBox.Properties.Items.Clear();
			this.startupTextBox.Properties.Items.AddRange(appHist.GetStrings(false));
			if( !this.StaticPage && !appHist.MostRecentIsEmpty ) 
				this.startupTextBox.SelectedIndex = 0;

			StringHistory argHist = ProfilerSettings.MostRecentArg;
			this.argsTextBox.Properties.Items.Clear();
			this.argsTextBox.Properties.Items.AddRange(argHist.GetStrings(false));
			if( !this.StaticPage && !argHist.MostRecentIsEmpty ) 
				this.argsTextBox.SelectedIndex = 0;

			StringHistory wdHist = ProfilerSettings.MostRecentWorkingDir;
			this.workingDirTextBox.Properties.Items.Clear();
			this.workingDirTextBox.Properties.Items.AddRange(wdHist.GetStrings(false));
			if( !this.StaticPage && !wdHist.MostRecentIsEmpty ) 
				this.workingDirTextBox.SelectedIndex = 0;

			// Selecting history entries above can fire textBox_TextChanged and set these flags, so
			// they are reset to treat the prefilled values as unedited.
			this.WorkingDirModified = false;
			this.ArgTextModified = false;
		}

		protected override void ScaleControl(System.Drawing.SizeF factor, System.Windows.Forms.BoundsSpecified specified) {
	
			base.ScaleControl (factor, specified);
		}


		public string WorkingDirectory {
			get {
				return this.workingDirTextBox.Text;
			}
			set {
				this.workingDirTextBox.Text = value;
			}
		}

		public string CommandLineArgs {
			get {
				return this.argsTextBox.Text;
			}
			set {
				this.argsTextBox.Text = value;
			}
		}

		public string StartupEXE {
			get {
				return this.startupTextBox.Text;
			}
			set {
				this.startupTextBox.Text = value;
			}
		}
        /// <summary>
        /// With setErrorMessage false, errors are only cleared and never shown, so live typing
        /// removes stale icons without flagging fields the user has not finished.
        /// </summary>
        public override bool ValidateControls(bool setErrorMessage)
        {
			bool result = true;
			if( this.StartupEXE.Length == 0 ) {
				if( setErrorMessage )
					errorProvider.SetError(
						this.startupTextBox, 
						"You must specify an executable to profile.");
				result = false;
			}
			else if( !File.Exists(this.StartupEXE) ) {
				if( setErrorMessage )
					errorProvider.SetError(
						this.startupTextBox, 
						"The specified executable does not exist.");
				result = false;
			}
			else
				errorProvider.SetError(this.startupTextBox, null);

			// An empty working directory is accepted; only a non-empty path that is not an
			// existing directory fails.
			if( this.WorkingDirectory.Length > 0
				&& !Directory.Exists(this.WorkingDirectory) ) {
				if( setErrorMessage )
					errorProvider.SetError(
						this.workingDirTextBox, 
						"The specified working directory does not exist.");
				result = false;
			}
			else
				errorProvider.SetError(this.workingDirTextBox, null);

			return result;
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

        #region Component Designer generated code

        
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EXEControl));
            this.browseButton1 = new DevExpress.XtraEditors.SimpleButton();
            this.startupTextBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.startOptionsGroup = new DevExpress.XtraEditors.GroupControl();
            this.browseButton2 = new DevExpress.XtraEditors.SimpleButton();
            this.workingDirTextBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.label1 = new DevExpress.XtraEditors.LabelControl();
            this.argsTextBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.label2 = new DevExpress.XtraEditors.LabelControl();
            this.label3 = new DevExpress.XtraEditors.LabelControl();
            this.helpLabel = new DevExpress.XtraEditors.LabelControl();
            this.BasePanel = new DevExpress.XtraEditors.PanelControl();
            this.titleLabel = new DevExpress.XtraEditors.LabelControl();
            this.titleBoxBitmap = new System.Windows.Forms.PictureBox();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.profilePage1 = new XE.UI.Controls.ProfilePage();
            ((System.ComponentModel.ISupportInitialize)(this.startOptionsGroup)).BeginInit();
            this.startOptionsGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.startupTextBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.workingDirTextBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.argsTextBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.BasePanel)).BeginInit();
            this.BasePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.titleBoxBitmap)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // browseButton1
            // 
            this.browseButton1.Location = new System.Drawing.Point(426, 128);
            this.browseButton1.Name = "browseButton1";
            this.browseButton1.Size = new System.Drawing.Size(68, 23);
            this.browseButton1.TabIndex = 4;
            this.browseButton1.Text = "Browse...";
            this.browseButton1.Click += new System.EventHandler(this.browseButton1_Click);
            // 
            // startupTextBox
            // 
            this.errorProvider.SetIconAlignment(this.startupTextBox, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            this.startupTextBox.Location = new System.Drawing.Point(20, 130);
            this.startupTextBox.Name = "startupTextBox";
            this.startupTextBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.startupTextBox.Properties.ShowPopupShadow = false;
            this.startupTextBox.Size = new System.Drawing.Size(402, 20);
            this.startupTextBox.TabIndex = 3;
            this.startupTextBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // startOptionsGroup
            // 
            this.startOptionsGroup.Controls.Add(this.browseButton2);
            this.startOptionsGroup.Controls.Add(this.workingDirTextBox);
            this.startOptionsGroup.Controls.Add(this.label1);
            this.startOptionsGroup.Controls.Add(this.argsTextBox);
            this.startOptionsGroup.Controls.Add(this.label2);
            this.startOptionsGroup.Location = new System.Drawing.Point(20, 158);
            this.startOptionsGroup.Name = "startOptionsGroup";
            this.startOptionsGroup.Size = new System.Drawing.Size(480, 114);
            this.startOptionsGroup.TabIndex = 5;
            this.startOptionsGroup.Text = "Start options";
            // 
            // browseButton2
            // 
            this.browseButton2.Location = new System.Drawing.Point(406, 82);
            this.browseButton2.Name = "browseButton2";
            this.browseButton2.Size = new System.Drawing.Size(68, 23);
            this.browseButton2.TabIndex = 4;
            this.browseButton2.Text = "Browse...";
            this.browseButton2.Click += new System.EventHandler(this.browseButton2_Click);
            // 
            // workingDirTextBox
            // 
            this.errorProvider.SetIconAlignment(this.workingDirTextBox, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            this.workingDirTextBox.Location = new System.Drawing.Point(18, 84);
            this.workingDirTextBox.Name = "workingDirTextBox";
            this.workingDirTextBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.workingDirTextBox.Properties.ShowPopupShadow = false;
            this.workingDirTextBox.Size = new System.Drawing.Size(384, 20);
            this.workingDirTextBox.TabIndex = 3;
            this.workingDirTextBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(18, 68);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(89, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Working directory:";
            // 
            // argsTextBox
            // 
            this.errorProvider.SetIconAlignment(this.argsTextBox, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            this.argsTextBox.Location = new System.Drawing.Point(18, 42);
            this.argsTextBox.Name = "argsTextBox";
            this.argsTextBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.argsTextBox.Properties.ShowPopupShadow = false;
            this.argsTextBox.Size = new System.Drawing.Size(384, 20);
            this.argsTextBox.TabIndex = 1;
            this.argsTextBox.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(18, 26);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(124, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Command line arguments:";
            // 
            // label3
            // 
            this.label3.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(20, 112);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(132, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Full path to executable:";
            // 
            // detailsLabel
            // 
            this.helpLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.helpLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.helpLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.helpLabel.Location = new System.Drawing.Point(20, 74);
            this.helpLabel.Name = "helpLabel";
            this.helpLabel.Size = new System.Drawing.Size(474, 34);
            this.helpLabel.TabIndex = 1;
            this.helpLabel.Text = ".NET Memory Profiler will launch the executable you specify.  Memory usage data will be presented when a heap snapshot is collected, and optionally also in real-time.";
            // 
            // BasePanel
            // 
            this.BasePanel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.BasePanel.Appearance.Options.UseBackColor = true;
            this.BasePanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.BasePanel.Controls.Add(this.titleLabel);
            this.BasePanel.Controls.Add(this.titleBoxBitmap);
            this.BasePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.BasePanel.Location = new System.Drawing.Point(0, 0);
            this.BasePanel.Name = "BasePanel";
            this.BasePanel.Size = new System.Drawing.Size(512, 60);
            this.BasePanel.TabIndex = 0;
            // 
            // staticLabel
            // 
            this.titleLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.titleLabel.Location = new System.Drawing.Point(54, 20);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(240, 13);
            this.titleLabel.TabIndex = 0;
            this.titleLabel.Text = "Specify executable of application to profile";
            // 
            // titleBoxBitmap
            // 
            this.titleBoxBitmap.Image = ((System.Drawing.Image)(resources.GetObject("titleBoxBitmap.Image")));
            this.titleBoxBitmap.Location = new System.Drawing.Point(8, 12);
            this.titleBoxBitmap.Name = "titleBoxBitmap";
            this.titleBoxBitmap.Size = new System.Drawing.Size(32, 32);
            this.titleBoxBitmap.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.titleBoxBitmap.TabIndex = 0;
            this.titleBoxBitmap.TabStop = false;
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // profilePage1
            // 
            this.profilePage1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.profilePage1.Location = new System.Drawing.Point(0, 316);
            this.profilePage1.Name = "profilePage1";
            this.profilePage1.Size = new System.Drawing.Size(512, 44);
            this.profilePage1.TabIndex = 6;
            this.profilePage1.profileButtonClick += new System.EventHandler(this.ProfileButtonClick);
            // 
            // EXEControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.profilePage1);
            this.Controls.Add(this.startOptionsGroup);
            this.Controls.Add(this.browseButton1);
            this.Controls.Add(this.startupTextBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.helpLabel);
            this.Controls.Add(this.BasePanel);
            this.Name = "EXEControl";
            ((System.ComponentModel.ISupportInitialize)(this.startOptionsGroup)).EndInit();
            this.startOptionsGroup.ResumeLayout(false);
            this.startOptionsGroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.startupTextBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.workingDirTextBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.argsTextBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.BasePanel)).EndInit();
            this.BasePanel.ResumeLayout(false);
            this.BasePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.titleBoxBitmap)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
		#endregion


		/// <summary>
		/// Returns the chosen file path, or an empty string when the dialog is cancelled, so
		/// callers test Length before using it.
		/// </summary>
		internal static string BrowseForStartupEXE(string text, string exeName, string initialDirectory, string filter, string extension, IWin32Window owner) {
			using( OpenFileDialog browseDlg = new OpenFileDialog() ) {
			
					
				string currentEXE = exeName;
				browseDlg.InitialDirectory = initialDirectory;
				// Opening the dialog in the current executable's folder overrides
				// initialDirectory. For "C:\Apps\tool.exe" it opens in "C:\Apps" with "tool.exe"
				// preselected.
				if( currentEXE.Length > 0 ) {
					try {
						string path = System.IO.Path.GetDirectoryName(currentEXE);
						string name = System.IO.Path.GetFileName(currentEXE);
						// GetDirectoryName gives null for a root path, in which case
						// initialDirectory is kept.
						if( path != null ) {
							browseDlg.InitialDirectory = path;
							browseDlg.FileName = name;
						}
					}
					catch(Exception e) {
						// Path parsing can throw on malformed text; only fatal exceptions
						// propagate and the dialog still opens.
						if( ExceptionManager.IsFatalException(e) )
							throw;
						// Ignore invalid paths.
					}
				}
				
				browseDlg.DefaultExt = extension;
				browseDlg.Filter = filter;
				browseDlg.Title = text;
				if( browseDlg.ShowDialog(owner) == DialogResult.OK ) {
					return browseDlg.FileName;
				}
			}
			return "";
		}

		private void browseButton1_Click(object sender, System.EventArgs e) {
			string path = BrowseForStartupEXE("Profile Application", this.startupTextBox.Text, ProfilerSettings.BrowseExeDirectory, ".NET Application|*.exe", "exe", this.TopLevelControl );
			// A cancelled dialog leaves the typed executable unchanged.
			if( path.Length > 0 ) {
				this.startupTextBox.Text = path;
			}
		}

		private void browseButton2_Click(object sender, System.EventArgs e) {
			using( FolderBrowserDialog browseDlg = new FolderBrowserDialog() ) {
			
				browseDlg.SelectedPath = this.workingDirTextBox.Text;
				if( browseDlg.ShowDialog( this.TopLevelControl ) == DialogResult.OK ) {
					this.workingDirTextBox.Text = browseDlg.SelectedPath;
				}
			}
		}
		
		/// <summary>
		/// Shared by all three combo boxes.
		/// </summary>
		private void textBox_TextChanged(object sender, System.EventArgs e) {
			if( sender == workingDirTextBox )
				this.WorkingDirModified = true;
			if( sender == argsTextBox )
				this.ArgTextModified = true;
			// Example: the user types arguments and then picks another executable; ArgTextModified
			// is true, so the arguments stay, while the untouched working directory is cleared.
			if( sender == startupTextBox ) {
				if( !this.WorkingDirModified )
					this.workingDirTextBox.Text = "";
				if( !this.ArgTextModified )
					this.argsTextBox.Text = "";
			}
			this.ValidateControls(false);
			this.OnActiveChanged(EventArgs.Empty);
		}

		#region IWizardPage Members

		public ProfilerWizard Wizard {
			get {
				return profilePage1.Wizard;
			}
			set {
				profilePage1.Wizard = value;
			}
		}

		public ProfilerProject Project {
			get {
				return profilePage1.Project;
			}
			set {
				profilePage1.Project = value;
			}
		}

		public bool StaticPage {
			get {
				return profilePage1.StaticPage;
			}
			set {
				profilePage1.StaticPage = value;
			}
		}

		public event EventHandler ActiveChanged;

		/// <summary>
		/// The profile button is reported through the same ActiveChanged event that text edits
		/// trigger, with profilePage1's event arguments passed on.
		/// </summary>
		private void ProfileButtonClick(object sender, EventArgs e) {
			if( this.ActiveChanged != null )
				this.ActiveChanged(this, e);
		}
		#endregion

	}
}
