/*
 * Provides a wizard page that collects the path of a XAML browser application to profile. OnLoad
 * fills the combo box from the ProfilerSettings WPF history and, unless the page is static,
 * selects the first entry. Typing or browsing changes the text, which runs a silent validation and
 * calls OnActiveChanged. Wizard, Project and StaticPage are forwarded to the embedded
 * profilePage1, and its profile button click is raised again as ActiveChanged.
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

	public class WPFControl : NextControl, IWizardPage {
		private ProfilePage profilePage1;
		private SimpleButton wpfApplicationBrowseButton;
		private ComboBoxEdit wpfApplicationTextBox;
		private LabelControl wpfApplicationLabel2;
		private LabelControl helpLabel;
		private PanelControl BasePanel;
		private LabelControl titleLabel;
		private PictureBox titleBoxBitmap;
		private ErrorProvider errorProvider;
		private System.ComponentModel.IContainer components;

		public WPFControl() {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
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

		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);

			StringHistory hist = ProfilerSettings.MostRecentWPF;
			this.wpfApplicationTextBox.Properties.Items.Clear();
			this.wpfApplicationTextBox.Properties.Items.AddRange(hist.GetStrings(false));
			if( !this.StaticPage && !hist.MostRecentIsEmpty ) 
				this.wpfApplicationTextBox.SelectedIndex = 0;
		}

		public string WPFApplication {
			get {
				return this.wpfApplicationTextBox.Text;
			}
			set {
				this.wpfApplicationTextBox.Text = value;
			}
		}

		/// <summary>
		/// With setErrorMessage false, an existing error is only cleared, never set. A path passes
		/// only when it is non-empty and names an existing file.
		/// </summary>
		public override bool ValidateControls(bool setErrorMessage) {
			bool result = true;
			if( this.WPFApplication.Length == 0 ) {
				if( setErrorMessage )
					errorProvider.SetError(
						this.wpfApplicationTextBox, 
						"You must specify a browser application to profile.");
				result = false;
			}
			else if( !File.Exists(this.WPFApplication) ) {
				if( setErrorMessage )
					errorProvider.SetError(
						this.wpfApplicationTextBox, 
						"The specified browser application does not exist.");
				result = false;
			}
			else
				errorProvider.SetError(this.wpfApplicationTextBox, null);
			return result;
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(WPFControl));
			this.profilePage1 = new ProfilePage();
			this.wpfApplicationBrowseButton = new SimpleButton();
			this.wpfApplicationTextBox = new ComboBoxEdit();
			this.wpfApplicationLabel2 = new LabelControl();
			this.helpLabel = new LabelControl();
			this.BasePanel = new PanelControl();
			this.titleLabel = new LabelControl();
			this.titleBoxBitmap = new System.Windows.Forms.PictureBox();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			((System.ComponentModel.ISupportInitialize)(this.wpfApplicationTextBox.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.BasePanel)).BeginInit();
			this.BasePanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.titleBoxBitmap)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// profilePage1
			// 
			this.profilePage1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.profilePage1.Location = new System.Drawing.Point(0, 292);
			this.profilePage1.Name = "profilePage1";
			this.profilePage1.Size = new System.Drawing.Size(512, 44);
			this.profilePage1.TabIndex = 12;
			this.profilePage1.profileButtonClick += new EventHandler(this.ProfileButtonClick);
			// 
			// wpfApplicationBrowseButton
			// 
			this.wpfApplicationBrowseButton.Location = new System.Drawing.Point(426, 128);
			this.wpfApplicationBrowseButton.Name = "wpfApplicationBrowseButton";
			this.wpfApplicationBrowseButton.Size = new System.Drawing.Size(68, 23);
			this.wpfApplicationBrowseButton.TabIndex = 11;
			this.wpfApplicationBrowseButton.Text = "Browse...";
			this.wpfApplicationBrowseButton.Click += new System.EventHandler(this.browseButton1_Click);
			// 
			// wpfApplicationTextBox
			// 
			this.wpfApplicationTextBox.Location = new System.Drawing.Point(20, 130);
			this.wpfApplicationTextBox.Name = "wpfApplicationTextBox";
            this.wpfApplicationTextBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.wpfApplicationTextBox.Properties.ShowPopupShadow = false;
			this.wpfApplicationTextBox.Size = new System.Drawing.Size(402, 20);
			this.wpfApplicationTextBox.TabIndex = 10;
			this.wpfApplicationTextBox.TextChanged += new EventHandler(this.wpfApplicationTextBox_TextChanged);
			// 
			// applicationLabel2
			// 
			this.wpfApplicationLabel2.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.wpfApplicationLabel2.Appearance.Options.UseFont = true;
			this.wpfApplicationLabel2.Location = new System.Drawing.Point(20, 112);
			this.wpfApplicationLabel2.Name = "wpfApplicationLabel2";
			this.wpfApplicationLabel2.Size = new System.Drawing.Size(180, 13);
			this.wpfApplicationLabel2.TabIndex = 9;
			this.wpfApplicationLabel2.Text = "Full path to browser application:";
			// 
			// detailsLabel
			// 
			this.helpLabel.Appearance.Options.UseTextOptions = true;
			this.helpLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
			this.helpLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.helpLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.helpLabel.Location = new System.Drawing.Point(20, 74);
			this.helpLabel.Name = "detailsLabel";
			this.helpLabel.Size = new System.Drawing.Size(474, 34);
			this.helpLabel.TabIndex = 8;
			this.helpLabel.Text = ".NET Memory Profiler will launch the browser application you specify.  Memory usag" +
				"e data will be presented when a heap snapshot is collected, and optionally also " +
				"in real-time.";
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
			this.BasePanel.TabIndex = 7;
			// 
			// staticLabel
			// 
			this.titleLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.titleLabel.Appearance.Options.UseFont = true;
			this.titleLabel.Location = new System.Drawing.Point(54, 20);
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.Size = new System.Drawing.Size(258, 13);
			this.titleLabel.TabIndex = 0;
			this.titleLabel.Text = "Specify the WPF browser application to profile";
			// 
			// titleBoxBitmap
			// 
			this.titleBoxBitmap.Image = ((System.Drawing.Image)(resources.GetObject("titleBoxBitmap.Image")));
			this.titleBoxBitmap.Location = new System.Drawing.Point(8, 12);
			this.titleBoxBitmap.Name = "titleBoxBitmap";
			this.titleBoxBitmap.Size = new System.Drawing.Size(32, 32);
			this.titleBoxBitmap.SizeMode = PictureBoxSizeMode.AutoSize;
			this.titleBoxBitmap.TabIndex = 0;
			this.titleBoxBitmap.TabStop = false;
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// WPFControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.profilePage1);
			this.Controls.Add(this.wpfApplicationBrowseButton);
			this.Controls.Add(this.wpfApplicationTextBox);
			this.Controls.Add(this.wpfApplicationLabel2);
			this.Controls.Add(this.helpLabel);
			this.Controls.Add(this.BasePanel);
			this.Name = "WPFControl";
			((System.ComponentModel.ISupportInitialize)(this.wpfApplicationTextBox.Properties)).EndInit();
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
		/// Unlike the static helper on the executable page, this writes the result straight into
		/// the text box, which runs validation through the TextChanged handler.
		/// </summary>
		internal void BrowseForStartupApplication() {
			using( OpenFileDialog browseDlg = new OpenFileDialog() ) {
				
				string applicationName = this.wpfApplicationTextBox.Text;
				browseDlg.InitialDirectory = ProfilerSettings.BrowseWPFDirectory;
				// An empty box leaves the dialog in the stored WPF browse directory.
				if( applicationName.Length > 0 ) {
					try {
						string path = System.IO.Path.GetDirectoryName(applicationName);
						// For "D:\Out\app.xbap" the dialog opens in "D:\Out". FileName gets the
						// full path rather than only the file name, and a null directory (a root
						// path) keeps the stored folder.
						if( path != null ) {
							browseDlg.InitialDirectory = path;
							browseDlg.FileName = applicationName;
						}
					}
					catch(Exception e) {
						// Malformed paths can make GetDirectoryName throw; only fatal exceptions
						// propagate, and the dialog still opens.
						if( ExceptionManager.IsFatalException(e) )
							throw;
						// Ignore invalid paths.
					}
				}
				
				browseDlg.DefaultExt = "xbap";
				browseDlg.Filter = "XAML Browser Application|*.xbap";
				browseDlg.Title = "Profile WPF Bwowser Application";
				// On cancel the box keeps its current text.
				if( browseDlg.ShowDialog((IWin32Window)this.TopLevelControl) == DialogResult.OK ) {
					wpfApplicationTextBox.Text = browseDlg.FileName;
				}
			}
		}

		#region Event Handlers
		private void browseButton1_Click(object sender, System.EventArgs e) {
			this.BrowseForStartupApplication();
		}
		
		/// <summary>
		/// Validates without showing errors so the icon disappears once the path becomes valid, and
		/// calls OnActiveChanged.
		/// </summary>
		private void wpfApplicationTextBox_TextChanged(object sender, System.EventArgs e) {
			this.ValidateControls(false);
			this.OnActiveChanged(EventArgs.Empty);
		}
		#endregion

		#region IWizardPage Interface
		public ProfilerWizard Wizard {
			get {
				return this.profilePage1.Wizard;
			}
			set {
				this.profilePage1.Wizard = value;
			}
		}

		public ProfilerProject Project {
			get {
				return this.profilePage1.Project;
			}
			set {
				this.profilePage1.Project = value;
			}
		}

		public bool StaticPage {
			get {
				return this.profilePage1.StaticPage;
			}
			set {
				this.profilePage1.StaticPage = value;
			}
		}

		public event EventHandler ActiveChanged;
		#endregion

		#region Events
		/// <summary>
		/// The sender is replaced with this page, but profilePage1's event arguments are passed on.
		/// </summary>
		private void ProfileButtonClick(object sender, EventArgs e) {
			if( this.ActiveChanged != null )
				this.ActiveChanged(this, e);
		}
		#endregion

	}
}
