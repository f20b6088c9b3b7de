/*
 * Shows and edits instance data collection settings on a working copy of a rule collection.
 * Setting Rules clones the given collection into editedRules, wraps that copy in settingsBinding
 * so the checkbox edits its CollectInstances value, and rebuilds one pair of labels per rule
 * inside the scroll area. The rules dialog also writes only into the copy, and CommitRules copies
 * the copy back into the original collection. The designer's two template labels only supply
 * bounds and appearance for the labels built at run time, and the updating flag keeps checkbox
 * events raised while Rules is being set from being handled as user edits.
 */
namespace App.Profiling.Ui {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using DevExpress.Utils;
    using DevExpress.XtraEditors;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.UI;

    public class InstanceDataCollectionPanel : OptionsPageBase, CollectionRulesPage {
        private DevExpress.XtraEditors.LabelControl titleLabel;
        private DevExpress.XtraEditors.GroupControl rulesGroup;
        private DevExpress.XtraEditors.LabelControl templateRuleLabel;
        private DevExpress.XtraEditors.LabelControl templatePrefixLabel;
        private DevExpress.XtraEditors.SimpleButton defineRulesButton;
        private DevExpress.XtraEditors.LabelControl rulesInfoLabel;
        private DevExpress.XtraEditors.CheckEdit collectInstancesCheckEdit;
        private DevExpress.XtraEditors.LabelControl descriptionLabel;
        /// <summary>
        /// Its wrapped value is set to editedRules in the Rules setter, so the checkbox binding
        /// reads and writes the working copy rather than the committed rules.
        /// </summary>
        private SelectionBindingList settingsBinding = new SelectionBindingList(typeof(GaltaVan.Profiler.Memory.DataCollectionRuleCollection));
        private System.ComponentModel.IContainer components;
        private DataCollectionRuleCollection rules;
        /// <summary>
        /// Clone of rules that the dialog and checkbox change; it is null whenever rules is null,
        /// and CommitRules then does nothing.
        /// </summary>
        private DataCollectionRuleCollection editedRules;
        private DevExpress.Utils.AppearanceObject prefixAppearance;
        private DevExpress.Utils.AppearanceObject ruleAppearance;
        private bool updating;
        /// <summary>
        /// Taken from the template labels before they are disposed, and rescaled in ScaleCore so
        /// labels built later match the panel's current scaling.
        /// </summary>
        private Rectangle prefixBounds;
        private Rectangle ruleBounds;
        private DevExpress.XtraEditors.XtraScrollableControl rulesScrollControl;

        /// <summary>
        /// The bounds and appearance must be read before the template labels are disposed;
        /// disposing them takes them out of the scroll area so they never show among the real rule
        /// labels.
        /// </summary>
        public InstanceDataCollectionPanel() {
            this.InitializeComponent();
            this.prefixBounds = this.templatePrefixLabel.Bounds;
            this.prefixAppearance = this.templatePrefixLabel.Appearance;
            this.ruleBounds = this.templateRuleLabel.Bounds;
            this.ruleAppearance = this.templateRuleLabel.Appearance;
            this.templatePrefixLabel.Dispose();
            this.templateRuleLabel.Dispose();
            this.InitializeBindings();
        }

        /// <summary>
        /// Assign copies the edited rules into the existing collection instance instead of
        /// replacing the reference, so holders of rules see the change.
        /// </summary>
        protected override void CommitRules() {
            if (this.editedRules != null) {
                this.rules.Assign(this.editedRules);
            }
        }

        protected override void ScaleCore(float a, float b) {
            base.ScaleCore(a, b);
            RectangleUtil.Scale(ref this.prefixBounds, a, b);
            RectangleUtil.Scale(ref this.ruleBounds, a, b);
        }

        private void InitializeBindings() {
            this.collectInstancesCheckEdit.DataBindings.Add("Checked", this.settingsBinding, "CollectInstances");
        }

        protected override void UpdateRulesEnabled() {
            this.rulesGroup.Enabled = this.collectInstancesCheckEdit.Checked;
        }

