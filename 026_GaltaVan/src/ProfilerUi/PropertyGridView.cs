/*
 * Wraps a single PropertyGrid that fills the control, with its toolbar hidden and properties
 * sorted alphabetically. No object is selected when the grid is built, and nothing in this class
 * ever sets one.
 */
using System.Drawing;
using System.ComponentModel;
using DevExpress.XtraEditors;
using System.Windows.Forms;

namespace ProfilerUi {
	public class PropertyGridView : DevExpress.XtraEditors.XtraUserControl {
		/// <summary>
		/// Grid that fills the whole control; it starts out showing nothing.
		/// </summary>
		private System.Windows.Forms.PropertyGrid pg;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        
		public PropertyGridView()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				// components is never assigned in this class, so it stays null and only the base
				// Dispose does any work.
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        #region Component Designer generated code

		private void InitializeComponent() {
            this.pg = new System.Windows.Forms.PropertyGrid();
            this.SuspendLayout();
            // 
            // pg
            // 
            this.pg.CommandsBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(245)))), ((int)(((byte)(241)))));
            this.pg.CommandsVisibleIfAvailable = true;
            this.pg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pg.LargeButtons = false;
            this.pg.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.pg.Location = new System.Drawing.Point(0, 0);
            this.pg.Name = "pg";
            this.pg.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
            this.pg.SelectedObject = null;
            this.pg.Size = new System.Drawing.Size(230, 346);
            this.pg.TabIndex = 0;
            this.pg.Text = "propertyGrid1";
            this.pg.ToolbarVisible = false;
            this.pg.ViewBackColor = System.Drawing.SystemColors.Window;
            this.pg.ViewForeColor = System.Drawing.SystemColors.WindowText;
            // 
            // PropertyGridView
            // 
            this.Controls.Add(this.pg);
            this.Name = "PropertyGridView";
            this.Size = new System.Drawing.Size(230, 346);
            this.ResumeLayout(false);

		}

		#endregion


	}
}
