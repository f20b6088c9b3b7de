/*
 * Shows a dialog that lists failed memory assertions for a profiler session and lets the user
 * switch between all leaks and the leaks for a chosen snapshot range. A caller must invoke
 * ShowSnapshots first. It stores the snapshots and both leak arrays, labels and enables the range
 * option, then calls DisplayFailedAsserts. Both radio buttons feed the same handler, which hands
 * one of the two stored arrays to the AssertionView.
 */
using System; 
using System.Windows.Forms;
using System.Drawing; 
using System.ComponentModel;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;

using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;

namespace App.Profiling.Ui
{
	public class FailedAssertionsForm : DialogBase
	{
		SimpleButton Close;
		AssertionView failedAssertions;
		private DevExpress.XtraEditors.GroupControl groupControl1;
		private Container components = null;

        private SnapshotHeader selectedSnapshot, begin;
		private MemoryLeak[] allMemoryLeaks, userGivenMemoryLeaks;
        private DevExpress.XtraEditors.CheckEdit forBeginAndEnd;
        private DevExpress.XtraEditors.CheckEdit forAll;

		public FailedAssertionsForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			SetFonts();
		}

        protected override void ScaleCore(float dx, float dy)
        {
            base.ScaleCore(dx, dy);
        }
		
		protected override void OnParentFontChanged(EventArgs e)
		{
			base.OnParentFontChanged (e);
			SetFonts ();
		}

		/// <summary>
		/// Builds a bold copy of the form's current font for the group caption, so this is redone
		/// on load and whenever the parent font changes.
		/// </summary>
		private void SetFonts()
		{
			this.groupControl1.AppearanceCaption.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
		}

		/// <summary>
		/// A null begin or a null userGivenMemoryLeaks is accepted. A null begin labels the range
		/// with SnapshotHeader.Empty's name. No user leaks disables the range option and forces the
		/// all-leaks view. The closing DisplayFailedAsserts call is needed because forAll starts
		/// checked from the designer, so setting it to true again may raise no change event.
		/// </summary>
		internal void ShowSnapshots( ProfilerSession session, SnapshotHeader selectedSnapshot, SnapshotHeader begin, MemoryLeak[] allMemoryLeaks, MemoryLeak[] userGivenMemoryLeaks )
		{
			if( session == null )
				throw new ArgumentNullException( "session" );

			if( selectedSnapshot == null )
				throw new ArgumentNullException( "selectedSnapshot" );

			if( allMemoryLeaks == null )
				throw new ArgumentNullException( "allMemoryLeaks" );

            failedAssertions.Session = session;

			this.selectedSnapshot	= selectedSnapshot;
			this.begin				= begin;

			this.allMemoryLeaks		= allMemoryLeaks;
			this.userGivenMemoryLeaks	= userGivenMemoryLeaks;

            string text;
            if (begin != null)
                text = string.Format(CultureHelper.FormatCulture, "Failed memory assertions for selected snapshots (between {0} and {1})", 
                    this.selectedSnapshot.Name,
                    this.begin.Name);
            else
                text = string.Format(CultureHelper.FormatCulture, "Failed memory assertions for selected snapshots (between {0} and {1})",
                    this.selectedSnapshot.Name,
                    SnapshotHeader.Empty.Name);

            this.forBeginAndEnd.Text = text;

			if( this.userGivenMemoryLeaks == null || this.userGivenMemoryLeaks.Length == 0 )
			{
				this.forBeginAndEnd.Checked = false;
				this.forBeginAndEnd.Enabled = false;
				this.forAll.Checked = true;
			}
			else
				this.forBeginAndEnd.Enabled = true;

			DisplayFailedAsserts();
		}

		/// <summary>
		/// The view gets allMemoryLeaks when forAll is checked and userGivenMemoryLeaks otherwise.
		/// Both radios share group index 0, so an unchecked forAll means the range option is
		/// selected.
		/// </summary>
		private void DisplayFailedAsserts( )
		{
			bool	display_all	= forAll.Checked;

            failedAssertions.Leaks = display_all ? allMemoryLeaks : userGivenMemoryLeaks;
		}

		#region Overrides

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion


		#region Windows Form Designer generated code

