/*
 * A WinForms options panel that edits how a profiled process is started, working on a clone of a
 * ProfileProcessStartInfo. Assigning Settings stores the caller's object, clones it and calls
 * OnSettingsChanged, which rebinds the editors, rebuilds the profiling-type combo and selects the
 * matching item; that selection decides which of several stacked panels is visible. User edits
 * change only the clone, through data binding, event handlers and Validate; ApplyChanges copies
 * the clone back into the original. Validate checks the fields of the current type, and
 * ActiveSession disables the type combo and every panel while a session counts as active.
 */
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.ServiceProcess;
using System.Windows.Forms;

namespace App.Profiling.Ui
{
    /// <summary>
    /// Type-specific panels overlap at one position, so the visible one stands for the chosen
    /// profiling type.
    /// </summary>
    public class LaunchSettingsControl : OptionsPanelBase, IProfileSettingsView, IProfileValidator
    {
        private LabelControl titleLabel;
        private GroupControl startOptionsGroup;
        private ComboBoxEdit workingDirectoryEdit;
        private ComboBoxEdit argumentsEdit;
        private SimpleButton browseWorkingDirectoryButton;
        private SimpleButton browseExecutableButton;
        private ComboBoxEdit executablePathEdit;
        private LabelControl workingDirectoryLabel;
        private LabelControl executablePathLabel;
        private LabelControl argumentsLabel;
        private PanelControl launchPanel;
        private PanelControl aspNetPanel;
        private ComboBoxEdit startPageEdit;
        private GroupControl webServerGroup;
        private ComboBoxEdit webSiteDirectoryEdit;
        private SimpleButton browseWebSiteButton;
        private CheckEdit useIisCheck;
        private CheckEdit useDevServerCheck;
        private ComboBoxEdit profilingTypeEdit;
        private LabelControl startPageLabel;
        private PanelControl servicePanel;
        private PanelControl emptyPanel;
        private IContainer components;
        private LabelControl profilingTypeLabel;
        private ErrorProvider errorProvider;
        private ListBoxControl servicesList;
        private LabelControl servicesLabel;

        /// <summary>
        /// The panel now shown, or null when the current type has no panel.
        /// </summary>
        private Control currentPanel;
        /// <summary>
        /// When true, the two Visual Studio entries are offered in the type combo even if the
        /// current settings do not use them.
        /// </summary>
        private bool showVisualStudioTargets;
        /// <summary>
        /// The object the caller assigned to Settings; it is changed only by ApplyChanges.
        /// </summary>
        private ProfileProcessStartInfo originalSettings;
        /// <summary>
        /// Working clone of originalSettings that every editor in this control writes to.
        /// </summary>
        private ProfileProcessStartInfo settings;
        private ActiveSession activeSession;
        /// <summary>
        /// Binding source for the arguments and working-directory editors; OnSettingsChanged points
        /// its WrappedValue at the current clone.
        /// </summary>
        private SelectionBindingList settingsBinding;
        /// <summary>
        /// Every type-specific panel, so UpdateEnabledState and the constructor can treat them
        /// together.
        /// </summary>
        private Control[] panels;
        /// <summary>
        /// Sorted service snapshot; index i matches item i of servicesList.
        /// </summary>
        private ServiceController[] services;
        private LabelControl webSiteDirectoryLabel;

        private PanelControl wpfBrowserPanel;
        private LabelControl wpfBrowserPathLabel;
        private SimpleButton browseWpfBrowserButton;
        private ComboBoxEdit wpfBrowserPathEdit;
        private TextEdit portEdit;
        private LabelControl portLabel;
        private TextEdit virtualPathEdit;
        private LabelControl virtualPathLabel;
        private RadioGroup aspNetVersionGroup;
        private ComboBoxEdit iisExpressSiteEdit;
        private CheckEdit useIisExpressCheck;
        /// <summary>
        /// Takes the ASP.NET panel's editors and the error provider; Validate hands the ASP.NET
        /// types to it.
        /// </summary>
        private LaunchValidator launchValidator;

        public LaunchSettingsControl()
        {

            // Created with the element type before any settings exist, so InitializeBindings can
            // attach to it while settings is still null.
            this.settingsBinding = new SelectionBindingList(typeof(ProfileProcessStartInfo));
            this.InitializeComponent();

            // All five panels start hidden; afterwards only the CurrentPanel setter changes their
            // visibility.
            this.panels = new Control[] { this.aspNetPanel, this.launchPanel, this.wpfBrowserPanel, this.servicePanel, this.emptyPanel };
            foreach (Control C in this.panels)
            {
                C.Visible = false;
            }

            this.launchValidator = new LaunchValidator(this.startPageEdit, this.webSiteDirectoryLabel,
                this.webSiteDirectoryEdit, this.virtualPathLabel, this.virtualPathEdit, this.portLabel, portEdit, this.browseWebSiteButton, this.useIisCheck, this.useDevServerCheck, this.aspNetVersionGroup, this.useIisExpressCheck, this.iisExpressSiteEdit, errorProvider, (IWin32Window)TopLevelControl);
            // OnValidatorChanged runs An() whenever the validator raises N.
            this.launchValidator.N += new EventHandler(this.OnValidatorChanged);

            // Settings is still null here, so CurrentProfilingType is None and, with the flag
            // false, the short seven-item list is loaded.
            this.FillProfilingTypes();

            // With type None this sets CurrentPanel to null, so no panel is shown until settings
            // arrive.
            this.UpdateCurrentPanel();
            this.UpdateEnabledState();

            this.InitializeBindings();
        }
        private void InitializeBindings()
        {
            // The executable and WPF browser paths are not bound; OnSettingsChanged copies them in
            // and Validate copies them back.
            this.argumentsEdit.DataBindings.Add("Text", settingsBinding, "ProgramArguments");
            this.workingDirectoryEdit.DataBindings.Add("Text", settingsBinding, "WorkingDirectory");
        }

        protected override void ApplyChanges()
        {
            // Copies every edit made to the clone into the caller's object; both must be non-null.
            this.originalSettings.Assign(this.settings);
        }

