/*
 * A wizard page listing the machine's Windows services so that one can be chosen for profiling.
 * The constructor takes the installed services, sorts them by display name and fills the list in
 * that order. List index i and services[i] therefore name the same service, and the selection
 * properties rely on that to map the index back. ValidateControls requires a selection, and each
 * selection change raises N and then SelectionChanged. Profiling options, the enabled state and
 * the project pass straight through to the footer panel.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.ServiceProcess;

using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

using GaltaVan.Profiler;

using j;

namespace ProfilerUi
{
    public class ServiceSelectionPanel : ProfilePage, IProfilingPage
    {
        private LabelControl serviceLabel;
        private PanelControl headerPanel;
        private LabelControl headerLabel;
        private PictureBox headerPictureBox;
        private LabelControl descriptionLabel;
        private ListBoxControl serviceList;
        private FooterPanel footerPanel;
        private IContainer components;
        private ErrorProvider serviceErrorProvider;
        private ServiceController[] services;

        #region Construction

        public ServiceSelectionPanel()
        {
            this.InitializeComponent();

            // The services are read once here and not refreshed, so services installed later
            // appear only in a newly built panel.
            this.services = ServiceController.GetServices();
            // Sorting before the list is filled keeps the array order and the list order
            // identical.
            Array.Sort(this.services, new ServiceDisplayNameComparer());

            this.serviceList.BeginUpdate();

            foreach (ServiceController controller in this.services)
            {
                // Each entry shows the display name and then the service name in parentheses, e.g.
                // "My Service (MySvc)".
                this.serviceList.Items.Add(controller.DisplayName + " (" + controller.ServiceName + ")");
            }

            // No service starts out selected, so ValidateControls fails until the user picks one.
            this.serviceList.SelectedIndex = -1;

            this.serviceList.EndUpdate();

        }

        #endregion

        public string SelectedServiceName
        {
            get
            {
                if (this.serviceList.SelectedIndex >= 0)
                {
                    return this.services[this.serviceList.SelectedIndex].ServiceName;
                }

                // With no selection (index -1) this gives an empty string, which ValidateControls
                // treats as a missing choice.
                return string.Empty;
            }
        }

        public string SelectedServiceDisplayName
        {
            get
            {
                if (this.serviceList.SelectedIndex >= 0)
                {
                    return this.services[this.serviceList.SelectedIndex].DisplayName;
                }

                return string.Empty;
            }
        }

        public override bool ValidateControls(bool showErrors)
        {
            // Validity is computed the same way whatever showErrors is; the flag only decides
            // whether the error icon is set or cleared.
            bool isValid = true;

            if (this.SelectedServiceName.Length == 0)
            {
                if (showErrors)
                {
                    this.serviceErrorProvider.SetError(this.serviceList, "You must specify service to profile.");
                }
                isValid = false;
            }
            else
            {
                if (showErrors)
                {
                    // A null message clears an error left over from an earlier failed validation.
                    this.serviceErrorProvider.SetError(this.serviceList, null);
                }
            }

            return isValid;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ServiceSelectionPanel));
            this.serviceLabel = new LabelControl();
            this.headerPanel = new PanelControl();
            this.headerLabel = new LabelControl();
            this.headerPictureBox = new PictureBox();
            this.descriptionLabel = new LabelControl();
            this.serviceList = new ListBoxControl();
            this.footerPanel = new FooterPanel();
            this.serviceErrorProvider = new ErrorProvider(this.components);
            ((ISupportInitialize)this.headerPanel).BeginInit();
            this.headerPanel.SuspendLayout();
            ((ISupportInitialize)this.headerPictureBox).BeginInit();
            ((ISupportInitialize)this.serviceList).BeginInit();
            ((ISupportInitialize)this.serviceErrorProvider).BeginInit();
            this.SuspendLayout();
            // 
            // serviceLabel
            // 
            this.serviceLabel.Appearance.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.serviceLabel.Appearance.Options.UseFont = true;
            this.serviceLabel.Location = new Point(20, 112);
            this.serviceLabel.Name = "serviceLabel";
            this.serviceLabel.Size = new Size(136, 13);
            this.serviceLabel.TabIndex = 0;
            this.serviceLabel.Text = "Select service to profile:";
            // 
            // headerPanel
            // 
            this.headerPanel.Appearance.BackColor = SystemColors.Window;
            this.headerPanel.Appearance.Options.UseBackColor = true;
            this.headerPanel.BorderStyle = BorderStyles.NoBorder;
            this.headerPanel.Controls.Add(this.headerLabel);
            this.headerPanel.Controls.Add(this.headerPictureBox);
            this.headerPanel.Dock = DockStyle.Top;
            this.headerPanel.Location = new Point(0, 0);
            this.headerPanel.Name = "headerPanel";
            this.headerPanel.Size = new Size(512, 60);
            this.headerPanel.TabIndex = 2;
            // 
            // headerLabel
            // 
            this.headerLabel.Appearance.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.headerLabel.Appearance.Options.UseFont = true;
            this.headerLabel.Location = new Point(54, 20);
            this.headerLabel.Name = "headerLabel";
            this.headerLabel.Size = new Size(192, 13);
            this.headerLabel.TabIndex = 0;
            this.headerLabel.Text = "Specify Windows service to profile";
            // 
            // headerPictureBox
            // 
            this.headerPictureBox.Image = ((Image)(resources.GetObject("B.Image")));
            this.headerPictureBox.Location = new Point(8, 12);
            this.headerPictureBox.Name = "headerPictureBox";
            this.headerPictureBox.Size = new Size(32, 32);
            this.headerPictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
            this.headerPictureBox.TabIndex = 0;
            this.headerPictureBox.TabStop = false;
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Appearance.Options.UseTextOptions = true;
            this.descriptionLabel.Appearance.TextOptions.VAlignment = VertAlignment.Top;
            this.descriptionLabel.Appearance.TextOptions.WordWrap = WordWrap.Wrap;
            this.descriptionLabel.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.descriptionLabel.Location = new Point(20, 74);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new Size(472, 30);
            this.descriptionLabel.TabIndex = 4;
            this.descriptionLabel.Text = ".NET Memory Profiler will start (or restart) the service you specify.  Memory usage data will be presented when a heap snapshot is collected, and optionally also in real-time.";
            // 
            // serviceList
            // 
            this.serviceList.Location = new Point(20, 134);
            this.serviceList.Name = "serviceList";
            this.serviceList.Size = new Size(472, 144);
            this.serviceList.TabIndex = 5;
            this.serviceList.SelectedIndexChanged += new EventHandler(this.serviceList_SelectedIndexChanged);
            // 
            // footerPanel
            // 
            this.footerPanel.Dock = DockStyle.Bottom;
            this.footerPanel.Location = new Point(0, 292);
            this.footerPanel.Name = "footerPanel";
            this.footerPanel.Size = new Size(512, 44);
            this.footerPanel.TabIndex = 7;
            // 
            // serviceErrorProvider
            // 
            this.serviceErrorProvider.ContainerControl = this;
            // 
            // ServiceSelectionPanel
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.footerPanel);
            this.Controls.Add(this.serviceList);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.headerPanel);
            this.Controls.Add(this.serviceLabel);
            this.Name = "ServiceSelectionPanel";
            ((ISupportInitialize)this.headerPanel).EndInit();
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            ((ISupportInitialize)this.headerPictureBox).EndInit();
            ((ISupportInitialize)this.serviceList).EndInit();
            ((ISupportInitialize)this.serviceErrorProvider).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void serviceList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // N is raised before SelectionChanged, and SelectionChanged is raised only when it has
            // subscribers.
            this.N(EventArgs.Empty);
            if (this.SelectionChanged != null)
                this.SelectionChanged(this, EventArgs.Empty);
        }

        public ProfileConfig ProfileOptions
        {
            // These three properties hold no state here; each reads and writes the footer panel.
            get { return this.footerPanel.N; }
            set { this.footerPanel.N = value; }
        }

        public bool IsProfilingEnabled
        {
            get { return this.footerPanel.g; }
            set { this.footerPanel.g = value; }
        }

        public ProfilerProject ProfilerProject
        {
            get { return this.footerPanel.P; }
            set { this.footerPanel.P = value; }
        }

        public event EventHandler SelectionChanged;

        /// <summary>
        /// Orders services by DisplayName using string.CompareTo, which compares by the current
        /// culture. Both arguments must be ServiceController instances.
        /// </summary>
        private sealed class ServiceDisplayNameComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                return ((ServiceController)x).DisplayName.CompareTo(((ServiceController)y).DisplayName);
            }
        }
    }
}
