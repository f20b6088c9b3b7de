/*
 * Shows a dialog listing failed memory assertions, letting the user switch between every failed
 * assertion and a subset tied to the chosen snapshots. SetData must be called first: it stores the
 * session, snapshot headers and both leak arrays, sets the subset radio's caption and
 * availability, then fills the list. The two radio buttons share one radio group and one
 * CheckedChanged handler, which calls UpdateLeakList to hand the matching array to the
 * CachedSnapshotsControl.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.Profiler.NetMemoryProfiler
{
    public class FailedMemoryLeaksForm : MemoryProfilerForm
    {
		private DevExpress.XtraEditors.SimpleButton _closeButton;
		private CachedSnapshotsControl _cachedSnapshotControl;
		private DevExpress.XtraEditors.GroupControl _allMemoryLeaksGroupControl;
		private System.ComponentModel.Container components;
		private SnapshotHeader _cachedSnapshot;
		private SnapshotHeader _diffSnapshot;
		private MemoryLeak[] _allMemoryLeaks;
		private DevExpress.XtraEditors.CheckEdit _visibleLabel;
		private DevExpress.XtraEditors.CheckEdit _allLabel;
		private MemoryLeak[] _visibleMemoryLeaks;

        public FailedMemoryLeaksForm()
		{
			InitializeComponent();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			CustomizeFormMonitorLayout();
		}
		
		/// <summary>
		/// This method is called when the scale of the form is changed.
		/// </summary>
		protected override void ScaleCore(float factor, float specifiedFactor)
		{
			base.ScaleCore(factor, specifiedFactor);
		}
		
		protected override void OnParentFontChanged(EventArgs e)
		{
			base.OnParentFontChanged (e);

			CustomizeFormMonitorLayout();
		}
		
		/// <summary>
		/// Called to do any custom form layout changes once the form has been loaded.
		/// </summary>
		private void CustomizeFormMonitorLayout()
		{
			// The bold caption font is built from the form's current Font, so it is rebuilt on
			// load and again whenever the parent font changes; otherwise the caption would keep
			// the old size.
			_allMemoryLeaksGroupControl.AppearanceCaption.Font = new System.Drawing.Font(
				this.Font,
				System.Drawing.FontStyle.Bold);
		}

		/// <summary>
		/// session, selectedSnapshot and allMemoryLeaks must be non-null; diffSnapshot and
		/// visibleMemoryLeaks may be null.
		/// </summary>
		internal void SetData(ProfilerSession session, SnapshotHeader selectedSnapshot, SnapshotHeader diffSnapshot, MemoryLeak[] allMemoryLeaks, MemoryLeak[] visibleMemoryLeaks)
		{
			if(session == null)
				throw new ArgumentNullException("session");

			if(selectedSnapshot == null)
				throw new ArgumentNullException("selectedSnapshot");

			if(allMemoryLeaks == null)
				throw new ArgumentNullException("allMemoryLeaks");

			_cachedSnapshotControl.ProfilerSession = session;
			_cachedSnapshot = selectedSnapshot;
			_diffSnapshot = diffSnapshot;
			_allMemoryLeaks = allMemoryLeaks;
			_visibleMemoryLeaks = visibleMemoryLeaks;

			string leakText;
			// Without a second snapshot the caption names SnapshotHeader.Empty in its place, so
			// both slots of the format string stay filled.
			if (_diffSnapshot != null)
				leakText = string.Format(CultureInfo.CurrentCulture, "Failed memory assertions for selected snapshots (between {0} and {1})", _cachedSnapshot.Name, _diffSnapshot.Name);
			else
				leakText = string.Format(CultureInfo.CurrentCulture, "Failed memory assertions for selected snapshots (between {0} and {1})", _cachedSnapshot.Name, SnapshotHeader.Empty.Name);
			 _visibleLabel.Text = leakText;

			// If there are no selected memory leaks, simply show all of them
			if (_visibleMemoryLeaks == null || _visibleMemoryLeaks.Length == 0)
			{
				 _visibleLabel.Checked = false;
				 _visibleLabel.Enabled = false;
				 // Checking _allLabel can raise CheckedChanged and refresh the list already;
				 // UpdateLeakList is still called below, which covers the case where the check
				 // state did not change.
				 _allLabel.Checked = true;
			}
			else
				 _visibleLabel.Enabled = true;

			UpdateLeakList();
		}

		private void UpdateLeakList()
		{
			// The _allLabel state alone picks the array. SetData forces _allLabel on and disables
			// the other radio when the subset is null or empty, so the subset array is shown only
			// when it has entries.
			bool showAll = _allLabel.Checked; 
			
			_cachedSnapshotControl.MemoryLeaks = showAll ? _allMemoryLeaks : _visibleMemoryLeaks;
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
		/// This method is required for Windows Forms designer support.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FailedMemoryLeaksForm));
			this._closeButton = new DevExpress.XtraEditors.SimpleButton();
			this._cachedSnapshotControl = new GaltaVan.Profiler.NetMemoryProfiler.CachedSnapshotsControl();
			this._allMemoryLeaksGroupControl = new DevExpress.XtraEditors.GroupControl();
			this._visibleLabel = new DevExpress.XtraEditors.CheckEdit();
			this._allLabel = new DevExpress.XtraEditors.CheckEdit();
			((System.ComponentModel.ISupportInitialize)(this._allMemoryLeaksGroupControl)).BeginInit();
			this._allMemoryLeaksGroupControl.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._visibleLabel.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._allLabel.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// _closeButton
			// 
			this._closeButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this._closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._closeButton.Location = new System.Drawing.Point(238, 422);
			this._closeButton.Name = "_closeButton";
			this._closeButton.Size = new System.Drawing.Size(75, 25);
			this._closeButton.TabIndex = 2;
			this._closeButton.Text = "Close";
			// 
			// _cachedSnapshotControl
			// 
			this._cachedSnapshotControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._cachedSnapshotControl.Location = new System.Drawing.Point(10, 84);
			this._cachedSnapshotControl.Name = "_cachedSnapshotControl";
			this._cachedSnapshotControl.Size = new System.Drawing.Size(532, 332);
			this._cachedSnapshotControl.TabIndex = 1;
			// 
			// _allMemoryLeaksGroupControl
			// 
			this._allMemoryLeaksGroupControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._allMemoryLeaksGroupControl.Controls.Add(this._visibleLabel);
			this._allMemoryLeaksGroupControl.Controls.Add(this._allLabel);
			this._allMemoryLeaksGroupControl.Location = new System.Drawing.Point(10, 11);
			this._allMemoryLeaksGroupControl.Name = "_allMemoryLeaksGroupControl";
			this._allMemoryLeaksGroupControl.Size = new System.Drawing.Size(532, 75);
			this._allMemoryLeaksGroupControl.TabIndex = 7;
			this._allMemoryLeaksGroupControl.Text = "Show failed memory assertions";
			// 
			// _visibleLabel
			// 
			this._visibleLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this._visibleLabel.Location = new System.Drawing.Point(8, 47);
			this._visibleLabel.Name = "_visibleLabel";
			this._visibleLabel.Properties.Appearance.Options.UseTextOptions = true;
			this._visibleLabel.Properties.Appearance.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisCharacter;
			this._visibleLabel.Properties.Caption = "Failed memory assertions for selected snapshots (between \"Snapshot 3\" and \"Snapsh" +
				"ot 1\")";
			this._visibleLabel.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
			this._visibleLabel.Properties.RadioGroupIndex = 0;
			this._visibleLabel.Size = new System.Drawing.Size(514, 18);
			this._visibleLabel.TabIndex = 5;
			this._visibleLabel.TabStop = false;
			this._visibleLabel.CheckedChanged += new System.EventHandler(this.OnCheckEditCheckedChanged);
			// 
			// _allLabel
			// 
			this._allLabel.EditValue = true;
			this._allLabel.Location = new System.Drawing.Point(8, 24);
			this._allLabel.Name = "_allLabel";
			this._allLabel.Properties.Caption = "All failed memory assertions";
			this._allLabel.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
			this._allLabel.Properties.RadioGroupIndex = 0;
			this._allLabel.Size = new System.Drawing.Size(206, 18);
			this._allLabel.TabIndex = 4;
			this._allLabel.CheckedChanged += new System.EventHandler(this.OnCheckEditCheckedChanged);
			// 
			// FailedMemoryLeaksForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(550, 458);
			this.Controls.Add(this._allMemoryLeaksGroupControl);
			this.Controls.Add(this._cachedSnapshotControl);
			this.Controls.Add(this._closeButton);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FailedMemoryLeaksForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Failed Memory Assertions";
			((System.ComponentModel.ISupportInitialize)(this._allMemoryLeaksGroupControl)).EndInit();
			this._allMemoryLeaksGroupControl.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._visibleLabel.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._allLabel.Properties)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		private void OnMainPaint(object sender, PaintEventArgs e)
		{

		}

		private void OnCheckEditCheckedChanged(object sender, EventArgs e)
		{
			// Both radios route here, so switching between them can call UpdateLeakList once per
			// radio; the resulting list is the same either way.
			UpdateLeakList();
		}
	}
}
