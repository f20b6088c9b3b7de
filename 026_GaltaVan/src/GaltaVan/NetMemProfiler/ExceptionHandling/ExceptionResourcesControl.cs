/*
 * Windows Forms user control with no child controls, holding a binding source inside a components
 * container. Disposing the control disposes that container.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace GaltaVan.NetMemProfiler.ExceptionHandling
{
	public class ExceptionResourcesControl : UserControl
	{
		//////////////////////////////////////////////////////////////////////
		#region Class members

		private IContainer components = null;
        /// <summary>
        /// Created with the components container, so disposing the container also disposes this
        /// binding source.
        /// </summary>
        private BindingSource exceptionResourcesBindingSource;
        #endregion Class members

		//////////////////////////////////////////////////////////////////////
		#region Construction, Initialization and Disposing

		public ExceptionResourcesControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			// The container is released only on explicit disposal, not when called from a
			// finalizer.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			// The base class is always called, whatever the disposing flag, so its own cleanup
			// still runs.
			base.Dispose( disposing );
		}
		
        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			components = new Container();
			this.exceptionResourcesBindingSource = new BindingSource(components);
			((System.ComponentModel.ISupportInitialize)(this.exceptionResourcesBindingSource)).BeginInit();
			this.SuspendLayout();
			// 
			// ExceptionResourcesControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "ExceptionResourcesControl";
			((System.ComponentModel.ISupportInitialize)(this.exceptionResourcesBindingSource)).EndInit();
			this.ResumeLayout(false);
        }
        #endregion Component Designer generated code

		#endregion Construction, Initialization and Disposing
	}
}