        /// <summary>
        /// While a session is active the profiling type cannot change and every panel is disabled;
        /// otherwise all are enabled.
        /// </summary>
        protected override void UpdateEnabledState()
        {
            this.profilingTypeLabel.Enabled = !this.IsSessionActive;
            this.profilingTypeEdit.Enabled = !this.IsSessionActive;
            foreach (Control C in this.panels)
                C.Enabled = !this.IsSessionActive;
        }

        private void UpdateValidatorSettings()
        {
            this.launchValidator.N = this.settings;
        }

        private void SelectProfilingTypeItem()
        {
            // Az() and CX() bracket the work; the finally block makes CX() run even if the body
            // throws.
            Az();
            try
            {
                bool found = false;
                ProfilingType profType = this.CurrentProfilingType;
                // The three ASP.NET variants share one combo item that carries AspNetUnsecure, so
                // the lookup searches for that type.
                if (profType == ProfilingType.AspNetUnsecureIis || profType == ProfilingType.AspNetSecure)
                    profType = ProfilingType.AspNetUnsecure;
                foreach (ProfilingTypeItem item in this.profilingTypeEdit.Properties.Items)
                {
                    // With settings null nothing matches, and the combo falls back to its first
                    // entry.
                    if (this.settings != null && item.profilingType == profType)
                    {
                        this.profilingTypeEdit.SelectedItem = item;
                        found = true;
                        break;
                    }
                }
                // No match, e.g. VSAspNetUnsecureIis, which has no combo item, selects the first
                // entry: Launch in the short list, the startup-project entry in the long one.
                if (!found) this.profilingTypeEdit.SelectedIndex = 0;
                // Run after the selection so the shown panel follows the type held in settings.
                UpdateCurrentPanel();
            }
            finally
            {
                CX();
            }
        }

        private void FillServicesList()
        {
            Az();
            this.servicesList.BeginUpdate();
            try
            {
                this.servicesList.Items.Clear();
                // The services are queried again each time the service panel is chosen, so the
                // list reflects the machine at that moment.
                this.services = ServiceController.GetServices();
                // Sorting the array itself, not the list items, keeps services[i] aligned with
                // list item i for OnServicesSelectedIndexChanged.
                Array.Sort(this.services, new ServiceDisplayNameComparer());
                int selIndex = -1;
                for (int i = 0; i < this.services.Length; i++)
                {
                    // Each item reads as display name followed by the service name in parentheses.
                    this.servicesList.Items.Add(this.services[i].DisplayName + " (" + this.services[i].ServiceName + ")");
                    // Only an NTService setting whose ServiceName equals a listed service gets
                    // preselected.
                    if (this.settings != null && this.settings.ProfilingType == ProfilingType.NTService && this.settings.ServiceName == this.services[i].ServiceName)
                    {
                        selIndex = i;
                    }
                }
                // Left at -1 when nothing matched, which clears the list selection.
                this.servicesList.SelectedIndex = selIndex;
            }
            finally
            {
                this.servicesList.EndUpdate();
                CX();
            }
        }


        /// <summary>
        /// Swapping hides the old panel before showing the new one, so at most one panel from this
        /// setter is visible; null hides them all.
        /// </summary>
        private Control CurrentPanel
        {
            get
            {
                return this.currentPanel;
            }
            set
            {
                if (this.currentPanel != value)
                {
                    if (this.currentPanel != null)
                        this.currentPanel.Visible = false;
                    this.currentPanel = value;
                    if (this.currentPanel != null)
                        this.currentPanel.Visible = true;
                }
            }
        }

        /// <summary>
        /// Falls back to None while no settings are assigned.
        /// </summary>
        private ProfilingType CurrentProfilingType
        {
            get
            {
                if (this.settings != null)
                {
                    return this.settings.ProfilingType;
                }
                else
                {
                    return ProfilingType.None;
                }
            }
        }

        public bool ShowVisualStudioTargets
        {
            get
            {
                return this.showVisualStudioTargets;
            }
            set
            {
                // The list and selection are rebuilt only when the flag really changes.
                if (this.showVisualStudioTargets != value)
                {
                    this.showVisualStudioTargets = value;
                    FillProfilingTypes();
                    SelectProfilingTypeItem();
                }
            }
        }

        private void FillProfilingTypes()
        {
            object[] items;
            // A loaded Visual Studio setting keeps its entry even with the flag off; either way
            // the list has 9 items instead of 7.
            if (this.showVisualStudioTargets || this.CurrentProfilingType == ProfilingType.VisualStudioProject || this.CurrentProfilingType == ProfilingType.VisualStudioStartupProject)
            {
                items = new object[] { new ProfilingTypeItem(ProfilingType.VisualStudioStartupProject), new ProfilingTypeItem(ProfilingType.VisualStudioProject), new ProfilingTypeItem(ProfilingType.Launch), new ProfilingTypeItem(ProfilingType.WindowsStoreApp), new ProfilingTypeItem(ProfilingType.Silverlight),
                    new ProfilingTypeItem(ProfilingType.AspNetUnsecure), new ProfilingTypeItem(ProfilingType.SilverlightApplication), new ProfilingTypeItem(ProfilingType.NTService), new ProfilingTypeItem(ProfilingType.None) };
            }
            else
            {
                items = new object[] { new ProfilingTypeItem(ProfilingType.Launch), new ProfilingTypeItem(ProfilingType.WindowsStoreApp), new ProfilingTypeItem(ProfilingType.Silverlight),
                    new ProfilingTypeItem(ProfilingType.AspNetUnsecure), new ProfilingTypeItem(ProfilingType.SilverlightApplication), new ProfilingTypeItem(ProfilingType.NTService), new ProfilingTypeItem(ProfilingType.None) };
            }
            this.Az();
            try
            {
                this.profilingTypeEdit.Properties.Items.Clear();
                this.profilingTypeEdit.Properties.Items.AddRange(items);
                // Always resets to the first entry; callers that need the settings' type selected
                // follow with SelectProfilingTypeItem.
                this.profilingTypeEdit.SelectedIndex = 0;
            }
            finally
            {
                CX();
            }
        }

