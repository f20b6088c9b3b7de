/*
 * Settings page whose check boxes are bound to the active session's settings and write each change
 * straight back. OnActiveSessionChanged swaps the binding's data. UpdatePageProperties enables
 * each box from the page's IsActive flag, the session's instance-tracking level and the profiler
 * edition. Six of the eight boxes forward their CheckedChanged events to the base class.
 */
using System;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;

namespace GaltaVan.Profiler.Gui.Controls {
    public partial class GeneralSettingsPropertyPageControl : PropertyPageControl {
        private const string kProfessionalOnlyLabel = " (Professional edition only)";

        public GeneralSettingsPropertyPageControl() {
            InitializeComponent();
            // Only the captions change here; UpdatePageProperties keeps these boxes disabled
            // outside the Professional edition.
            if (GaltaVan.Profiler.ProfilerSettings.Edition != ProfilerEdition.Professional) {
                this.chkAppDomainTracker.Text += kProfessionalOnlyLabel;
                this.chkResourceTracker.Text += kProfessionalOnlyLabel;
            }
            errorProvider.DataSource = sessionSettingsBindingSource;
        }

        protected override void OnActiveSessionChanged(EventArgs evt) {
            // With no session the binding is cleared; otherwise the session object replaces the
            // design-time SessionSettings type as the data source.
            if( this.ActiveSession == null )
                sessionSettingsBindingSource.Clear();
            else
                sessionSettingsBindingSource.DataSource = this.ActiveSession;
        }

        protected override void UpdatePageProperties() {
            // Without a session, controls keep their last enabled state.
            if (this.ActiveSession != null) {
                bool collectRealTime = this.ActiveSession.CollectRealTime;
                bool isSessionActive = this.IsActive;
                InstanceTracking runLevel = ActiveSession.InstanceTracking;
                // Options captioned as requiring full instance tracking are enabled only for Full,
                // and only while IsActive is false.
                bool hasFullTracking = runLevel == InstanceTracking.Full;

                this.chkCollectCallStacks.Enabled = !isSessionActive;
                this.lcRealTimeRef.Enabled = !isSessionActive;
                this.chkCollectRealTime.Enabled = !isSessionActive;
                this.lcCallStackRef.Enabled = !isSessionActive;
                bool isProfessional = GaltaVan.Profiler.ProfilerSettings.Edition == ProfilerEdition.Professional;
                this.chkEnableDisposeTracker.Enabled = hasFullTracking && !isSessionActive;
                this.lcCallStackReference.Enabled = hasFullTracking && !isSessionActive;

                this.chkEnableRootIdentification.Enabled = !isSessionActive;
                this.chkDisableInlining.Enabled = !isSessionActive;

                this.chkTrackHeapUtilization.Enabled = hasFullTracking && !isSessionActive;
                this.lcHeapProfilingReference.Enabled = hasFullTracking && !isSessionActive;

                // Resource tracking needs only the Professional edition, while the AppDomains
                // tracker also needs full tracking.
                this.chkResourceTracker.Enabled = isProfessional && !isSessionActive;
                this.chkAppDomainTracker.Enabled = isProfessional && hasFullTracking && !isSessionActive;
                this.lcAppDomainTrackerReference.Enabled = isProfessional && hasFullTracking && !isSessionActive;
            }
        }

        private void DataBoundControl_CheckedChanged(Object sender, EventArgs e) {
            OnDataBaseClassCheckedChanged();

        }

        private void lcCallStackReference_Click(object sender, EventArgs e) {

        }
    }
}
