/*
 * A fixed-size dialog that shows root paths for a set of type instances in a combined call-stack
 * list and root-path tree. The constructor builds the designer controls, hands the two views to a
 * root-paths browser together with the session, and passes it the instances; Dispose releases that
 * browser with the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using GaltaVan.Diagnostics;
using GaltaVan.Collections;

namespace GaltaVan.NetMemProfiler.Forms.Common
{
	public partial class ShortestRootPathsForm : System.Windows.Forms.Form
	{
		private const int MaxInstanceCount = 1000;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button closeButton;
		private GaltaVan.NetMemProfiler.Forms.Common.StackAndPathInfo stackAndPathInfo;

		static readonly GaltaVan.Diagnostics.ILogger logger =
			GaltaVan.Diagnostics.LoggerManager.GetLogger("GaltaVan.NetMemProfiler.CallStackRootPathsForm");

		static readonly GaltaVan.Profiler.Memory.RootPathTrunc[] rootTypeOptions = new GaltaVan.Profiler.Memory.RootPathTrunc[]
			{GaltaVan.Profiler.Memory.RootPathTrunc.Exclude, GaltaVan.Profiler.Memory.RootPathTrunc.IncludeReference, GaltaVan.Profiler.Memory.RootPathTrunc.IncludeRoot,
			  GaltaVan.Profiler.Memory.RootPathTrunc.IncludeRootAndReference};

		/// <summary>
		/// Creates a new <see cref="ShortestRootPathsForm"/> that shows the root paths
		/// of the specified instances.
		/// </summary>
		public ShortestRootPathsForm(ProfilerSessionPresenter session, System.Collections.Generic.IList<GaltaVan.Profiler.Memory.TypeInstanceId> instances, GaltaVan.NetMemProfiler.Forms.Common.MessageDispatcher dispatcher)
		{
			InitializeComponent();

			// The browser needs the designer-created controls, so it has to be created after
			// InitializeComponent.
			pathView = new GaltaVan.NetMemProfiler.Presenters.TypeRootPathsBrowser(session, this.stackAndPathInfo.CallStackList, this.stackAndPathInfo.RootPathTree);

			pathView.SetInstances(null, instances);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// The browser is disposed before the designer components and before the base form
				// is disposed.
				pathView.Dispose();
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
            closeButton = new System.Windows.Forms.Button();
            this.stackAndPathInfo = new GaltaVan.NetMemProfiler.Forms.Common.StackAndPathInfo();
            this.SuspendLayout();
            // 
            // closeButton
            // 
            this.closeButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.closeButton.Location = new System.Drawing.Point(246, 396);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 10;
            this.closeButton.Text = "Close";
            // 
            // stackAndPathInfo
            // 
            this.stackAndPathInfo.Location = new System.Drawing.Point(12, 12);
            this.stackAndPathInfo.Name = "stackAndPathInfo";
            this.stackAndPathInfo.Size = new System.Drawing.Size(548, 378);
            this.stackAndPathInfo.TabIndex = 11;
            // 
            // ShortestRootPathsForm
            // 
            this.AcceptButton = this.closeButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            this.ClientSize = new System.Drawing.Size(572, 431);
            this.Controls.Add(this.stackAndPathInfo);
            this.Controls.Add(this.closeButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ShortestRootPathsForm";
            this.ShowInTaskbar = false;
            this.Text = "Shortest Root Paths for Selected Allocation Call Stack";
            this.ResumeLayout(false);

		}
		#endregion
    }
}
