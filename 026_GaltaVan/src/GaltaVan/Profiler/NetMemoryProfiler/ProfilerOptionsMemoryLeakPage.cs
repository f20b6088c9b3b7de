/*
 * Provides the options page for what happens when a memory assertion fails. Two radio buttons
 * choose between asking the user and performing fixed actions; their ValueChecked values are
 * MemoryLeakAction members, and OnLabelEditValueChanged writes the chosen value to
 * ProfilerOptions. The action check boxes and the halt-thread box are data-bound to the options
 * source by property name. UpdateUI enables the action boxes only for DefaultAction, and
 * OnDataChanged mirrors the stored action back into the radios.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.Utils;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.Profiler.NetMemoryProfiler
{
	public class ProfilerOptionsMemoryLeakPage : PageControl
	{
		private DevExpress.XtraEditors.LabelControl _memoryLeakLabel;
		private DevExpress.XtraEditors.LabelControl _messageLabel;
		private DevExpress.XtraEditors.GroupControl _toDoWhenMemoryLeaksAreDetailedGroupControl;
		private DevExpress.XtraEditors.CheckEdit _askLabel;
		private DevExpress.XtraEditors.CheckEdit _actionLabel;
		private DevExpress.XtraEditors.CheckEdit _collectFullSnapshotLabel;
		private DevExpress.XtraEditors.CheckEdit _startUILabel;
		private DevExpress.XtraEditors.CheckEdit _stopSessionLabel;
		private DevExpress.XtraEditors.CheckEdit _haltThreadLabel;
		private System.ComponentModel.IContainer components;

		#region Construction

        public ProfilerOptionsMemoryLeakPage()
		{
			InitializeComponent();

			// These assignments must follow InitializeComponent, which creates the editors; they
			// make a checked radio's EditValue the matching enum member.
			this._askLabel.Properties.ValueChecked = MemoryLeakAction.Ask;
			_actionLabel.Properties.ValueChecked = MemoryLeakAction.DefaultAction;

			InitDataBindings();
		}

		#endregion

		#region Binding

		private void InitDataBindings()
		{
			// Bindings name their properties as strings, so renaming a MemLeak property on the
			// options type breaks the binding at run time rather than at compile time.
			_collectFullSnapshotLabel.DataBindings.Add(
				"Checked",
				OptionsDataSource,
				"MemLeakCollectFullSnapshot");
			_startUILabel.DataBindings.Add(
				"Checked",
				OptionsDataSource,
				"MemLeakStartUI");
			_stopSessionLabel.DataBindings.Add(
				"Checked",
				OptionsDataSource,
				"MemLeakStopSession");
			_haltThreadLabel.DataBindings.Add(
				"Checked",
				OptionsDataSource,
				"MemLeakHaltThread");
		}

		#endregion

		#region Overridden properties/methods

        /// <summary>
		/// Called when all page controls of this type has been created, and the
		/// ApplicationProfilerOptions has been set. Writes defaults to a
		/// ProfilerSettings instance, to force an initialization of the settings.
		/// </summary>
		protected override void OnPageControlSetCreated()
		{
			// Force initialization of all settings by writing defaults
			_settings.MemLeakAction = ProfilerOptions.MemLeakAction;
			_settings.MemLeakCollectFullSnapshot = ProfilerOptions.MemLeakCollectFullSnapshot;
			_settings.MemLeakStartUI = ProfilerOptions.MemLeakStartUI;
			_settings.MemLeakStopSession = ProfilerOptions.MemLeakStopSession;
			_settings.MemLeakHaltThread = ProfilerOptions.MemLeakHaltThread;
		}

		protected override void ScaleCore(float x, float y)
		{
			base.ScaleCore(x, y);
		}

		protected override void UpdateUI()
		{
			base.UpdateUI();

			if (ProfilerOptions != null)
			{
                // Example: with MemLeakAction set to Ask, all three action boxes are disabled,
                // while their bound values stay as they were.
                bool enableDetailled = ProfilerOptions.MemLeakAction == MemoryLeakAction.DefaultAction;
				_collectFullSnapshotLabel.Enabled = enableDetailled;
				_startUILabel.Enabled = enableDetailled;
				_stopSessionLabel.Enabled = enableDetailled;
			}
			// The halt-thread box is editable only while no session is active, whichever action is
			// chosen.
			_haltThreadLabel.Enabled = !IsSessionActive;
		}

		protected override void OnDataChanged(EventArgs e)
		{
			base.OnDataChanged(e);

			if (ProfilerOptions != null)
			{
                // Only Ask and DefaultAction have a radio button; any other stored value throws.
                switch (ProfilerOptions.MemLeakAction)
				{
                    case MemoryLeakAction.Ask:
						_askLabel.Checked = true;
						break;
                    case MemoryLeakAction.DefaultAction:
						_actionLabel.Checked = true;
						break;
					default:
						throw new InvalidOperationException("Unexpected MemoryLeakAction");
				}
			}
		}

		#endregion Overridden properties/methods

		#region Dispose and clean up

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		private void OnLabelEditValueChanged(object sender, EventArgs e)
		{
			CheckEdit checkEdit = sender as CheckEdit;
			// Only an EditValue of type MemoryLeakAction, as set through ValueChecked in the
			// constructor, is copied to the options; RefreshUI is then called so the page reflects
			// the new action.
			if (checkEdit != null && checkEdit.EditValue is MemoryLeakAction)
			{
				ProfilerOptions.MemLeakAction = (MemoryLeakAction)checkEdit.EditValue;
				RefreshUI();
			}
		}

		#region Windows Form Designer generated code
        /// <summary>
		/// This method is required for Windows Forms designer support.
		/// </summary>
		private void InitializeComponent()
		{
            this._memoryLeakLabel = new DevExpress.XtraEditors.LabelControl();
            this._messageLabel = new DevExpress.XtraEditors.LabelControl();
            this._toDoWhenMemoryLeaksAreDetailedGroupControl = new DevExpress.XtraEditors.GroupControl();
            this._stopSessionLabel = new DevExpress.XtraEditors.CheckEdit();
            this._startUILabel = new DevExpress.XtraEditors.CheckEdit();
            this._collectFullSnapshotLabel = new DevExpress.XtraEditors.CheckEdit();
            this._actionLabel = new DevExpress.XtraEditors.CheckEdit();
            this._askLabel = new DevExpress.XtraEditors.CheckEdit();
            this._haltThreadLabel = new DevExpress.XtraEditors.CheckEdit();
            ((System.ComponentModel.ISupportInitialize)(this._toDoWhenMemoryLeaksAreDetailedGroupControl)).BeginInit();
            this._toDoWhenMemoryLeaksAreDetailedGroupControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._stopSessionLabel.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._startUILabel.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._collectFullSnapshotLabel.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._actionLabel.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._askLabel.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._haltThreadLabel.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // _memoryLeakLabel
            // 
            this._memoryLeakLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._memoryLeakLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this._memoryLeakLabel.Appearance.Options.UseFont = true;
            this._memoryLeakLabel.LineVisible = true;
            this._memoryLeakLabel.Location = new System.Drawing.Point(0, 0);
            this._memoryLeakLabel.Name = "_memoryLeakLabel";
            this._memoryLeakLabel.Size = new System.Drawing.Size(77, 13);
            this._memoryLeakLabel.TabIndex = 0;
            this._memoryLeakLabel.Text = "Memory Leak";
            // 
            // _messageLabel
            // 
            this._messageLabel.Appearance.Options.UseTextOptions = true;
            this._messageLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.NoWrap;
            this._messageLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this._messageLabel.Location = new System.Drawing.Point(0, 26);
            this._messageLabel.Name = "_messageLabel";
            this._messageLabel.Size = new System.Drawing.Size(302, 26);
            this._messageLabel.TabIndex = 1;
            this._messageLabel.Text = "These settings apply to memory leaks that have been detected using assertions in t" +
                "he .NET Memory Profiler API.";
            // 
            // _toDoWhenMemoryLeaksAreDetailedGroupControl
            // 
            this._toDoWhenMemoryLeaksAreDetailedGroupControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._toDoWhenMemoryLeaksAreDetailedGroupControl.Controls.Add(this._stopSessionLabel);
            this._toDoWhenMemoryLeaksAreDetailedGroupControl.Controls.Add(this._startUILabel);
            this._toDoWhenMemoryLeaksAreDetailedGroupControl.Controls.Add(this._collectFullSnapshotLabel);
            this._toDoWhenMemoryLeaksAreDetailedGroupControl.Controls.Add(this._actionLabel);
            this._toDoWhenMemoryLeaksAreDetailedGroupControl.Controls.Add(this._askLabel);
            this._toDoWhenMemoryLeaksAreDetailedGroupControl.Location = new System.Drawing.Point(0, 70);
            this._toDoWhenMemoryLeaksAreDetailedGroupControl.Name = "_toDoWhenMemoryLeaksAreDetailedGroupControl";
            this._toDoWhenMemoryLeaksAreDetailedGroupControl.Size = new System.Drawing.Size(404, 150);
            this._toDoWhenMemoryLeaksAreDetailedGroupControl.TabIndex = 2;
            this._toDoWhenMemoryLeaksAreDetailedGroupControl.Text = "When a memory leak is detected...";
            this._toDoWhenMemoryLeaksAreDetailedGroupControl.UseDisabledStatePainter = false;
            // 
            // _stopSessionLabel
            // 
            this._stopSessionLabel.Location = new System.Drawing.Point(26, 124);
            this._stopSessionLabel.Name = "_stopSessionLabel";
            this._stopSessionLabel.Properties.Caption = "Stop the profiling session";
            this._stopSessionLabel.Size = new System.Drawing.Size(330, 19);
            this._stopSessionLabel.TabIndex = 5;
            this._stopSessionLabel.CheckedChanged += new System.EventHandler(this.OnToDoValueChanged);
            // 
            // _startUILabel
            // 
            this._startUILabel.Location = new System.Drawing.Point(26, 101);
            this._startUILabel.Name = "_startUILabel";
            this._startUILabel.Properties.Caption = "Start the graphical user interface (if not running)";
            this._startUILabel.Size = new System.Drawing.Size(330, 19);
            this._startUILabel.TabIndex = 4;
            this._startUILabel.CheckedChanged += new System.EventHandler(this.OnToDoValueChanged);
            // 
            // _collectFullSnapshotLabel
            // 
            this._collectFullSnapshotLabel.Location = new System.Drawing.Point(26, 78);
            this._collectFullSnapshotLabel.Name = "_collectFullSnapshotLabel";
            this._collectFullSnapshotLabel.Properties.Caption = "Collect a full heap snapshot";
            this._collectFullSnapshotLabel.Size = new System.Drawing.Size(226, 19);
            this._collectFullSnapshotLabel.TabIndex = 3;
            this._collectFullSnapshotLabel.CheckedChanged += new System.EventHandler(this.OnToDoValueChanged);
            // 
            // _actionLabel
            // 
            this._actionLabel.Location = new System.Drawing.Point(10, 54);
            this._actionLabel.Name = "_actionLabel";
            this._actionLabel.Properties.Caption = "Perform actions";
            this._actionLabel.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this._actionLabel.Properties.RadioGroupIndex = 0;
            this._actionLabel.Size = new System.Drawing.Size(254, 19);
            this._actionLabel.TabIndex = 2;
            this._actionLabel.TabStop = false;
            this._actionLabel.EditValueChanged += new System.EventHandler(this.OnLabelEditValueChanged);
            // 
            // _askLabel
            // 
            this._askLabel.Location = new System.Drawing.Point(10, 26);
            this._askLabel.Name = "_askLabel";
            this._askLabel.Properties.Caption = "Ask user about actions to perform";
            this._askLabel.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this._askLabel.Properties.RadioGroupIndex = 0;
            this._askLabel.Size = new System.Drawing.Size(254, 19);
            this._askLabel.TabIndex = 1;
            this._askLabel.TabStop = false;
            this._askLabel.EditValueChanged += new System.EventHandler(this.OnLabelEditValueChanged);
            // 
            // _haltThreadLabel
            // 
            this._haltThreadLabel.Location = new System.Drawing.Point(0, 230);
            this._haltThreadLabel.Name = "_haltThreadLabel";
            this._haltThreadLabel.Properties.Caption = "Suspend thread until memory leak is handled";
            this._haltThreadLabel.Size = new System.Drawing.Size(354, 19);
            this._haltThreadLabel.TabIndex = 3;
            this._haltThreadLabel.CheckedChanged += new System.EventHandler(this.OnToDoValueChanged);
            // 
            // ProfilerOptionsMemoryLeakPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.HeaderText = "Memory Leak";
            this.Controls.Add(this._haltThreadLabel);
            this.Controls.Add(this._toDoWhenMemoryLeaksAreDetailedGroupControl);
            this.Controls.Add(this._messageLabel);
            this.Controls.Add(this._memoryLeakLabel);
            this.Name = "ProfilerOptionsMemoryLeakPage";
            this.Size = new System.Drawing.Size(404, 372);
            ((System.ComponentModel.ISupportInitialize)(this._toDoWhenMemoryLeaksAreDetailedGroupControl)).EndInit();
            this._toDoWhenMemoryLeaksAreDetailedGroupControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._stopSessionLabel.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._startUILabel.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._collectFullSnapshotLabel.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._actionLabel.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._askLabel.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._haltThreadLabel.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
		#endregion

		private void OnToDoValueChanged(object sender, EventArgs e)
		{
			// Every change to an action check box or the halt-thread box refreshes the page.
			RefreshUI();
		}
	}
}
