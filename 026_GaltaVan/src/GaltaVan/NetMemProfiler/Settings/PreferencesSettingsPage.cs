using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace GaltaVan.NetMemProfiler.Settings
{
    /// <summary>
    /// Settings page for the user's preferences that hold for every session. The page edits a copy
    /// of the preferences and assigns it to them when applied.
    /// </summary>
    public class PreferencesSettingsPage : SettingsPage, IPreferencesEditor
    {
        private UserPreferences preferences;
        private UserPreferences editPreferences;
        private readonly BindingSource preferencesBinding = new BindingSource();

        private LabelControl labelControl1;
        private CheckEdit matchVsThemeCheckbox;
        private CheckEdit anyCpuAs32bitCheckbox;
        private CheckEdit gcHandleIdentificationCheckbox;
        private CheckEdit allocedGCHandleRootsCheckbox;

        public PreferencesSettingsPage()
        {
            this.InitializeComponent();

            // Bound to the type until preferences are given, so the bindings find the properties.
            this.preferencesBinding.DataSource = typeof(UserPreferences);
            // The property names are strings, so renaming a UserPreferences property breaks the
            // binding only at run time.
            this.matchVsThemeCheckbox.DataBindings.Add("Checked", this.preferencesBinding, "MatchVsTheme");
            this.anyCpuAs32bitCheckbox.DataBindings.Add("Checked", this.preferencesBinding, "AnyCPUAs32bit");
            this.gcHandleIdentificationCheckbox.DataBindings.Add("Checked", this.preferencesBinding, "EnableGCHandleIdentification");
            this.allocedGCHandleRootsCheckbox.DataBindings.Add("Checked", this.preferencesBinding, "TreatAllocedGCHandleRootsAsIdentified");
        }

        /// <summary>
        /// The preferences the page applies its edits to.
        /// </summary>
        public UserPreferences Preferences
        {
            get { return this.preferences; }
            set
            {
                if (this.preferences != value)
                {
                    // Unhook the old copy first, or its changes would keep marking this page as
                    // changed.
                    if (this.editPreferences != null)
                        this.editPreferences.PreferencesChanged -= EditPreferences_PreferencesChanged;

                    this.preferences = value;
                    // The controls edit a clone. Clone drops the handlers, so the only listener on
                    // the copy is this page. The real preferences change only in DoApply.
                    this.editPreferences = value != null ? value.Clone() : null;
                    if (this.editPreferences != null)
                        this.editPreferences.PreferencesChanged += EditPreferences_PreferencesChanged;

                    this.BeginUIUpdate();
                    // With no preferences the source falls back to the type, so the bindings still
                    // resolve.
                    this.preferencesBinding.DataSource = (object)this.editPreferences ?? typeof(UserPreferences);
                    this.EndUIUpdate();
                    // Refresh after rebinding so the allocated roots checkbox follows the new
                    // copy.
                    this.UpdateState();
                }
            }
        }

        protected override void DoApply()
        {
            if (this.preferences != null && this.editPreferences != null)
                this.preferences.Assign(this.editPreferences);
        }

        /// <summary>
        /// Identified allocated GC handle roots only count while GC handles are identified.
        /// </summary>
        protected override void UpdateState()
        {
            this.allocedGCHandleRootsCheckbox.Enabled = this.editPreferences != null && this.editPreferences.EnableGCHandleIdentification;
        }

        private void EditPreferences_PreferencesChanged(object sender, EventArgs e)
        {
            this.SettingsFieldChanged();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.editPreferences != null)
                    this.editPreferences.PreferencesChanged -= EditPreferences_PreferencesChanged;
                // The binding source is owned by this page and is disposed with it.
                this.preferencesBinding.Dispose();
            }
            base.Dispose(disposing);
        }

        private static CheckEdit CreateCheckEdit(string name, string text, int top)
        {
            var checkEdit = new CheckEdit();
            checkEdit.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            checkEdit.Location = new Point(8, top);
            checkEdit.Name = name;
            checkEdit.Size = new Size(404, 19);
            checkEdit.Text = text;
            return checkEdit;
        }

        private void InitializeComponent()
        {
            this.labelControl1 = new LabelControl();
            this.matchVsThemeCheckbox = CreateCheckEdit("matchVsThemeCheckbox", "Use the color theme of Visual Studio", 26);
            this.anyCpuAs32bitCheckbox = CreateCheckEdit("anyCpuAs32bitCheckbox", "Run AnyCPU programs as 32-bit processes when debugging", 51);
            this.gcHandleIdentificationCheckbox = CreateCheckEdit("gcHandleIdentificationCheckbox", "Identify the GC handles of instances", 76);
            this.allocedGCHandleRootsCheckbox = CreateCheckEdit("allocedGCHandleRootsCheckbox", "Treat allocated GC handle roots as identified", 101);
            this.SuspendLayout();
            // 
            // labelControl1
            // 
            this.labelControl1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.labelControl1.Appearance.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labelControl1.Appearance.Options.UseFont = true;
            this.labelControl1.LineVisible = true;
            this.labelControl1.Location = new Point(0, 0);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new Size(70, 13);
            this.labelControl1.Text = "Preferences";
            // 
            // PreferencesSettingsPage
            // 
            this.Controls.Add(this.allocedGCHandleRootsCheckbox);
            this.Controls.Add(this.gcHandleIdentificationCheckbox);
            this.Controls.Add(this.anyCpuAs32bitCheckbox);
            this.Controls.Add(this.matchVsThemeCheckbox);
            this.Controls.Add(this.labelControl1);
            this.Name = "PreferencesSettingsPage";
            this.Size = new Size(420, 322);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
