/*
 * Shows, in a fixed-size dialog, the failed assertions that flagged one type instance as a
 * potential memory leak, with a sentence naming that instance above the list. Session and Instance
 * can be set in either order, and each setter reruns UpdateDescription. That method fills the list
 * and the label only once both are non-null, and otherwise blanks the label.
 */
namespace NetMemProfilerBase
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using DevExpress.XtraEditors;

    using GaltaVan.Profiler;
    using GaltaVan.Profiler.Memory;

    using MemoryLeak = GaltaVan.Profiler.Memory.MemoryLeak;

	public class AssertionsDialog : XtraForm
	{
        /// <summary>
        /// Owns the session: the Session property reads and writes through this view, so the dialog
        /// keeps no session field of its own.
        /// </summary>
        private AssertionView assertionView;
        private System.ComponentModel.Container components = null;
        private LabelControl descriptionLabel;
        private SimpleButton closeButton;
        private TypeInstance instance;
        private ProfilerApplication application;

		/// <summary>
		/// The application is kept for its name provider, which splits the instance's runtime type
		/// into a namespace and a nested name.
		/// </summary>
		public AssertionsDialog(ProfilerApplication app)
		{
			InitializeComponent();
			application = app;
		}

		/// <summary>
		/// Hands the session's leaks for the instance id to the view. Exactly one leak selects the
		/// singular sentence, and any other count, including zero, selects the plural one. {0}
		/// takes the instance, {1} the namespace and {2} the nested type name.
		/// </summary>
		private void UpdateDescription()
		{
            if (Session != null && instance != null)
            {
                MemoryLeak[] memoryLeaks = Session.GetMemoryLeaksForInstance(instance.InstanceId);
                assertionView.MemoryLeaks = memoryLeaks;

                string format;
                if (memoryLeaks.Length == 1)
                {
                    format = "The following failed assertion has identified instance {0} ({1}.{2}) as a potential memory leak.";
                }
                else
                {
                    format = "The following failed assertions have identified instance {0} ({1}.{2}) as a potential memory leak.";
                }

                GaltaVan.Metadata.Managed.RuntimeType runtimeType = instance.RuntimeType;
                GaltaVan.Metadata.NameProvider nameProvider = application.GetNameProvider();
                string text = string.Format(ProfilerCulture.Current, format, instance, nameProvider.GetNamespace(runtimeType), nameProvider.GetNestedName(runtimeType));
                this.descriptionLabel.Text = text;
                return;
            }

            this.descriptionLabel.Text = "";
		}

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ProfilerSession Session
        {
            get
            {
                return assertionView.Session;
            }
            set
            {
                assertionView.Session = value;
                UpdateDescription();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public TypeInstance Instance
        {
            get
            {
                return instance;
            }
            set
            {
                // Reassigning the same instance skips a repeated leak query.
                if (instance != value)
                {
                    instance = value;
                    UpdateDescription();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Windows Form Designer generated code
		
		private void InitializeComponent()
		{
            this.descriptionLabel = new DevExpress.XtraEditors.LabelControl();
            this.assertionView = new AssertionView();
            this.closeButton = new DevExpress.XtraEditors.SimpleButton();
            this.SuspendLayout();
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Appearance.Options.UseTextOptions = true;
            this.descriptionLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.descriptionLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.descriptionLabel.Location = new System.Drawing.Point(10, 11);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(535, 26);
            this.descriptionLabel.TabIndex = 0;
            this.descriptionLabel.Text = "The following failed assertions have identified instance #1234 (System.Windows.Forms.TextBox) as a potential memory leak.";
            // 
            // assertionView
            // 
            this.assertionView.ShowInstanceColumn = false;
            this.assertionView.Location = new System.Drawing.Point(6, 43);
            this.assertionView.Name = "assertionView";
            this.assertionView.Size = new System.Drawing.Size(536, 274);
            this.assertionView.TabIndex = 1;
            // 
            // closeButton
            // 
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.closeButton.Location = new System.Drawing.Point(239, 323);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(76, 26);
            this.closeButton.TabIndex = 2;
            this.closeButton.Text = "Close";
            // 
            // AssertionsDialog
            // 
            this.AcceptButton = this.closeButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            this.ClientSize = new System.Drawing.Size(554, 355);
            this.Controls.Add(this.assertionView);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.descriptionLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AssertionsDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Instance Memory Leak Assertions";
            this.ResumeLayout(false);

        }

        #endregion
	}
}
