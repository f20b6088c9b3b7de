using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace App.Profiling.Ui
{
	/// <summary>
	/// User control hosting a property grid.
	/// </summary>
	public class PropertyInspector : DevExpress.XtraEditors.XtraUserControl
	{
		/// <summary>
		/// Filled by the designer; the grid docks to fill the control and its toolbar is hidden.
		/// </summary>
		private System.Windows.Forms.PropertyGrid propertyGrid;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public PropertyInspector()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components are released only on an explicit dispose, never from the
			// finalizer path.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			// Base disposal runs on both paths so the control's own handle is released last.
			base.Dispose( disposing );
		}

#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			propertyGrid = new System.Windows.Forms.PropertyGrid();
			SuspendLayout();
			// 
			// propertyGrid
			// 
			propertyGrid.CommandsBackColor = Color.FromArgb(((System.Byte)(247)), ((System.Byte)(245)), ((System.Byte)(241)));
			propertyGrid.CommandsVisibleIfAvailable = true;
			propertyGrid.Dock = DockStyle.Fill;
			propertyGrid.LargeButtons = false;
			propertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
			propertyGrid.Location = new System.Drawing.Point(0, 0);
			propertyGrid.Name = "propertyGrid";
			propertyGrid.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
			propertyGrid.SelectedObject = null;
			propertyGrid.Size = new System.Drawing.Size(230, 346);
			propertyGrid.TabIndex = 0;
			propertyGrid.Text = "propertyGrid1";
			propertyGrid.ToolbarVisible = false;
			propertyGrid.ViewBackColor = System.Drawing.SystemColors.Window;
			propertyGrid.ViewForeColor = System.Drawing.SystemColors.WindowText;
			// 
			// PropertyInspector
			// 
			Controls.Add(this.propertyGrid);
			Name = "PropertyInspector";
			Size = new System.Drawing.Size(230, 346);
			ResumeLayout(false);

		}
		#endregion
	}
}