        private void UpdateCurrentPanel()
        {
            switch (this.CurrentProfilingType)
            {
                case ProfilingType.AspNetUnsecure:
                case ProfilingType.AspNetUnsecureIis:
                case ProfilingType.AspNetSecure:
                    this.CurrentPanel = this.aspNetPanel;
                    // The ASP.NET panel's editors are driven by the validator, so it must receive
                    // the current clone whenever this panel is chosen.
                    this.UpdateValidatorSettings();
                    break;
                case ProfilingType.Launch:
                    this.CurrentPanel = this.launchPanel;
                    break;
                case ProfilingType.SilverlightApplication:
                    this.CurrentPanel = this.wpfBrowserPanel;
                    break;
                case ProfilingType.NTService:
                    this.CurrentPanel = this.servicePanel;
                    // Refilled on every switch to this panel so the preselected service follows
                    // the current ServiceName.
                    this.FillServicesList();
                    break;
                // Visual Studio, Windows Store, Silverlight and None settings show no panel.
                default:
                    this.CurrentPanel = null;
                    break;
            }
        }

        /// <summary>
        /// Returns true when settings is null or the type has no check here; each failing check
        /// sets IsValid false but later checks in that case still run.
        /// </summary>
        public override bool Validate(bool showErrors)
        {
            bool IsValid = true;

            if (this.settings != null)
            {
                switch (this.settings.ProfilingType)
                {
                    // These types pass without checks, as do the Visual Studio, Windows Store and
                    // None types, which have no case at all.
                    case ProfilingType.NTService:
                    case ProfilingType.Silverlight:
                    case ProfilingType.VSAspNetUnsecureIis:

                        break;
                    case ProfilingType.Launch:
                        string text = this.executablePathEdit.Text;
                        if (text.Length == 0)
                        {
                            if (showErrors)
                                this.errorProvider.SetError(this.executablePathEdit, "You must specify an executable to profile.");
                            IsValid = false;
                        }
                        else
                            if (!File.Exists(text))
                            {
                                if (showErrors)
                                    this.errorProvider.SetError(this.executablePathEdit, "The specified executable does not exist.");
                                IsValid = false;
                            }
                            else
                            {
                                // Errors are cleared even when showErrors is false, and only a
                                // path that exists is copied into settings.ProgramPath.
                                this.errorProvider.SetError(this.executablePathEdit, null);
                                this.settings.ProgramPath = text;
                            }

                        // An empty working directory is allowed; a non-empty one must exist.
                        if (this.settings.WorkingDirectory.Length > 0 && !System.IO.Directory.Exists(this.settings.WorkingDirectory))
                        {
                            if (showErrors)
                                this.errorProvider.SetError(this.workingDirectoryEdit, "The specified working directory does not exist.");
                            IsValid = false;
                        }
                        else
                            this.errorProvider.SetError(this.workingDirectoryEdit, null);
                        break;
                    case ProfilingType.SilverlightApplication:

                        string sl = this.wpfBrowserPathEdit.Text;
                        if (sl.Length == 0)
                        {
                            if (showErrors)
                                this.errorProvider.SetError(this.wpfBrowserPathEdit, "You must specify a WPF browser application to profile.");
                            IsValid = false;
                            // Leaving the switch early skips copying the path into settings.
                            break;
                        }
                        else
                        {
                            if (!File.Exists(sl))
                            {
                                if (showErrors)
                                    this.errorProvider.SetError(this.wpfBrowserPathEdit, "The specified WPF browser application does not exist.");
                                IsValid = false;
                                break;
                            }

                            this.settings.ProgramPath = sl;
                            this.errorProvider.SetError(this.wpfBrowserPathEdit, null);
                        }
                        break;
                    case ProfilingType.AspNetUnsecure:
                    case ProfilingType.AspNetUnsecureIis:
                    case ProfilingType.AspNetSecure:
                        // ASP.NET checks are done wholly by the validator with the same showErrors
                        // flag.
                        IsValid = this.launchValidator.CX(showErrors);
                        break;
                }

            }
            return IsValid;
        }

