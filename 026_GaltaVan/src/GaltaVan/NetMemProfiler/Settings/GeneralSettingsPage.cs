/*
 * Shows a page of on/off session options, each bound through bindingSource to a property of the
 * current SessionSettings object. The constructor builds the controls, marks Professional-only
 * options in lower editions, and points errorProvider at the same binding source.
 * OnSettingsAssigned attaches the edited settings object, or clears the binding when there is
 * none. UpdateState enables or disables each control from three inputs: whether a session is
 * active, whether instance tracking is Full, and the edition. Toggling a wired checkbox calls
 * SettingsFieldChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

using GaltaVan.NetMemProfiler.Properties;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.Settings
{
    public class GeneralSettingsPage : SessionSettingsPage
    {
        private LabelControl labelControl1;
        private IContainer components;
        private CheckEdit enableRootCheckbox;
        private CheckEdit disableInlineCheckbox;
        private CheckEdit enableDisposeTrackerCheckbox;
        private CheckEdit enableHeapUtilizationCheckbox;
        private LabelControl enableDisposeLabel;
        private LabelControl enableHeapLabel;
        private ErrorProvider errorProvider;
        private CheckEdit enableAppDomainTrackerCheckBox;
        private LabelControl enableAppDomainTrackerLabel;
        private LabelControl collectRealTimeLabel;
        private CheckEdit collectRealTimeCheckBox;
        private LabelControl collectStacksLabel;
        private CheckEdit collectStacksCheckBox;
        private BindingSource bindingSource;
        private CheckEdit enableResourceTrackerCheckbox;

        public GeneralSettingsPage()
        {
            this.InitializeComponent();

            // These two suffixes match the edition check that UpdateState uses to keep the same
            // checkboxes disabled.
            if( ProfilerSettings.Edition < ProfilerEdition.Professional )
            {
                this.enableAppDomainTrackerCheckBox.Text += " (Professional edition only)";
                this.enableResourceTrackerCheckbox.Text += " (Professional edition only)";
            }
            
            // Validation errors are read from the same source as the bindings, so they follow
            // whichever settings object is attached.
            this.errorProvider.DataSource = this.bindingSource;

        }

        protected override void OnSettingsAssigned( EventArgs e )
        {
            // With no settings object, clearing the binding leaves no stale values on the page.
            if( this.EditSettings == null )
            {
                this.bindingSource.Clear();
                return;
            }

            // This replaces the design-time source typeof(SessionSettings). The bindings use
            // OnPropertyChanged, so each click is written to this object at once.
            this.bindingSource.DataSource = this.EditSettings;
        }


        protected override void UpdateState()
        {
            if( this.EditSettings != null )
            {
                bool collectingRealTime = this.EditSettings.CollectRealTime;

                bool activeSession = this.IsActiveSession;

                // Only Full counts. Example: Professional edition, no active session and tracking
                // not Full leaves the resource tracker enabled but disables the dispose, heap and
                // AppDomain options.
                bool instanceTracking = this.EditSettings.InstanceTracking == InstanceTracking.Full;

                // Any active session disables every control on this page.
                this.collectStacksCheckBox.Enabled = !activeSession;
                this.collectStacksLabel.Enabled = !activeSession;
                this.collectRealTimeCheckBox.Enabled = !activeSession;
                this.collectRealTimeLabel.Enabled = !activeSession;

                bool professional = ProfilerSettings.Edition >= ProfilerEdition.Professional;
                this.enableDisposeTrackerCheckbox.Enabled = instanceTracking && !activeSession;
                this.enableDisposeLabel.Enabled = instanceTracking && !activeSession;
                this.enableRootCheckbox.Enabled = !activeSession;
                this.disableInlineCheckbox.Enabled = !activeSession;

                this.enableHeapUtilizationCheckbox.Enabled = instanceTracking && !activeSession;
                this.enableHeapLabel.Enabled = instanceTracking && !activeSession;

                this.enableResourceTrackerCheckbox.Enabled = professional && !activeSession;

                this.enableAppDomainTrackerCheckBox.Enabled = professional && instanceTracking && !activeSession;
                this.enableAppDomainTrackerLabel.Enabled = professional && instanceTracking && !activeSession;
            }
        }

        /// <summary>
        /// The components container owns bindingSource and errorProvider, so disposing it releases
        /// both before the base control.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && this.components != null )
            {
                this.components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.labelControl1 = new LabelControl();
            this.enableDisposeLabel = new LabelControl();
            this.enableDisposeTrackerCheckbox = new CheckEdit();
            this.bindingSource = new BindingSource( this.components );
            this.enableRootCheckbox = new CheckEdit();
            this.enableHeapLabel = new LabelControl();
            this.enableHeapUtilizationCheckbox = new CheckEdit();
            this.disableInlineCheckbox = new CheckEdit();
            this.errorProvider = new ErrorProvider( this.components );
            this.enableResourceTrackerCheckbox = new CheckEdit();
            this.enableAppDomainTrackerCheckBox = new CheckEdit();
            this.enableAppDomainTrackerLabel = new LabelControl();
            this.collectRealTimeLabel = new LabelControl();
            this.collectRealTimeCheckBox = new CheckEdit();
            this.collectStacksLabel = new LabelControl();
            this.collectStacksCheckBox = new CheckEdit();
            ( (ISupportInitialize)this.enableDisposeTrackerCheckbox.Properties ).BeginInit();
            ( (ISupportInitialize)this.bindingSource ).BeginInit();
            ( (ISupportInitialize)this.enableRootCheckbox.Properties ).BeginInit();
            ( (ISupportInitialize)this.enableHeapUtilizationCheckbox.Properties ).BeginInit();
            ( (ISupportInitialize)this.disableInlineCheckbox.Properties ).BeginInit();
            ( (ISupportInitialize)this.errorProvider ).BeginInit();
            ( (ISupportInitialize)this.enableResourceTrackerCheckbox.Properties ).BeginInit();
            ( (ISupportInitialize)this.enableAppDomainTrackerCheckBox.Properties ).BeginInit();
            ( (ISupportInitialize)this.collectRealTimeCheckBox.Properties ).BeginInit();
            ( (ISupportInitialize)this.collectStacksCheckBox.Properties ).BeginInit();
            this.SuspendLayout();

            this.labelControl1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.labelControl1.Appearance.Font = new Font( "Tahoma", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0 );
            this.labelControl1.LineVisible = true;
            this.labelControl1.Location = new Point( 0, 0 );
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new Size( 44, 13 );
            this.labelControl1.TabIndex = 0;
            this.labelControl1.Text = "General";

            this.enableDisposeLabel.Location = new Point( 20, 122 );
            this.enableDisposeLabel.Name = "enableDisposeLabel";
            this.enableDisposeLabel.Size = new Size( 148, 13 );
            this.enableDisposeLabel.TabIndex = 4;
            this.enableDisposeLabel.Text = "(requires full instance tracking)";
            this.enableDisposeLabel.Click += new EventHandler( this.enableDisposeLabel_Click );

            this.enableDisposeTrackerCheckbox.DataBindings.Add( new Binding( "EditValue", this.bindingSource, "EnableDisposeTracker", true, DataSourceUpdateMode.OnPropertyChanged ) );
            this.enableDisposeTrackerCheckbox.Location = new Point( 0, 102 );
            this.enableDisposeTrackerCheckbox.Name = "enableDisposeTrackerCheckbox";
            this.enableDisposeTrackerCheckbox.Properties.Caption = "Enable dispose tracker";
            this.enableDisposeTrackerCheckbox.Size = new Size( 346, 19 );
            this.enableDisposeTrackerCheckbox.TabIndex = 3;
            this.enableDisposeTrackerCheckbox.CheckedChanged += new EventHandler( this.SettingsChanged );

            this.bindingSource.DataSource = typeof( SessionSettings );

            this.enableRootCheckbox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.enableRootCheckbox.DataBindings.Add( new Binding( "EditValue", this.bindingSource, "EnableRootIdentification", true, DataSourceUpdateMode.OnPropertyChanged ) );
            this.enableRootCheckbox.Location = new Point( 0, 280 );
            this.enableRootCheckbox.Name = "enableRootCheckbox";
            this.enableRootCheckbox.Properties.Caption = "Enable root identification";
            this.enableRootCheckbox.Size = new Size( 346, 19 );
            this.enableRootCheckbox.TabIndex = 5;
            this.enableRootCheckbox.CheckedChanged += new EventHandler( this.SettingsChanged );

            this.enableHeapLabel.Location = new Point( 20, 161 );
            this.enableHeapLabel.Name = "enableHeapLabel";
            this.enableHeapLabel.Size = new Size( 148, 13 );
            this.enableHeapLabel.TabIndex = 8;
            this.enableHeapLabel.Text = "(requires full instance tracking)";

            this.enableHeapUtilizationCheckbox.DataBindings.Add( new Binding( "EditValue", this.bindingSource, "TrackHeapUtilization", true, DataSourceUpdateMode.OnPropertyChanged ) );
            this.enableHeapUtilizationCheckbox.Location = new Point( 0, 141 );
            this.enableHeapUtilizationCheckbox.Name = "enableHeapUtilizationCheckbox";
            this.enableHeapUtilizationCheckbox.Properties.Caption = "Enable heap utilization tracking";
            this.enableHeapUtilizationCheckbox.Size = new Size( 346, 19 );
            this.enableHeapUtilizationCheckbox.TabIndex = 7;
            this.enableHeapUtilizationCheckbox.CheckedChanged += new EventHandler( this.SettingsChanged );

            this.disableInlineCheckbox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.disableInlineCheckbox.DataBindings.Add( new Binding( "EditValue", this.bindingSource, "DisableInlining", true, DataSourceUpdateMode.OnPropertyChanged ) );
            this.disableInlineCheckbox.Location = new Point( 0, 302 );
            this.disableInlineCheckbox.Name = "disableInlineCheckbox";
            this.disableInlineCheckbox.Properties.Caption = "Disable inlining";
            this.disableInlineCheckbox.Size = new Size( 346, 19 );
            this.disableInlineCheckbox.TabIndex = 11;
            this.disableInlineCheckbox.CheckedChanged += new EventHandler( this.SettingsChanged );

            this.errorProvider.ContainerControl = this;

            this.enableResourceTrackerCheckbox.DataBindings.Add( new Binding( "EditValue", this.bindingSource, "EnableResourceTracker", true, DataSourceUpdateMode.OnPropertyChanged ) );
            this.enableResourceTrackerCheckbox.Location = new Point( 0, 219 );
            this.enableResourceTrackerCheckbox.Name = "enableResourceTrackerCheckbox";
            this.enableResourceTrackerCheckbox.Properties.Caption = "Enable unmanaged resources tracker";
            this.enableResourceTrackerCheckbox.Size = new Size( 286, 19 );
            this.enableResourceTrackerCheckbox.TabIndex = 13;
            this.enableResourceTrackerCheckbox.CheckedChanged += new EventHandler( this.SettingsChanged );

            this.enableAppDomainTrackerCheckBox.DataBindings.Add( new Binding( "EditValue", this.bindingSource, "EnableAppDomainTracking", true, DataSourceUpdateMode.OnPropertyChanged ) );
            this.enableAppDomainTrackerCheckBox.Location = new Point( 0, 180 );
            this.enableAppDomainTrackerCheckBox.Name = "enableAppDomainTrackerCheckBox";
            this.enableAppDomainTrackerCheckBox.Properties.Caption = "Enable AppDomains tracker";
            this.enableAppDomainTrackerCheckBox.Size = new Size( 286, 19 );
            this.enableAppDomainTrackerCheckBox.TabIndex = 14;
            this.enableAppDomainTrackerCheckBox.CheckedChanged += new EventHandler( this.SettingsChanged );

            this.enableAppDomainTrackerLabel.Location = new Point( 20, 200 );
            this.enableAppDomainTrackerLabel.Name = "enableAppDomainTrackerLabel";
            this.enableAppDomainTrackerLabel.Size = new Size( 148, 13 );
            this.enableAppDomainTrackerLabel.TabIndex = 15;
            this.enableAppDomainTrackerLabel.Text = "(requires full instance tracking)";

            this.collectRealTimeLabel.Location = new Point( 20, 83 );
            this.collectRealTimeLabel.Name = "collectRealTimeLabel";
            this.collectRealTimeLabel.Size = new Size( 189, 13 );
            this.collectRealTimeLabel.TabIndex = 17;
            this.collectRealTimeLabel.Text = "(use Real-time page to modify settings)";

            this.collectRealTimeCheckBox.DataBindings.Add( new Binding( "EditValue", this.bindingSource, "CollectRealTime", true, DataSourceUpdateMode.OnPropertyChanged ) );
            this.collectRealTimeCheckBox.Location = new Point( 0, 63 );
            this.collectRealTimeCheckBox.Name = "collectRealTimeCheckBox";
            this.collectRealTimeCheckBox.Properties.Caption = "Collect real-time data";
            this.collectRealTimeCheckBox.Size = new Size( 346, 19 );
            this.collectRealTimeCheckBox.TabIndex = 16;

            this.collectStacksLabel.Location = new Point( 20, 44 );
            this.collectStacksLabel.Name = "collectStacksLabel";
            this.collectStacksLabel.Size = new Size( 194, 13 );
            this.collectStacksLabel.TabIndex = 19;
            this.collectStacksLabel.Text = "(use Call stacks page to modify settings)";

            this.collectStacksCheckBox.DataBindings.Add( new Binding( "EditValue", this.bindingSource, "EnableAllocationCallStacks", true, DataSourceUpdateMode.OnPropertyChanged ) );
            this.collectStacksCheckBox.Location = new Point( 0, 24 );
            this.collectStacksCheckBox.Name = "collectStacksCheckBox";
            this.collectStacksCheckBox.Properties.Caption = "Collect allocation call stacks";
            this.collectStacksCheckBox.Size = new Size( 346, 19 );
            this.collectStacksCheckBox.TabIndex = 18;

            this.AutoScaleDimensions = new SizeF( 6f, 13f );
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Caption = "General";
            this.Controls.Add( this.collectStacksLabel );
            this.Controls.Add( this.collectStacksCheckBox );
            this.Controls.Add( this.collectRealTimeLabel );
            this.Controls.Add( this.collectRealTimeCheckBox );
            this.Controls.Add( this.enableAppDomainTrackerLabel );
            this.Controls.Add( this.enableAppDomainTrackerCheckBox );
            this.Controls.Add( this.enableResourceTrackerCheckbox );
            this.Controls.Add( this.enableHeapLabel );
            this.Controls.Add( this.enableDisposeLabel );
            this.Controls.Add( this.labelControl1 );
            this.Controls.Add( this.disableInlineCheckbox );
            this.Controls.Add( this.enableHeapUtilizationCheckbox );
            this.Controls.Add( this.enableRootCheckbox );
            this.Controls.Add( this.enableDisposeTrackerCheckbox );
            this.Name = "GeneralSettingsPage";
            this.Size = new Size( 402, 322 );
            ( (ISupportInitialize)this.enableDisposeTrackerCheckbox.Properties ).EndInit();
            ( (ISupportInitialize)this.bindingSource ).EndInit();
            ( (ISupportInitialize)this.enableRootCheckbox.Properties ).EndInit();
            ( (ISupportInitialize)this.enableHeapUtilizationCheckbox.Properties ).EndInit();
            ( (ISupportInitialize)this.disableInlineCheckbox.Properties ).EndInit();
            ( (ISupportInitialize)this.errorProvider ).EndInit();
            ( (ISupportInitialize)this.enableResourceTrackerCheckbox.Properties ).EndInit();
            ( (ISupportInitialize)this.enableAppDomainTrackerCheckBox.Properties ).EndInit();
            ( (ISupportInitialize)this.collectRealTimeCheckBox.Properties ).EndInit();
            ( (ISupportInitialize)this.collectStacksCheckBox.Properties ).EndInit();
            this.ResumeLayout( false );
            this.PerformLayout();
        }

        /// <summary>
        /// The call-stack and real-time checkboxes do not raise this handler. Their labels direct
        /// edits to other pages.
        /// </summary>
        private void SettingsChanged( object sender, EventArgs e )
        {
            this.SettingsFieldChanged();
        }

        private void enableDisposeLabel_Click( object sender, EventArgs e )
        {

        }

      
    }
}
