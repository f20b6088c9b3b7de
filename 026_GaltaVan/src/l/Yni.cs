/*
 * Edits what happens when a memory leak is detected: either ask the user or perform separate
 * actions, plus three action boxes and a thread-halt box. The four checkboxes are data-bound to
 * properties of E. The radio choice is written to g.MemLeakAction by RBAction_CheckedChanged and
 * read back into the radios in qO. kj enables the action boxes only for ExecuteSeparateActions,
 * and kG copies the five memory-leak settings from g into base.H.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using DevExpress.XtraEditors;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Agent.Memory;
using GaltaVan.Profiler.Client;


namespace L
{
	/// <summary>
	/// Settings page for the actions to take when a memory leak is detected.
	/// </summary>
	public class Yni : cW
	{
		private DevExpress.XtraEditors.LabelControl headerLabel;
		private DevExpress.XtraEditors.LabelControl descriptionLabel;
		private DevExpress.XtraEditors.GroupControl actionsGroup;
		private DevExpress.XtraEditors.CheckEdit askUserCheck;
		private DevExpress.XtraEditors.CheckEdit performActionsCheck;
		private DevExpress.XtraEditors.CheckEdit collectSnapshotCheck;
		private DevExpress.XtraEditors.CheckEdit startUICheck;
		private DevExpress.XtraEditors.CheckEdit stopSessionCheck;
		private DevExpress.XtraEditors.CheckEdit haltThreadCheck;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		public Yni()
		{
			InitializeComponent();

			// ValueChecked makes a checked radio report its MemoryLeakAction as EditValue. That
			// lets RBAction_CheckedChanged read the chosen action without mapping controls to
			// values.
			this.askUserCheck.Properties.ValueChecked = MemoryLeakAction.RequestUserToDecideAction;
			this.performActionsCheck.Properties.ValueChecked = MemoryLeakAction.ExecuteSeparateActions;

			SetDataBindings();
		}
		private void SetDataBindings()
		{
			collectSnapshotCheck.DataBindings.Add( "Checked", this.E, "MemLeakCollectFullSnapshot" );
			startUICheck.DataBindings.Add( "Checked", this.E, "MemLeakStartUI" );
			stopSessionCheck.DataBindings.Add( "Checked", this.E, "MemLeakStopSession" );
			haltThreadCheck.DataBindings.Add( "Checked", this.E, "MemLeakHaltThread" );
		}


		protected override void kG()
		{
			// This copies the radio action as well, which has no data binding here, so H matches g
			// in all five fields.
			base.H.MemLeakAction = g.MemLeakAction;
			base.H.MemLeakCollectFullSnapshot = g.MemLeakCollectFullSnapshot;
			base.H.MemLeakStartUI = g.MemLeakStartUI;
			base.H.MemLeakStopSession = g.MemLeakStopSession;
			base.H.MemLeakHaltThread = g.MemLeakHaltThread;
		}

		protected override void ScaleCore(float dx, float dy)
		{
			base.ScaleCore(dx, dy);
		}
	
		protected override void kj()
		{
			base.kj();
			if ( g != null )
			{
				// Only separate-actions mode uses these three boxes. Under
				// RequestUserToDecideAction they are disabled but keep their checked values.
				bool enabled = (g.MemLeakAction == MemoryLeakAction.ExecuteSeparateActions);
				collectSnapshotCheck.Enabled = enabled;
				startUICheck.Enabled = enabled;
				stopSessionCheck.Enabled = enabled;
			}
			haltThreadCheck.Enabled = !this.i;
		}

		protected override void qO(EventArgs args)
		{
			base.qO(args);
			
			// When g is null neither radio is set. Any action other than the two mapped values
			// throws InvalidOperationException.
			if( g != null )
			{
				switch( g.MemLeakAction )
				{
					case MemoryLeakAction.RequestUserToDecideAction :
						this.askUserCheck.Checked = true;
						break;
					case MemoryLeakAction.ExecuteSeparateActions :
						this.performActionsCheck.Checked = true;
						break;
					default :
						throw new InvalidOperationException( "Unexpected MemoryLeakAction" );
				}
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing ); 
		}

		private void RBAction_CheckedChanged(object sender, EventArgs e)
		{
			CheckEdit checkEdit = sender as CheckEdit;
			// Both radios raise EditValueChanged, including the one being unchecked. Only
			// ValueChecked was set to an action, so this test lets just the newly checked radio
			// write g.
			if( checkEdit != null && checkEdit.EditValue is MemoryLeakAction )
			{
				g.MemLeakAction = (MemoryLeakAction)checkEdit.EditValue;
				this.kj();
				this.JX();
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.headerLabel = new DevExpress.XtraEditors.LabelControl();
			this.descriptionLabel = new DevExpress.XtraEditors.LabelControl();
			this.actionsGroup = new DevExpress.XtraEditors.GroupControl();
			this.stopSessionCheck = new DevExpress.XtraEditors.CheckEdit();
			this.startUICheck = new DevExpress.XtraEditors.CheckEdit();
			this.collectSnapshotCheck = new DevExpress.XtraEditors.CheckEdit();
			this.performActionsCheck = new DevExpress.XtraEditors.CheckEdit();
			this.askUserCheck = new DevExpress.XtraEditors.CheckEdit();
			this.haltThreadCheck = new DevExpress.XtraEditors.CheckEdit();
			( (System.ComponentModel.ISupportInitialize)( this.actionsGroup ) ).BeginInit();
			this.actionsGroup.SuspendLayout();
			( (System.ComponentModel.ISupportInitialize)( this.stopSessionCheck.Properties ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize)( this.startUICheck.Properties ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize)( this.collectSnapshotCheck.Properties ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize)( this.performActionsCheck.Properties ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize)( this.askUserCheck.Properties ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize)( this.haltThreadCheck.Properties ) ).BeginInit();
			this.SuspendLayout();
			// 
			// headerLabel
			// 
			this.headerLabel.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left ) 
				| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.headerLabel.Appearance.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Bold );
			this.headerLabel.Appearance.Options.UseFont = true;
			this.headerLabel.LineVisible = true;
			this.headerLabel.Location = new System.Drawing.Point( 0, 0 );
			this.headerLabel.Name = "headerLabel";
			this.headerLabel.Size = new System.Drawing.Size( 77, 13 );
			this.headerLabel.TabIndex = 0;
			this.headerLabel.Text = "Memory Leak";
			// 
			// descriptionLabel
			// 
			this.descriptionLabel.Appearance.Options.UseTextOptions = true;
			this.descriptionLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.descriptionLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.descriptionLabel.Location = new System.Drawing.Point( 0, 26 );
			this.descriptionLabel.Name = "descriptionLabel";
			this.descriptionLabel.Size = new System.Drawing.Size( 302, 26 );
			this.descriptionLabel.TabIndex = 1;
			this.descriptionLabel.Text = "These settings apply to memory leaks that have been detected using assertions in th" +
				"e .NET Memory Profiler API.";
			// 
			// actionsGroup
			// 
			this.actionsGroup.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left ) 
				| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.actionsGroup.Controls.Add( this.stopSessionCheck );
			this.actionsGroup.Controls.Add( this.startUICheck );
			this.actionsGroup.Controls.Add( this.collectSnapshotCheck );
			this.actionsGroup.Controls.Add( this.performActionsCheck );
			this.actionsGroup.Controls.Add( this.askUserCheck );
			this.actionsGroup.Location = new System.Drawing.Point( 0, 70 );
			this.actionsGroup.Name = "actionsGroup";
			this.actionsGroup.Size = new System.Drawing.Size( 404, 150 );
			this.actionsGroup.TabIndex = 2;
			this.actionsGroup.Text = "When a memory leak is detected...";
			this.actionsGroup.UseDisabledStatePainter = false;
			// 
			// stopSessionCheck
			// 
			this.stopSessionCheck.Location = new System.Drawing.Point( 26, 124 );
			this.stopSessionCheck.Name = "stopSessionCheck";
			this.stopSessionCheck.Properties.Caption = "Stop the profiling session";
			this.stopSessionCheck.Size = new System.Drawing.Size( 330, 19 );
			this.stopSessionCheck.TabIndex = 5;
			this.stopSessionCheck.CheckedChanged += new System.EventHandler( this.Misc_CheckedChanged );
			// 
			// startUICheck
			// 
			this.startUICheck.Location = new System.Drawing.Point( 26, 101 );
			this.startUICheck.Name = "startUICheck";
			this.startUICheck.Properties.Caption = "Start the graphical user interface (if not running)";
			this.startUICheck.Size = new System.Drawing.Size( 330, 19 );
			this.startUICheck.TabIndex = 4;
			this.startUICheck.CheckedChanged += new System.EventHandler( this.Misc_CheckedChanged );
			// 
			// collectSnapshotCheck
			// 
			this.collectSnapshotCheck.Location = new System.Drawing.Point( 26, 78 );
			this.collectSnapshotCheck.Name = "collectSnapshotCheck";
			this.collectSnapshotCheck.Properties.Caption = "Collect a full heap snapshot";
			this.collectSnapshotCheck.Size = new System.Drawing.Size( 226, 19 );
			this.collectSnapshotCheck.TabIndex = 3;
			this.collectSnapshotCheck.CheckedChanged += new System.EventHandler( this.Misc_CheckedChanged );
			// 
			// performActionsCheck
			// 
			this.performActionsCheck.Location = new System.Drawing.Point( 10, 54 );
			this.performActionsCheck.Name = "performActionsCheck";
			this.performActionsCheck.Properties.Caption = "Perform actions";
			this.performActionsCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
			this.performActionsCheck.Properties.RadioGroupIndex = 0;
			this.performActionsCheck.Size = new System.Drawing.Size( 254, 19 );
			this.performActionsCheck.TabIndex = 2;
			this.performActionsCheck.TabStop = false;
			this.performActionsCheck.EditValueChanged += new System.EventHandler( this.RBAction_CheckedChanged );
			// 
			// askUserCheck
			// 
			this.askUserCheck.Location = new System.Drawing.Point( 10, 26 );
			this.askUserCheck.Name = "askUserCheck";
			this.askUserCheck.Properties.Caption = "Ask user about actions to perform";
			this.askUserCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
			this.askUserCheck.Properties.RadioGroupIndex = 0;
			this.askUserCheck.Size = new System.Drawing.Size( 254, 19 );
			this.askUserCheck.TabIndex = 1;
			this.askUserCheck.TabStop = false;
			this.askUserCheck.EditValueChanged += new System.EventHandler( this.RBAction_CheckedChanged );
			// 
			// haltThreadCheck
			// 
			this.haltThreadCheck.Location = new System.Drawing.Point( 0, 230 );
			this.haltThreadCheck.Name = "haltThreadCheck";
			this.haltThreadCheck.Properties.Caption = "Suspend thread until memory leak is handled";
			this.haltThreadCheck.Size = new System.Drawing.Size( 354, 19 );
			this.haltThreadCheck.TabIndex = 3;
			this.haltThreadCheck.CheckedChanged += new System.EventHandler( this.Misc_CheckedChanged );
			// 
			// Yni
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Q = "Memory Leak";
			this.Controls.Add( this.haltThreadCheck );
			this.Controls.Add( this.actionsGroup );
			this.Controls.Add( this.descriptionLabel );
			this.Controls.Add( this.headerLabel );
			this.Name = "Yni";
			this.Size = new System.Drawing.Size( 404, 372 );
			( (System.ComponentModel.ISupportInitialize)( this.actionsGroup ) ).EndInit();
			this.actionsGroup.ResumeLayout( false );
			( (System.ComponentModel.ISupportInitialize)( this.stopSessionCheck.Properties ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize)( this.startUICheck.Properties ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize)( this.collectSnapshotCheck.Properties ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize)( this.performActionsCheck.Properties ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize)( this.askUserCheck.Properties ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize)( this.haltThreadCheck.Properties ) ).EndInit();
			this.ResumeLayout( false );
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Shared by the four bound checkboxes. It only calls JX, because their values are carried
		/// by the bindings made in SetDataBindings.
		/// </summary>
		private void Misc_CheckedChanged(object sender, EventArgs e)
		{
			this.JX();
		}
	}
}