        /// <summary>
        /// Clears the scroll area and adds, per rule and in collection order, a bold prefix label
        /// and a word-wrapped description label on the same row; a rule whose DataCollection is
        /// none of the four handled values throws.
        /// </summary>
        private void BuildRuleLabels() {
            this.rulesScrollControl.SuspendLayout();
            try {
                // Counts down because disposing a child removes it from Controls; counting up
                // would skip every other control.
                for (int i = this.rulesScrollControl.Controls.Count; (--i >= 0);) {
                    this.rulesScrollControl.Controls[i].Dispose();
                }
                if (this.editedRules != null) {
                    int num2 = 0;
                    foreach (DataCollectionRule rule in this.editedRules) {
                        string str;
                        switch (rule.DataCollection) {
                            case InstanceDataCollection.CollectAboveSize:
                            case InstanceDataCollection.CollectBelowSize: {
                                str = "- Do";
                                break;
                            }
                            case InstanceDataCollection.DoNotCollectAboveSize:
                            case InstanceDataCollection.DoNotCollectBelowSize: {
                                str = "- Do not";
                                break;
                            }
                            default: {
                                throw new InvalidOperationException("Unexpected data collection rule.");
                            }
                        }
                        string str2 = GetRuleDescription(rule);
                        LabelControl control = new LabelControl();
                        control.Text = str;
                        control.Bounds = this.prefixBounds;
                        control.Appearance.Assign(this.prefixAppearance);
                        control.Top = num2;
                        LabelControl control2 = new LabelControl();
                        control2.Appearance.Assign(this.ruleAppearance);
                        control2.AutoSizeMode = LabelAutoSizeMode.Vertical;
                        control2.Text = str2;
                        control2.Bounds = this.ruleBounds;
                        control2.Top = num2;
                        this.rulesScrollControl.Controls.Add(control);
                        this.rulesScrollControl.Controls.Add(control2);
                        // The next row starts just below the auto-sized description plus an eighth
                        // of the prefix height, in integer division: a 13-pixel prefix and a
                        // description ending at 26 put the next row at 27.
                        num2 = control2.Bottom + (control.Height / 8);
                    }
                }
            } finally {
                this.rulesScrollControl.ResumeLayout();
            }
        }