        protected override void Dispose(bool disposing)
        {
            // components holds the error provider, so it is disposed here along with the control.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Five panels share location (0,84) and size 406x286, which is why visibility decides
        /// which one appears; the design-time string items of the type combo are replaced by
        /// FillProfilingTypes, and the port mask accepts zero to five digits, with an empty value
        /// shown as "(auto)".
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.titleLabel = new LabelControl();
            this.profilingTypeEdit = new ComboBoxEdit();
            this.profilingTypeLabel = new LabelControl();
            this.startOptionsGroup = new GroupControl();
            this.argumentsLabel = new LabelControl();
            this.workingDirectoryLabel = new LabelControl();
            this.workingDirectoryEdit = new ComboBoxEdit();
            this.argumentsEdit = new ComboBoxEdit();
            this.browseWorkingDirectoryButton = new SimpleButton();
            this.browseExecutableButton = new SimpleButton();
            this.executablePathEdit = new ComboBoxEdit();
            this.executablePathLabel = new LabelControl();
            this.launchPanel = new PanelControl();
            this.aspNetPanel = new PanelControl();
            this.startPageLabel = new LabelControl();
            this.startPageEdit = new ComboBoxEdit();
            this.webServerGroup = new GroupControl();
            this.iisExpressSiteEdit = new ComboBoxEdit();
            this.useIisExpressCheck = new CheckEdit();
            this.aspNetVersionGroup = new RadioGroup();
            this.portEdit = new TextEdit();
            this.portLabel = new LabelControl();
            this.virtualPathEdit = new TextEdit();
            this.virtualPathLabel = new LabelControl();
            this.webSiteDirectoryLabel = new LabelControl();
            this.webSiteDirectoryEdit = new ComboBoxEdit();
            this.browseWebSiteButton = new SimpleButton();
            this.useIisCheck = new CheckEdit();
            this.useDevServerCheck = new CheckEdit();
            this.servicePanel = new PanelControl();
            this.servicesList = new ListBoxControl();
            this.servicesLabel = new LabelControl();
            this.emptyPanel = new PanelControl();
            this.errorProvider = new ErrorProvider(this.components);
            this.wpfBrowserPanel = new PanelControl();
            this.wpfBrowserPathLabel = new LabelControl();
            this.wpfBrowserPathEdit = new ComboBoxEdit();
            this.browseWpfBrowserButton = new SimpleButton();
            ((ISupportInitialize)this.profilingTypeEdit.Properties).BeginInit();
            ((ISupportInitialize)this.startOptionsGroup).BeginInit();
            this.startOptionsGroup.SuspendLayout();
            ((ISupportInitialize)this.workingDirectoryEdit.Properties).BeginInit();
            ((ISupportInitialize)this.argumentsEdit.Properties).BeginInit();
            ((ISupportInitialize)this.executablePathEdit.Properties).BeginInit();
            ((ISupportInitialize)this.launchPanel).BeginInit();
            this.launchPanel.SuspendLayout();
            ((ISupportInitialize)this.aspNetPanel).BeginInit();
            this.aspNetPanel.SuspendLayout();
            ((ISupportInitialize)this.startPageEdit.Properties).BeginInit();
            ((ISupportInitialize)this.webServerGroup).BeginInit();
            this.webServerGroup.SuspendLayout();
            ((ISupportInitialize)this.iisExpressSiteEdit.Properties).BeginInit();
            ((ISupportInitialize)this.useIisExpressCheck.Properties).BeginInit();
            ((ISupportInitialize)this.aspNetVersionGroup.Properties).BeginInit();
            ((ISupportInitialize)this.portEdit.Properties).BeginInit();
            ((ISupportInitialize)this.virtualPathEdit.Properties).BeginInit();
            ((ISupportInitialize)this.webSiteDirectoryEdit.Properties).BeginInit();
            ((ISupportInitialize)this.useIisCheck.Properties).BeginInit();
            ((ISupportInitialize)this.useDevServerCheck.Properties).BeginInit();
            ((ISupportInitialize)this.servicePanel).BeginInit();
            this.servicePanel.SuspendLayout();
            ((ISupportInitialize)this.servicesList).BeginInit();
            ((ISupportInitialize)this.emptyPanel).BeginInit();
            ((ISupportInitialize)this.errorProvider).BeginInit();
            ((ISupportInitialize)this.wpfBrowserPanel).BeginInit();
            this.wpfBrowserPanel.SuspendLayout();
            ((ISupportInitialize)this.wpfBrowserPathEdit.Properties).BeginInit();
            base.SuspendLayout();
            this.titleLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.titleLabel.Appearance.Font = new Font("Tahoma", 8.25f, FontStyle.Bold);
            this.titleLabel.LineVisible = true;
            this.titleLabel.Location = new Point(2, -2);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new Size(40, 13);
            this.titleLabel.TabIndex = 0;
            this.titleLabel.Text = "Launch";
            this.profilingTypeEdit.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.profilingTypeEdit.EditValue = "Standalone application";
            this.profilingTypeEdit.Location = new Point(2, 42);
            this.profilingTypeEdit.Name = "profilingTypeEdit";
            this.profilingTypeEdit.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            this.profilingTypeEdit.Properties.Items.AddRange(new object[] {
            "Startup target of current Visual Studio project",
            "Selected target of current Visual Studio project",
            "Standalone application",
            "ASP.NET application",
            "Silverlight application",
            "Windows Service"});
            this.profilingTypeEdit.Properties.ShowPopupShadow = false;
            this.profilingTypeEdit.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            this.profilingTypeEdit.Size = new Size(404, 20);
            this.profilingTypeEdit.TabIndex = 22;
            this.profilingTypeEdit.SelectedIndexChanged += new EventHandler(this.OnProfilingTypeSelectedIndexChanged);
            this.profilingTypeLabel.Location = new Point(2, 24);
            this.profilingTypeLabel.Name = "profilingTypeLabel";
            this.profilingTypeLabel.Size = new Size(158, 13);
            this.profilingTypeLabel.TabIndex = 23;
            this.profilingTypeLabel.Text = "Select type of process to launch:";
            this.startOptionsGroup.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.startOptionsGroup.Controls.Add(this.argumentsLabel);
            this.startOptionsGroup.Controls.Add(this.workingDirectoryLabel);
            this.startOptionsGroup.Controls.Add(this.workingDirectoryEdit);
            this.startOptionsGroup.Controls.Add(this.argumentsEdit);
            this.startOptionsGroup.Controls.Add(this.browseWorkingDirectoryButton);
            this.startOptionsGroup.Location = new Point(0, 50);
            this.startOptionsGroup.Name = "startOptionsGroup";
            this.startOptionsGroup.Size = new Size(404, 114);
            this.startOptionsGroup.TabIndex = 27;
            this.startOptionsGroup.Text = "Start options";
            this.startOptionsGroup.UseDisabledStatePainter = false;
            this.argumentsLabel.Location = new Point(10, 26);
            this.argumentsLabel.Name = "argumentsLabel";
            this.argumentsLabel.Size = new Size(124, 13);
            this.argumentsLabel.TabIndex = 25;
            this.argumentsLabel.Text = "Command line arguments:";
            this.workingDirectoryLabel.Location = new Point(10, 68);
            this.workingDirectoryLabel.Name = "workingDirectoryLabel";
            this.workingDirectoryLabel.Size = new Size(89, 13);
            this.workingDirectoryLabel.TabIndex = 24;
            this.workingDirectoryLabel.Text = "Working directory:";
            this.workingDirectoryEdit.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.workingDirectoryEdit.Location = new Point(10, 84);
            this.workingDirectoryEdit.Name = "workingDirectoryEdit";
            this.workingDirectoryEdit.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            this.workingDirectoryEdit.Properties.ShowPopupShadow = false;
            this.workingDirectoryEdit.Size = new Size(316, 20);
            this.workingDirectoryEdit.TabIndex = 13;
            this.workingDirectoryEdit.TextChanged += new EventHandler(this.OnEditTextChanged);
            this.argumentsEdit.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.argumentsEdit.Location = new Point(10, 42);
            this.argumentsEdit.Name = "argumentsEdit";
            this.argumentsEdit.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            this.argumentsEdit.Properties.ShowPopupShadow = false;
            this.argumentsEdit.Size = new Size(316, 20);
            this.argumentsEdit.TabIndex = 11;
            this.argumentsEdit.TextChanged += new EventHandler(this.OnEditTextChanged);
            this.browseWorkingDirectoryButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.browseWorkingDirectoryButton.Location = new Point(330, 82);
            this.browseWorkingDirectoryButton.Name = "browseWorkingDirectoryButton";
            this.browseWorkingDirectoryButton.Size = new Size(68, 23);
            this.browseWorkingDirectoryButton.TabIndex = 13;
            this.browseWorkingDirectoryButton.Text = "Browse...";
            this.browseWorkingDirectoryButton.Click += new EventHandler(this.OnBrowseWorkingDirectoryClick);
            this.browseExecutableButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.browseExecutableButton.Location = new Point(338, 16);
            this.browseExecutableButton.Name = "browseExecutableButton";
            this.browseExecutableButton.Size = new Size(68, 23);
            this.browseExecutableButton.TabIndex = 26;
            this.browseExecutableButton.Text = "Browse...";
            this.browseExecutableButton.Click += new EventHandler(this.OnBrowseExecutableClick);
            this.executablePathEdit.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.executablePathEdit.Location = new Point(0, 18);
            this.executablePathEdit.Name = "executablePathEdit";
            this.executablePathEdit.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            this.executablePathEdit.Properties.ShowPopupShadow = false;
            this.executablePathEdit.Size = new Size(332, 20);
            this.executablePathEdit.TabIndex = 25;
            this.executablePathEdit.TextChanged += new EventHandler(this.OnEditTextChanged);
            this.executablePathLabel.Location = new Point(0, 0);
            this.executablePathLabel.Name = "executablePathLabel";
            this.executablePathLabel.Size = new Size(114, 13);
            this.executablePathLabel.TabIndex = 25;
            this.executablePathLabel.Text = "Full path to executable:";
            this.launchPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.launchPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.launchPanel.Controls.Add(this.executablePathLabel);
            this.launchPanel.Controls.Add(this.startOptionsGroup);
            this.launchPanel.Controls.Add(this.executablePathEdit);
            this.launchPanel.Controls.Add(this.browseExecutableButton);
            this.launchPanel.Location = new Point(0, 84);
            this.launchPanel.Name = "launchPanel";
            this.launchPanel.Size = new Size(406, 286);
            this.launchPanel.TabIndex = 28;
            this.launchPanel.UseDisabledStatePainter = false;
            this.launchPanel.Paint += new PaintEventHandler(this.OnLaunchPanelPaint);
            this.aspNetPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.aspNetPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.aspNetPanel.Controls.Add(this.startPageLabel);
            this.aspNetPanel.Controls.Add(this.startPageEdit);
            this.aspNetPanel.Controls.Add(this.webServerGroup);
            this.aspNetPanel.Location = new Point(0, 84);
            this.aspNetPanel.Name = "aspNetPanel";
            this.aspNetPanel.Size = new Size(406, 286);
            this.aspNetPanel.TabIndex = 29;
            this.aspNetPanel.UseDisabledStatePainter = false;
            this.startPageLabel.Location = new Point(2, 180);
            this.startPageLabel.Name = "startPageLabel";
            this.startPageLabel.Size = new Size(251, 13);
            this.startPageLabel.TabIndex = 25;
            this.startPageLabel.Text = "Select page to request to start ASP.NET application:";
            this.startPageEdit.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.startPageEdit.EditValue = "(none)";
            this.startPageEdit.Location = new Point(2, 198);
            this.startPageEdit.Name = "startPageEdit";
            this.startPageEdit.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            this.startPageEdit.Properties.ShowPopupShadow = false;
            this.startPageEdit.Size = new Size(404, 20);
            this.startPageEdit.TabIndex = 24;
            this.webServerGroup.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.webServerGroup.Controls.Add(this.iisExpressSiteEdit);
            this.webServerGroup.Controls.Add(this.useIisExpressCheck);
            this.webServerGroup.Controls.Add(this.aspNetVersionGroup);
            this.webServerGroup.Controls.Add(this.portEdit);
            this.webServerGroup.Controls.Add(this.portLabel);
            this.webServerGroup.Controls.Add(this.virtualPathEdit);
            this.webServerGroup.Controls.Add(this.virtualPathLabel);
            this.webServerGroup.Controls.Add(this.webSiteDirectoryLabel);
            this.webServerGroup.Controls.Add(this.webSiteDirectoryEdit);
            this.webServerGroup.Controls.Add(this.browseWebSiteButton);
            this.webServerGroup.Controls.Add(this.useIisCheck);
            this.webServerGroup.Controls.Add(this.useDevServerCheck);
            this.webServerGroup.Location = new Point(0, 0);
            this.webServerGroup.Name = "webServerGroup";
            this.webServerGroup.Size = new Size(406, 174);
            this.webServerGroup.TabIndex = 22;
            this.webServerGroup.Text = "Web server for ASP.NET application";
            this.webServerGroup.UseDisabledStatePainter = false;
            this.iisExpressSiteEdit.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.iisExpressSiteEdit.Location = new Point(186, 140);
            this.iisExpressSiteEdit.Name = "iisExpressSiteEdit";
            this.iisExpressSiteEdit.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            this.iisExpressSiteEdit.Size = new Size(212, 20);
            this.iisExpressSiteEdit.TabIndex = 34;
            this.useIisExpressCheck.Location = new Point(26, 140);
            this.useIisExpressCheck.Name = "useIisExpressCheck";
            this.useIisExpressCheck.Properties.Caption = "Use IIS Express, web site:";
            this.useIisExpressCheck.Size = new Size(153, 18);
            this.useIisExpressCheck.TabIndex = 33;
            this.aspNetVersionGroup.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.aspNetVersionGroup.Location = new Point(182, 24);
            this.aspNetVersionGroup.Name = "aspNetVersionGroup";
            this.aspNetVersionGroup.Properties.Appearance.BackColor = SystemColors.Control;
            this.aspNetVersionGroup.Properties.Appearance.Options.UseBackColor = true;
            this.aspNetVersionGroup.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.aspNetVersionGroup.Properties.Items.AddRange(new RadioGroupItem[] {
            new RadioGroupItem(null, "Version 2"),
            new RadioGroupItem(null, "Version 4")});
            this.aspNetVersionGroup.Size = new Size(146, 22);
            this.aspNetVersionGroup.TabIndex = 32;
            this.portEdit.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.portEdit.Location = new Point(328, 90);
            this.portEdit.Name = "portEdit";
            this.portEdit.Properties.EditFormat.FormatType = FormatType.Numeric;
            this.portEdit.Properties.Mask.EditMask = "\\d?\\d?\\d?\\d?\\d?";
            this.portEdit.Properties.Mask.MaskType = MaskType.RegEx;
            this.portEdit.Properties.NullText = "(auto)";
            this.portEdit.Size = new Size(70, 20);
            this.portEdit.TabIndex = 31;
            this.portLabel.Location = new Point(296, 94);
            this.portLabel.Name = "portLabel";
            this.portLabel.Size = new Size(24, 13);
            this.portLabel.TabIndex = 30;
            this.portLabel.Text = "Port:";
            this.virtualPathEdit.Location = new Point(92, 90);
            this.virtualPathEdit.Name = "virtualPathEdit";
            this.virtualPathEdit.Size = new Size(198, 20);
            this.virtualPathEdit.TabIndex = 29;
            this.virtualPathLabel.Location = new Point(28, 94);
            this.virtualPathLabel.Name = "virtualPathLabel";
            this.virtualPathLabel.Size = new Size(59, 13);
            this.virtualPathLabel.TabIndex = 28;
            this.virtualPathLabel.Text = "Virtual path:";
            this.webSiteDirectoryLabel.Location = new Point(28, 48);
            this.webSiteDirectoryLabel.Name = "webSiteDirectoryLabel";
            this.webSiteDirectoryLabel.Size = new Size(93, 13);
            this.webSiteDirectoryLabel.TabIndex = 24;
            this.webSiteDirectoryLabel.Text = "Web-site directory:";
            this.webSiteDirectoryEdit.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.webSiteDirectoryEdit.Location = new Point(28, 64);
            this.webSiteDirectoryEdit.Name = "webSiteDirectoryEdit";
            this.webSiteDirectoryEdit.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            this.webSiteDirectoryEdit.Properties.ShowPopupShadow = false;
            this.webSiteDirectoryEdit.Size = new Size(300, 20);
            this.webSiteDirectoryEdit.TabIndex = 23;
            this.browseWebSiteButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.browseWebSiteButton.Location = new Point(330, 62);
            this.browseWebSiteButton.Name = "browseWebSiteButton";
            this.browseWebSiteButton.Size = new Size(68, 23);
            this.browseWebSiteButton.TabIndex = 22;
            this.browseWebSiteButton.Text = "Browse...";
            this.useIisCheck.Location = new Point(10, 120);
            this.useIisCheck.Name = "useIisCheck";
            this.useIisCheck.Properties.Caption = "Use Internet Information Services";
            this.useIisCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.useIisCheck.Properties.RadioGroupIndex = 0;
            this.useIisCheck.Size = new Size(260, 18);
            this.useIisCheck.TabIndex = 19;
            this.useIisCheck.TabStop = false;
            this.useDevServerCheck.EditValue = true;
            this.useDevServerCheck.Location = new Point(10, 26);
            this.useDevServerCheck.Name = "useDevServerCheck";
            this.useDevServerCheck.Properties.Caption = "Use WebDev.WebServer";
            this.useDevServerCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.useDevServerCheck.Properties.RadioGroupIndex = 0;
            this.useDevServerCheck.Size = new Size(169, 18);
            this.useDevServerCheck.TabIndex = 20;
            this.servicePanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.servicePanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.servicePanel.Controls.Add(this.servicesLabel);
            this.servicePanel.Controls.Add(this.servicesList);
            this.servicePanel.Location = new Point(0, 84);
            this.servicePanel.Name = "servicePanel";
            this.servicePanel.Size = new Size(406, 286);
            this.servicePanel.TabIndex = 30;
            this.servicePanel.UseDisabledStatePainter = false;
            this.servicesList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.servicesList.Location = new Point(0, 22);
            this.servicesList.Name = "servicesList";
            this.servicesList.Size = new Size(406, 258);
            this.servicesList.TabIndex = 7;
            this.servicesList.SelectedIndexChanged += new EventHandler(this.OnServicesSelectedIndexChanged);
            this.servicesLabel.Location = new Point(0, 0);
            this.servicesLabel.Name = "servicesLabel";
            this.servicesLabel.Size = new Size(89, 13);
            this.servicesLabel.TabIndex = 6;
            this.servicesLabel.Text = "Available services:";
            this.emptyPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.emptyPanel.Location = new Point(0, 84);
            this.emptyPanel.Name = "emptyPanel";
            this.emptyPanel.Size = new Size(406, 286);
            this.emptyPanel.TabIndex = 31;
            this.emptyPanel.UseDisabledStatePainter = false;
            this.errorProvider.ContainerControl = this;
            this.wpfBrowserPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.wpfBrowserPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.wpfBrowserPanel.Controls.Add(this.wpfBrowserPathLabel);
            this.wpfBrowserPanel.Controls.Add(this.wpfBrowserPathEdit);
            this.wpfBrowserPanel.Controls.Add(this.browseWpfBrowserButton);
            this.wpfBrowserPanel.Location = new Point(0, 84);
            this.wpfBrowserPanel.Name = "wpfBrowserPanel";
            this.wpfBrowserPanel.Size = new Size(406, 286);
            this.wpfBrowserPanel.TabIndex = 32;
            this.wpfBrowserPanel.UseDisabledStatePainter = false;
            this.wpfBrowserPathLabel.Location = new Point(0, 0);
            this.wpfBrowserPathLabel.Name = "wpfBrowserPathLabel";
            this.wpfBrowserPathLabel.Size = new Size(179, 13);
            this.wpfBrowserPathLabel.TabIndex = 25;
            this.wpfBrowserPathLabel.Text = "Full path to WPF browser application:";
            this.wpfBrowserPathEdit.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.wpfBrowserPathEdit.Location = new Point(0, 18);
            this.wpfBrowserPathEdit.Name = "wpfBrowserPathEdit";
            this.wpfBrowserPathEdit.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            this.wpfBrowserPathEdit.Properties.ShowPopupShadow = false;
            this.wpfBrowserPathEdit.Size = new Size(332, 20);
            this.wpfBrowserPathEdit.TabIndex = 25;
            this.browseWpfBrowserButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.browseWpfBrowserButton.Location = new Point(338, 16);
            this.browseWpfBrowserButton.Name = "browseWpfBrowserButton";
            this.browseWpfBrowserButton.Size = new Size(68, 23);
            this.browseWpfBrowserButton.TabIndex = 26;
            this.browseWpfBrowserButton.Text = "Browse...";
            this.browseWpfBrowserButton.Click += new EventHandler(this.OnBrowseWpfBrowserClick);
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.W = "Launch";
            base.Controls.Add(this.profilingTypeLabel);
            base.Controls.Add(this.titleLabel);
            base.Controls.Add(this.profilingTypeEdit);
            base.Controls.Add(this.aspNetPanel);
            base.Controls.Add(this.launchPanel);
            base.Controls.Add(this.emptyPanel);
            base.Controls.Add(this.wpfBrowserPanel);
            base.Controls.Add(this.servicePanel);
            base.Name = "LaunchSettingsControl";
            base.Size = new Size(406, 372);
            ((ISupportInitialize)this.profilingTypeEdit.Properties).EndInit();
            ((ISupportInitialize)this.startOptionsGroup).EndInit();
            this.startOptionsGroup.ResumeLayout(false);
            this.startOptionsGroup.PerformLayout();
            ((ISupportInitialize)this.workingDirectoryEdit.Properties).EndInit();
            ((ISupportInitialize)this.argumentsEdit.Properties).EndInit();
            ((ISupportInitialize)this.executablePathEdit.Properties).EndInit();
            ((ISupportInitialize)this.launchPanel).EndInit();
            this.launchPanel.ResumeLayout(false);
            this.launchPanel.PerformLayout();
            ((ISupportInitialize)this.aspNetPanel).EndInit();
            this.aspNetPanel.ResumeLayout(false);
            this.aspNetPanel.PerformLayout();
            ((ISupportInitialize)this.startPageEdit.Properties).EndInit();
            ((ISupportInitialize)this.webServerGroup).EndInit();
            this.webServerGroup.ResumeLayout(false);
            this.webServerGroup.PerformLayout();
            ((ISupportInitialize)this.iisExpressSiteEdit.Properties).EndInit();
            ((ISupportInitialize)this.useIisExpressCheck.Properties).EndInit();
            ((ISupportInitialize)this.aspNetVersionGroup.Properties).EndInit();
            ((ISupportInitialize)this.portEdit.Properties).EndInit();
            ((ISupportInitialize)this.virtualPathEdit.Properties).EndInit();
            ((ISupportInitialize)this.webSiteDirectoryEdit.Properties).EndInit();
            ((ISupportInitialize)this.useIisCheck.Properties).EndInit();
            ((ISupportInitialize)this.useDevServerCheck.Properties).EndInit();
            ((ISupportInitialize)this.servicePanel).EndInit();
            this.servicePanel.ResumeLayout(false);
            this.servicePanel.PerformLayout();
            ((ISupportInitialize)this.servicesList).EndInit();
            ((ISupportInitialize)this.emptyPanel).EndInit();
            ((ISupportInitialize)this.errorProvider).EndInit();
            ((ISupportInitialize)this.wpfBrowserPanel).EndInit();
            this.wpfBrowserPanel.ResumeLayout(false);
            this.wpfBrowserPanel.PerformLayout();
            ((ISupportInitialize)this.wpfBrowserPathEdit.Properties).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// Only fills the path editor; the path reaches settings when Validate accepts it.
        /// </summary>
        internal void BrowseForExecutable()
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.InitialDirectory = DefaultPaths.w;

                ofd.DefaultExt = "exe";
                ofd.Filter = ".NET Application|*.exe";
                ofd.Title = "Profile Application";
                if (ofd.ShowDialog((IWin32Window)this.TopLevelControl) == DialogResult.OK)
                {
                    this.executablePathEdit.Text = ofd.FileName;
                }
            }
        }

