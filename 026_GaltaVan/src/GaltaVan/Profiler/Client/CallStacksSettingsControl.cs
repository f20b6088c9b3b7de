/*
 * Edits a CallStacksSettings object through the bindings on CallStacksBindingSource, with both
 * radio groups mapped to FunctionVisibilityLevel values. OnPageLoad passes the page's settings to
 * a CallStacksClientHandler that is built once around this control, and UpdateSettingsActive
 * passes the resource tracker and active state on to that handler. The Enable* properties switch
 * editors on and off together with their labels. The interface property points the binding source
 * either at a live settings instance or back at the bare type. The three depth and frame spin
 * editors route input through spinNumeric_EditValueChanging, which turns empty or zero input into
 * null, shown as "(unlimited)".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using GaltaVan.Application;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;

namespace GaltaVan.Profiler.Client
{
    public partial class CallStacksSettingsControl : OptimizationProviderBaseControl, IHasCallStacksSettings
    {
        /// <summary>
        /// Created on the first OnPageLoad. UpdateSettingsActive uses it without a null check, so
        /// it relies on OnPageLoad having run first.
        /// </summary>
        private CallStacksClientHandler m_callStacksHandler;

        public CallStacksSettingsControl()
        {
            InitializeComponent();

            // The designer creates these items with null values. Setting the enum values here lets
            // the EditValue binding select an item. Index order must follow the captions: 0 All, 1
            // source or exported, 2 source only.
            this.radioGroupNativeFrames.Properties.Items[0].Value = FunctionVisibilityLevel.All;
            this.radioGroupNativeFrames.Properties.Items[1].Value = FunctionVisibilityLevel.WithDebugInfoOrExported;
            this.radioGroupNativeFrames.Properties.Items[2].Value = FunctionVisibilityLevel.WithDebugInfo; 

            this.radioFunctionLevelManaged.Properties.Items[0].Value = FunctionVisibilityLevel.All;
            this.radioFunctionLevelManaged.Properties.Items[1].Value = FunctionVisibilityLevel.WithDebugInfoOrExported;
            this.radioFunctionLevelManaged.Properties.Items[2].Value = FunctionVisibilityLevel.WithDebugInfo;

            // Outside the professional edition the Native tab is removed and disposed together
            // with its child editors.
            if (ProfilerSettings.Edition != ProfilerEdition.ProfessionalProfiler)
            {
                tabControl.TabPages.Remove(this.pageNative);
                pageNative.Dispose();
            }
        }

        protected override void OnPageLoad(System.EventArgs e)
        {
            base.OnPageLoad(e);
            // A null BasePage gives null settings, and the handler receives that null as it is.
            CallStacksSettings settings = (this.BasePage != null) ? this.BasePage.CallStacksSettings : null;

            // Reused on later loads, so only one handler is ever bound to this control.
            if (m_callStacksHandler == null)
            {
                m_callStacksHandler = new CallStacksClientHandler(this);
            }
            this.m_callStacksHandler.CallStacksSettings = settings;
        }

        protected override void CopySettings()
        {
            // Assign copies BasePage's settings into PageBinding's instance; both pages must be
            // non-null here.
            this.PageBinding.CallStacksSettings.Assign(this.BasePage.CallStacksSettings);
        }

        protected override void Dispose(bool disposing)
        {
            // Detaches the settings from the handler before the components are disposed.
            if (m_callStacksHandler != null)
                m_callStacksHandler.CallStacksSettings = null;

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void UpdateSettingsActive()
        {
            base.UpdateSettingsActive();

            // Falls back to false when no PageBinding is set.
            m_callStacksHandler.ResourceTrackerActive = (this.PageBinding != null ? this.PageBinding.EnableResourceTracker : false);
            m_callStacksHandler.Enabled = SettingsActive;
        }

        GaltaVan.Profiler.CallStacksSettings IHasCallStacksSettings.CallStacksSettings
        {
            // Returns null while DataSource holds the type placeholder, because a Type is not a
            // CallStacksSettings.
            get { return this.CallStacksBindingSource.DataSource as CallStacksSettings; }
            set
            {
                // Null puts the type back as DataSource, so the bindings keep their property list
                // without an instance.
                if (value != null)
                    this.CallStacksBindingSource.DataSource = value;
                else
                    this.CallStacksBindingSource.DataSource = typeof (CallStacksSettings);
            }
        }

        public bool EnableNativeCallstacks
        {
            get { return checkEnableNativeCallStacks.Enabled; }
            set
            {
                this.checkEnableNativeCallStacks.Enabled = value;
            }
        }

        public bool EnableNativeCallstacksDetails
        {
            // Pairs spinMaxStackWalkDepth with lblMaxNativeFrames, whose text reads "Max stack
            // walk depth:". The labels are matched by their text, not by their names.
            get { return spinMaxStackWalkDepth.Enabled; }
            set
            {
                this.spinMaxStackWalkDepth.Enabled = value;
                this.lblMaxNativeFrames.Enabled = value;
            }
        }

        public bool EnableMaxNativeFrames
        {
            // Likewise pairs spinMaxNativeFrames with lblMaxStackWalkDepth, the label that reads
            // "Max native frames:".
            get { return spinMaxNativeFrames.Enabled; }
            set
            {
                this.spinMaxNativeFrames.Enabled = value;
                this.lblMaxStackWalkDepth.Enabled = value;
            }
        }

        public bool EnableNativeEntryStackWalk
        {
            get { return checkEnableNativeEntryStackWalk.Enabled; }
            set
            {
                this.checkEnableNativeEntryStackWalk.Enabled = value;
            }
        }

        public bool EnableNativeStackWalk
        {
            get { return this.groupBoxNativeFrames.Enabled; }
            set
            {
                // The radio group is set as well, so its own Enabled always matches the group box.
                this.groupBoxNativeFrames.Enabled = value;
                this.radioGroupNativeFrames.Enabled = value;
            }
        }

        public bool EnableHookAllExported
        {
            get { return checkHookAllExported.Enabled; }
            set
            {
                this.checkHookAllExported.Enabled = value;
            }
        }

        public bool EnableManagedFrameLevels
        {
            get { return this.groupBoxManaged.Enabled; }
            set
            {
                this.groupBoxManaged.Enabled = value;
                this.radioFunctionLevelManaged.Enabled = value;
            }
        }

        public bool EnableManagedStackLimit
        {
            get { return spinStackDepth.Enabled; }
            set
            {
                this.spinStackDepth.Enabled = value;
                this.lblStackDepth.Enabled = value;
            }
        }

        public bool EnableStackReducer
        {
            get { return checkStackReducer.Enabled; }
            set
            {
                this.checkStackReducer.Enabled = value;
            }
        }

        public bool EnableSkippableFrames
        {
            // The getter reads only the checkbox, while the setter changes all three controls.
            get { return checkSkipRecursiveFunctions.Enabled; }
            set
            {
                this.checkSkipRecursiveFunctions.Enabled = value;
                this.spinMaxSkippableFrames.Enabled = value;
                this.lblSkippableFrames.Enabled = value;
            }
        }

        private void spinNumeric_EditValueChanging(object sender, DevExpress.XtraEditors.Controls.ChangingEventArgs e)
        {
            // For example, "" becomes null, "0" becomes null and "12" is kept. A value that cannot
            // be converted becomes null, which the editors show as "(unlimited)".
            if (e.NewValue != null)
            {
                if (e.NewValue is string && ((string) e.NewValue).Length == 0)
                {
                    e.NewValue = null;
                    return;
                }

                try
                {
                    if (Convert.ToInt32(e.NewValue) == 0)
                        e.NewValue = null;
                }
                catch (Exception ex)
                {
                    // Fatal exceptions are rethrown; any other conversion failure counts as
                    // cleared input.
                    if (ExceptionManager.IsFatalException(ex))
                        throw;
                    e.NewValue = null;
                }
            }

            if (e.NewValue != null && Convert.ToInt32(e.NewValue) == 0)
                e.NewValue = null;
        }
    }
}
