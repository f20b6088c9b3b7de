/*
 * Shows a read-only bullet summary of session settings and data collection rules, with a button to
 * edit them. LoadSettings stores both objects, renders the text through BuildSummary and enables
 * the button only when settings exist. The button handler passes the same two objects on, then
 * rebuilds the summary so the label shows their current values.
 */
namespace App.Memory.Presenters {
    using System;
    using System.Text;
    using GaltaVan.Profiler;
    using GaltaVan.Profiler.Memory;
    using t;
    
    public class SessionSettingsView : ProfilerPageBase {
        private SessionSettings settings;
        private DataCollectionRuleCollection dataCollectionRules;

#region Private Components		

		private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.PanelControl headerPanel;
        private DevExpress.XtraEditors.LabelControl titleLabel;
        private System.Windows.Forms.PictureBox iconPictureBox;
        private DevExpress.XtraEditors.LabelControl introLabel;
        private DevExpress.XtraEditors.SimpleButton changeSettingsButton;
        private DevExpress.XtraEditors.LabelControl summaryLabel;

#endregion Private Components		

#region Constructor

		public SessionSettingsView() {
			InitializeComponent();
        }

#endregion

#region Utilities

		/// <summary>
		/// Can be called again to replace both objects. BuildSummary reads rules.CollectInstances
		/// whenever settings is non-null, so rules must be non-null then; null settings gives an
		/// empty summary and a disabled button.
		/// </summary>
		internal void LoadSettings(SessionSettings sessionSettings, DataCollectionRuleCollection rules) {
			settings = sessionSettings;
			dataCollectionRules = rules;
			summaryLabel.Text = BuildSummary();
			changeSettingsButton.Enabled = (settings != null);
		}

#endregion Utilities

#region Properties

		internal SessionSettings Settings {
			get {
				return settings;
			}
		}

		internal DataCollectionRuleCollection DataCollectionRules {
			get {
				return dataCollectionRules;
			}
		}

#endregion Properties

#region Methods

		/// <summary>
		/// Adds one line per active setting in a fixed order; enum values without a case add no
		/// line.
		/// </summary>
		private string BuildSummary() {
			if (settings == null) {
				return "";
			}
			StringBuilder summary = new StringBuilder();
			// Tracking features are gathered apart and emitted as one comma-joined line: full
			// instance tracking plus the dispose tracker gives "- Enable full instance tracking,
			// dispose tracker". With no feature, the line is left out.
			StringBuilder features = new StringBuilder();
			switch (settings.InstanceTracking) {
				case InstanceTracking.None:
					AppendFeature("no instance tracking", features);
					break;
				case InstanceTracking.Limited:
					AppendFeature("limited instance tracking", features);
					break;
				case InstanceTracking.Full:
					AppendFeature("full instance tracking", features);
					break;
			}
			if (settings.EnableDisposeTracker) {
				AppendFeature("dispose tracker", features);
			}
			if (settings.EnableRootIdentification) {
				AppendFeature("root identification", features);
			}
			if (settings.TrackHeapUtilization) {
				AppendFeature("heap utilization tracker", features);
			}
			if (settings.EnableResourceTracker) {
				AppendFeature("unmanaged resources tracker", features);
			}
			if (features.Length > 0) {
				summary.Append("- Enable " + features.ToString() + Environment.NewLine);
			}
			if (settings.DisableInlining) {
				summary.Append("- Disable inlining" + Environment.NewLine);
			}
			// IncludeInstanceData is mentioned only when autosave is on; by itself it adds
			// nothing.
			if (settings.AutomaticallySaveSnapShots) {
				if (settings.IncludeInstanceData) {
					summary.Append("- Autosave snapshots (with instance data)" + Environment.NewLine);
				} else {
					summary.Append("- Autosave snapshots" + Environment.NewLine);
				}
			}
			if (settings.AutoCollectSnapshots) {
				summary.AppendFormat(CultureProvider.I, "- Automatically collect snapshot every {0} minutes\r\n", settings.AutoCollectInterval);
			}
			switch (settings.SessionEndAction) {
				case SessionEndAction.Prompt:
					summary.Append("- Prompt about saving session\r\n");
					break;
				case SessionEndAction.DoNotSave:
					summary.Append("- Do not save session\r\n");
					break;
				case SessionEndAction.AutoSave:
					summary.Append("- Automatically save session\r\n");
					break;
			}
			// AppDomain and thread tracking is listed only for the Professional edition, whatever
			// the setting holds.
			if (ProfilerSettings.Edition == ProfilerEdition.Professional) {
				switch (settings.AppDomainThreadTracking) {
					case AppDomainThreadTracking.None:
						break;
					case AppDomainThreadTracking.AppDomains:
						summary.Append("- Track AppDomains\r\n");
						break;
					case AppDomainThreadTracking.AppDomainsAndThreads:
						summary.Append("- Track AppDomains and threads\r\n");
						break;
				}
			}
			if (settings.CollectRealTime) {
				summary.Append("- Collect real-time data\r\n");
			}
			switch (settings.MemLeakAction) {
				case MemoryLeakAction.Prompt:
					summary.Append("- Prompt when memory leaks are detected by assertions\r\n");
					break;
				case MemoryLeakAction.PerformActions:
					summary.Append("- Automatically perform actions when memory leaks are detected by assertions\r\n");
					break;
			}
			if (dataCollectionRules.CollectInstances) {
				summary.Append("- Collect instance fields data\r\n");
			}
			// Depth and reducer together give one line, so depth 20 yields "- Enable call stack
			// reducer, with maximum stack depth 20"; depth alone or reducer alone gives its own
			// line, and neither adds nothing.
			if (settings.CallStacksSettings.MaxStackDepth.HasValue) {
				if (settings.CallStacksSettings.EnableStackReducer) {
					summary.AppendFormat(CultureProvider.I, "- Enable call stack reducer, with maximum stack depth {0}\r\n", settings.CallStacksSettings.MaxStackDepth.Value);
				} else {
					summary.AppendFormat(CultureProvider.I, "- Maximum stack depth {0}\r\n", settings.CallStacksSettings.MaxStackDepth.Value);
				}
			} else if (settings.CallStacksSettings.EnableStackReducer) {
				summary.AppendFormat("- Enable call stack reducer\r\n");
			}
			// Native stack walks are reported only together with the unmanaged resources tracker.
			if (settings.CallStacksSettings.PerformNativeStackWalk && settings.EnableResourceTracker) {
				summary.Append("- Perform native stack walks\r\n");
			}
			return summary.ToString();
		}

