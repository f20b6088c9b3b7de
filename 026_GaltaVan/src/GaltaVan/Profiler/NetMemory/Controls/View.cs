using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace GaltaVan.Profiler.NetMemory.Controls
{
    /// <summary>
    /// Base class for views in the MVC application pattern.
    /// </summary>
    public class View : BaseControl
    {
        /// <summary>
        /// An event that notifies an observer that the view has been modified and that the controlling controller
        /// should be notified.
        /// </summary>
        public event EventHandler ViewModified;

        /// <summary>
        /// Creates an instance of View.
        /// </summary>
        public View()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raises the <see cref="ViewModified"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnViewModified(EventArgs e)
        {
            // Raised on the caller's thread. With no subscribers nothing happens.
            if (ViewModified != null)
            {
                ViewModified(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="ViewModified"/> event with an empty <see cref="EventArgs"/>.
        /// </summary>
        protected void OnViewModified()
        {
            OnViewModified(EventArgs.Empty);
        }

        /// <summary>
        /// Validates the current contents of all controls and optionally sets the validation status accordingly.
        /// </summary>
        /// <param name="setStatus">Indicates whether the validation status should be updated accordingly.</param>
        /// <returns>Whether all controls contains valid contents.</returns>
        public virtual bool ValidateControls(bool setStatus)
        {
            return true;
        }

        /// <summary>
        /// Disposes the View, and it's components if disposing is true.
        /// </summary>
        /// <param name="disposing">Indicates whether the View is disposing, e.g. that the method is called from the 
        /// Components.Dispose method.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support, initializes the component.
        /// </summary>
        private void InitializeComponent()
        {
            this.Name = "View";
            this.Size = new System.Drawing.Size(512, 360);
        }
    }
}