        private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FailedAssertionsForm));
            this.Close = new DevExpress.XtraEditors.SimpleButton();
            this.failedAssertions = new App.Profiling.Ui.AssertionView();
            this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
            this.forAll = new DevExpress.XtraEditors.CheckEdit();
            this.forBeginAndEnd = new DevExpress.XtraEditors.CheckEdit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
            this.groupControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.forAll.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.forBeginAndEnd.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // Close
            // 
            this.Close.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.Close.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close.Location = new System.Drawing.Point(238, 422);
            this.Close.Name = "Close";
            this.Close.Size = new System.Drawing.Size(75, 25);
            this.Close.TabIndex = 2;
            this.Close.Text = "Close";
            // 
            // failedAssertions
            // 
            this.failedAssertions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.failedAssertions.Location = new System.Drawing.Point(10, 84);
            this.failedAssertions.Name = "failedAssertions";
            this.failedAssertions.Size = new System.Drawing.Size(532, 332);
            this.failedAssertions.TabIndex = 1;
            // 
            // groupControl1
            // 
            this.groupControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupControl1.Controls.Add(this.forBeginAndEnd);
            this.groupControl1.Controls.Add(this.forAll);
            this.groupControl1.Location = new System.Drawing.Point(10, 11);
            this.groupControl1.Name = "groupControl1";
            this.groupControl1.Size = new System.Drawing.Size(532, 75);
            this.groupControl1.TabIndex = 7;
            this.groupControl1.Text = "Show failed memory assertions";
            // 
            // forAll
            // 
            this.forAll.EditValue = true;
            this.forAll.Location = new System.Drawing.Point(8, 24);
            this.forAll.Name = "forAll";
            this.forAll.Properties.Caption = "All failed memory assertions";
            this.forAll.Properties.CheckStyle = ((DevExpress.XtraEditors.Controls.CheckStyles)(((DevExpress.XtraEditors.Controls.CheckStyles.UserDefined | DevExpress.XtraEditors.Controls.CheckStyles.Radio) 
            | DevExpress.XtraEditors.Controls.CheckStyles.Standard)));
            this.forAll.Properties.RadioGroupIndex = 0;
            this.forAll.Size = new System.Drawing.Size(206, 18);
            this.forAll.TabIndex = 4;
            this.forAll.CheckedChanged += new System.EventHandler(this.forAll_CheckedChanged);
            // 
            // forBeginAndEnd
            // 
            this.forBeginAndEnd.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.forBeginAndEnd.Location = new System.Drawing.Point(8, 47);
            this.forBeginAndEnd.Name = "forBeginAndEnd";
            this.forBeginAndEnd.Properties.Appearance.Options.UseTextOptions = true;
            this.forBeginAndEnd.Properties.Appearance.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisCharacter;
            this.forBeginAndEnd.Properties.Caption = "Failed memory assertions for selected snapshots (between \"Snapshot 3\" and \"Snapsh" +
                "ot 1\")";
            this.forBeginAndEnd.Properties.CheckStyle = ((DevExpress.XtraEditors.Controls.CheckStyles)(((DevExpress.XtraEditors.Controls.CheckStyles.UserDefined | DevExpress.XtraEditors.Controls.CheckStyles.Radio) 
            | DevExpress.XtraEditors.Controls.CheckStyles.Standard)));
            this.forBeginAndEnd.Properties.RadioGroupIndex = 0;
            this.forBeginAndEnd.Size = new System.Drawing.Size(514, 18);
            this.forBeginAndEnd.TabIndex = 5;
            this.forBeginAndEnd.TabStop = false;
            this.forBeginAndEnd.CheckedChanged += new System.EventHandler(this.forAll_CheckedChanged);
            // 
            // FailedAssertionsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(550, 458);
            this.Controls.Add(this.groupControl1);
            this.Controls.Add(this.failedAssertions);
            this.Controls.Add(this.Close);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FailedAssertionsForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Failed Memory Assertions";
            ((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
            this.groupControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.forAll.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.forBeginAndEnd.Properties)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Wired to both radios. The sender is ignored because the result depends only on forAll.
		/// </summary>
		private void forAll_CheckedChanged(object sender, EventArgs e)
		{
			DisplayFailedAsserts( );
		}
	}
}
