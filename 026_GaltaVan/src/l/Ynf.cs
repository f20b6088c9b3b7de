/*
 * Shows failed memory assertions in a dialog with two radio choices: all failed assertions, or
 * only those for a selected snapshot pair. A caller passes the session, the snapshots and both
 * leak arrays through SetData. SetData stores them, labels the pair choice and calls UpdateView,
 * which hands the array for the checked radio to the leak view. Both radios share one radio group
 * and one CheckedChanged handler, so each switch reruns UpdateView.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Agent.Memory;
using GaltaVan.Profiler.Client;
using GaltaVan.Profiler.Server;

namespace  L
{
	/// <summary>
	/// Dialog that lists failed memory assertions.
	/// </summary>
	public class Ynf : BY
	{
		private DevExpress.XtraEditors.SimpleButton closeButton;
		private Ynq leakView;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private DevExpress.XtraEditors.GroupControl showGroup;
		private DevExpress.XtraEditors.CheckEdit selectedSnapshotsCheck;
		private DevExpress.XtraEditors.CheckEdit allAssertionsCheck;
		private SnapshotHeader selectedSnapshot;
		private SnapshotHeader baselineSnapshot;
		private GaltaVan.Profiler.Memory.MemoryLeak[] allMemoryLeaks;
		/// <summary>
		/// Leaks for the selected snapshot pair. This may be null or empty, and then SetData forces
		/// the all-assertions choice.
		/// </summary>
		private GaltaVan.Profiler.Memory.MemoryLeak[] assertionMemoryLeaks;

		public Ynf()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad( e );

			UpdateFont();
		}
		protected override void ScaleCore( float dx, float dy )
		{
			base.ScaleCore (dx, dy);
		}
	
		protected override void OnParentFontChanged( EventArgs e )
		{
			base.OnParentFontChanged( e );
			UpdateFont();
		}

		private void UpdateFont()
		{
			// A new bold Font is built from the form's current font on each call, so the caption
			// size follows the dialog font.
			showGroup.AppearanceCaption.Font = new System.Drawing.Font( this.Font, FontStyle.Bold );
		}

		/// <summary>
		/// The dialog shows nothing useful until this runs, because the leak fields are null and
		/// the view has no session. baselineSnapshot and assertionMemoryLeaks may be null, but the
		/// other three arguments throw ArgumentNullException when null.
		/// </summary>
		internal void SetData( ProfilerSession session,
			SnapshotHeader selectedSnapshot, SnapshotHeader baselineSnapshot,
			MemoryLeak[] allMemoryLeaks, MemoryLeak[] assertionMemoryLeaks )
		{
			if( session == null )
				throw new ArgumentNullException( "session" );
			if( selectedSnapshot == null )
				throw new ArgumentNullException( "selectedSnapshot" );
			if( allMemoryLeaks == null )
				throw new ArgumentNullException( "allMemoryLeaks" );

			leakView.C = session;
			this.selectedSnapshot = selectedSnapshot;
			this.baselineSnapshot = baselineSnapshot;
			this.allMemoryLeaks = allMemoryLeaks;
			this.assertionMemoryLeaks = assertionMemoryLeaks;

			string groupText;

			if( this.baselineSnapshot != null )
				groupText = string.Format( YtY.G,
					"Failed memory assertions for selected snapshots (between {0} and {1})",
					this.selectedSnapshot.Name, this.baselineSnapshot.Name );
			else
				groupText = string.Format( YtY.G,
					"Failed memory assertions for selected snapshots (between {0} and {1})",
					this.selectedSnapshot.Name, SnapshotHeader.Empty.Name );
			
			this.selectedSnapshotsCheck.Text = groupText;

			// With no pair leaks, the pair radio is unchecked, disabled and the all-assertions
			// radio is forced on, so UpdateView picks allMemoryLeaks.
			if( this.assertionMemoryLeaks == null || this.assertionMemoryLeaks.Length == 0 )
			{
				this.selectedSnapshotsCheck.Checked = false;
				this.selectedSnapshotsCheck.Enabled = false;
				this.allAssertionsCheck.Checked = true;
			}
			else
				this.selectedSnapshotsCheck.Enabled = true;

			// Called directly because no CheckedChanged may fire above: the all-assertions radio
			// already starts checked from the designer, and the enabled branch changes no check
			// state.
			UpdateView();

		}

		private void UpdateView()
		{
			bool showAll = this.allAssertionsCheck.Checked;
			this.leakView.i = showAll ? this.allMemoryLeaks : this.assertionMemoryLeaks;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( Ynf ) );
			this.closeButton = new DevExpress.XtraEditors.SimpleButton();
			this.leakView = new  L.Ynq();
			this.showGroup = new DevExpress.XtraEditors.GroupControl();
			this.selectedSnapshotsCheck = new DevExpress.XtraEditors.CheckEdit();
			this.allAssertionsCheck = new DevExpress.XtraEditors.CheckEdit();
			( (System.ComponentModel.ISupportInitialize)( this.showGroup ) ).BeginInit();
			this.showGroup.SuspendLayout();
			( (System.ComponentModel.ISupportInitialize)( this.selectedSnapshotsCheck.Properties ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize)( this.allAssertionsCheck.Properties ) ).BeginInit();
			this.SuspendLayout();
			// 
			// closeButton
			// 
			this.closeButton.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom ) ) );
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.closeButton.Location = new System.Drawing.Point( 238, 422 );
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size( 75, 25 );
			this.closeButton.TabIndex = 2;
			this.closeButton.Text = "Close";
			// 
			// leakView
			// 
			this.leakView.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom ) 
				| System.Windows.Forms.AnchorStyles.Left ) 
				| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.leakView.Location = new System.Drawing.Point( 10, 84 );
			this.leakView.Name = "leakView";
			this.leakView.Size = new System.Drawing.Size( 532, 332 );
			this.leakView.TabIndex = 1;
			// 
			// showGroup
			// 
			this.showGroup.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left ) 
				| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.showGroup.Controls.Add( this.selectedSnapshotsCheck );
			this.showGroup.Controls.Add( this.allAssertionsCheck );
			this.showGroup.Location = new System.Drawing.Point( 10, 11 );
			this.showGroup.Name = "showGroup";
			this.showGroup.Size = new System.Drawing.Size( 532, 75 );
			this.showGroup.TabIndex = 7;
			this.showGroup.Text = "Show failed memory assertions";
			// 
			// selectedSnapshotsCheck
			// 
			this.selectedSnapshotsCheck.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left ) 
				| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.selectedSnapshotsCheck.Location = new System.Drawing.Point( 8, 47 );
			this.selectedSnapshotsCheck.Name = "selectedSnapshotsCheck";
			this.selectedSnapshotsCheck.Properties.Appearance.Options.UseTextOptions = true;
			this.selectedSnapshotsCheck.Properties.Appearance.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisCharacter;
			this.selectedSnapshotsCheck.Properties.Caption = "Failed memory assertions for selected snapshots (between \"Snapshot 3\" and \"Snapshot " +
				"1\")";
			this.selectedSnapshotsCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
			this.selectedSnapshotsCheck.Properties.RadioGroupIndex = 0;
			this.selectedSnapshotsCheck.Size = new System.Drawing.Size( 514, 18 );
			this.selectedSnapshotsCheck.TabIndex = 5;
			this.selectedSnapshotsCheck.TabStop = false;
			this.selectedSnapshotsCheck.CheckedChanged += new EventHandler( this.CheckEdit_CheckedChanged );

			// 
			// allAssertionsCheck
			// 
			this.allAssertionsCheck.EditValue = true;
			this.allAssertionsCheck.Location = new System.Drawing.Point( 8, 24 );
			this.allAssertionsCheck.Name = "allAssertionsCheck";
			this.allAssertionsCheck.Properties.Caption = "All failed memory assertions";
			this.allAssertionsCheck.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
			this.allAssertionsCheck.Properties.RadioGroupIndex = 0;
			this.allAssertionsCheck.Size = new System.Drawing.Size( 206, 18 );
			this.allAssertionsCheck.TabIndex = 4;
			this.allAssertionsCheck.CheckedChanged += new EventHandler( this.CheckEdit_CheckedChanged );
			// 
			// Ynf
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size( 550, 458 );
			this.Controls.Add( this.showGroup );
			this.Controls.Add( this.leakView );
			this.Controls.Add( this.closeButton );
			this.Icon = ( (System.Drawing.Icon)( resources.GetObject( "$this.Icon" ) ) );
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Ynf";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Failed Memory Assertions";
			( (System.ComponentModel.ISupportInitialize)( this.showGroup ) ).EndInit();
			this.showGroup.ResumeLayout( false );
			( (System.ComponentModel.ISupportInitialize)( this.selectedSnapshotsCheck.Properties ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize)( this.allAssertionsCheck.Properties ) ).EndInit();
			this.ResumeLayout( false );

		}
		#endregion

		/// <summary>
		/// Shared by both radios. Checking one unchecks the other, so this can run twice per
		/// switch, and each run recomputes the same choice.
		/// </summary>
		private void CheckEdit_CheckedChanged(object sender, EventArgs e)
		{
			UpdateView();
		}
	}
}
