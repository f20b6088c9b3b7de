/*
 * A Windows Forms dialog that implements IActivationView. It shows name and email editors bound
 * through a BindingSource to an ActivationFormData object, a licensing text box, and OK and
 * repeat-activation buttons. Button clicks are passed on only as events, so whoever subscribes
 * decides what they do. A link in the dialog opens an external activation target through the
 * shell.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using GaltaVan.NetMemProfiler.Licensing;

namespace GaltaVan.NetMemProfiler.Activation
{
    /// <summary>
    /// Presents a form with activation details.
    /// </summary>
    public class ActivationForm : Form, IActivationView
    {
        public ActivationForm()
        {
            InitializeComponent();
        }

        private void label1_Click(object sender, EventArgs e)
        {
        }

        public event EventHandler OkClick;
        public event EventHandler RepeatActivationClick;

        public ActivationFormData Data
        {
            get
            {
                // This returns null while DataSource still holds a Type, either the designer's
                // initial value or the fallback the setter uses, because the `as` cast fails.
                return BindingSource.DataSource as ActivationFormData;
            }
            set
            {
                // A null value is replaced by the ActivationFormData type, the same value the
                // designer assigns, so the bindings keep a schema and the getter returns null.
                BindingSource.DataSource = (object)value ?? typeof(ActivationFormData);
            }
        }

        bool IActivationView.ActivationEnabled
        {
            get { return okBut.Enabled; }
            // One flag drives both buttons, and the getter reads only okBut.
            set 
            { 
                okBut.Enabled = value;
                repeatActivationBut.Enabled = value;
            }
        }

        string IActivationView.LicensingText
        {
            get { return licensingText.Text; }
            set { licensingText.Text = value; }
        }

        private void okBut_Click(object sender, EventArgs e)
        {
            // okBut sets no DialogResult, so closing the dialog after OK is left to the
            // subscriber; with no subscriber the click does nothing.
            if (OkClick != null) OkClick(this, EventArgs.Empty);
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {

            ProcessStartInfo sInfo = new ProcessStartInfo("<activation site>", "<activation arguments>");

            // Shell execution lets the system resolve the target by its association instead of
            // requiring an executable path.
            sInfo.UseShellExecute = true;

            try
            {
                // Only a Win32Exception is swallowed, so a failed launch does nothing visible; any
                // other exception propagates.
                System.Diagnostics.Process.Start(sInfo);
            }
            catch ( System.ComponentModel.Win32Exception )
            {
                // Ignore errors starting the process
            }
        }

        private void repeatActivationBut_Click(object sender, EventArgs e)
        {
            if (RepeatActivationClick != null) RepeatActivationClick(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // components owns the BindingSource created in InitializeComponent, so disposing
                // it releases that too.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActivationForm));
            this.infoText = new DevExpress.XtraEditors.LabelControl();
            this.licensingText = new System.Windows.Forms.TextBox();
            this.okBut = new DevExpress.XtraEditors.SimpleButton();
            this.repeatActivationBut = new DevExpress.XtraEditors.SimpleButton();
            this.cancelButton = new DevExpress.XtraEditors.SimpleButton();
            this.infoText1 = new DevExpress.XtraEditors.LabelControl();
            this.label1 = new DevExpress.XtraEditors.LabelControl();
            this.textEdit1 = new DevExpress.XtraEditors.TextEdit();
            this.nameTextBox = new DevExpress.XtraEditors.TextEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.webLinkLabel = new System.Windows.Forms.LinkLabel();
            this.BindingSource = new System.Windows.Forms.BindingSource(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.textEdit1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nameTextBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.BindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // infoText
            // 
            this.infoText.AllowHtmlString = true;
            this.infoText.Location = new System.Drawing.Point(12, 12);
            this.infoText.Name = "infoText";
            this.infoText.Size = new System.Drawing.Size(131, 14);
            this.infoText.TabIndex = 0;
            this.infoText.Text = "Please activate your license";
            // 
            // licensingText
            // 
            this.licensingText.Location = new System.Drawing.Point(10, 183);
            this.licensingText.Multiline = true;
            this.licensingText.Name = "licensingText";
            this.licensingText.Size = new System.Drawing.Size(337, 154);
            this.licensingText.TabIndex = 8;
            this.licensingText.Text = resources.GetString("licensingText.Text");
            // 
            // okBut
            // 
            this.okBut.Location = new System.Drawing.Point(64, 343);
            this.okBut.Name = "okBut";
            this.okBut.Size = new System.Drawing.Size(116, 23);
            this.okBut.TabIndex = 9;
            this.okBut.Text = "OK";
            this.okBut.Click += new System.EventHandler(this.okBut_Click);
            // 
            // cancelResubmitBut
            // 
            this.repeatActivationBut.Location = new System.Drawing.Point(186, 343);
            this.repeatActivationBut.Name = "cancelResubmitBut";
            this.repeatActivationBut.Size = new System.Drawing.Size(163, 23);
            this.repeatActivationBut.TabIndex = 10;
            this.repeatActivationBut.Text = "Repeat activation";
            this.repeatActivationBut.Click += new System.EventHandler(this.repeatActivationBut_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(274, 372);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 11;
            this.cancelButton.Text = "Cancel";
            // 
            // infoText1
            // 
            this.infoText1.AllowHtmlString = true;
            this.infoText1.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.infoText1.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.infoText1.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.infoText1.Location = new System.Drawing.Point(12, 32);
            this.infoText1.Name = "infoText1";
            this.infoText1.Size = new System.Drawing.Size(337, 30);
            this.infoText1.TabIndex = 1;
            this.infoText1.Text = "Please input the requested information and send it for activation. The process sh" +
    "ould not take more than a minute.";
            // 
            // label1
            // 
            this.label1.AllowHtmlString = true;
            this.label1.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.label1.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.label1.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.label1.Location = new System.Drawing.Point(10, 68);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(337, 45);
            this.label1.TabIndex = 2;
            this.label1.Text = "If you are having problems with the activation process please contact support@ven" +
    "dor.example and we will give you alternative instructions";
            this.label1.Click += new System.EventHandler(this.label1_Click);
            // 
            // textEdit1
            // 
            this.textEdit1.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingSource, "UserEMail", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.textEdit1.Location = new System.Drawing.Point(75, 157);
            this.textEdit1.Name = "textEdit1";
            this.textEdit1.Size = new System.Drawing.Size(272, 20);
            this.textEdit1.TabIndex = 7;
            // 
            // nameTextBox
            // 
            this.nameTextBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingSource, "UserName", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.nameTextBox.Location = new System.Drawing.Point(75, 131);
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.Size = new System.Drawing.Size(272, 20);
            this.nameTextBox.TabIndex = 5;
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new System.Drawing.Point(12, 160);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(57, 13);
            this.labelControl1.TabIndex = 6;
            this.labelControl1.Text = "Email address";
            // 
            // labelControl2
            // 
            this.labelControl2.Location = new System.Drawing.Point(12, 134);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(55, 13);
            this.labelControl2.TabIndex = 4;
            this.labelControl2.Text = "Your name";
            // 
            // webLinkLabel
            // 
            this.webLinkLabel.AutoSize = true;
            this.webLinkLabel.Location = new System.Drawing.Point(7, 111);
            this.webLinkLabel.Name = "webLinkLabel";
            this.webLinkLabel.Size = new System.Drawing.Size(255, 13);
            this.webLinkLabel.TabIndex = 3;
            this.webLinkLabel.TabStop = true;
            this.webLinkLabel.Text = "To activate via our website please click here.";
            this.webLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // BindingSource
            // 
            this.BindingSource.DataSource = typeof(GaltaVan.NetMemProfiler.Licensing.ActivationFormData);
            // 
            // ActivationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(359, 404);
            this.Controls.Add(this.webLinkLabel);
            this.Controls.Add(this.textEdit1);
            this.Controls.Add(this.nameTextBox);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.labelControl2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.infoText1);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.repeatActivationBut);
            this.Controls.Add(this.okBut);
            this.Controls.Add(this.licensingText);
            this.Controls.Add(this.infoText);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ActivationForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Activate your License";
            ((System.ComponentModel.ISupportInitialize)(this.textEdit1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nameTextBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.BindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.LabelControl infoText;
        private System.Windows.Forms.TextBox licensingText;
        private DevExpress.XtraEditors.SimpleButton okBut;
        private DevExpress.XtraEditors.SimpleButton repeatActivationBut;
        private DevExpress.XtraEditors.SimpleButton cancelButton;
        private DevExpress.XtraEditors.LabelControl infoText1;
        private DevExpress.XtraEditors.LabelControl label1;
        private DevExpress.XtraEditors.TextEdit textEdit1;
        private DevExpress.XtraEditors.TextEdit nameTextBox;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private System.Windows.Forms.LinkLabel webLinkLabel;
        /// <summary>
        /// The editors push changes on every property change (OnPropertyChanged mode), so the data
        /// object raises PropertyChanged while the user types.
        /// </summary>
        private System.Windows.Forms.BindingSource BindingSource;
    }
}