        /// <summary>
        /// Puts ", " before every feature but the first, so the list never starts with a separator.
        /// </summary>
        private static void AppendFeature(string feature, StringBuilder features) {
            if (features.Length > 0) {
                features.Append(", ");
            }
            features.Append(feature);
        }

#endregion Methods

#region Handlers

        private void OnChangeSettingsClick(object sender, EventArgs e) {
			// Does nothing unless both objects were loaded.
			if ((settings != null) && (dataCollectionRules != null)) {
                SessionManager.jv().yp(settings, dataCollectionRules);
                summaryLabel.Text = BuildSummary();
            }
        }

#endregion Handlers

		#region Private methods

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// The summary label shows text from the resources until LoadSettings replaces it.
		/// </summary>
		private void InitializeComponent()
{
System.ComponentModel.ComponentResourceManager resourceManager = new System.ComponentModel.ComponentResourceManager(typeof(SessionSettingsView));
this.headerPanel = new DevExpress.XtraEditors.PanelControl();
this.titleLabel = new DevExpress.XtraEditors.LabelControl();
this.iconPictureBox = new System.Windows.Forms.PictureBox();
this.introLabel = new DevExpress.XtraEditors.LabelControl();
this.changeSettingsButton = new DevExpress.XtraEditors.SimpleButton();
this.summaryLabel = new DevExpress.XtraEditors.LabelControl();
((System.ComponentModel.ISupportInitialize)(this.headerPanel)).BeginInit();
this.headerPanel.SuspendLayout();
((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).BeginInit();
this.SuspendLayout();
// 
// headerPanel
// 
this.headerPanel.Appearance.BackColor = System.Drawing.SystemColors.Window;
this.headerPanel.Appearance.Options.UseBackColor = true;
this.headerPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
this.headerPanel.Controls.Add(this.titleLabel);
this.headerPanel.Controls.Add(this.iconPictureBox);
this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
this.headerPanel.Location = new System.Drawing.Point(0, 0);
this.headerPanel.Name = "J";
this.headerPanel.Size = new System.Drawing.Size(512, 60);
this.headerPanel.TabIndex = 0;
// 
// titleLabel
// 
this.titleLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
this.titleLabel.Appearance.Options.UseFont = true;
this.titleLabel.Location = new System.Drawing.Point(54, 20);
this.titleLabel.Name = "Y";
this.titleLabel.Size = new System.Drawing.Size(149, 13);
this.titleLabel.TabIndex = 0;
this.titleLabel.Text = "Session settings summary";
// 
// iconPictureBox
// 
this.iconPictureBox.Image = ((System.Drawing.Image)(resourceManager.GetObject("x.Image")));
this.iconPictureBox.Location = new System.Drawing.Point(8, 12);
this.iconPictureBox.Name = "x";
this.iconPictureBox.Size = new System.Drawing.Size(32, 32);
this.iconPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
this.iconPictureBox.TabIndex = 0;
this.iconPictureBox.TabStop = false;
// 
// introLabel
// 
this.introLabel.Appearance.Options.UseTextOptions = true;
this.introLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
this.introLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
this.introLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
this.introLabel.Location = new System.Drawing.Point(20, 74);
this.introLabel.Name = "E";
this.introLabel.Size = new System.Drawing.Size(489, 52);
this.introLabel.TabIndex = 1;
this.introLabel.Text = "A summary of the selected settings is presented below. To change any setting befo" +
"re profiling, click the \"Change settings\" button.";
// 
// changeSettingsButton
// 
this.changeSettingsButton.Location = new System.Drawing.Point(20, 310);
this.changeSettingsButton.Name = "R";
this.changeSettingsButton.Size = new System.Drawing.Size(100, 23);
this.changeSettingsButton.TabIndex = 3;
this.changeSettingsButton.Text = "Change settings";
this.changeSettingsButton.Click += new System.EventHandler(this.OnChangeSettingsClick);
// 
// summaryLabel
// 
this.summaryLabel.Appearance.Options.UseTextOptions = true;
this.summaryLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
this.summaryLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
this.summaryLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
this.summaryLabel.Location = new System.Drawing.Point(20, 132);
this.summaryLabel.Name = "C";
this.summaryLabel.Size = new System.Drawing.Size(489, 172);
this.summaryLabel.TabIndex = 2;
this.summaryLabel.Text = resourceManager.GetString("C.Text");
// 
// SessionSettingsView
// 
this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
this.Controls.Add(this.summaryLabel);
this.Controls.Add(this.changeSettingsButton);
this.Controls.Add(this.headerPanel);
this.Controls.Add(this.introLabel);
this.Name = "Htm";
((System.ComponentModel.ISupportInitialize)(this.headerPanel)).EndInit();
this.headerPanel.ResumeLayout(false);
this.headerPanel.PerformLayout();
((System.ComponentModel.ISupportInitialize)(this.iconPictureBox)).EndInit();
this.ResumeLayout(false);

}		
		
		#endregion		
    }
}
