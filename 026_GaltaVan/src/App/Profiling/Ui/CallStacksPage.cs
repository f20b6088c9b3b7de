/*
 * Call-stack options page: edits a working copy of the call-stack settings and copies it into the
 * target settings on apply. The constructor turns the native and managed radio items into
 * FunctionVisibilityLevel values and removes the system tab outside the Professional edition. On
 * each settings load, a CallStacksBinder is created once with this page as its host and given the
 * current call-stack settings. SyncBinderState passes it the resource-tracker and source-line
 * platform flags. The page exposes Enabled switches for groups of controls, and a spin-edit
 * handler turns empty, zero or unreadable depth input into null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using GaltaVan.UI;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;

using DevExpress.XtraEditors.Controls;

namespace App.Profiling.Ui
{
    public partial class CallStacksPage : OptionsPageBase, ICallStacksSettingsHost
    {
        /// <summary>
        /// Created on the first settings load and reused afterwards, so it stays null until
        /// OnSettingsLoaded has run.
        /// </summary>
        private CallStacksBinder _validationHandler;

        public CallStacksPage()
        {
            InitializeComponent();

            // Item order matters: index 0, 1 and 2 take AllWithSource, ExportedWithSource and
            // WithSource, so the group's edit value is a FunctionVisibilityLevel and not the value
            // set in the designer.
            RadioGroupItemCollection nativeItems = _nativeFramesLevelRadioGroup.Properties.Items;
            nativeItems[0].Value = FunctionVisibilityLevel.AllWithSource;
            nativeItems[1].Value = FunctionVisibilityLevel.ExportedWithSource;
            nativeItems[2].Value = FunctionVisibilityLevel.WithSource;

            RadioGroupItemCollection managedItems = this._managedFramesLevelRadioGroup.Properties.Items;
            managedItems[0].Value = FunctionVisibilityLevel.AllWithSource;
            managedItems[1].Value = FunctionVisibilityLevel.ExportedWithSource;
            managedItems[2].Value = FunctionVisibilityLevel.WithSource;

            // Removing the page takes it out of the tab control's child controls, so it is
            // disposed here explicitly.
            if (ProfilerSettings.Edition != ProfilerEdition.Professional)
            {
                tabControl.TabPages.Remove(systemTabPage);
                systemTabPage.Dispose();
            }
        }

        protected override void OnSettingsLoaded(EventArgs e)
        {
            base.OnSettingsLoaded(e);
            // With no working settings, null is passed on, and the host setter then binds the
            // binding source to the type alone.
            var cs = (WorkingSettings != null) ? WorkingSettings.CallStacksSettings : null;
            if (_validationHandler == null)
                _validationHandler = new CallStacksBinder(this);
            _validationHandler.Settings = cs;
        }

        /// <summary>
        /// Edits stay in the working copy until this runs; Assign then copies the call-stack part
        /// into the target settings.
        /// </summary>
        protected override void ApplySettings()
        {
            base.TargetSettings.CallStacksSettings.Assign(this.WorkingSettings.CallStacksSettings);
        }

        protected override void Dispose(bool disposing)
        {
            // The binder's settings are cleared before the controls are disposed; the binder
            // itself is not disposed here.
            if ( _validationHandler != null)
                   _validationHandler.Settings = null;
            
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        protected override void SyncBinderState()
        {
            base.SyncBinderState();
            // A missing working settings object counts as resource tracking being disabled.
            _validationHandler.PlatformEnableResourceTracker = workingSettings != null ? workingSettings.EnableResourceTracker : false;
            _validationHandler.PlatformSupportsSourceLines = this.SupportsSourceLines;
        }

        CallStacksSettings ICallStacksSettingsHost.Settings
        {
            // Returns null while the data source is the Type placeholder, because the "as" cast
            // fails on it.
            get { return this.callStacksSettingsBindingSource.DataSource as CallStacksSettings; }
            set
            {
                if (value != null)
                    this.callStacksSettingsBindingSource.DataSource = value;
                else
                    this.callStacksSettingsBindingSource.DataSource = typeof(CallStacksSettings);
            }
        }

        public bool NativeStackWalkEnabled
        {
            get
            {
                return this._performNativeStackWalkCheckEdit.Enabled;
            }
            set
            {
                this._performNativeStackWalkCheckEdit.Enabled = value;
            }
        }

        public bool HookExportedEnabled
        {
            get
            {
                return _hookAllExportedFunctionsCheckEdit.Enabled;
            }
            set
            {
                _hookAllExportedFunctionsCheckEdit.Enabled = value;
            }
        }

        public bool MaxNativeFramesEnabled
        {
            get
            {
                return _maxNativeFramesSpinEdit.Enabled;
            }
            set
            {
                // The caption label is toggled together with its spin edit, so a disabled editor
                // never sits beside an enabled label.
                _maxNativeFramesSpinEdit.Enabled = value;
                maxNativeFramesLabel.Enabled = value;
            }
        }

        public bool MaxStackDepthEnabled
        {
            get
            {
                return _maxStackDepthSpinEdit.Enabled;
            }
            set
            {
                _maxStackDepthSpinEdit.Enabled = value;
                maxStackDepthLabel.Enabled = value;
            }
        }

        public bool ManagedEntryWalkEnabled
        {
            get
            {
                return this._performManagedEntryStackWalkCheckEdit.Enabled;
            }
            set
            {
                _performManagedEntryStackWalkCheckEdit.Enabled = value;
            }
        }

        public bool NativeFunctionsEnabled
        {
            get
            {
                return this._nativeFramesGroupControl.Enabled;
            }
            set
            {
                // The group box and the radio group inside it both follow the same flag.
                this._nativeFramesGroupControl.Enabled = value;
                _nativeFramesLevelRadioGroup.Enabled = value;
            }
        }

        public bool MaxStackWalkDepthEnabled
        {
            get
            {
                return this._maxStackWalkDepthSpinEdit.Enabled;
            }
            set
            {
                this._maxStackWalkDepthSpinEdit.Enabled = value;
                this.maxStackWalkDepthLabel.Enabled = value;
            }
        }

        public bool ManagedMethodsEnabled
        {
            get
            {
                return this.managedFramesGroupControl.Enabled;
            }
            set
            {
                this.managedFramesGroupControl.Enabled = value;
                this._managedFramesLevelRadioGroup.Enabled = value;
            }
        }

        public bool StackReducerEnabled
        {
            get
            {
                return this._enableStackReducerCheckEdit.Enabled;
            }
            set
            {
                this._enableStackReducerCheckEdit.Enabled = value;
            }
        }

        public bool SkipRecursiveEnabled
        {
            get
            {
                return this._skipRecursiveFunctionsCheckEdit.Enabled;
            }
            set
            {
                // One flag controls the recursion check box, the skippable-frames spin edit and
                // its label together.
                this._skipRecursiveFunctionsCheckEdit.Enabled = value;
                this._maxSkippableFramesSpinEdit.Enabled = value;
                maxSkippableFramesLabel.Enabled = value;
            }
        }

        /// <summary>
        /// Normalizes a pending depth value: "" becomes null, "0" or 0 becomes null, and "abc"
        /// throws in Convert.ToInt32, is caught and becomes null, while "12" passes unchanged.
        /// </summary>
        void _maxStackDepthSpinEdit_EditValueChanging(object sender, ChangingEventArgs e)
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
                        int newValue = Convert.ToInt32(e.NewValue);
                        if (newValue == 0)
                        {
                            e.NewValue = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Fatal exceptions are rethrown; any other conversion failure clears the
                        // value.
                        if (ExceptionManager.IsFatalException(ex))
                            throw;

                        e.NewValue = null;
                    }
                }
            }

            // Any non-null value reaching this point has already converted successfully above, so
            // this conversion does not throw, and a zero value ends as null.
            if (e.NewValue != null && Convert.ToInt32(e.NewValue) == 0)
            {
                e.NewValue = null;
            }
        }
    }
}
