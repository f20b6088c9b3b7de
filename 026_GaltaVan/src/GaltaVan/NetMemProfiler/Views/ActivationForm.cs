/*
 * A Windows Forms dialog that acts as a passive view for license activation: its properties read
 * and write designer controls directly, and its events relay button clicks, grid selection and
 * login text edits to whoever subscribes through IActivationFormView. Two overlapping panels are
 * swapped by InteractionGroupVisible, one with a single login and one with a user grid for
 * multi-user licenses. The user grid is fed by SetMultiUserLicense, and SelectedUser reads and
 * writes its selection. Activation closes the dialog with OK unless a subscriber cancels.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using GaltaVan.Diagnostics;
using Task = System.Threading.Tasks.Task;

using GaltaVan.NetMemProfiler.Licensing;
using GaltaVan.NetMemProfiler.LicensingService;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.Views;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace GaltaVan.NetMemProfiler.Views
{
    public partial class ActivationForm : Form, IActivationFormView, IView
    {
        /// <summary>
        /// Users last passed to SetMultiUserLicense; SelectedUser searches this array, so it stays
        /// null until that method runs.
        /// </summary>
        private UserInfo[] loginIds;

        public ActivationForm()
        {
            InitializeComponent();
        }

        #region IActivationFormView Members


        /// <summary>
        /// These text properties hold no state of their own; each reads or writes a label or button
        /// caption, so changes show at once.
        /// </summary>
        public string LicenseHeaderText
        {
            get { return this.lblLicenseHeader.Text; }
            set { this.lblLicenseHeader.Text = value; }
        }

        public string LicenseTypeText
        {
            get { return this.lblLicenseType.Text; }
            set { this.lblLicenseType.Text = value; }
        }

        public string MaintenanceText
        {
            get { return this.lblMaintenance.Text; }
            set { this.lblMaintenance.Text = value; }
        }

        public string LicenseeText
        {
            get { return this.lblLicensee.Text; }
            set { this.lblLicensee.Text = value; }
        }

        /// <summary>
        /// Kept only in this field; no control displays or edits it.
        /// </summary>
        private string activationKey;

        public string ActivationKey
        {
            get { return activationKey; }
            set { activationKey = value; }
        }

        public string IntroText
        {
            get { return this.lblIntro.Text; }
            set { this.lblIntro.Text = value; }
        }

        public string CancelButtonText
        {
            get { return this.cancelButton.Text; }
            set { this.cancelButton.Text = value; }
        }

        /// <summary>
        /// Starts true to match the interaction panel being the one shown; the setter compares
        /// against this field, not the control, so setting true first does nothing.
        /// </summary>
        private bool interactionGroupVisible = true;

        public bool InteractionGroupVisible
        {
            get { return this.panelInteraction.Visible; }
            set 
            { 
                if( interactionGroupVisible != value)
                {
                    interactionGroupVisible = value;
                    // The two panels share the same location and size in the designer, so exactly
                    // one is visible after each change.
                    this.panelInteraction.Visible = value;
                    this.groupInformation.Visible = !value;
                }
            }
        }

        public void SetMultiUserLicense(UserInfo[] loginIds)
        {
            // Null becomes an empty array so Array.IndexOf in SelectedUser never receives a null
            // array.
            this.loginIds = loginIds ?? GaltaVan.Collections.ArrayUtilities<UserInfo>.Empty;
            this.gridUsers.DataSource = this.loginIds;
        }

        public UserInfo SelectedUser 
        {
            get
            {                
                // Multi-select is on in the designer, so the selection can briefly hold several
                // rows.
                int[] handles = this.gridViewUsers.GetSelectedRows();
                // Returns a user only when exactly one row is selected; zero or several selected
                // rows give null.
                return (handles.Length == 1)?(this.gridViewUsers.GetRow(handles[0]) as UserInfo):null;
            }
            set
            {
                if (value != null)
                {
                    // Matches by Equals against the stored array; a user not in it leaves the
                    // selection unchanged.
                    var index = Array.IndexOf(this.loginIds, value);
                    if (index >= 0)
                    {
                        // The grid sorts by login ID, so the array index must be mapped to a row
                        // handle; with users B, A the index 0 (B) maps to the second visible row.
                        var rowHandle = this.gridViewUsers.GetRowHandle(index);
                        this.gridViewUsers.ClearSelection();
                        this.gridViewUsers.SelectRow(rowHandle);
                        this.gridViewUsers.FocusedRowHandle = rowHandle;
                    }
                }
                else
                    this.gridViewUsers.ClearSelection();
            }
        }            

        public ActivationFormData FormData
        {
                // Returns null while the binding source holds only the type, as after FormData is
                // set to null.
                get { return this.activationFormDataBindingSource.DataSource as ActivationFormData; }
            set
            {
                // Falling back to the type keeps the binding schema so the bound editors still
                // resolve their property names.
                this.activationFormDataBindingSource.DataSource = (object)value ?? typeof(ActivationFormData);
            }
        }

        /// <summary>
        /// Raised while the properties below write text, so textBox_TextChanged does not report
        /// those writes as user edits.
        /// </summary>
        private bool isSettingText;

        public string UserLoginId
        {
            get { return this.userLoginIdEdit.Text; }
            set
            {
                // Only userLoginIdEdit and userPasswordEdit are wired to textBox_TextChanged; the
                // flag matters for those two.
                isSettingText = true;
                this.userLoginIdEdit.Text = value;
                isSettingText = false;
            }
        }

        public string UserPassword
        {
            get { return this.userPasswordEdit.Text; }
            set
            {
                isSettingText = true;
                this.userPasswordEdit.Text = value;
                isSettingText = false;
            }
        }

        public string LoginId
        {
            get { return this.loginIdEdit.Text; }
            set
            {
                isSettingText = true;
                this.loginIdEdit.Text = value;
                isSettingText = false;
            }
        }

        public string Password
        {
            get { return this.passwordEdit.Text; }
            set 
            {
                isSettingText = true;
                this.passwordEdit.Text = value;
                isSettingText = false;
            }
        }

        public string Status
        {
            get { return statusTextBox.Text; }
            set { statusTextBox.Text = value; }
        }

        public string ActivateButtonText
        {
            get { return this.activateButton.Text; }
            set { this.activateButton.Text = value; }
        }

        public string UsersCaptionText
        {
            get { return this.lblUsers.Text; }
            set { this.lblUsers.Text = value; }
        }

        public bool ActivationButtonEnabled
        {
            get { return this.activateButton.Enabled; }
            set { this.activateButton.Enabled = value; }
        }

        public event CancelEventHandler ActivateButtonClicked;

        public event EventHandler SaveButtonClicked;

        public event EventHandler OpenButtonClicked;

        public event EventHandler SelectionChanged;

        public event EventHandler LoginTextChanged;

        public event EventHandler RenewButtonClicked;

        #endregion

        private void gridViewUsers_SelectionChanged(object sender, DevExpress.Data.SelectionChangedEventArgs e)
        {
            // Collapses any multi-row selection to the focused row, keeping SelectedUser able to
            // return a single user.
            if(this.gridViewUsers.GetSelectedRows().Length > 1)
            {
                int focusedRow = this.gridViewUsers.FocusedRowHandle;
                this.gridViewUsers.ClearSelection();
                this.gridViewUsers.SelectRow(focusedRow);
            }
            // Raised after the collapse, so subscribers see the final selection.
            if( this.SelectionChanged != null)        
                this.SelectionChanged(this, EventArgs.Empty);
        }

        private void textBox_TextChanged(object sender, System.EventArgs e)
        {
            // Skips notifications caused by the view's own setters, leaving LoginTextChanged for
            // typed input.
            if (isSettingText)
                return;

            if (this.LoginTextChanged != null)
            {
                this.LoginTextChanged(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// The button has no DialogResult of its own; with no subscriber the dialog stays open.
        /// </summary>
        private void activateButton_Click(object sender, System.EventArgs e)
        {
            CancelEventHandler ev = this.ActivateButtonClicked;
            if (ev != null)
            {
                CancelEventArgs args = new CancelEventArgs();
                ev(this, args);
                // A subscriber sets Cancel to keep the dialog open, for example after a failed
                // activation; otherwise OK closes the modal form.
                if (!args.Cancel)
                    this.DialogResult = DialogResult.OK;
                else
                    return;
            }
        }

        private void saveButton_Click(object sender, System.EventArgs e)
        {
            EventHandler ev = this.SaveButtonClicked;
            if (ev != null)
            {
                ev(this, System.EventArgs.Empty);
            }
        }

        private void openButton_Click(object sender, System.EventArgs e)
        {
            EventHandler ev = this.OpenButtonClicked;
            if (ev != null)
            {
                ev(this, System.EventArgs.Empty);
            }
        }

        private void renewButton_Click(object sender, System.EventArgs e)
        {
            EventHandler ev = this.RenewButtonClicked;
            if (ev != null)
            {
                ev(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Ignores which link area was clicked and always opens the offline help.
        /// </summary>
        private void renewWithoutInternetLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ActivationHelp.ShowOfflineInfo();
        }

        private void gridViewUsers_CustomDrawEmptyForeground(object sender, DevExpress.XtraGrid.Views.Base.CustomDrawEventArgs e)
        {
            var view = sender as GridView;
            // Draws only when the grid has no rows; otherwise the default empty-area painting is
            // left alone.
            if( view.RowCount != 0)
                return;

            StringFormat format = new StringFormat();
            format.LineAlignment = format.Alignment = StringAlignment.Center;
            // Centers the placeholder both ways within the empty area's bounds.
            e.Graphics.DrawString("<Empty>", e.Appearance.Font, SystemBrushes.ControlDark, new RectangleF(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height), format);
        }

        /// <summary>
        /// A double click anywhere in the view clears the selection, so SelectedUser then returns
        /// null.
        /// </summary>
        private void activationUsersGridPanel_DoubleClick(object sender, EventArgs e)
        {
            this.gridViewUsers.ClearSelection();
        }

        private void gridUsers_MouseDown(object sender, MouseEventArgs e)
        {
            var hi = this.gridViewUsers.CalcHitInfo(e.X, e.Y);
            // A click on the blank area below the rows deselects, raising SelectionChanged through
            // the grid.
            if(hi.HitTest == GridHitTest.EmptyRow)
                this.SelectedUser = null;
        }

        protected override void Dispose(bool disposing)
        {
            // The container owns the binding source created in InitializeComponent, so disposing
            // it releases that too.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Explicit implementation so callers holding IView close the form through Form.Close.
        /// </summary>
        void IView.Close()
        {
            this.Close();
        }

        /// <summary>
        /// Forwards subscriptions to the form's own Shown event, so handlers run after the form
        /// first appears.
        /// </summary>
        event EventHandler IView.Shown
        {
            add { this.Shown += value; }
            remove { this.Shown -= value; }
        }
    }
}
