/*
 * Defines a fixed dialog for activating an installation. It shows license details in labels and
 * offers two overlapping views in the same area. One view is an online panel with a grid of
 * registered users plus name and e-mail boxes. The other is an offline group with name, e-mail and
 * activation-key fields. The caller drives the form through its properties and listens to its
 * events: A before OK closes the form, v, k and U for the three buttons, T when the grid selection
 * changes, and F when the user types a name or e-mail. Both views bind UserName and UserEMail to
 * one binding source, so once p is set, an edit in one view shows in the other.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using GaltaVan.Internal.Collections;
using GaltaVan.NetMemProfiler.LicensingService;

namespace S
{
    public class hSq : Form, hSe, hSb
    {
        /// <summary>
        /// Holds the rows shown in the grid. The e setter searches it to turn a UserInfo into a
        /// grid row; after ry it is never null.
        /// </summary>
        UserInfo[] users;
        bool ignoreEvents;
        string storedText;
        /// <summary>
        /// Caches the last value given to L, so its setter touches the controls only on a real
        /// change.
        /// </summary>
        bool activationPanelShown = true;

        public hSq()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        public String O
        {
            get { return productNameLabel.Text; }
            set { productNameLabel.Text= value; }
        }

        public String M
        {
            get { return licenseCountValueLabel.Text; }
            set { licenseCountValueLabel.Text= value; }
        }

        public String D
        {
            get { return expiryDateValueLabel.Text; }
            set { expiryDateValueLabel.Text= value; }
        }

        public String S
        {
            get { return registrationNameValueLabel.Text; }
            set { registrationNameValueLabel.Text = value; }
        }

        public String f
        {
            get { return storedText; }
            set { storedText = value; }
        }

        public String y
        {
            get { return namedUserInfoLabel.Text; }
            set { namedUserInfoLabel.Text = value; }
        }

        public String h
        {
            get { return cancelButton.Text; }
            set { cancelButton.Text = value; }
        }

        /// <summary>
        /// Switches between the two views. The online panel and the offline group share a location
        /// and size, so one is always shown opposite the other.
        /// </summary>
        public bool L
        {
            get { return activationPanel.Visible; }
            set
            {
                if (activationPanelShown != value)
                {
                    activationPanelShown = value;
                    activationPanel.Visible = value;
                    offlineGroup.Visible = !value;
                }
            }
        }

        public void ry(UserInfo[] users)
        {
            // A null argument becomes an empty array, so the grid shows no rows and the e setter
            // still has an array to search.
            this.users = users != null ? users : ArrayUtilities<UserInfo>.Empty;
            usersGridControl.DataSource = this.users;
        }

        public UserInfo e
        {
            get
            {
                // Returns a user only when exactly one row is selected; no selection, or more than
                // one row, gives null.
                int[] rows = usersGridView.GetSelectedRows();
                if (rows.Length == 1)
                {
                    return usersGridView.GetRow(rows[0]) as UserInfo;
                }

                return null;
            }

            set
            {
                if (value != null)
                {
                    // The position in the array is the data-source index. The grid sorts by Name,
                    // so it must be turned into a row handle; for example, index 0 may show as the
                    // third row. A value not found in the array leaves the selection unchanged,
                    // while null clears it.
                    int ind = Array.IndexOf<UserInfo>(users, value);
                    if (ind >= 0)
                    {
                        int rowHandle = usersGridView.GetRowHandle(ind);
                        usersGridView.ClearSelection();
                        usersGridView.SelectRow(rowHandle);
                        usersGridView.FocusedRowHandle = rowHandle;
                    }
                }
                else
                {
                    usersGridView.ClearSelection();
                }
            }
        }

        public GaltaVan.NetMemProfiler.Licensing.ActivationFormData p
        {
            get
            {
                return activationFormDataBindingSource.DataSource as GaltaVan.NetMemProfiler.Licensing.ActivationFormData;
            }
            set
            {
                // When given null, the binding source falls back to the type itself, as the
                // designer sets it. The bound editors keep their field list but have no item to
                // edit.
                activationFormDataBindingSource.DataSource = (object)value ?? typeof(GaltaVan.NetMemProfiler.Licensing.ActivationFormData);
            }
        }

        public string H
        {
            get { return userNameBox.Text; }
            set
            {
                // Raising the flag while setting the text makes TextChanged skip F, so only user
                // typing raises it. The same applies to B, i and G below.
                ignoreEvents = true;
                userNameBox.Text = value;
                ignoreEvents = false;
            }

        }

        public string B
        {
            get { return userEMailBox.Text; }
            set
            {
                ignoreEvents = true;
                userEMailBox.Text = value;
                ignoreEvents = false;
            }

        }

        public String i
        {
            get { return offlineUserNameEdit.Text; }
            set
            {
                ignoreEvents = true;
                offlineUserNameEdit.Text = value;
                ignoreEvents = false;
            }

        }

        public String G
        {
            get { return offlineUserEMailEdit.Text; }
            set
            {
                ignoreEvents = true;
                offlineUserEMailEdit.Text = value;
                ignoreEvents = false;
            }

        }

        public String j
        {
            get { return offlineActivationKeyText.Text; }
            set { offlineActivationKeyText.Text = value; }
        }

        public String x
        {
            get { return okButton.Text; }
            set { okButton.Text = value; }
        }

        public String r
        {
            get { return registeredUsersLabel.Text; }
            set { registeredUsersLabel.Text = value; }
        }

        public bool q
        {
            get { return okButton.Enabled; }
            set { okButton.Enabled = value; }
        }

        /// <summary>
        /// Raised by the OK button. A handler that sets Cancel keeps the dialog open.
        /// </summary>
        public event System.ComponentModel.CancelEventHandler A;

        public event EventHandler v;

        public event EventHandler k;

        public event EventHandler T;

        public event EventHandler F;

        public event EventHandler U;


        /// <summary>
        /// The grid allows multi-select, but the handler cuts any selection of two or more rows
        /// back to the focused row. This keeps the single-row rule the e getter relies on.
        /// </summary>
        private void usersGridView_SelectionChanged(object sender, DevExpress.Data.SelectionChangedEventArgs e)
        {
            // Remove unused selections 
            // Don't want to confuse users that grid is multi-select
            if (usersGridView.GetSelectedRows().Length > 1)
            {
                int focused = usersGridView.FocusedRowHandle;
                usersGridView.ClearSelection();
                usersGridView.SelectRow(focused);
            }

            if (T != null)
            {
                T(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Wired to EditValueChanged of userNameBox and userEMailBox only, so the offline fields
        /// never raise F.
        /// </summary>
        private void TextChanged(object sender, EventArgs e)
        {
            if (!ignoreEvents && F != null)
            {
                F(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// With no A handler, OK closes the dialog at once. Setting DialogResult on a modal form
        /// ends ShowDialog with OK.
        /// </summary>
        private void OKButtonClick(object sender, EventArgs e)
        {
            if (A != null)
            {
                System.ComponentModel.CancelEventArgs e2 = new System.ComponentModel.CancelEventArgs();
                A(this, e2);
                if (e2.Cancel)
                {
                    return;
                }
            }

            this.DialogResult = DialogResult.OK;
        }

        private void changeButton_Click(object sender, EventArgs e)
        {
            if (v != null)
            {
                v(this, EventArgs.Empty);
            }
        }

        private void renewButton_Click(object sender, EventArgs e)
        {
            if (k != null)
            {
                k(this, EventArgs.Empty);
            }
        }

        private void requestActivationKeyButton_Click(object sender, EventArgs e)
        {

            if (U != null)
            {
                U(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Only licenseManagerLinkLabel is wired to this handler; offlineLicenseLinkLabel has no
        /// click handler.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            hSD.mo();
        }

        /// <summary>
        /// When the grid has no rows, it draws a centered hint in the empty area in place of the
        /// rows.
        /// </summary>
        private void usersGridView_CustomDrawEmptyForeground(object sender, DevExpress.XtraGrid.Views.Base.CustomDrawEventArgs e)
        {
            DevExpress.XtraGrid.Views.Grid.GridView view = sender as DevExpress.XtraGrid.Views.Grid.GridView;
            if (view.RowCount == 0)
            {
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                e.Graphics.DrawString("No users are registered. Enter name and e-mail below to add a new user.",
                            e.Appearance.Font, SystemBrushes.ControlDark,
                            new RectangleF(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height), format);
            }
        }

        private void usersGridView_DoubleClick(object sender, EventArgs e)
        {
            usersGridView.ClearSelection();
        }

        /// <summary>
        /// A click below the last row clears the selection through the e property. The property is
        /// written as this.e because the parameter e hides it.
        /// </summary>
        private void usersGridView_MouseDown(object sender, MouseEventArgs e)
        {
            
            DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo info = usersGridView.CalcHitInfo(e.X, e.Y);
            if (info.HitTest == DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitTest.EmptyRow)
                this.e = null;
        }

        /// <summary>
        /// Lets the interface close the form.
        /// </summary>
        void hSb.U()
        {
            Close();
        }

        /// <summary>
        /// Forwards handlers added through the interface to the form's Shown event.
        /// </summary>
        event EventHandler hSb.B
        {
            add { Shown += value; }
            remove { Shown -= value; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Owns the binding source, and Dispose releases it with the form.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private TextEdit offlineUserEMailEdit;
        private TextEdit offlineUserNameEdit;
        private LabelControl offlineUserEMailLabel;
        private LabelControl registrationNameValueLabel;
        private LabelControl offlineUserNameLabel;
        private GroupControl licenseInfoGroup;
        private SimpleButton changeButton;
        private LabelControl productNameLabel;
        private SimpleButton renewButton;
        private LabelControl expiryDateValueLabel;
        private LabelControl expiryDateLabel;
        private LabelControl licenseCountValueLabel;
        private LabelControl licenseCountLabel;
        private LabelControl registrationNameLabel;
        private SimpleButton requestActivationKeyButton;
        private MemoEdit offlineActivationKeyText;
        private GroupControl offlineGroup;
        private LabelControl activationKeyLabel;
        private LabelControl offlineCaptionLabel;
        private LinkLabel offlineLicenseLinkLabel;
        private BindingSource activationFormDataBindingSource;
        private SimpleButton cancelButton;
        private SimpleButton okButton;
        private PanelControl activationPanel;
        private TextEdit userNameBox;
        private TextEdit userEMailBox;
        private LabelControl userEMailLabel;
        private GridControl usersGridControl;
        private GridView usersGridView;
        private GridColumn gridColumn3;
        private GridColumn gridColumn4;
        private LabelControl registeredUsersLabel;
        private LabelControl userNameLabel;
        private LinkLabel licenseManagerLinkLabel;
        private LabelControl offlineInfoLabel;
        private LabelControl namedUserInfoLabel;
        private LabelControl eMailNoteLabel;

        /// <summary>
        /// Builds the layout. Each BeginInit and SuspendLayout call is paired with an EndInit and
        /// ResumeLayout at the end, so properties are applied as a batch. The bindings use
        /// OnPropertyChanged, so each edit is written to the data object at once. The grid's
        /// DataSource starts as the binding source, but ry replaces it. Both panels are visible at
        /// first; L decides which one stays. AcceptButton maps Enter to OK, and the cancel button's
        /// DialogResult makes Escape close with Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(hSq));
            this.offlineUserEMailEdit = new TextEdit();
            this.activationFormDataBindingSource = new BindingSource(this.components);
            this.offlineUserNameEdit = new TextEdit();
            this.offlineUserEMailLabel = new LabelControl();
            this.registrationNameValueLabel = new LabelControl();
            this.offlineUserNameLabel = new LabelControl();
            this.licenseInfoGroup = new GroupControl();
            this.changeButton = new SimpleButton();
            this.productNameLabel = new LabelControl();
            this.renewButton = new SimpleButton();
            this.expiryDateValueLabel = new LabelControl();
            this.expiryDateLabel = new LabelControl();
            this.licenseCountValueLabel = new LabelControl();
            this.licenseCountLabel = new LabelControl();
            this.registrationNameLabel = new LabelControl();
            this.requestActivationKeyButton = new SimpleButton();
            this.offlineActivationKeyText = new MemoEdit();
            this.offlineGroup = new GroupControl();
            this.offlineInfoLabel = new LabelControl();
            this.activationKeyLabel = new LabelControl();
            this.offlineCaptionLabel = new LabelControl();
            this.offlineLicenseLinkLabel = new LinkLabel();
            this.cancelButton = new SimpleButton();
            this.okButton = new SimpleButton();
            this.activationPanel = new PanelControl();
            this.eMailNoteLabel = new LabelControl();
            this.namedUserInfoLabel = new LabelControl();
            this.userNameBox = new TextEdit();
            this.userEMailBox = new TextEdit();
            this.userEMailLabel = new LabelControl();
            this.usersGridControl = new GridControl();
            this.usersGridView = new GridView();
            this.gridColumn3 = new GridColumn();
            this.gridColumn4 = new GridColumn();
            this.registeredUsersLabel = new LabelControl();
            this.userNameLabel = new LabelControl();
            this.licenseManagerLinkLabel = new LinkLabel();
            ((ISupportInitialize)(this.offlineUserEMailEdit.Properties)).BeginInit();
            ((ISupportInitialize)(this.activationFormDataBindingSource)).BeginInit();
            ((ISupportInitialize)(this.offlineUserNameEdit.Properties)).BeginInit();
            ((ISupportInitialize)(this.licenseInfoGroup)).BeginInit();
            this.licenseInfoGroup.SuspendLayout();
            ((ISupportInitialize)(this.offlineActivationKeyText.Properties)).BeginInit();
            ((ISupportInitialize)(this.offlineGroup)).BeginInit();
            this.offlineGroup.SuspendLayout();
            ((ISupportInitialize)(this.activationPanel)).BeginInit();
            this.activationPanel.SuspendLayout();
            ((ISupportInitialize)(this.userNameBox.Properties)).BeginInit();
            ((ISupportInitialize)(this.userEMailBox.Properties)).BeginInit();
            ((ISupportInitialize)(this.usersGridControl)).BeginInit();
            ((ISupportInitialize)(this.usersGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // offlineUserEMailEdit
            // 
            this.offlineUserEMailEdit.DataBindings.Add(new Binding("EditValue", this.activationFormDataBindingSource, "UserEMail", true, DataSourceUpdateMode.OnPropertyChanged));
            this.offlineUserEMailEdit.Location = new Point(114, 146);
            this.offlineUserEMailEdit.Name = "offlineUserEMailEdit";
            this.offlineUserEMailEdit.Size = new Size(260, 20);
            this.offlineUserEMailEdit.TabIndex = 16;
            // 
            // activationFormDataBindingSource
            // 
            this.activationFormDataBindingSource.DataSource = typeof(GaltaVan.NetMemProfiler.Licensing.ActivationFormData);
            // 
            // offlineUserNameEdit
            // 
            this.offlineUserNameEdit.DataBindings.Add(new Binding("EditValue", this.activationFormDataBindingSource, "UserName", true, DataSourceUpdateMode.OnPropertyChanged));
            this.offlineUserNameEdit.Location = new Point(114, 120);
            this.offlineUserNameEdit.Name = "offlineUserNameEdit";
            this.offlineUserNameEdit.Size = new Size(260, 20);
            this.offlineUserNameEdit.TabIndex = 14;
            // 
            // offlineUserEMailLabel
            // 
            this.offlineUserEMailLabel.Location = new Point(15, 149);
            this.offlineUserEMailLabel.Name = "offlineUserEMailLabel";
            this.offlineUserEMailLabel.Size = new Size(57, 13);
            this.offlineUserEMailLabel.TabIndex = 15;
            this.offlineUserEMailLabel.Text = "User e-mail:";
            // 
            // registrationNameValueLabel
            // 
            this.registrationNameValueLabel.AutoSizeMode = LabelAutoSizeMode.None;
            this.registrationNameValueLabel.Location = new Point(182, 42);
            this.registrationNameValueLabel.Name = "registrationNameValueLabel";
            this.registrationNameValueLabel.Size = new Size(197, 13);
            this.registrationNameValueLabel.TabIndex = 19;
            // 
            // offlineUserNameLabel
            // 
            this.offlineUserNameLabel.Location = new Point(15, 123);
            this.offlineUserNameLabel.Name = "offlineUserNameLabel";
            this.offlineUserNameLabel.Size = new Size(55, 13);
            this.offlineUserNameLabel.TabIndex = 13;
            this.offlineUserNameLabel.Text = "User name:";
            // 
            // licenseInfoGroup
            // 
            this.licenseInfoGroup.Controls.Add(this.changeButton);
            this.licenseInfoGroup.Controls.Add(this.registrationNameValueLabel);
            this.licenseInfoGroup.Controls.Add(this.productNameLabel);
            this.licenseInfoGroup.Controls.Add(this.renewButton);
            this.licenseInfoGroup.Controls.Add(this.expiryDateValueLabel);
            this.licenseInfoGroup.Controls.Add(this.expiryDateLabel);
            this.licenseInfoGroup.Controls.Add(this.licenseCountValueLabel);
            this.licenseInfoGroup.Controls.Add(this.licenseCountLabel);
            this.licenseInfoGroup.Controls.Add(this.registrationNameLabel);
            this.licenseInfoGroup.Location = new Point(10, 7);
            this.licenseInfoGroup.Name = "licenseInfoGroup";
            this.licenseInfoGroup.Size = new Size(451, 107);
            this.licenseInfoGroup.TabIndex = 34;
            this.licenseInfoGroup.Text = "License information";
            // 
            // changeButton
            // 
            this.changeButton.Location = new Point(385, 32);
            this.changeButton.Name = "changeButton";
            this.changeButton.Size = new Size(59, 23);
            this.changeButton.TabIndex = 20;
            this.changeButton.Text = "Change";
            this.changeButton.Click += new EventHandler(this.changeButton_Click);
            // 
            // productNameLabel
            // 
            this.productNameLabel.Appearance.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.productNameLabel.Location = new Point(7, 23);
            this.productNameLabel.Name = "productNameLabel";
            this.productNameLabel.Size = new Size(117, 13);
            this.productNameLabel.TabIndex = 18;
            this.productNameLabel.Text = ".NET Memory Profiler";
            // 
            // renewButton
            // 
            this.renewButton.Location = new Point(385, 70);
            this.renewButton.Name = "renewButton";
            this.renewButton.Size = new Size(59, 23);
            this.renewButton.TabIndex = 16;
            this.renewButton.Text = "Renew";
            this.renewButton.Click += new EventHandler(this.renewButton_Click);
            // 
            // expiryDateValueLabel
            // 
            this.expiryDateValueLabel.Location = new Point(182, 80);
            this.expiryDateValueLabel.Name = "expiryDateValueLabel";
            this.expiryDateValueLabel.Size = new Size(0, 13);
            this.expiryDateValueLabel.TabIndex = 17;
            // 
            // expiryDateLabel
            // 
            this.expiryDateLabel.Location = new Point(7, 80);
            this.expiryDateLabel.Name = "expiryDateLabel";
            this.expiryDateLabel.Size = new Size(169, 13);
            this.expiryDateLabel.TabIndex = 16;
            this.expiryDateLabel.Text = "Support and upgrades expiry date:";
            // 
            // licenseCountValueLabel
            // 
            this.licenseCountValueLabel.Location = new Point(182, 61);
            this.licenseCountValueLabel.Name = "licenseCountValueLabel";
            this.licenseCountValueLabel.Size = new Size(0, 13);
            this.licenseCountValueLabel.TabIndex = 15;
            // 
            // licenseCountLabel
            // 
            this.licenseCountLabel.Location = new Point(7, 61);
            this.licenseCountLabel.Name = "licenseCountLabel";
            this.licenseCountLabel.Size = new Size(94, 13);
            this.licenseCountLabel.TabIndex = 14;
            this.licenseCountLabel.Text = "Number of licenses:";
            // 
            // registrationNameLabel
            // 
            this.registrationNameLabel.Location = new Point(7, 42);
            this.registrationNameLabel.Name = "registrationNameLabel";
            this.registrationNameLabel.Size = new Size(91, 13);
            this.registrationNameLabel.TabIndex = 1;
            this.registrationNameLabel.Text = "Registration name:";
            // 
            // requestActivationKeyButton
            // 
            this.requestActivationKeyButton.Location = new Point(236, 172);
            this.requestActivationKeyButton.Name = "requestActivationKeyButton";
            this.requestActivationKeyButton.Size = new Size(138, 23);
            this.requestActivationKeyButton.TabIndex = 22;
            this.requestActivationKeyButton.Text = "Request activation key";
            this.requestActivationKeyButton.Click += new EventHandler(this.requestActivationKeyButton_Click);
            // 
            // offlineActivationKeyText
            // 
            this.offlineActivationKeyText.DataBindings.Add(new Binding("EditValue", this.activationFormDataBindingSource, "OfflineActivationKey", true, DataSourceUpdateMode.OnPropertyChanged));
            this.offlineActivationKeyText.EditValue = "";
            this.offlineActivationKeyText.Location = new Point(15, 220);
            this.offlineActivationKeyText.Name = "offlineActivationKeyText";
            this.offlineActivationKeyText.Properties.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.offlineActivationKeyText.Size = new Size(362, 30);
            this.offlineActivationKeyText.TabIndex = 21;
            // 
            // offlineGroup
            // 
            this.offlineGroup.Controls.Add(this.offlineInfoLabel);
            this.offlineGroup.Controls.Add(this.requestActivationKeyButton);
            this.offlineGroup.Controls.Add(this.offlineActivationKeyText);
            this.offlineGroup.Controls.Add(this.activationKeyLabel);
            this.offlineGroup.Controls.Add(this.offlineCaptionLabel);
            this.offlineGroup.Controls.Add(this.offlineUserEMailEdit);
            this.offlineGroup.Controls.Add(this.offlineUserNameEdit);
            this.offlineGroup.Controls.Add(this.offlineUserEMailLabel);
            this.offlineGroup.Controls.Add(this.offlineUserNameLabel);
            this.offlineGroup.Location = new Point(10, 122);
            this.offlineGroup.Name = "offlineGroup";
            this.offlineGroup.ShowCaption = false;
            this.offlineGroup.Size = new Size(451, 292);
            this.offlineGroup.TabIndex = 36;
            this.offlineGroup.Text = "License manager not available";
            // 
            // offlineInfoLabel
            // 
            this.offlineInfoLabel.AllowHtmlString = true;
            this.offlineInfoLabel.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.offlineInfoLabel.Location = new Point(9, 26);
            this.offlineInfoLabel.Name = "offlineInfoLabel";
            this.offlineInfoLabel.Size = new Size(418, 70);
            this.offlineInfoLabel.TabIndex = 40;
            this.offlineInfoLabel.Text = resources.GetString("YN.Text");
            // 
            // activationKeyLabel
            // 
            this.activationKeyLabel.Location = new Point(15, 201);
            this.activationKeyLabel.Name = "activationKeyLabel";
            this.activationKeyLabel.Size = new Size(96, 13);
            this.activationKeyLabel.TabIndex = 20;
            this.activationKeyLabel.Text = "User activation key:";
            // 
            // offlineCaptionLabel
            // 
            this.offlineCaptionLabel.Appearance.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.offlineCaptionLabel.Location = new Point(9, 7);
            this.offlineCaptionLabel.Name = "offlineCaptionLabel";
            this.offlineCaptionLabel.Size = new Size(175, 13);
            this.offlineCaptionLabel.TabIndex = 19;
            this.offlineCaptionLabel.Text = "License manager not available!";
            // 
            // offlineLicenseLinkLabel
            // 
            this.offlineLicenseLinkLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.offlineLicenseLinkLabel.AutoSize = true;
            this.offlineLicenseLinkLabel.LinkArea = new LinkArea(31, 40);
            this.offlineLicenseLinkLabel.Location = new Point(3, 567);
            this.offlineLicenseLinkLabel.Name = "offlineLicenseLinkLabel";
            this.offlineLicenseLinkLabel.Size = new Size(372, 17);
            this.offlineLicenseLinkLabel.TabIndex = 37;
            this.offlineLicenseLinkLabel.TabStop = true;
            this.offlineLicenseLinkLabel.Text = "Manage your licenses online at https://licensing.example/LicenseManager";
            this.offlineLicenseLinkLabel.UseCompatibleTextRendering = true;
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(355, 420);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(106, 23);
            this.cancelButton.TabIndex = 29;
            this.cancelButton.Text = "Activate later";
            // 
            // okButton
            // 
            this.okButton.Appearance.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.okButton.Appearance.Options.UseFont = true;
            this.okButton.Location = new Point(182, 420);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(167, 23);
            this.okButton.TabIndex = 28;
            this.okButton.Text = "Add user and activate now";
            this.okButton.Click += new EventHandler(this.OKButtonClick);
            // 
            // activationPanel
            // 
            this.activationPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.activationPanel.Controls.Add(this.eMailNoteLabel);
            this.activationPanel.Controls.Add(this.namedUserInfoLabel);
            this.activationPanel.Controls.Add(this.userNameBox);
            this.activationPanel.Controls.Add(this.userEMailBox);
            this.activationPanel.Controls.Add(this.userEMailLabel);
            this.activationPanel.Controls.Add(this.usersGridControl);
            this.activationPanel.Controls.Add(this.registeredUsersLabel);
            this.activationPanel.Controls.Add(this.userNameLabel);
            this.activationPanel.Location = new Point(10, 122);
            this.activationPanel.Name = "activationPanel";
            this.activationPanel.Size = new Size(451, 292);
            this.activationPanel.TabIndex = 38;
            // 
            // eMailNoteLabel
            // 
            this.eMailNoteLabel.Appearance.Font = new Font("Tahoma", 8.25F, FontStyle.Italic);
            this.eMailNoteLabel.Location = new Point(11, 275);
            this.eMailNoteLabel.Name = "eMailNoteLabel";
            this.eMailNoteLabel.Size = new Size(329, 13);
            this.eMailNoteLabel.TabIndex = 43;
            this.eMailNoteLabel.Text = "E-mail address is only used for identification, not for sending e-mails.";
            // 
            // namedUserInfoLabel
            // 
            this.namedUserInfoLabel.AllowHtmlString = true;
            this.namedUserInfoLabel.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.namedUserInfoLabel.Location = new Point(7, 0);
            this.namedUserInfoLabel.Name = "namedUserInfoLabel";
            this.namedUserInfoLabel.Size = new Size(437, 28);
            this.namedUserInfoLabel.TabIndex = 42;
            this.namedUserInfoLabel.Text = ".NET Memory Profiler is licensed per named user. To activate this installation, please select or add the user that will be using the software on this machine.";
            // 
            // userNameBox
            // 
            this.userNameBox.DataBindings.Add(new Binding("EditValue", this.activationFormDataBindingSource, "UserName", true, DataSourceUpdateMode.OnPropertyChanged));
            this.userNameBox.EditValue = "";
            this.userNameBox.Location = new Point(81, 227);
            this.userNameBox.Name = "userNameBox";
            this.userNameBox.Size = new Size(363, 20);
            this.userNameBox.TabIndex = 39;
            this.userNameBox.EditValueChanged += new EventHandler(this.TextChanged);
            // 
            // userEMailBox
            // 
            this.userEMailBox.DataBindings.Add(new Binding("EditValue", this.activationFormDataBindingSource, "UserEMail", true, DataSourceUpdateMode.OnPropertyChanged));
            this.userEMailBox.EditValue = "";
            this.userEMailBox.Location = new Point(81, 253);
            this.userEMailBox.Name = "userEMailBox";
            this.userEMailBox.Size = new Size(363, 20);
            this.userEMailBox.TabIndex = 41;
            this.userEMailBox.EditValueChanged += new EventHandler(this.TextChanged);
            // 
            // userEMailLabel
            // 
            this.userEMailLabel.Location = new Point(11, 256);
            this.userEMailLabel.Name = "userEMailLabel";
            this.userEMailLabel.Size = new Size(57, 13);
            this.userEMailLabel.TabIndex = 40;
            this.userEMailLabel.Text = "User e-mail:";
            // 
            // usersGridControl
            // 
            this.usersGridControl.DataSource = this.activationFormDataBindingSource;
            this.usersGridControl.Location = new Point(9, 53);
            this.usersGridControl.MainView = this.usersGridView;
            this.usersGridControl.Name = "usersGridControl";
            this.usersGridControl.Size = new Size(435, 168);
            this.usersGridControl.TabIndex = 37;
            this.usersGridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.usersGridView});
            this.usersGridControl.MouseDown += new MouseEventHandler(this.usersGridView_MouseDown);
            // 
            // usersGridView
            // 
            this.usersGridView.Columns.AddRange(new GridColumn[] {
            this.gridColumn3,
            this.gridColumn4});
            this.usersGridView.FocusRectStyle = DrawFocusRectStyle.RowFocus;
            this.usersGridView.GridControl = this.usersGridControl;
            this.usersGridView.Name = "usersGridView";
            this.usersGridView.OptionsBehavior.AllowIncrementalSearch = true;
            this.usersGridView.OptionsBehavior.Editable = false;
            this.usersGridView.OptionsBehavior.ReadOnly = true;
            this.usersGridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.usersGridView.OptionsSelection.MultiSelect = true;
            this.usersGridView.OptionsView.ShowGroupPanel = false;
            this.usersGridView.SortInfo.AddRange(new GridColumnSortInfo[] {
            new GridColumnSortInfo(this.gridColumn3, DevExpress.Data.ColumnSortOrder.Ascending)});
            this.usersGridView.SelectionChanged += new DevExpress.Data.SelectionChangedEventHandler(this.usersGridView_SelectionChanged);
            this.usersGridView.CustomDrawEmptyForeground += new DevExpress.XtraGrid.Views.Base.CustomDrawEventHandler(this.usersGridView_CustomDrawEmptyForeground);
            this.usersGridView.DoubleClick += new EventHandler(this.usersGridView_DoubleClick);
            // 
            // gridColumn3
            // 
            this.gridColumn3.Caption = "Name";
            this.gridColumn3.FieldName = "Name";
            this.gridColumn3.Name = "gridColumn3";
            this.gridColumn3.Visible = true;
            this.gridColumn3.VisibleIndex = 0;
            // 
            // gridColumn4
            // 
            this.gridColumn4.Caption = "E-mail";
            this.gridColumn4.FieldName = "EMail";
            this.gridColumn4.Name = "gridColumn4";
            this.gridColumn4.Visible = true;
            this.gridColumn4.VisibleIndex = 1;
            // 
            // registeredUsersLabel
            // 
            this.registeredUsersLabel.Location = new Point(11, 34);
            this.registeredUsersLabel.Name = "registeredUsersLabel";
            this.registeredUsersLabel.Size = new Size(85, 13);
            this.registeredUsersLabel.TabIndex = 36;
            this.registeredUsersLabel.Text = "Registered users:";
            // 
            // userNameLabel
            // 
            this.userNameLabel.Location = new Point(11, 230);
            this.userNameLabel.Name = "userNameLabel";
            this.userNameLabel.Size = new Size(55, 13);
            this.userNameLabel.TabIndex = 38;
            this.userNameLabel.Text = "User name:";
            // 
            // licenseManagerLinkLabel
            // 
            this.licenseManagerLinkLabel.AutoSize = true;
            this.licenseManagerLinkLabel.LinkArea = new LinkArea(31, 40);
            this.licenseManagerLinkLabel.Location = new Point(12, 450);
            this.licenseManagerLinkLabel.Name = "licenseManagerLinkLabel";
            this.licenseManagerLinkLabel.Size = new Size(372, 17);
            this.licenseManagerLinkLabel.TabIndex = 40;
            this.licenseManagerLinkLabel.TabStop = true;
            this.licenseManagerLinkLabel.Text = "Manage your licenses online at https://licensing.example/LicenseManager";
            this.licenseManagerLinkLabel.UseCompatibleTextRendering = true;
            this.licenseManagerLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // hSq
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(473, 470);
            this.Controls.Add(this.activationPanel);
            this.Controls.Add(this.licenseManagerLinkLabel);
            this.Controls.Add(this.licenseInfoGroup);
            this.Controls.Add(this.offlineLicenseLinkLabel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.offlineGroup);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "hSq";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Activate .NET Memory Profiler Installation";
            ((ISupportInitialize)(this.offlineUserEMailEdit.Properties)).EndInit();
            ((ISupportInitialize)(this.activationFormDataBindingSource)).EndInit();
            ((ISupportInitialize)(this.offlineUserNameEdit.Properties)).EndInit();
            ((ISupportInitialize)(this.licenseInfoGroup)).EndInit();
            this.licenseInfoGroup.ResumeLayout(false);
            this.licenseInfoGroup.PerformLayout();
            ((ISupportInitialize)(this.offlineActivationKeyText.Properties)).EndInit();
            ((ISupportInitialize)(this.offlineGroup)).EndInit();
            this.offlineGroup.ResumeLayout(false);
            this.offlineGroup.PerformLayout();
            ((ISupportInitialize)(this.activationPanel)).EndInit();
            this.activationPanel.ResumeLayout(false);
            this.activationPanel.PerformLayout();
            ((ISupportInitialize)(this.userNameBox.Properties)).EndInit();
            ((ISupportInitialize)(this.userEMailBox.Properties)).EndInit();
            ((ISupportInitialize)(this.usersGridControl)).EndInit();
            ((ISupportInitialize)(this.usersGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
