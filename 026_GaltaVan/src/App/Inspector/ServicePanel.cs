/*
 * Wizard page that lists the machine's Windows services and lets the user pick one to profile. The
 * constructor takes one snapshot of the services, sorts it by display name and adds one row per
 * service in the same order, so a list index is also an index into services. The selected-name
 * properties and ValidateControls read through that index. Settings, IsRemote and Project pass
 * straight through to the button panel, and this panel keeps no copy of them.
 */
namespace App.Inspector
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.ServiceProcess;
    using System.Windows.Forms;

    using DevExpress.Utils;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;

    using Framework;
    using GaltaVan.Profiler;

    public class ServicePanel : PageBase, IProfilingPage
    {
        private LabelControl serviceLabel;
        private PanelControl headerPanel;
        private LabelControl titleLabel;
        private PictureBox headerPicture;
        private LabelControl descriptionLabel;
        private ListBoxControl serviceList;
        private WizardButtonPanel buttonPanel;
        private IContainer components;
        private ErrorProvider errorProvider;
        private ServiceController[] services;

        public event EventHandler ServiceChanged;

        public ServicePanel()
        {
            this.InitializeComponent();
            // Snapshot only: services installed or removed later are not shown until a new panel
            // is created.
            this.services = ServiceController.GetServices();
            // Sorting before filling the list keeps row i matched to services[i]; sorting
            // afterwards would break the selection lookups.
            Array.Sort(this.services, new ServiceDisplayNameComparer());
            this.serviceList.BeginUpdate();
            for (int i = 0; i < this.services.Length; i++)
            {
                // Row text is the display name followed by the service name, e.g. "Demo Service
                // (demo)".
                this.serviceList.Items.Add(this.services[i].DisplayName + " (" + this.services[i].ServiceName + ")");
            }
            // No row starts selected, so ValidateControls fails until the user picks one.
            this.serviceList.SelectedIndex = -1;
            this.serviceList.EndUpdate();
        }

        /// <summary>
        /// Returns an empty string when nothing is selected; ValidateControls relies on that to
        /// detect a missing choice.
        /// </summary>
        public string SelectedServiceName
        {
            get
            {
                if (this.serviceList.SelectedIndex >= 0)
                {
                    return this.services[this.serviceList.SelectedIndex].ServiceName;
                }
                return "";
            }
        }

        public string SelectedDisplayName
        {
            get
            {
                if (this.serviceList.SelectedIndex >= 0)
                {
                    return this.services[this.serviceList.SelectedIndex].DisplayName;
                }
                return "";
            }
        }

        /// <summary>
        /// With showErrors false the error provider is left untouched, so an earlier message stays
        /// visible; only a valid call with showErrors true clears it.
        /// </summary>
        public override bool ValidateControls(bool showErrors)
        {
            bool isValid = true;
            if (this.SelectedServiceName.Length == 0)
            {
                if (showErrors)
                {
                    this.errorProvider.SetError(this.serviceList, "You must specify service to profile.");
                }
                isValid = false;
            }
            else if (showErrors)
            {
                this.errorProvider.SetError(this.serviceList, null);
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
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ServicePanel));
            this.serviceLabel = new LabelControl();
            this.headerPanel = new PanelControl();
            this.titleLabel = new LabelControl();
            this.headerPicture = new PictureBox();
            this.descriptionLabel = new LabelControl();
            this.serviceList = new ListBoxControl();
            this.buttonPanel = new WizardButtonPanel();
            this.errorProvider = new ErrorProvider(this.components);
            ((ISupportInitialize)this.headerPanel).BeginInit();
            this.headerPanel.SuspendLayout();
            ((ISupportInitialize)this.headerPicture).BeginInit();
            ((ISupportInitialize)this.serviceList).BeginInit();
            ((ISupportInitialize)this.errorProvider).BeginInit();
            this.SuspendLayout();
            this.serviceLabel.Appearance.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            this.serviceLabel.Appearance.Options.UseFont = true;
            this.serviceLabel.Location = new Point(20, 112);
            this.serviceLabel.Name = "serviceLabel";
            this.serviceLabel.Size = new Size(136, 13);
            this.serviceLabel.TabIndex = 0;
            this.serviceLabel.Text = "Select service to profile:";
            this.headerPanel.Appearance.BackColor = SystemColors.Window;
            this.headerPanel.Appearance.Options.UseBackColor = true;
            this.headerPanel.BorderStyle = BorderStyles.NoBorder;
            this.headerPanel.Controls.Add(this.titleLabel);
            this.headerPanel.Controls.Add(this.headerPicture);
            this.headerPanel.Dock = DockStyle.Top;
            this.headerPanel.Location = new Point(0, 0);
            this.headerPanel.Name = "headerPanel";
            this.headerPanel.Size = new Size(512, 60);
            this.headerPanel.TabIndex = 2;
            this.titleLabel.Appearance.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.titleLabel.Appearance.Options.UseFont = true;
            this.titleLabel.Location = new Point(54, 20);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new Size(192, 13);
            this.titleLabel.TabIndex = 0;
            this.titleLabel.Text = "Specify Windows service to profile";
            this.headerPicture.Image = ((Image)(resources.GetObject("G.Image")));
            this.headerPicture.Location = new Point(8, 12);
            this.headerPicture.Name = "headerPicture";
            this.headerPicture.Size = new Size(32, 32);
            this.headerPicture.SizeMode = PictureBoxSizeMode.AutoSize;
            this.headerPicture.TabIndex = 0;
            this.headerPicture.TabStop = false;
            this.descriptionLabel.Appearance.Options.UseTextOptions = true;
            this.descriptionLabel.Appearance.TextOptions.VAlignment = VertAlignment.Top;
            this.descriptionLabel.Appearance.TextOptions.WordWrap = WordWrap.Wrap;
            this.descriptionLabel.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.descriptionLabel.Location = new Point(20, 74);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new Size(472, 30);
            this.descriptionLabel.TabIndex = 4;
            this.descriptionLabel.Text = ".NET Memory Profiler will start (or restart) the service you specify.  Memory usage data will be presented when a heap snapshot is collected, and optionally also in real-time.";
            this.serviceList.Location = new Point(20, 134);
            this.serviceList.Name = "serviceList";
            this.serviceList.Size = new Size(472, 144);
            this.serviceList.TabIndex = 5;
            this.serviceList.SelectedIndexChanged += new EventHandler(this.serviceList_SelectedIndexChanged);
            this.buttonPanel.Dock = DockStyle.Bottom;
            this.buttonPanel.Location = new Point(0, 292);
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.Size = new Size(512, 44);
            this.buttonPanel.TabIndex = 7;
            this.errorProvider.ContainerControl = this;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.buttonPanel);
            this.Controls.Add(this.serviceList);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.headerPanel);
            this.Controls.Add(this.serviceLabel);
            this.Name = "ServicePanel";
            ((ISupportInitialize)this.headerPanel).EndInit();
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            ((ISupportInitialize)this.headerPicture).EndInit();
            ((ISupportInitialize)this.serviceList).EndInit();
            ((ISupportInitialize)this.errorProvider).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void serviceList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Selection changes are forwarded to TI with empty event args.
            this.TI(EventArgs.Empty);
        }

        private void OnServiceChanged(object sender, EventArgs e)
        {
            // The null check skips raising the event when no one has subscribed.
            if (this.ServiceChanged != null)
            {
                this.ServiceChanged(this, e);
            }
        }

        public ProfileSettings Settings
        {
            get
            {
                return this.buttonPanel.G;
            }
            set
            {
                this.buttonPanel.G = value;
            }
        }

        public bool IsRemote
        {
            get
            {
                return this.buttonPanel.F;
            }
            set
            {
                this.buttonPanel.F = value;
            }
        }

        public ProfilerProject Project
        {
            get
            {
                return this.buttonPanel.t;
            }
            set
            {
                this.buttonPanel.t = value;
            }
        }

        private sealed class ServiceDisplayNameComparer : IComparer
        {
            /// <summary>
            /// string.CompareTo compares by the current culture; the casts assume both arguments
            /// are ServiceController, as in the services array.
            /// </summary>
            public int Compare(object x, object y)
            {
                return ((ServiceController)x).DisplayName.CompareTo(((ServiceController)y).DisplayName);
            }
        }
    }
}
