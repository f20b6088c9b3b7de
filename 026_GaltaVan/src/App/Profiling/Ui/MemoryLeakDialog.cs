/*
 * Modal dialog that lists the failed assertions flagging one TypeInstance as a potential memory
 * leak, with a one-line headline above the list. Setting either Session or Instance calls
 * UpdateDisplay. UpdateDisplay asks the session for that instance's leaks, hands them to the
 * AssertionView, and builds the headline using names from the view filter's name provider. The
 * session is kept only inside the AssertionView, so both the dialog and the view read the same
 * value.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using DevExpress.XtraEditors;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler;

namespace App.Profiling.Ui
{
	public class MemoryLeakDialog : DialogBase
	{
		/// <summary>
		/// Stores the session for this dialog, and the Session property reads and writes through
		/// it.
		/// </summary>
		AssertionView instanceAssertions;
		/// <summary>
		/// Required designer variable.
		/// </summary>
        private System.ComponentModel.Container components;
		private DevExpress.XtraEditors.LabelControl labelControl1;
		private DevExpress.XtraEditors.SimpleButton closeButton;

		TypeInstance activeInstance;

		/// <summary>
		/// Supplies the name provider that turns the instance's runtime type into namespace and
		/// nested name.
		/// </summary>
		AppServices.IView dataViewFilter;

		public MemoryLeakDialog(AppServices.IView dataViewFilter)
		{
			this.InitializeComponent();
			this.dataViewFilter = dataViewFilter;
		}

		private void UpdateDisplay()
		{
			if (this.Session != null && this.activeInstance != null)
			{
				MemoryLeak[] leaks = this.Session.GetMemoryLeaksForInstance(this.activeInstance.InstanceId);

				instanceAssertions.Leaks = leaks;

				string format;

				// Exactly one leak gets singular wording, and any other count, including zero,
				// gets plural.
				if (leaks.Length == 1) 
					format = "The following failed assertion has identified instance {0} ({1}.{2}) as a potential memory leak.";
				else
					format = "The following failed assertions have identified instance {0} ({1}.{2}) as a potential memory leak.";

                GaltaVan.Metadata.Managed.RuntimeType rtype = this.activeInstance.RuntimeType;

                GaltaVan.Metadata.NameProvider nameProvider = dataViewFilter.GetNameProvider();

				// The placeholders take the instance, the namespace and the nested type name,
				// producing text such as "instance X (Ns.Type)".
				string text = string.Format(CultureHelper.FormatCulture, format, 
                    activeInstance, nameProvider.GetNamespace(rtype), nameProvider.GetNestedName(rtype));

				this.labelControl1.Text = text;
			}
			else
			{
				// The headline is cleared when either the session or the instance is missing.
				this.labelControl1.Text = "";
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ProfilerSession Session
		{
			get
			{
				return instanceAssertions.Session;
			}
			set
			{
				// The view is assigned first because UpdateDisplay reads the session back through
				// the getter.
				instanceAssertions.Session = value;
				this.UpdateDisplay();
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public TypeInstance Instance
		{
			get
			{
				return activeInstance;
			}
			set
			{
				// Setting the same instance again skips the refresh, and only a Session assignment
				// re-queries in that case.
				if (activeInstance != value)
				{
					activeInstance = value;
					this.UpdateDisplay();
				}
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
			this.instanceAssertions = new App.Profiling.Ui.AssertionView();
			this.closeButton = new DevExpress.XtraEditors.SimpleButton();
			this.SuspendLayout();
			// 
			// labelControl1
			// 
			this.labelControl1.Appearance.Options.UseTextOptions = true;
			this.labelControl1.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.labelControl1.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.labelControl1.Location = new System.Drawing.Point(10, 11);
			this.labelControl1.Name = "labelControl1";
			this.labelControl1.Size = new System.Drawing.Size(535, 26);
			this.labelControl1.TabIndex = 0;
			this.labelControl1.Text = "The following failed assertions have identified instance #1234 (System.Windows.Fo" +
				"rms.TextBox) as a potential memory leak.";
			// 
			// instanceAssertions
			// 
			this.instanceAssertions.ShowInstances = false;
			this.instanceAssertions.Location = new System.Drawing.Point(6, 43);
			this.instanceAssertions.Name = "instanceAssertions";
			this.instanceAssertions.Size = new System.Drawing.Size(536, 274);
			this.instanceAssertions.TabIndex = 1;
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
			// MemoryLeakDialog
			// 
			this.AcceptButton = this.closeButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.closeButton;
			this.ClientSize = new System.Drawing.Size(554, 355);
			this.Controls.Add(this.instanceAssertions);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.labelControl1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MemoryLeakDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Instance Memory Leak Assertions";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
