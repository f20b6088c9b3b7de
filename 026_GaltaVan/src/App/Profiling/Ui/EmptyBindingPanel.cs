/*
 * A blank user control whose only component is a BindingSource. That source is registered in the
 * components container, so disposing the control also disposes it.
 */
using System.ComponentModel;
 
 
 
 
 
using System.Drawing;
using System.Windows.Forms;
using GaltaVan.NetMemProfiler;


using GaltaVan.Profiler;
using GaltaVan.Diagnostics;
 

namespace App.Profiling.Ui
{
    public class EmptyBindingPanel : UserControl
    {
        private System.ComponentModel.IContainer components;
        private BindingSource bindingSource1;

        #region Constructor
        public EmptyBindingPanel()
        {
            InitializeComponent();
             
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose, not during
            // finalization.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.bindingSource1 = new BindingSource(this.components);
            ((ISupportInitialize)(this.bindingSource1)).BeginInit();
            this.SuspendLayout();
            // 
            // EmptyBindingPanel
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "EmptyBindingPanel";
            ((ISupportInitialize)(this.bindingSource1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
