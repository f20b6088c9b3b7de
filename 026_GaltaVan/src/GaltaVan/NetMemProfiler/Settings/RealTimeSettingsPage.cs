/*
 * Settings page whose two numeric edits are bound to the MaxCollectedMemory and
 * MaxUncollectedMemory settings. UpdateState enables the edits and their labels only when
 * real-time collection is on and no session is active.
 */
using System;
using System.Windows.Forms;

namespace GaltaVan.NetMemProfiler.Settings
{
    public partial class RealTimeSettingsPage : SessionSettingsPage
    {
        public RealTimeSettingsPage()
        {
            InitializeComponent();
            InitBindings();
        }

        private void InitBindings()
        {
            maxCollectEdit.DataBindings.Add("EditValue",SettingsBinding,"MaxCollectedMemory");
            maxUncollectEdit.DataBindings.Add("EditValue",SettingsBinding,"MaxUncollectedMemory");
        }


        protected override void UpdateState()
        {

            // A null EditSettings counts as collection off, so every control is disabled.
            bool updatingEnabled = Convert.ToBoolean(EditSettings == null ? false : EditSettings.CollectRealTime) && !IsActiveSession;

            maxCollectLabel.Enabled = updatingEnabled;
            maxCollectEdit.Enabled = updatingEnabled;
            maxCollectUnit.Enabled = updatingEnabled;

            maxUncollectLabel.Enabled = updatingEnabled;
            maxUncollectEdit.Enabled = updatingEnabled;
            maxUncollectUnit.Enabled = updatingEnabled;
        }

        private void SettingsChanged(object sender, EventArgs e)
        {
            SettingsFieldChanged();
        }
    }
}