        /// <summary>
        /// True when any entry is an exact class; an empty array gives false.
        /// </summary>
        private static bool HasExactClass(DataCollectionClass[] a) {
            for (int i = 0; i < a.Length; i++) {
                if (a[i].ClassType == CollectionClassType.ExactClass) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Joins the classes' ToString texts with commas and puts "or" before the last one: three
        /// classes give "A, B or C", two give "A or B", one gives "A", and an empty array gives an
        /// empty string.
        /// </summary>
        private static string FormatClassList(DataCollectionClass[] a) {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            for (int i = 0; i < a.Length; i++) {
                DataCollectionClass class2 = a[i];
                if (i > 0) {
                    if (i == (a.Length - 1)) {
                        builder.Append(" or ");
                    } else {
                        builder.Append(", ");
                    }
                }
                builder.Append(class2.ToString());
            }
            return builder.ToString();
        }

        /// <summary>
        /// The returned text follows the "- Do" or "- Do not" prefix from BuildRuleLabels. When any
        /// class is an exact class, the type list is left out. Otherwise FormatClassList names the
        /// types, and the size cases also insert the rule's Size.
        /// </summary>
        private static string GetRuleDescription(DataCollectionRule a) {
            DataCollectionClass[] classes = a.GetClasses();
            bool flag = HasExactClass(classes);
            switch (a.DataCollection) {
                case InstanceDataCollection.CollectAboveSize: {
                    if (flag) {
                        return "always collect instance data.";
                    }
                    return string.Format(CultureHelper.FormatCulture, "collect instance data if instance is of type {0}.", new object[] { FormatClassList(classes) });
                }
                case InstanceDataCollection.CollectBelowSize: {
                    if (flag) {
                        return string.Format(CultureHelper.FormatCulture, "collect instance data if instance size is less than {0} bytes", new object[] { a.Size });
                    }
                    return string.Format(CultureHelper.FormatCulture, "collect instance data if instance size is less than {0} and the type is {1}.", new object[] { a.Size, FormatClassList(classes) });
                }
                case InstanceDataCollection.DoNotCollectAboveSize: {
                    if (flag) {
                        return "collect instance data.";
                    }
                    return string.Format(CultureHelper.FormatCulture, "collect instance data if instance is of type {0}.", new object[] { FormatClassList(classes) });
                }
                case InstanceDataCollection.DoNotCollectBelowSize: {
                    if (flag) {
                        return string.Format(CultureHelper.FormatCulture, "collect instance data if instance size is greater than {0} bytes", new object[] { a.Size });
                    }
                    return string.Format(CultureHelper.FormatCulture, "collect instance data if instance size is greater than {0} and the type is {1}.", new object[] { a.Size, FormatClassList(classes) });
                }
            }
            throw new InvalidOperationException("Unexpected data collection rule.");
        }

        /// <summary>
        /// Assigning the same reference does nothing. A new value is cloned, rebound, and redrawn
        /// with updating set, so the CheckedChanged event raised by the rebinding does not reach
        /// the user-change path. Assigning null binds null and leaves the rule area empty.
        /// </summary>
        public DataCollectionRuleCollection Rules {
            get {
                return this.rules;
            }
            set {
                if (this.rules != value) {
                    this.updating = true;
                    try {
                        this.rules = value;
                        this.editedRules = (this.rules != null) ? this.rules.Clone() : null;
                        this.settingsBinding.WrappedValue = this.editedRules;
                        this.UpdateRulesEnabled();
                        this.BuildRuleLabels();
                    } finally {
                        this.updating = false;
                    }
                }
            }
        }

        /// <summary>
        /// components is disposed only when called with true; the base class handles the rest in
        /// both cases.
        /// </summary>
        protected override void Dispose(bool a) {
            if ((a && (this.components != null))) {
                this.components.Dispose();
            }
            base.Dispose(a);
        }

        private void InitializeComponent() {
            this.titleLabel = new DevExpress.XtraEditors.LabelControl();
            this.collectInstancesCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.descriptionLabel = new DevExpress.XtraEditors.LabelControl();
            this.rulesGroup = new DevExpress.XtraEditors.GroupControl();
            this.rulesScrollControl = new DevExpress.XtraEditors.XtraScrollableControl();
            this.templateRuleLabel = new DevExpress.XtraEditors.LabelControl();
            this.templatePrefixLabel = new DevExpress.XtraEditors.LabelControl();
            this.rulesInfoLabel = new DevExpress.XtraEditors.LabelControl();
            this.defineRulesButton = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.collectInstancesCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rulesGroup)).BeginInit();
            this.rulesGroup.SuspendLayout();
            this.rulesScrollControl.SuspendLayout();
            this.SuspendLayout();
            this.titleLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold);
            this.titleLabel.Appearance.Options.UseFont = true;
            this.titleLabel.LineVisible = true;
            this.titleLabel.Location = new System.Drawing.Point(0, 0);
            this.titleLabel.Name = "x";
            this.titleLabel.Size = new System.Drawing.Size(138, 13);
            this.titleLabel.TabIndex = 3;
            this.titleLabel.Text = "Instance Data Collection";
            this.collectInstancesCheckEdit.Location = new System.Drawing.Point(0, 0x1a);
            this.collectInstancesCheckEdit.Name = "O";
            this.collectInstancesCheckEdit.Properties.Caption = "Collect instance data at snapshots";
            this.collectInstancesCheckEdit.Size = new System.Drawing.Size(0xec, 0x12);
            this.collectInstancesCheckEdit.TabIndex = 4;
            this.collectInstancesCheckEdit.CheckedChanged += new System.EventHandler(this.OnCollectInstancesCheckedChanged);
            this.descriptionLabel.Location = new System.Drawing.Point(20, 0x2c);
            this.descriptionLabel.Name = "W";
            this.descriptionLabel.Size = new System.Drawing.Size(0xd9, 13);
            this.descriptionLabel.TabIndex = 5;
            this.descriptionLabel.Text = "(allows instance field values to be presented)";
            this.rulesGroup.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.rulesGroup.Controls.Add(this.rulesScrollControl);
            this.rulesGroup.Controls.Add(this.rulesInfoLabel);
            this.rulesGroup.Controls.Add(this.defineRulesButton);
            this.rulesGroup.Location = new System.Drawing.Point(0x12, 0x44);
            this.rulesGroup.Name = "n";
            this.rulesGroup.Size = new System.Drawing.Size(0x182, 0x11e);
            this.rulesGroup.TabIndex = 13;
            this.rulesGroup.Text = "Instance data collection rules";
            this.rulesGroup.UseDisabledStatePainter = false;
            this.rulesScrollControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.rulesScrollControl.Controls.Add(this.templateRuleLabel);
            this.rulesScrollControl.Controls.Add(this.templatePrefixLabel);
            this.rulesScrollControl.Location = new System.Drawing.Point(2, 80);
            this.rulesScrollControl.Name = "U";
            this.rulesScrollControl.Size = new System.Drawing.Size(0x17e, 0xa6);
            this.rulesScrollControl.TabIndex = 0x1b;
            this.templateRuleLabel.Appearance.Options.UseTextOptions = true;
            this.templateRuleLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.templateRuleLabel.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.templateRuleLabel.Location = new System.Drawing.Point(60, 0);
            this.templateRuleLabel.Name = "i";
            this.templateRuleLabel.Size = new System.Drawing.Size(0x126, 0x1a);
            this.templateRuleLabel.TabIndex = 0x17;
            this.templateRuleLabel.Text = "collect instance data if instance size is less than or equal to 512 bytes";
            this.templatePrefixLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold);
            this.templatePrefixLabel.Appearance.Options.UseFont = true;
            this.templatePrefixLabel.Location = new System.Drawing.Point(10, 0);
            this.templatePrefixLabel.Name = "Y";
            this.templatePrefixLabel.Size = new System.Drawing.Size(0x17, 13);
            this.templatePrefixLabel.TabIndex = 0x16;
            this.templatePrefixLabel.Text = "- Do";
            this.rulesInfoLabel.Appearance.Options.UseTextOptions = true;
            this.rulesInfoLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.rulesInfoLabel.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.rulesInfoLabel.Location = new System.Drawing.Point(10, 0x1a);
            this.rulesInfoLabel.Name = "L";
            this.rulesInfoLabel.Size = new System.Drawing.Size(0x15a, 0x27);
            this.rulesInfoLabel.TabIndex = 0x19;
            this.rulesInfoLabel.Text = "The rules below are used to decide whether instance data should be collected. The rules are evaluated from the top, and as soon as a rule is matched, the evaluation is stopped.";
            this.defineRulesButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.defineRulesButton.Location = new System.Drawing.Point(0x128, 0xfe);
            this.defineRulesButton.Name = "A";
            this.defineRulesButton.Size = new System.Drawing.Size(0x54, 0x17);
            this.defineRulesButton.TabIndex = 0x13;
            this.defineRulesButton.Text = "Define rules";
            this.defineRulesButton.Click += new System.EventHandler(this.OnDefineRulesClick);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.W = "Instance Data Collection";
            this.Controls.Add(this.rulesGroup);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.collectInstancesCheckEdit);
            base.Name = "ANi";
            base.Size = new System.Drawing.Size(0x194, 0x162);
            ((System.ComponentModel.ISupportInitialize)(this.collectInstancesCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rulesGroup)).EndInit();
            this.rulesGroup.ResumeLayout(false);
            this.rulesScrollControl.ResumeLayout(false);
            this.rulesScrollControl.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Skipped while the Rules setter is running; otherwise the rules group follows the
        /// checkbox at once.
        /// </summary>
        private void OnCollectInstancesCheckedChanged(object a, System.EventArgs b) {
            if (!this.updating) {
                this.UpdateRulesEnabled();
                this.AM();
            }
        }

        /// <summary>
        /// The dialog starts from the working copy. On OK, its cloned rules are assigned into the
        /// existing editedRules instance, so settingsBinding still wraps the same object, and the
        /// labels are rebuilt. Any other result leaves the working copy unchanged.
        /// </summary>
        private void OnDefineRulesClick(object a, System.EventArgs b) {
            using (InstanceCollectionSettingsForm nu = new InstanceCollectionSettingsForm()) {
                nu.LoadRules(this.editedRules);
                nu.Session = base.R;
                if (nu.ShowDialog(this) == DialogResult.OK) {
                    this.editedRules.Assign(nu.CloneRules());
                    this.BuildRuleLabels();
                    this.AM();
                }
            }
        }
    }
}
