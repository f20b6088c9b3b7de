/*
 * Adds a "Tree" paint style for banded grid views to a custom grid control, and provides two
 * dialogs: one for registration and one for reporting errors. The registration dialog passes the
 * name and key to a native function. On each text edit it calls the same function in check-only
 * mode, and it grows or shrinks the form to show or hide a panel for earlier registration details.
 * The error report form wraps an ErrorReporter. It builds the report text from the head and tail
 * of a log file, reports the user declined earlier, OS and runtime versions, the host address and
 * the user's description. A static list of declined reports is shared by all instances; it is
 * added to on "Don't send" and cleared after a successful send.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.XPath;

using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Registrator;
using DevExpress.XtraGrid.Repository;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.BandedGrid.Drawing;
using DevExpress.XtraGrid.Views.BandedGrid.ViewInfo;
using DevExpress.XtraGrid.Views.Grid;

using GaltaVan.Diagnostics;

namespace SharedPresentation
{
    /// <summary>
    /// Grid control whose view registry also holds CustomBandedGridRegistrator, so banded views
    /// created in it can select the "Tree" paint style.
    /// </summary>
    internal sealed class CustomGridControl : GridControl
    {
        /// <summary>
        /// Registers the custom banded grid view in addition to the default views.
        /// </summary>
        /// <param name="coll">View infos to be added.</param>
        protected override void RegisterAvailableViewsCore(InfoCollection coll)
        {
            // The base call runs first so the default views stay registered, and the custom
            // registrator is added alongside them.
            base.RegisterAvailableViewsCore(coll);
            coll.Add(new CustomBandedGridRegistrator());
        }
    }

    /// <summary>
    /// This dynamically adds a new BandGrid paintstyle.
    /// </summary>
    public class CustomBandedGridRegistrator : BandedGridInfoRegistrator
    {
        /// <summary>
        /// Adds a custom view paint style to the view infos.
        /// </summary>
        protected override void RegisterViewPaintStyles()
        {
            // The base styles are registered first, so "Tree" is an extra choice and replaces none
            // of them.
            base.RegisterViewPaintStyles();
            PaintStyles.Add(new TreePaintStyle());
        }
    }

    /// <summary>
    /// This paintstyle uses the BandedGridWindowsXPElementsPainter.
    /// </summary>
    public class TreePaintStyle : BandedGridPaintStyle
    {
        /// <summary>
        /// Creates a painter.
        /// </summary>
        /// <param name="view">View object that needs the painter.</param>
        /// <returns>A painter.</returns>
        public override DevExpress.XtraGrid.Views.Grid.Drawing.GridElementsPainter CreateElementsPainter(BaseView view)
        {
            // Each call returns a new stock XP banded painter for the given view.
            return new BandedGridWindowsXPElementsPainter(view);
        }

        /// <summary>
        /// The name of this paint style.
        /// </summary>
        public override string Name
        {
            // Views select this style by this name.
            get { return "Tree"; }
        }
    }

    /// <summary>
    /// A BandedGridWindowsXPElementsPainter with an overridable group row painter.
    /// </summary>
    public class CustomWindowsXpElementsPainter : BandedGridWindowsXPElementsPainter
    {
        /// <summary>
        /// Creates an instance.
        /// </summary>
        /// <param name="view">Banded grid view.</param>
        public CustomWindowsXpElementsPainter(BaseView view) : base( view)
        {
        }

        /// <summary>
        /// Creates the group row painter.
        /// </summary>
        /// <returns>A group row painter.</returns>
        protected override DevExpress.XtraGrid.Drawing.GridGroupRowPainter CreateGroupRowPainter()
        {
            return base.CreateGroupRowPainter();
        }
    }

    /// <summary>
    /// Form for entering the registration name and registration key.
    /// </summary>
    public class RegistrationForm : DialogBase
    {
        private LabelControl label1;
        private LabelControl label2;
        private LabelControl label3;
        private LabelControl label4;
        private Button btnRegister;
        private Button btnCancel;

        /// <summary>
        /// Container for designer-created components; Dispose releases it when it is not null.
        /// </summary>
        private Container components = null;
        private TextBox txtName;
        private TextBox txtKey;
        private TextBox txtKeySE;
        private TextBox txtNameSE;
        private Panel panelSE;
        private LabelControl label5;
        private LabelControl label6;
        private LabelControl label7;

        /// <summary>
        /// True while the client height includes panelSE, so the grow and shrink steps in
        /// UpdateUpgradePanel each run only once per change of state.
        /// </summary>
        private bool upgradePanelVisible;
        /// <summary>
        /// Read only in OnRegisterClick to choose which success message to show; the dialog itself
        /// never sets it.
        /// </summary>
        private bool restartRequired;

        /// <summary>
        /// Calls the native licensing code with the name and key from the UI.
        /// </summary>
        /// <param name="name">The name entered.</param>
        /// <param name="key">The key.</param>
        /// <param name="seName">The name for an earlier key.</param>
        /// <param name="seKey">The value for an earlier key.</param>
        [DllImport("ProfilerCallBack")]
        private static extern int UpdateProfiler([MarshalAs(UnmanagedType.LPWStr)] string name, [MarshalAs(UnmanagedType.LPWStr)] string key, [MarshalAs(UnmanagedType.LPWStr)] string seName, [MarshalAs(UnmanagedType.LPWStr)] string seKey, bool bRegister);

        /// <summary>
        /// The form constructor disables the SE part.
        /// </summary>
        public RegistrationForm()
        {
            // The designer lays the form out with the panel included: 344 pixels of client height
            // with a 140 pixel panel. Subtracting the panel height gives 204, which matches
            // upgradePanelVisible starting as false.
            InitializeComponent();
            Size sz = ClientSize;
            ClientSize = new Size(sz.Width, sz.Height - panelSE.Height);
            panelSE.Visible = false;
        }

        /// <summary>
        /// Resize the form when changing font.
        /// </summary>
        /// <param name="factor">Scaling factor.</param>
        /// <param name="specified">Specified scaling parameters.</param>
        protected override void ScaleControl(SizeF factor, System.Windows.Forms.BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);
        }

        /// <summary>
        /// Gets or sets whether the program must be restarted for a new registration to take effect.
        /// </summary>
        public bool RestartRequired
        {
            set { restartRequired = value; }
            get { return restartRequired; }
        }

        /// <summary>
        /// Disposes the designer container, if any, before the base form releases its own
        /// resources.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Auto-generated code. Don't change-
        /// </summary>
        private void InitializeComponent()
        {
            label1 = new LabelControl();
            label2 = new LabelControl();
            label3 = new LabelControl();
            txtName = new TextBox();
            txtKey = new TextBox();
            label4 = new LabelControl();
            btnRegister = new Button();
            this.btnCancel = new Button();
            panelSE = new Panel();
            label5 = new LabelControl();
            txtKeySE = new TextBox();
            txtNameSE = new TextBox();
            label6 = new LabelControl();
            label7 = new LabelControl();
            panelSE.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            label1.Location = new System.Drawing.Point(14, 16);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(216, 13);
            label1.TabIndex = 0;
            label1.Text = "Enter registration name and registration key.";
            // 
            // label2
            // 
            label2.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            label2.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            label2.Location = new System.Drawing.Point(14, 34);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(260, 39);
            label2.TabIndex = 1;
            label2.Text = "NOTE! The registration name must be entered exactly the same as the name used wh" +
                "en the license was purchased.";
            // 
            // label3
            // 
            label3.Location = new System.Drawing.Point(14, 88);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(91, 13);
            label3.TabIndex = 2;
            label3.Text = "Registration name:";
            // 
            // txtName
            // 
            txtName.Location = new System.Drawing.Point(14, 104);
            txtName.Name = "txtName";
            txtName.Size = new System.Drawing.Size(260, 21);
            txtName.TabIndex = 3;
            txtName.TextChanged += new EventHandler(OnNameTextChanged);
            // 
            // txtKey
            // 
            txtKey.Location = new System.Drawing.Point(14, 146);
            txtKey.Name = "txtKey";
            txtKey.Size = new System.Drawing.Size(260, 21);
            txtKey.TabIndex = 5;
            txtKey.TextChanged += new EventHandler(OnKeyTextChanged);
            // 
            // label4
            // 
            label4.Location = new System.Drawing.Point(14, 130);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(82, 13);
            label4.TabIndex = 4;
            label4.Text = "Registration key:";
            // 
            // btnRegister
            // 
            btnRegister.Anchor = (AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Left);
            btnRegister.FlatStyle = FlatStyle.System;
            btnRegister.Location = new System.Drawing.Point(122, 314);
            btnRegister.Name = "btnRegister";
            btnRegister.Size = new System.Drawing.Size(75, 23);
            btnRegister.TabIndex = 7;
            btnRegister.Text = "OK";
            btnRegister.Click += new EventHandler(OnRegisterClick);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = (AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Left);
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.FlatStyle = FlatStyle.System;
            this.btnCancel.Location = new System.Drawing.Point(202, 314);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "Cancel";
            // 
            // panelSE
            // 
            panelSE.Controls.Add(label5);
            panelSE.Controls.Add(txtKeySE);
            panelSE.Controls.Add(txtNameSE);
            panelSE.Controls.Add(label6);
            panelSE.Controls.Add(label7);
            panelSE.Location = new System.Drawing.Point(2, 166);
            panelSE.Name = "panelSE";
            panelSE.Size = new System.Drawing.Size(282, 140);
            panelSE.TabIndex = 6;
            // 
            // label5
            // 
            label5.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            label5.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            label5.Location = new System.Drawing.Point(12, 8);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(260, 39);
            label5.TabIndex = 0;
            label5.Text = "The entered registration key is a key for an upgrade, please enter registration" +
                " information for the previous version below:";
            // 
            // txtKeySE
            // 
            txtKeySE.Location = new System.Drawing.Point(12, 112);
            txtKeySE.Name = "txtKeySE";
            txtKeySE.Size = new System.Drawing.Size(260, 21);
            txtKeySE.TabIndex = 4;
            // 
            // txtNameSE
            // 
            txtNameSE.Location = new System.Drawing.Point(12, 70);
            txtNameSE.Name = "txtNameSE";
            txtNameSE.Size = new System.Drawing.Size(260, 21);
            txtNameSE.TabIndex = 2;
            // 
            // label6
            // 
            label6.Location = new System.Drawing.Point(12, 96);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(191, 13);
            label6.TabIndex = 3;
            label6.Text = "Registration key  (for standard edition):";
            // 
            // label7
            // 
            label7.Location = new System.Drawing.Point(12, 54);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(197, 13);
            label7.TabIndex = 1;
            label7.Text = "Registration name (for standard edition):";
            // 
            // RegistrationForm
            // 
            this.AcceptButton = this.btnRegister;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(288, 344);
            this.Controls.Add(panelSE);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnRegister);
            this.Controls.Add(txtKey);
            this.Controls.Add(txtName);
            this.Controls.Add(label4);
            this.Controls.Add(label3);
            this.Controls.Add(label2);
            this.Controls.Add(label1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RegistrationForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Enter Registration Key";
            panelSE.ResumeLayout(false);
            panelSE.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Determines the licensing code response.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void OnRegisterClick(object sender, EventArgs e)
        {
            // Passing true asks the native side to register, not just classify the key. The
            // earlier-version fields are always sent; their text is kept while the panel is
            // hidden.
            int res = UpdateProfiler(txtName.Text, txtKey.Text, txtNameSE.Text, txtKeySE.Text, true);
            // Return codes handled here: 0 is success, 1 means earlier registration data is
            // missing or invalid, 2 means the evaluation was extended, 3 and 4 mean the extension
            // was not applied. Any other value is a general failure.
            if (res == 0)
            {
                if (restartRequired)
                {
                    MessageBox.Show(this,"Registration successful.\r\n\r\nYou need to restart the program for the new registration information to take effect.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show(this,"Registration successful.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                // Setting DialogResult closes the modal dialog. Codes 1, 3, 4 and the fallback
                // branch leave the dialog open so the user can correct the input.
                DialogResult = DialogResult.OK;
            }
            else if (res == 1)
            {
                MessageBox.Show(this,"Registration failed. Registration information for previous version is missing or invalid.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else if (res == 2)
            {
                MessageBox.Show(this, "Evaluation period has been successfully extended.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // An evaluation extension also counts as a successful result, so the dialog
                // closes.
                DialogResult = DialogResult.OK;
            }
            else if (res == 3)
            {
                MessageBox.Show(this, "The extended evaluation has already expired.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (res == 4)
            {
                MessageBox.Show(this, "The current evaluation period is longer than the extended, extension is ignored.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show(this, "Registration failed. Check that registration name and key are entered correctly.", ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }            
        }

        /// <summary>
        /// Shows or hides the panel for the previous registration information,
        /// depending on what kind of key has been entered.
        /// </summary>
        private void UpdateUpgradePanel()
        {
            // Passing false only checks the entered key, with empty earlier-version values. Only
            // codes 1 and 6 show the panel, and only code 0 hides it.
            int res = UpdateProfiler( txtName.Text, txtKey.Text, "", "", false);
            if (res == 1 || res == 6)
            {
                // Without this guard, every keystroke that still yields 1 or 6 would add the panel
                // height again.
                if (!upgradePanelVisible)
                {
                    Size sz = ClientSize;
                    ClientSize = new Size(sz.Width, sz.Height + panelSE.Height);
                    // The label texts are set only when the panel first appears: code 1 asks for
                    // an earlier version's data, and code 6 asks for standard edition data.
                    if (res == 1)
                    {
                        label5.Text = "The entered registration key is a key for an upgrade, please enter registration information for the previous version below:";
                        label7.Text = "Registration name (for v2.x):";
                        label6.Text = "Registration key (for v2.x):";
                    }
                    else
                    {
                        label5.Text = "The entered registration key is a key for an edition upgrade, please enter registration information for the standard edition below:";
                        label7.Text = "Registration name (for standard edition):";
                        label6.Text = "Registration key (for standard edition):";
                    }
                    panelSE.Visible = true;
                    upgradePanelVisible = true;
                }
            }
            else if (res == 0 && upgradePanelVisible)
            {
                // The panel is hidden only when the check returns 0. Any other code leaves the
                // panel as it is. Example: 344 pixels shrinks back to 204.
                Size sz = ClientSize;
                ClientSize = new Size(sz.Width, sz.Height - panelSE.Height);
                panelSE.Visible = false;
                upgradePanelVisible = false;
            }
        }

        /// <summary>
        /// Updates the upgrade panel when the name changes.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void OnNameTextChanged(object sender, EventArgs e)
        {
            // Each edit of the name runs a native check, because the key type can depend on both
            // fields.
            UpdateUpgradePanel();
        }

        /// <summary>
        /// Updates the upgrade panel when the key changes.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void OnKeyTextChanged(object sender, EventArgs e)
        {
            // Each edit of the key runs the same check as a name edit.
            UpdateUpgradePanel();
        }
    }

    /// <summary>
    /// Code for the error report form. This is used when the program crashes, and it contains
    /// collected information about the error.
    /// </summary>
    public partial class ErrorReportForm : Form
    {
        /// <summary>
        /// The number of lines taken from the start of the log file.
        /// </summary>
        private const int HeadLineCount = 50;
        /// <summary>
        /// The maximum number of lines kept from the end of the log file.
        /// </summary>
        private const int TailLineCount = 200;
        private Label label1;
        private LinkLabel linkLabel1;
        private TextBox textBoxDescription;
        private Button buttonSend;
        private Button buttonDontSend;
        private Label label5;
        private Label label6;
        private Label label2;
        private Label label4;
        private System.ComponentModel.Container components;
        private TextBox textBoxEmail;
        /// <summary>
        /// Holds the exception, the description and the contact address that are submitted. It is
        /// created once per form in the constructor.
        /// </summary>
        private ErrorReporter reporter;
        private CheckBox checkBoxIncludeLog;
        /// <summary>
        /// Static and shared by every instance. It holds the summary and description of reports the
        /// user declined, and every access locks its SyncRoot.
        /// </summary>
        private static ArrayList previousExceptions = new ArrayList();
        /// <summary>
        /// The modal dialog shown while the report is submitted.
        /// </summary>
        private ProgressForm progressForm;
        /// <summary>
        /// Both fields are reset before each submission and read after the progress dialog closes.
        /// </summary>
        private string resultMessage;
        private bool failed;

        /// <summary>
        /// Initializes a new instance of the ErrorReportForm class.
        /// </summary>
        /// <param name="e">The unhandled exception that occurred.</param>
        public ErrorReportForm(Exception e)
        {
            InitializeComponent();
            // The reporter receives the report address, a report label and a flag; what they
            // control is decided inside ErrorReporter.
            reporter = new ErrorReporter("http://support.exemplar.example/BugReportUrl.txt",
                "External report", true);
            reporter.SetException(e, false, "{0}.{1}.{2}.{3}");
            reporter.ThankYouText = "Thank you for telling Exemplar Labs about this problem.";
            reporter.ProductName = ".NET Memory Profiler";
            reporter.Category = "General";
        }

        /// <summary>
        /// Lets callers replace the headline that InitializeComponent loads from resources.
        /// </summary>
        public string MessageText
        {
            get
            {
                return label1.Text;
            }
            set
            {
                label1.Text = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the basic parts of the form.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( ErrorReportForm ) );
            this.label1 = new System.Windows.Forms.Label();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.textBoxDescription = new System.Windows.Forms.TextBox();
            this.buttonSend = new System.Windows.Forms.Button();
            this.buttonDontSend = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.textBoxEmail = new System.Windows.Forms.TextBox();
            this.checkBoxIncludeLog = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.FlatStyle = FlatStyle.System;
            this.label1.Location = new System.Drawing.Point( 16, 16 );
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size( 466, 68 );
            this.label1.TabIndex = 6;
            this.label1.Text = resources.GetString( "B.Text" );
            // 
            // linkLabel1
            // 
            this.linkLabel1.FlatStyle = FlatStyle.System;
            this.linkLabel1.LinkArea = new System.Windows.Forms.LinkArea( 46, 11 );
            this.linkLabel1.Location = new System.Drawing.Point( 14, 190 );
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size( 308, 16 );
            this.linkLabel1.TabIndex = 10;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "To see what data this error report contains,  click here.";
            this.linkLabel1.UseCompatibleTextRendering = true;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler( this.OnLinkClicked );
            // 
            // textBoxDescription
            // 
            this.textBoxDescription.AcceptsReturn = true;
            this.textBoxDescription.Location = new System.Drawing.Point( 16, 228 );
            this.textBoxDescription.Multiline = true;
            this.textBoxDescription.Name = "textBoxDescription";
            this.textBoxDescription.Size = new System.Drawing.Size( 466, 82 );
            this.textBoxDescription.TabIndex = 1;
            this.textBoxDescription.TextChanged += new System.EventHandler( this.OnDescriptionTextChanged );
            // 
            // buttonSend
            // 
            this.buttonSend.Location = new System.Drawing.Point( 330, 344 );
            this.buttonSend.Name = "buttonSend";
            this.buttonSend.Size = new System.Drawing.Size( 75, 23 );
            this.buttonSend.TabIndex = 4;
            this.buttonSend.Text = "&Send";
            this.buttonSend.Click += new System.EventHandler( this.OnSendClick );
            // 
            // buttonDontSend
            // 
            this.buttonDontSend.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonDontSend.Location = new System.Drawing.Point( 410, 344 );
            this.buttonDontSend.Name = "buttonDontSend";
            this.buttonDontSend.Size = new System.Drawing.Size( 75, 23 );
            this.buttonDontSend.TabIndex = 5;
            this.buttonDontSend.Text = "&Don't send";
            this.buttonDontSend.Click += new System.EventHandler( this.OnDontSendClick );
            // 
            // label5
            // 
            this.label5.FlatStyle = FlatStyle.System;
            this.label5.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (System.Byte)( 0 ) ) );
            this.label5.Location = new System.Drawing.Point( 16, 90 );
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size( 466, 16 );
            this.label5.TabIndex = 8;
            this.label5.Text = "Please tell Exemplar Labs about this problem.";
            // 
            // label6
            // 
            this.label6.FlatStyle = FlatStyle.System;
            this.label6.Location = new System.Drawing.Point( 16, 112 );
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size( 466, 40 );
            this.label6.TabIndex = 9;
            this.label6.Text = resources.GetString( "I.Text" );
            // 
            // label2
            // 
            this.label2.FlatStyle = FlatStyle.System;
            this.label2.Location = new System.Drawing.Point( 16, 212 );
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size( 466, 16 );
            this.label2.TabIndex = 0;
            this.label2.Text = "&What were you doing when the problem happened?";
            // 
            // label4
            // 
            this.label4.FlatStyle = FlatStyle.System;
            this.label4.Location = new System.Drawing.Point( 16, 318 );
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size( 128, 16 );
            this.label4.TabIndex = 2;
            this.label4.Text = "&E-mail address (optional):";
            // 
            // textBoxEmail
            // 
            this.textBoxEmail.Location = new System.Drawing.Point( 164, 316 );
            this.textBoxEmail.Name = "textBoxEmail";
            this.textBoxEmail.Size = new System.Drawing.Size( 320, 21 );
            this.textBoxEmail.TabIndex = 3;
            // 
            // checkBoxIncludeLog
            // 
            this.checkBoxIncludeLog.Checked = true;
            this.checkBoxIncludeLog.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxIncludeLog.FlatStyle = FlatStyle.System;
            this.checkBoxIncludeLog.Location = new System.Drawing.Point( 16, 158 );
            this.checkBoxIncludeLog.Name = "checkBoxIncludeLog";
            this.checkBoxIncludeLog.Size = new System.Drawing.Size( 300, 24 );
            this.checkBoxIncludeLog.TabIndex = 11;
            this.checkBoxIncludeLog.Text = "Include log-file in error report (recommended)";
            // 
            // ErrorReportForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonDontSend;
            this.ClientSize = new System.Drawing.Size( 496, 376 );
            this.Controls.Add( this.checkBoxIncludeLog );
            this.Controls.Add( this.textBoxEmail );
            this.Controls.Add( this.textBoxDescription );
            this.Controls.Add( this.label4 );
            this.Controls.Add( this.label2 );
            this.Controls.Add( this.label6 );
            this.Controls.Add( this.label5 );
            this.Controls.Add( this.buttonDontSend );
            this.Controls.Add( this.buttonSend );
            this.Controls.Add( this.linkLabel1 );
            this.Controls.Add( this.label1 );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ErrorReportForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = ".NET Memory Profiler Problem";
            this.ResumeLayout( false );
            this.PerformLayout();
        }

        /// <summary>
        /// Adds log file contents to the error report.
        /// </summary>
        private string GetReportText()
        {
            // Builds the report text fresh on each call, so it reflects the current check box and
            // description.
            StringBuilder sb = new StringBuilder();
            string logText = null;
            if (checkBoxIncludeLog.Checked)
            {
                // Get log-content
                StringBuilder tailSb = new StringBuilder();
                // Counts the head lines taken so far. Lines after the first HeadLineCount go
                // through lastQueue instead.
                int start = 0;
                Queue lastQueue = new Queue();
                bool queued = false;
                try
                {
                    string logFilename = GetLogPath();

                    // Any failure to open or read the log, such as a missing file or a sharing
                    // conflict, lands in the empty catch. The report is then built without a log
                    // section.
                    using (FileStream fs = new FileStream(logFilename,
                        FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (StreamReader sr =
                            new StreamReader(fs, System.Text.Encoding.Default))
                        {
                            while (true)
                            {
                                string s = sr.ReadLine();
                                if (s == null)
                                    break;
                                if (start < HeadLineCount)
                                {
                                    start++;
                                    tailSb.Append(s + Environment.NewLine);
                                }
                                else
                                {
                                    lastQueue.Enqueue(s);
                                    // The queue never holds more than TailLineCount lines. queued
                                    // records that at least one middle line was dropped. A
                                    // 250-line log fills the queue to exactly 200 lines and sets
                                    // no separator.
                                    if (lastQueue.Count > TailLineCount)
                                    {
                                        lastQueue.Dequeue();
                                        queued = true;
                                    }
                                }
                            }
                        }
                    }
                    // The dashed line marks where the skipped middle lines were.
                    if (queued)
                        tailSb.Append("----------------------------------" + Environment.NewLine);

                    foreach (string s in lastQueue)
                        tailSb.Append(s + Environment.NewLine);

                    logText = tailSb.ToString();
                }
                catch (Exception)
                { }
            }

            // An empty or unreadable log adds no heading at all.
            if (logText != null && logText.Length > 0)
            {
                sb.Append(Environment.NewLine + "Log file contents:" + Environment.NewLine);
                sb.Append(logText);
            }

            // Locked because OnDontSendClick and OnSendClick change the same static list.
            lock (previousExceptions.SyncRoot)
            {
                if (previousExceptions.Count > 0)
                {
                    sb.Append(Environment.NewLine + "Previous exceptions: " + Environment.NewLine);
                    // Entries after the first are each followed by an extra newline; the first
                    // entry is appended as it is.
                    bool s = true;
                    sb.Append("----" + Environment.NewLine);
                    foreach (string t in previousExceptions)
                    {
                        sb.Append(t);
                        if (!s)
                            sb.Append(Environment.NewLine);
                        s = false;
                    }
                    sb.Append("----" + Environment.NewLine);
                }
            }

            // Adds the OS version and the runtime version, as reported by Environment, to every
            // report.
            sb.Append(Environment.NewLine + "OS version: " + Environment.OSVersion.ToString());
            sb.Append(Environment.NewLine + "Framework version: " + Environment.Version.ToString());

            sb.Append(Environment.NewLine);
            string address = GetIPAddress();
            // The format string is read from ErrorReporter's resources, and its placeholder is
            // filled with the host address.
            sb.AppendFormat(new System.Resources.ResourceManager(typeof(ErrorReporter)).GetString("IPAddress") + Environment.NewLine, address);

            // The user's description is optional; if it is empty, no Details section is added.
            if (textBoxDescription.Text.Length > 0)
            {
                sb.Append(Environment.NewLine + "Details: " + Environment.NewLine + textBoxDescription.Text);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Combines the local application data folder, as returned by FolderLocator, with a fixed
        /// relative path to the client log.
        /// </summary>
        private string GetLogPath()
        {
            string localApp = global::M.FolderLocator.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(localApp, @"Exemplar\MemProfiler4\Logs\ProfilerClientLog.txt");
        }

        /// <summary>
        /// Returns the first address of the DNS entry for the machine name, or "&lt;unknown&gt;" if
        /// there is none or the lookup throws. Exceptions that ExceptionManager classes as fatal
        /// are passed to it and then rethrown.
        /// </summary>
        private static string GetIPAddress()
        {
            string address = "<unknown>";
            try
            {
                IPHostEntry IPHost = Dns.GetHostEntry(Environment.MachineName);
                if (IPHost != null && IPHost.AddressList.Length > 0)
                {
                    address = IPHost.AddressList[0].ToString();
                }
            }
            catch (Exception ex)
            {
                if (ExceptionManager.IsFatalException(ex))
                {
                    ExceptionManager.UnexpectedException(ex);
                    throw;
                }
            }
            return address;
        }

        /// <summary>
        /// Displays the data that will be send when submitting the error report.
        /// </summary>
        /// <param name="sender">The object that triggered the event.</param>
        /// <param name="e">The event arguments.</param>
        private void OnLinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
        {
            // Shows the same text that OnSendClick would append, built at the moment of the click.
            using (ReportViewerForm f = new ReportViewerForm(reporter, GetReportText()))
            {
                f.ShowDialog(this);
            }
        }

        /// <summary>
        /// Sends the error report when the Send button is clicked.
        /// </summary>
        /// <param name="sender">The object that triggered the event.</param>
        /// <param name="e">The event arguments.</param>
        private void OnSendClick(object sender, EventArgs e)
        {
            // Saves the description so a failed send can restore it. Without this, each retry
            // would append the report text again.
            string s = reporter.Description;
            reporter.Description += GetReportText();
            reporter.EMail = textBoxEmail.Text;
            progressForm = new ProgressForm(null, "Submitting error report, please wait...");
            resultMessage = null;
            failed = false;
            // The handler is attached before ShowDialog, which blocks. Submission therefore starts
            // only once the progress dialog has a window handle.
            progressForm.HandleCreated +=
                new EventHandler(OnBugReportFormHandleCreated);
            progressForm.TopLevel = true;
            progressForm.ShowDialog(this);
            
            if (!failed)
            {
                // After a successful send the queued declined reports, already included in this
                // report, are dropped.
                lock (previousExceptions.SyncRoot)
                {
                    previousExceptions.Clear();
                }
                MessageBox.Show(null, resultMessage, ".NET Memory Profiler", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                reporter.Description = s;
                DialogResult result = MessageBox.Show(null,
                    "Failed to submit error report. " +
                    Environment.NewLine +
                    resultMessage, ".NET Memory Profiler", MessageBoxButtons.RetryCancel,
                    MessageBoxIcon.Warning );
                // Retry returns and leaves the form open so Send can be pressed again. Cancel
                // falls through and closes the form.
                if (result == DialogResult.Retry)
                    return;
            }
            // Both success and a cancelled retry close the form with DialogResult.Retry.
            this.DialogResult = DialogResult.Retry;
        }

        private void OnBugReportFormHandleCreated( object sender, EventArgs e )
        {
            // Runs the submission on a thread-pool thread with the reporter as its state, so the
            // UI thread keeps processing the progress dialog.
            ThreadPool.QueueUserWorkItem(
                new WaitCallback(WorkerThreadStartBugReport), this.reporter);
        }

        private void OnDescriptionTextChanged( object sender, EventArgs e )
        {
        }

        private void OnDontSendClick( object sender, EventArgs e )
        {
            // The declined report is stored under the lock, so the next report sent lists it under
            // "Previous exceptions". The button's Cancel result then closes the form.
            lock (previousExceptions.SyncRoot)
            {
                previousExceptions.Add(reporter.Summary + Environment.NewLine + reporter.Description);
            }
        }
    }
}
