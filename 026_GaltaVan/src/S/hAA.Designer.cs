namespace S {
    using System;
    using DevExpress.XtraEditors;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.UI;
    
    
    public class hAA : hqJ, hAg {
        
        private DevExpress.XtraEditors.LabelControl headerLabel;
        
        private DevExpress.XtraEditors.LabelControl descriptionLabel;
        
        private DevExpress.XtraEditors.LabelControl rulesDescriptionLabel;
        
        private DevExpress.XtraEditors.CheckEdit collectInstancesCheckEdit;
        
        private System.ComponentModel.IContainer components;
        
        private GaltaVan.Profiler.Memory.DataCollectionRuleCollection rules;
        
        private GaltaVan.Profiler.Memory.DataCollectionRuleCollection editedRules;
        
        private DevExpress.XtraEditors.GroupControl rulesGroupControl;

        private DevExpress.XtraEditors.SimpleButton defineRulesButton;

        private DevExpress.XtraEditors.LabelControl ruleTextTemplateLabel;

        private DevExpress.XtraEditors.LabelControl useRuleTemplateLabel;
        
        private System.Drawing.Rectangle useRuleBounds;
        
        private DevExpress.Utils.AppearanceObject useRuleAppearance;
        
        private System.Drawing.Rectangle ruleTextBounds;
        
        private DevExpress.XtraEditors.XtraScrollableControl rulesScrollableControl;
        
        private DevExpress.Utils.AppearanceObject ruleTextAppearance;
        
        private bool isUpdating;
        
        private huC rulesDataSource = new huC(typeof(GaltaVan.Profiler.Memory.DataCollectionRuleCollection));
        
        public hAA() {
            InitializeComponent();
            this.useRuleBounds = useRuleTemplateLabel.Bounds;
            this.useRuleAppearance = useRuleTemplateLabel.Appearance;
            this.ruleTextBounds = ruleTextTemplateLabel.Bounds;
            this.ruleTextAppearance = ruleTextTemplateLabel.Appearance;
            useRuleTemplateLabel.Dispose();
            ruleTextTemplateLabel.Dispose();
            this.BindControls();
        }
        
        protected override void yy() {
            if ((this.editedRules != null)) {
                this.rules.Assign(this.editedRules);
            }
        }
        
        protected override void ScaleCore(float dx, float dy) {
            base.ScaleCore(dx, dy);
            RectangleUtil.Scale(ref this.useRuleBounds, dx, dy);
            RectangleUtil.Scale(ref this.ruleTextBounds, dx, dy);
        }
        
        private void BindControls() {
            this.collectInstancesCheckEdit.DataBindings.Add("Checked", this.rulesDataSource, "CollectInstances");
        }
        
        protected override void yr() {
            this.rulesGroupControl.Enabled = this.collectInstancesCheckEdit.Checked;
        }

        private void UpdateRuleLabels() {
            this.rulesScrollableControl.SuspendLayout();
            try {
                int i = this.rulesScrollableControl.Controls.Count;
                while ((i > 0)) {
                    i = (i - 1);
                    this.rulesScrollableControl.Controls[i].Dispose();
                }
                if ((this.editedRules != null)) {
                    int top = 0;
                    foreach (DataCollectionRule rule in this.editedRules) {
                        string useRule;
                        switch (rule.DataCollection) {
                            case InstanceDataCollection.Always:
                                useRule = "- Do";
                                break;
                            case InstanceDataCollection.IfSmallerThan:
                                useRule = "- Do";
                                break;
                            case InstanceDataCollection.Never:
                                useRule = "- Do not";
                                break;
                            case InstanceDataCollection.IfLargerThan:
                                useRule = "- Do not";
                                break;
                            default:
                                throw new InvalidOperationException("Unexpected data collection rule.");
                        }
                        string ruleText = hAA.GetRuleText(rule);
                        LabelControl useRuleLabel = new LabelControl();
                        useRuleLabel.Text = useRule;
                        useRuleLabel.Bounds = this.useRuleBounds;
                        useRuleLabel.Appearance.Assign(this.useRuleAppearance);
                        useRuleLabel.Top = top;
                        LabelControl ruleTextLabel = new LabelControl();
                        ruleTextLabel.Appearance.Assign(this.ruleTextAppearance);
                        ruleTextLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
                        ruleTextLabel.Text = ruleText;
                        ruleTextLabel.Bounds = this.ruleTextBounds;
                        ruleTextLabel.Top = top;
                        this.rulesScrollableControl.Controls.Add(useRuleLabel);
                        this.rulesScrollableControl.Controls.Add(ruleTextLabel);
                        top = (ruleTextLabel.Bottom + (useRuleLabel.Height / 8));
                    }
                }
            }
            finally {
                this.rulesScrollableControl.ResumeLayout();
            }
        }
        
        private void OnCollectInstancesCheckedChanged(object sender, System.EventArgs e) {
            if ((this.isUpdating == false)) {
                this.yr();
                this.fP();
            }
        }
        
        private static bool ContainsAssignableClass(DataCollectionClass[] classes) {
            foreach (DataCollectionClass dataClass in classes) {
                if ((dataClass.ClassType == GaltaVan.Profiler.Memory.CollectionClassType.Assignable)) {
                    return true;
                }
            }
            return false;
        }
        
        private static string FormatClasses(DataCollectionClass[] classes) {
            System.Text.StringBuilder classText = new System.Text.StringBuilder();
            int last = (classes.Length - 1);
            int pos = 0;
            foreach (DataCollectionClass dataClass in classes) {
                if ((pos > 0)) {
                    if ((pos == last)) {
                        classText.Append(" or ");
                    }
                    else {
                        classText.Append(", ");
                    }
                }
                classText.Append(dataClass.ToString());
                pos = (pos + 1);
            }
            return classText.ToString();
        }
        
        private static string GetRuleText(DataCollectionRule rule) {
            DataCollectionClass[] classes = rule.GetClasses();
            bool pad = ContainsAssignableClass(classes);
            switch (rule.DataCollection) {
                case InstanceDataCollection.Always:
                    if (pad) {
                        return "always collect instance data.";
                    }
                    else {
                        return string.Format(hCJ.W, "collect instance data if instance is of type {0}.", hAA.FormatClasses(classes));
                    }
                case InstanceDataCollection.IfSmallerThan:
                    if (pad) {
                        return string.Format(hCJ.W, "collect instance data if instance size is less than {0} bytes", rule.Size);
                    }
                    else {
                        return string.Format(hCJ.W, "collect instance data if instance size is less than {0} and the type is {1}.", rule.Size, FormatClasses(classes));
                    }
                case InstanceDataCollection.Never:
                    if (pad) {
                        return "collect instance data.";
                    }
                    else {
                        return string.Format(hCJ.W, "collect instance data if instance is of type {0}.", hAA.FormatClasses(classes));
                    }
                case InstanceDataCollection.IfLargerThan:
                    if (pad) {
                        return string.Format(hCJ.W, "collect instance data if instance size is greater than {0} bytes", rule.Size);
                    }
                    else {
                        return string.Format(hCJ.W, "collect instance data if instance size is greater than {0} and the type is {1}.", rule.Size, FormatClasses(classes));
                    }
                default:
                    throw new InvalidOperationException("Unexpected data collection rule.");
            }
        }
        
        /// <summary>
        /// Gets or sets the data collect rule collection displayed in the control.
        /// </summary>
        public GaltaVan.Profiler.Memory.DataCollectionRuleCollection W {
            get {
                return this.rules;
            }
            set {
                if ((this.rules != value)) {
                    this.isUpdating = true;
                    try {
                        this.rules = value;
                        if ((this.rules != null)) {
                            this.editedRules = this.rules.Clone();
                        }
                        else {
                            this.editedRules = null;
                        }
                        this.rulesDataSource.F = editedRules;
                        this.yr();
                        this.UpdateRuleLabels();
                    }
                    finally {
                        this.isUpdating = false;
                    }
                }
            }
        }
        
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if ((disposing && (this.components != null))) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.headerLabel = new DevExpress.XtraEditors.LabelControl();
            this.collectInstancesCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.descriptionLabel = new DevExpress.XtraEditors.LabelControl();
            this.rulesGroupControl = new DevExpress.XtraEditors.GroupControl();
            this.rulesScrollableControl = new DevExpress.XtraEditors.XtraScrollableControl();
            this.ruleTextTemplateLabel = new DevExpress.XtraEditors.LabelControl();
            this.useRuleTemplateLabel = new DevExpress.XtraEditors.LabelControl();
            this.rulesDescriptionLabel = new DevExpress.XtraEditors.LabelControl();
            this.defineRulesButton = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.collectInstancesCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rulesGroupControl)).BeginInit();
            this.rulesGroupControl.SuspendLayout();
            this.rulesScrollableControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // headerLabel
            // 
            this.headerLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.headerLabel.Appearance.Options.UseFont = true;
            this.headerLabel.LineVisible = true;
            this.headerLabel.Location = new System.Drawing.Point(0, 0);
            this.headerLabel.Name = "headerLabel";
            this.headerLabel.Size = new System.Drawing.Size(138, 13);
            this.headerLabel.TabIndex = 3;
            this.headerLabel.Text = "Instance Data Collection";
            // 
            // collectInstancesCheckEdit
            // 
            this.collectInstancesCheckEdit.Location = new System.Drawing.Point(0, 26);
            this.collectInstancesCheckEdit.Name = "collectInstancesCheckEdit";
            this.collectInstancesCheckEdit.Properties.Caption = "Collect instance data at snapshots";
            this.collectInstancesCheckEdit.Size = new System.Drawing.Size(236, 18);
            this.collectInstancesCheckEdit.TabIndex = 4;
            this.collectInstancesCheckEdit.CheckedChanged += new System.EventHandler(this.OnCollectInstancesCheckedChanged);
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Location = new System.Drawing.Point(20, 44);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(217, 13);
            this.descriptionLabel.TabIndex = 5;
            this.descriptionLabel.Text = "(allows instance field values to be presented)";
            // 
            // rulesGroupControl
            // 
            this.rulesGroupControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.rulesGroupControl.Controls.Add(this.rulesScrollableControl);
            this.rulesGroupControl.Controls.Add(this.rulesDescriptionLabel);
            this.rulesGroupControl.Controls.Add(this.defineRulesButton);
            this.rulesGroupControl.Location = new System.Drawing.Point(18, 68);
            this.rulesGroupControl.Name = "rulesGroupControl";
            this.rulesGroupControl.Size = new System.Drawing.Size(386, 286);
            this.rulesGroupControl.TabIndex = 13;
            this.rulesGroupControl.Text = "Instance data collection rules";
            this.rulesGroupControl.UseDisabledStatePainter = false;
            // 
            // rulesScrollableControl
            // 
            this.rulesScrollableControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.rulesScrollableControl.Controls.Add(this.ruleTextTemplateLabel);
            this.rulesScrollableControl.Controls.Add(this.useRuleTemplateLabel);
            this.rulesScrollableControl.Location = new System.Drawing.Point(2, 80);
            this.rulesScrollableControl.Name = "rulesScrollableControl";
            this.rulesScrollableControl.Size = new System.Drawing.Size(382, 166);
            this.rulesScrollableControl.TabIndex = 27;
            // 
            // ruleTextTemplateLabel
            // 
            this.ruleTextTemplateLabel.Appearance.Options.UseTextOptions = true;
            this.ruleTextTemplateLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.ruleTextTemplateLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.ruleTextTemplateLabel.Location = new System.Drawing.Point(60, 0);
            this.ruleTextTemplateLabel.Name = "ruleTextTemplateLabel";
            this.ruleTextTemplateLabel.Size = new System.Drawing.Size(294, 26);
            this.ruleTextTemplateLabel.TabIndex = 23;
            this.ruleTextTemplateLabel.Text = "collect instance data if instance size is less than or equal to 512 bytes";
            // 
            // useRuleTemplateLabel
            // 
            this.useRuleTemplateLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.useRuleTemplateLabel.Appearance.Options.UseFont = true;
            this.useRuleTemplateLabel.Location = new System.Drawing.Point(10, 0);
            this.useRuleTemplateLabel.Name = "useRuleTemplateLabel";
            this.useRuleTemplateLabel.Size = new System.Drawing.Size(23, 13);
            this.useRuleTemplateLabel.TabIndex = 22;
            this.useRuleTemplateLabel.Text = "- Do";
            // 
            // rulesDescriptionLabel
            // 
            this.rulesDescriptionLabel.Appearance.Options.UseTextOptions = true;
            this.rulesDescriptionLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.rulesDescriptionLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.rulesDescriptionLabel.Location = new System.Drawing.Point(10, 26);
            this.rulesDescriptionLabel.Name = "rulesDescriptionLabel";
            this.rulesDescriptionLabel.Size = new System.Drawing.Size(346, 39);
            this.rulesDescriptionLabel.TabIndex = 25;
            this.rulesDescriptionLabel.Text = "The rules below are used to decide whether instance data should be collected. The" +
                " rules are evaluated from the top, and as soon as a rule is matched, the evaluati" +
                "on is stopped.";
            // 
            // defineRulesButton
            // 
            this.defineRulesButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.defineRulesButton.Location = new System.Drawing.Point(296, 254);
            this.defineRulesButton.Name = "defineRulesButton";
            this.defineRulesButton.Size = new System.Drawing.Size(84, 23);
            this.defineRulesButton.TabIndex = 19;
            this.defineRulesButton.Text = "Define rules";
            this.defineRulesButton.Click += new System.EventHandler(this.OnDefineRulesButtonClick);
            // 
            // hAA
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.x = "Instance Data Collection";
            this.Controls.Add(this.rulesGroupControl);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.headerLabel);
            this.Controls.Add(this.collectInstancesCheckEdit);
            this.Name = "hAA";
            this.Size = new System.Drawing.Size(404, 354);
            ((System.ComponentModel.ISupportInitialize)(this.collectInstancesCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rulesGroupControl)).EndInit();
            this.rulesGroupControl.ResumeLayout(false);
            this.rulesScrollableControl.ResumeLayout(false);
            this.rulesScrollableControl.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
        
        private void OnDefineRulesButtonClick(object sender, System.EventArgs e) {
            using (hAN rulesDialog = new hAN()) {
                rulesDialog.WC(this.editedRules);
                rulesDialog.v = this.X;
                if ((rulesDialog.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)) {
                    this.editedRules.Assign(rulesDialog.WN());
                    this.UpdateRuleLabels();
                    this.fP();
                }
            }
        }
    }
}
