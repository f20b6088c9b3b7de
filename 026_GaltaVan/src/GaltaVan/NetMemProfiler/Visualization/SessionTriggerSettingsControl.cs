/*
 * Settings page for snapshot triggers: peak-memory tracking and its threshold, a cap on
 * software-triggered snapshots, and timed automatic collection. The constructor builds the
 * controls, binds each one to a property of Context, and marks the peak option as
 * Professional-only on other editions. OnInitialize enables the peak controls, Validate checks the
 * threshold, and OnApply copies the five values from Settings into SettingsIn. Every edit routes
 * through settingControl_Changed to OnSettingsChanged.
 */
using System;
using System.Windows.Forms;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler;

using DevExpress.XtraTab;
using DevExpress.XtraEditors;
using DevExpress.XtraNavBar;

namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// UI for session trigger settings.
    /// </summary>
	public partial class SessionTriggerSettingsControl : SessionSettingsControlBase
	{
        const string ProfessionalEditionSuffix = " (Professional edition only)";

		public SessionTriggerSettingsControl()
		{
			InitializeComponent();

            // Bindings need the controls that InitializeComponent creates, so this call must come
            // after it.
            CreateDataBindings();

            bool isProfessional = (ProfilerSettings.Edition == ProfilerEdition.Pro);
            if (!isProfessional)
            {
                // On non-Pro editions the caption is changed here, and OnInitialize also disables
                // the control.
                this.checkTrackPeakMemory.Text += ProfessionalEditionSuffix;
            }
		}

        private void CreateDataBindings()
        {
            this.checkTrackPeakMemory.DataBindings.Add("Checked", this.Context, "TrackPeakMemory");
            this.textBoxPeakTreshold.DataBindings.Add("EditValue", this.Context, "PeakMemoryTreshold");
            this.textMaxTriggeredSnapShots.DataBindings.Add("EditValue", this.Context, "MaxTriggeredSnapShots");
            this.checkEditAutoCollect.DataBindings.Add("EditValue", this.Context, "AutoCollectSnapshots");
            this.textAutoCollectInterval.DataBindings.Add("EditValue", this.Context, "AutoCollectInterval");
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            bool enabled = false; ;
            if (this.Settings != null)
            {
                bool isProfessional = ProfilerSettings.Edition == ProfilerEdition.Pro;
                // Peak controls are enabled only for Pro with stack instance tracking; with null
                // Settings all three stay disabled.
                enabled = isProfessional && (this.Settings.InstanceTracking == InstanceTracking.Stack);
            }

            this.textBoxPeakTreshold.Enabled = enabled;
            this.labelPeakTreshold.Enabled = enabled;
            this.checkTrackPeakMemory.Enabled = enabled;
        }

        public override bool Validate(bool showUI)
        {
            bool result = true;
            if (this.Settings == null)
            {
                // Null Settings counts as valid.
                return true;
            }

            // Example: 150 fails, while 0 and 100 pass. With showUI false a failure sets no error,
            // and an existing one is left in place.
            if (this.Settings.PeakMemoryTreshold < 0 || this.Settings.PeakMemoryTreshold > 100)
            {
                if (showUI)
                {
                    this.errorProvider.SetError(this.textBoxPeakTreshold, "Peak memory treshold must be between 0% and 100%.");
                }

                result = false;
            }
            else
            {
                this.errorProvider.SetError(this.textBoxPeakTreshold, null);
            }
            return result;
        }

        protected override void OnApply()
        {
            // Only these five values are copied; other SettingsIn fields are left unchanged.
            this.SettingsIn.TrackPeakMemory = this.Settings.TrackPeakMemory;
            this.SettingsIn.PeakMemoryTreshold = this.Settings.PeakMemoryTreshold;
            this.SettingsIn.MaxTriggeredSnapShots = this.Settings.MaxTriggeredSnapShots;
            this.SettingsIn.AutoCollectSnapshots = this.Settings.AutoCollectSnapshots;
            this.SettingsIn.AutoCollectInterval = this.Settings.AutoCollectInterval;
        }

        private void settingControl_Changed(object sender, EventArgs e)
        {
            // Check and text editors raise this on every change, including each keystroke.
            this.OnSettingsChanged();
        }
	}
}
