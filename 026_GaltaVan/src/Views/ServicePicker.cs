/*
 * Builds a wizard page that lists the local machine's services and reports the one picked. The
 * constructor snapshots the services, sorts them by display name and adds one caption per service
 * in that same order, so a list index is also an index into the services array. ServiceName and
 * DisplayName rely on that, and ValidateControls rejects the page while nothing is selected.
 * Profiling level members pass straight through to an embedded ProfilingLevelPanel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceProcess;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.Views.Settings;
using GaltaVan.Profiler;
using GaltaVan.UI;
using GaltaVan.Util;

namespace Views
{
    /// <summary>
    /// User control for selecting service name when profiling a service; often used as
    /// a page in a wizard.
    /// </summary>
    public class ServicePicker : WizardBase, IProfilingLevelView
    {
        #region Control Declarations

        private LabelControl selectServiceLabel;
        private PanelControl topPanel;
        private LabelControl subTitleLabel;
        private PictureBox titlePicture;
        private LabelControl noteLabel;
        private ListBoxControl serviceNameList;
        private ProfilingLevelPanel profilingLevelPanel;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        /// <summary>
        /// Filled once in the constructor; its order must match serviceNameList's item order.
        /// </summary>
        private System.ServiceProcess.ServiceController[] services;

        #endregion // Control Declarations

        #region Construction and Destruction

        /// <summary>
        /// Creates a new ServicePicker.
        /// </summary>
        public ServicePicker()
        {
            InitializeComponent();

			services = ServiceController.GetServices();
			// Sorting before the list is filled keeps both in the same order.
			Array.Sort( services, new ServiceComparer() );

			// BeginUpdate and EndUpdate batch the adds so the list redraws once at the end.
			serviceNameList.BeginUpdate( );
			for (int i = 0; i < services.Length; i++)
			{
                // For example, display name Foo Service with service name foo gives the caption
                // "Foo Service (foo)".
                serviceNameList.Items.Add(services[i].DisplayName + " (" + services[i].ServiceName + ")");
			}

			// Nothing starts selected, so validation fails until the user picks a service.
			serviceNameList.SelectedIndex = -1;
			serviceNameList.EndUpdate( );
		}

        #endregion // Construction and Destruction

        #region Message Handlers

        private void OnServiceNameListSelectedIndexChanged(object sender, EventArgs e)
        {
            OnControlValueChanged(EventArgs.Empty);
        }

        #endregion // Message Handlers

        /// <summary>
        /// Gets the selected service name.
        /// </summary>
        public string ServiceName
        {
            // Index -1 yields an empty string, which ValidateControls treats as no service chosen.
            get { return serviceNameList.SelectedIndex >= 0 ? services[serviceNameList.SelectedIndex].ServiceName : ""; }
        }

		/// <summary>
		/// Gets the selected display name.
		/// </summary>
		public string DisplayName
		{
            get { return serviceNameList.SelectedIndex >= 0 ? services[serviceNameList.SelectedIndex].DisplayName : ""; }
        }

        /// <summary>
        /// Validates this control.
        /// </summary>
        /// <returns><c>true</c> if the current data is valid; otherwise <c>false</c>.</returns>
        public override bool ValidateControls( bool showErrors )
        {
            // With showErrors false the error provider is left untouched and only the result is
            // returned. With it true, the error is set when no service is chosen and cleared
            // otherwise.
            bool result = true;

            string serviceName = ServiceName;
            if (serviceName.Length == 0)
            {
                if (showErrors)
                    errorProvider1.SetError(serviceNameList, "You must specify service to profile.");
                result = false;
            }
            else if (showErrors)
                errorProvider1.SetError(serviceNameList, null);

            return result;
        }

        protected override void Dispose( bool disposing )
        {
            // Disposing components also disposes errorProvider1, which was created with that
            // container.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServicePicker));
            this.selectServiceLabel = new DevExpress.XtraEditors.LabelControl();
            this.topPanel = new DevExpress.XtraEditors.PanelControl();
            this.subTitleLabel = new DevExpress.XtraEditors.LabelControl();
            this.titlePicture = new System.Windows.Forms.PictureBox();
            this.noteLabel = new DevExpress.XtraEditors.LabelControl();
            this.serviceNameList = new DevExpress.XtraEditors.ListBoxControl();
            this.profilingLevelPanel = new ProfilingLevelPanel();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.topPanel)).BeginInit();
            this.topPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.titlePicture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.serviceNameList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // selectServiceLabel
            // 
            this.selectServiceLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.selectServiceLabel.Appearance.Options.UseFont = true;
            this.selectServiceLabel.Location = new System.Drawing.Point(20, 112);
            this.selectServiceLabel.Name = "selectServiceLabel";
            this.selectServiceLabel.Size = new System.Drawing.Size(136, 13);
            this.selectServiceLabel.TabIndex = 0;
            this.selectServiceLabel.Text = "Select service to profile:";
            // 
            // topPanel
            // 
            this.topPanel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.topPanel.Appearance.Options.UseBackColor = true;
            this.topPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.topPanel.Controls.Add(this.subTitleLabel);
            this.topPanel.Controls.Add(this.titlePicture);
            this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.topPanel.Location = new System.Drawing.Point(0, 0);
            this.topPanel.Name = "topPanel";
            this.topPanel.Size = new System.Drawing.Size(512, 60);
            this.topPanel.TabIndex = 2;
            // 
            // subTitleLabel
            // 
            this.subTitleLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.subTitleLabel.Appearance.Options.UseFont = true;
            this.subTitleLabel.Location = new System.Drawing.Point(54, 20);
            this.subTitleLabel.Name = "subTitleLabel";
            this.subTitleLabel.Size = new System.Drawing.Size(192, 13);
            this.subTitleLabel.TabIndex = 0;
            this.subTitleLabel.Text = "Specify Windows service to profile";
            // 
            // titlePicture
            // 
            this.titlePicture.Image = ((System.Drawing.Image)(resources.GetObject("titlePicture.Image")));
            this.titlePicture.Location = new System.Drawing.Point(8, 12);
            this.titlePicture.Name = "titlePicture";
            this.titlePicture.Size = new System.Drawing.Size(32, 32);
            this.titlePicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.titlePicture.TabIndex = 0;
            this.titlePicture.TabStop = false;
            // 
            // noteLabel
            // 
            this.noteLabel.Appearance.Options.UseTextOptions = true;
            this.noteLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.noteLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.noteLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.noteLabel.Location = new System.Drawing.Point(20, 74);
            this.noteLabel.Name = "noteLabel";
            this.noteLabel.Size = new System.Drawing.Size(472, 30);
            this.noteLabel.TabIndex = 4;
            this.noteLabel.Text = ".NET Memory Profiler will start (or restart) the service you specify.  Memory usag" +
                "e data will be presented when a heap snapshot is collected, and optionally also " +
                "in real-time.";
            // 
            // serviceNameList
            // 
            this.serviceNameList.Location = new System.Drawing.Point(20, 134);
            this.serviceNameList.Name = "serviceNameList";
            this.serviceNameList.Size = new System.Drawing.Size(472, 144);
            this.serviceNameList.TabIndex = 5;
            this.serviceNameList.SelectedIndexChanged += new System.EventHandler(this.OnServiceNameListSelectedIndexChanged);
            // 
            // profilingLevelPanel
            // 
            this.profilingLevelPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.profilingLevelPanel.Location = new System.Drawing.Point(0, 292);
            this.profilingLevelPanel.Name = "profilingLevelPanel";
            this.profilingLevelPanel.Size = new System.Drawing.Size(512, 44);
            this.profilingLevelPanel.TabIndex = 7;
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // ServicePicker
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.profilingLevelPanel);
            this.Controls.Add(this.serviceNameList);
            this.Controls.Add(this.noteLabel);
            this.Controls.Add(this.topPanel);
            this.Controls.Add(this.selectServiceLabel);
            this.Name = "ServicePicker";
            ((System.ComponentModel.ISupportInitialize)(this.topPanel)).EndInit();
            this.topPanel.ResumeLayout(false);
            this.topPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.titlePicture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.serviceNameList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// These three members only forward to profilingLevelPanel, which holds the actual values.
        /// </summary>
        public ProfilingLevel ProfilingLevel
        {
            get { return profilingLevelPanel.ProfilingLevel; }
            set { profilingLevelPanel.ProfilingLevel = value; }
        }

        public bool UseProjectSettings
        {
            get { return profilingLevelPanel.UseProjectSettings; }
            set { profilingLevelPanel.UseProjectSettings = value; }
        }

        public ProfilerProject Project
        {
            get { return profilingLevelPanel.Project; }
            set { profilingLevelPanel.Project = value; }
        }

        public event EventHandler ProfilingLevelChanged;

		/// <summary>
		/// Orders by DisplayName using the culture-sensitive String.CompareTo; the casts hold
		/// because the array sorted holds only ServiceController elements.
		/// </summary>
		private sealed class ServiceComparer : System.Collections.IComparer
		{
			public int Compare( object x, object y )
			{
				return ((ServiceController)x).DisplayName.CompareTo(((ServiceController)y).DisplayName);
			}
		}		
    }
}
