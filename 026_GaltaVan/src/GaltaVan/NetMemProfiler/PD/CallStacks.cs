/*
 * Edits the call stack part of a profiler profile through editors bound to a CallStacksSettings
 * object. When the profile changes, its settings are handed to a lazily created
 * CallStacksDataPortal, which in turn sets the bound object through
 * IDataContainer.CallStacksSettings and switches editors on or off through the Enabled properties
 * below. UpdateUI passes the resource tracker state and visibility to the portal, and
 * UpdateInternalProfile copies the edited settings into the internal profile. Three of the depth
 * spin edits share one handler that turns zero, empty or unreadable input into null, shown as
 * "(unlimited)".
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.PD
{
    public partial class CallStacks : SettingsCategoryBase, IDataContainer
    {
        /// <summary>
        /// Created on the first profile change and kept for the life of the panel; UpdateUI uses it
        /// without a null check, so OnProfileChanged must have run first.
        /// </summary>
        CallStacksDataPortal dataPortal;

        public CallStacks()
        {
            InitializeComponent();

            // The designer creates the radio items with null values, so the enum values are
            // attached here; index 0 is All, 1 is ManuallyInstrumented and 2 is Source in both
            // groups, matching the item order in InitializeComponent.
            DevExpress.XtraEditors.Controls.RadioGroupItemCollection list = delegatingMethodsRadioGroup.Properties.Items;
            list[0].Value = FunctionVisibilityLevel.All;
            list[1].Value = FunctionVisibilityLevel.ManuallyInstrumented;
            list[2].Value = FunctionVisibilityLevel.Source;

            list = radioGroup1.Properties.Items;
            list[0].Value = FunctionVisibilityLevel.All;
            list[1].Value = FunctionVisibilityLevel.ManuallyInstrumented;
            list[2].Value = FunctionVisibilityLevel.Source;

            // Outside the Enterprise edition the native tab is removed and disposed, so its
            // editors still exist as fields but are no longer shown.
            if (ProfilerSettings.Edition != ProfilerEdition.Enterprise)
            {
                this.callStackTabControl.TabPages.Remove(nativeCallStackSettingsXtraTabPage);
                this.nativeCallStackSettingsXtraTabPage.Dispose();
            }
        }

        protected override void OnProfileChanged(EventArgs e)
        {
            base.OnProfileChanged(e);

            // With no profile the portal receives null, which the container setter turns back into
            // a type-only data source.
            CallStacksSettings callStackSettings = Profile == null ? null : Profile.CallStacksSettings;
            if (dataPortal == null)
                dataPortal = new CallStacksDataPortal(this);
            dataPortal.CallStacksSettings = callStackSettings;
        }

        protected override void UpdateInternalProfile()
        {
            base.InternalProfile.CallStacksSettings.Assign(Profile.CallStacksSettings);
        }

        protected override void Dispose(bool disposing)
        {
            if (dataPortal != null)
            {
                // Detaching the settings first unbinds the editors before the components that hold
                // the binding source are disposed.
                dataPortal.CallStacksSettings = null;
            }
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void UpdateUI()
        {
            base.UpdateUI();
            // A missing internal profile counts as the resource tracker being off.
            dataPortal.ResourceTrackerEnabled = InternalProfile == null ? false : InternalProfile.EnableResourceTracker;
            dataPortal.IsVisible = IsVisible;
        }

        CallStacksSettings IDataContainer.CallStacksSettings
        {
            get
            {
                // Returns null while the source holds only the CallStacksSettings type, because
                // the as-cast of a Type fails.
                return callStacksSettingsBindingSource.DataSource as CallStacksSettings;
            }
            set
            {
                // A null value resets the source to the type, so the bindings keep their property
                // schema while no object is being edited.
                if (value != null)
                    callStacksSettingsBindingSource.DataSource = value;
                else
                    callStacksSettingsBindingSource.DataSource = typeof(CallStacksSettings);
            }
        }

        #region CallStacksDataPortal.IDataContainer Members

        public bool HookAllEnabled
        {
            get
            {
                return hookAllExportedFunctionsCheckEdit.Enabled;
            }
            set
            {
                hookAllExportedFunctionsCheckEdit.Enabled = value;
            }
        }

        public bool PerformStackWalk
        {
            get
            {
                return enableCallStacksCheckEdit.Enabled;
            }
            set
            {
                enableCallStacksCheckEdit.Enabled = value;
            }
        }

        /// <summary>
        /// The labels are paired by position, not by name: maxExtraNativeCallStackDepthLabel reads
        /// "Max native frames:" and sits beside maxNativeCallStackDepthSpinEdit, which is bound to
        /// MaxNativeFrames.
        /// </summary>
        public bool MaximumNativeStackLevelsEnabled
        {
            get
            {
                return this.maxNativeCallStackDepthSpinEdit.Enabled;
            }
            set
            {
                this.maxNativeCallStackDepthSpinEdit.Enabled = value;
                this.maxExtraNativeCallStackDepthLabel.Enabled = value;
            }
        }

        /// <summary>
        /// maxNativeCallStackDepthLabel reads "Max stack walk depth:" and sits beside this spin
        /// edit, which is bound to MaxStackWalkDepth.
        /// </summary>
        public bool MaximumExtraNativeStackLevelsEnabled
        {
            get
            {
                return this.maxExtraNativeCallStackDepthSpinEdit.Enabled;
            }
            set
            {
                this.maxExtraNativeCallStackDepthSpinEdit.Enabled = value;
                this.maxNativeCallStackDepthLabel.Enabled = value;
            }
        }

        public bool PerformStackWalkOnManagedEntryEnabled
        {
            get
            {
                return this.performManagedStackWalkCheckEdit.Enabled;
            }
            set
            {
                this.performManagedStackWalkCheckEdit.Enabled = value;
            }
        }

        public bool WalkDelegatingMethodsEnabled
        {
            get
            {
                return this.delegatingMethodsGroupControl.Enabled;
            }
            set
            {
                this.delegatingMethodsGroupControl.Enabled = value;
                this.delegatingMethodsRadioGroup.Enabled = value;
            }
        }

        public bool StackDepthEnabled
        {
            get
            {
                return this.callStackDepthSpinEdit.Enabled;
            }
            set
            {
                this.callStackDepthSpinEdit.Enabled = value;
                this.callStackDepthLabel.Enabled = value;
            }
        }

        public bool EnableStackReducerEnabled
        {
            get
            {
                return this.enableStackWalkerCheckEdit.Enabled;
            }
            set
            {
                this.enableStackWalkerCheckEdit.Enabled = value;
            }
        }

        public bool UseReducedStackWalkEnabled
        {
            get
            {
                return this.groupControl1.Enabled;
            }
            set
            {
                this.groupControl1.Enabled = value;
                this.radioGroup1.Enabled = value;
            }
        }

        /// <summary>
        /// The recursion depth editor and its label follow the skip-recursive check box, since that
        /// limit only applies when skipping is possible.
        /// </summary>
        public bool SkipRecursiveFunctionsEnabled
        {
            get
            {
                return this.skipRecursiveFunctionsCheckEdit.Enabled;
            }
            set
            {
                this.skipRecursiveFunctionsCheckEdit.Enabled = value;
                this.maxRecursionCheckerDepthSpinEdit.Enabled = value;
                this.maxRecursionCheckerDepthLabel.Enabled = value;
            }
        }

        #endregion

        /// <summary>
        /// Handles the stack depth, max stack walk depth and max native frames editors. It maps
        /// several inputs to null, so the stored value means unlimited: "" becomes null; "0"
        /// converts to 0 and becomes null; "abc" makes Convert throw a FormatException and also
        /// becomes null. A value such as 25 passes through unchanged.
        /// </summary>
        private void spinEdit_EditValueChanging(object sender, DevExpress.XtraEditors.Controls.ChangingEventArgs e)
        {
            if (e.NewValue != null)
            {
                if (e.NewValue is string && ((string)e.NewValue).Length == 0)
                {
                    e.NewValue = null;
                }
                else
                {
                    try
                    {
                        if (Convert.ToInt32(e.NewValue) == 0)
                            e.NewValue = null;
                    }
                    catch (Exception ex)
                    {
                        // Fatal exceptions are rethrown rather than being swallowed as bad input.
                        if (ExceptionManager.IsFatalException(ex))
                            throw;
                        e.NewValue = null;
                    }
                }
            }

            if (e.NewValue != null)
            {
                if (Convert.ToInt32(e.NewValue) == 0)
                    e.NewValue = null;
            }
        }
    }
}