        internal void BrowseForWpfApplication()
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                // If the editor already holds a path, the dialog opens in that file's folder with
                // the file preselected.
                string sl = this.wpfBrowserPathEdit.Text;
                ofd.InitialDirectory = DefaultPaths.T;
                if (sl.Length > 0)
                {
                    try
                    {
                        // GetDirectoryName can throw on a malformed path; the catch below swallows
                        // non-fatal exceptions, so the dialog keeps DefaultPaths.T as its folder.
                        string folder = Path.GetDirectoryName(sl);
                        // Null comes back for a root path, which keeps the default folder too.
                        if (folder != null)
                        {
                            ofd.InitialDirectory = folder;
                            ofd.FileName = sl;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Fatal exceptions are rethrown; any other one is ignored.
                        if (ExceptionManager.IsFatalException(ex))
                        {
                            throw;
                        }
                    }
                }

                ofd.DefaultExt = "xbap";
                ofd.Filter = "XAML Browser Application|*.xbap";
                ofd.Title = "Profile WPF Bwowser Application";
                // A cancelled dialog leaves the editor text unchanged.
                if (ofd.ShowDialog((IWin32Window)this.TopLevelControl) == DialogResult.OK)
                    this.wpfBrowserPathEdit.Text = ofd.FileName;
            }
        }

        private void OnBrowseWpfBrowserClick(object sender, EventArgs e)
        {
            this.BrowseForWpfApplication();
        }

        private void OnProfilingTypeSelectedIndexChanged(object sender, EventArgs e)
        {
            // Nothing is written while base.S is true.
            if (base.S)
                return;

            if (this.settings != null)
            {
                ProfilingTypeItem currentFile = ((ProfilingTypeItem)this.profilingTypeEdit.SelectedItem);
                // A missing selection maps to None, so settings never holds a stale type after the
                // combo clears.
                this.settings.ProfilingType = currentFile != null ? currentFile.profilingType : ProfilingType.None;
            }

            // The panel switches before AM() is called, so AM() runs with the new panel already
            // visible.
            UpdateCurrentPanel();
            AM();
        }

        /// <summary>
        /// Combo entry that carries a ProfilingType; the combo displays its ToString text.
        /// </summary>
        private sealed class ProfilingTypeItem
        {
            internal ProfilingType profilingType;
            internal ProfilingTypeItem(ProfilingType type)
            {
                this.profilingType = type;
            }
            public override string ToString()
            {
                switch (this.profilingType)
                {
                    case ProfilingType.VisualStudioStartupProject:
                        return "Startup target of current Visual Studio project";
                    case ProfilingType.VisualStudioProject:
                        return "Selected target of current Visual Studio project";
                    case ProfilingType.Launch:
                        return "Standalone application";
                    // All three ASP.NET variants display the same text, matching the single combo
                    // entry they share.
                    case ProfilingType.AspNetUnsecure:
                    case ProfilingType.AspNetUnsecureIis:
                    case ProfilingType.AspNetSecure:
                        return "ASP.NET application";
                    case ProfilingType.SilverlightApplication:
                        return "WPF Browser Application";
                    case ProfilingType.NTService:
                        return "Windows Service";
                    case ProfilingType.Silverlight:
                        return "Silverlight application";
                    case ProfilingType.WindowsStoreApp:
                        return "Windows Store app";
                    case ProfilingType.None:
                        return "None (settings only project)";
                    default:
                        return "Unknown";
                }
            }
        }

        private void OnBrowseExecutableClick(object sender, EventArgs e)
        {
            this.BrowseForExecutable();
        }

        private void OnBrowseWorkingDirectoryClick(object sender, EventArgs e)
        {
            this.BrowseForWorkingDirectory();
        }
        /// <summary>
        /// The chosen folder goes to the editor and to settings; settings must be non-null here.
        /// </summary>
        private void BrowseForWorkingDirectory()
        {
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                // The dialog opens at whatever the editor currently holds.
                fbd.SelectedPath = this.workingDirectoryEdit.Text;
                if (fbd.ShowDialog((IWin32Window)this.TopLevelControl) == DialogResult.OK)
                {
                    this.settings.WorkingDirectory = this.workingDirectoryEdit.Text = fbd.SelectedPath;
                }
            }
        }

        private void OnServicesSelectedIndexChanged(object sender, EventArgs e)
        {
            if (base.S)
                return;

            if (this.settings != null)
            {
                // A cleared selection (-1) keeps the previous ServiceName but still reaches An().
                if (this.servicesList.SelectedIndex >= 0)
                    this.settings.ServiceName = this.services[this.servicesList.SelectedIndex].ServiceName;

                An();
            }
        }

        private void OnValidatorChanged(object sender, EventArgs e)
        {
            An();
        }
        private void OnLaunchPanelPaint(object sender, PaintEventArgs e)
        {
        }

        /// <summary>
        /// Shared by the executable, arguments and working-directory editors.
        /// </summary>
        private void OnEditTextChanged(object sender, EventArgs e)
        {
            this.AM();
        }

        private void OnSettingsChanged()
        {
            // Rebinding first lets the bound editors show the new clone's values before the type
            // list is rebuilt.
            this.settingsBinding.WrappedValue = this.settings;

            if (this.settings != null)
            {
                // Only the editor for the current type receives ProgramPath; the other path editor
                // keeps its text.
                if (this.settings.ProfilingType == ProfilingType.Launch)
                    this.executablePathEdit.Text = this.settings.ProgramPath;
                else if (this.settings.ProfilingType == ProfilingType.SilverlightApplication)
                    this.wpfBrowserPathEdit.Text = this.settings.ProgramPath;
            }

            // The list has to be rebuilt for the new type before selecting, since a Visual Studio
            // type only appears in the long list.
            this.FillProfilingTypes();
            this.SelectProfilingTypeItem();

            this.UpdateEnabledState();
        }

        public ProfileProcessStartInfo Settings
        {
            get
            {
                return this.settings;
            }
            set
            {
                // Compared by reference; assigning the same object again does not reset the clone
                // or discard pending edits.
                if (this.originalSettings != value)
                {
                    this.originalSettings = value;
                    // Edits go to a clone, so the caller's object stays unchanged until
                    // ApplyChanges.
                    this.settings = value != null ? originalSettings.Clone() : null;

                    OnSettingsChanged();
                }
            }
        }

        public bool IsSessionActive
        {
            get
            {
                // True only when a session exists and its state is neither Unknown nor Killed.
                return this.activeSession != null && this.activeSession.State != ActiveSessionState.Unknown && this.activeSession.State != ActiveSessionState.Killed;
            }
        }

        public ActiveSession ActiveSession
        {
            get
            {
                return this.activeSession;
            }
            set
            {
                if (this.activeSession != value)
                {
                    this.activeSession = value;
                    // The enabled state is refreshed only when a different session object is
                    // assigned.
                    UpdateEnabledState();
                }
            }
        }

        /// <summary>
        /// Orders services by display name using string.CompareTo, which compares by the current
        /// culture; both arguments must be ServiceController instances.
        /// </summary>
        private sealed class ServiceDisplayNameComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                return ((ServiceController)x).DisplayName.CompareTo(((ServiceController)y).DisplayName);
            }
        }

    }
}
