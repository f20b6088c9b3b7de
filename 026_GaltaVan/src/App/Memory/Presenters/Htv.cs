/*
 * Lets the user choose an installed Windows service to profile. The constructor snapshots the
 * installed services once, sorts them by display name and fills the list box in the same order, so
 * a list index maps directly to an entry of the services array. ServiceName and DisplayName read
 * through the current index, and ValidateControls requires a selection. A selection change raises
 * both the base validation notification and SelectionChanged. Profiling options, the real-time
 * flag and the project pass straight through to the embedded options panel.
 */
namespace App.Memory.Presenters 
{
    using System;
    using System.Collections;
    using GaltaVan.Diagnostics;
    using DevExpress.Utils;
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Views.Grid;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraEditors;

    public class ServiceSelectionDialog : ProfilingDialogBase, IProfileTarget
    {
        private DevExpress.XtraEditors.LabelControl serviceLabel;
        private DevExpress.XtraEditors.PanelControl headerPanel;
        private DevExpress.XtraEditors.LabelControl headerLabel;
        private System.Windows.Forms.PictureBox headerPicture;
        private DevExpress.XtraEditors.LabelControl descriptionLabel;
        private DevExpress.XtraEditors.ListBoxControl listBoxService;
        private OptionsPanel optionsPanel;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ErrorProvider errorProvider;
        /// <summary>
        /// Assigned only in the constructor and never refreshed. Its order must match the list box
        /// items, because the properties index it by SelectedIndex.
        /// </summary>
        private System.ServiceProcess.ServiceController[] services;
        /// <summary>
        /// Backing delegate for SelectionChanged, updated without locks by the custom accessors.
        /// </summary>
        private EventHandler selectionChanged;

	public ServiceSelectionDialog()
	{
	    InitializeComponent();

	    // List of the available services.
	    services = System.ServiceProcess.ServiceController.GetServices();
	    // Sorting before filling keeps array entry i and list item i as the same service; each
	    // item reads "DisplayName (ServiceName)".
	    Array.Sort(services, new ServiceDisplayNameComparer());

	    listBoxService.BeginUpdate();
	    for (int i = 0; i < services.Length; i++)
	    {
		listBoxService.Items.Add(services[i].DisplayName + " (" + services[i].ServiceName + ")");
	    }
	    // Starts with no selection, so the page fails validation until the user picks a service.
	    listBoxService.SelectedIndex = -1;
	    listBoxService.EndUpdate();

	}

	/// <summary>
	/// Returns an empty string rather than null when nothing is selected, and ValidateControls
	/// checks its Length for zero.
	/// </summary>
	public string ServiceName
	{
	    get
	    {
		if (listBoxService.SelectedIndex >= 0)
		    return services[listBoxService.SelectedIndex].ServiceName;
		else
		    return "";
	    }
	}

	public string DisplayName
	{
	    get
	    {
		if (listBoxService.SelectedIndex >= 0)
		    return services[listBoxService.SelectedIndex].DisplayName;
		else
		    return "";
	    }
	}

	/// <summary>
	/// A zero-length ServiceName means no selection. With showErrors false the result is computed
	/// without touching the error icon, so a silent check leaves any shown error as it was.
	/// </summary>
	public override bool ValidateControls(bool showErrors)
	{
	    bool ok = true;
	    if (ServiceName.Length == 0)
	    {
		if (showErrors)
                    errorProvider.SetError(listBoxService, "You must specify service to profile.");
		ok = false;
	    }
	    else
	    {
		if (showErrors)
		    errorProvider.SetError(listBoxService, null);
	    }

	    return ok;
	}

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
	    if (disposing)
	    {
		if (components != null)
		    components.Dispose();
	    }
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
	    System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServiceSelectionDialog));
            this.serviceLabel = new DevExpress.XtraEditors.LabelControl();
            this.headerPanel = new DevExpress.XtraEditors.PanelControl();
            this.headerLabel = new DevExpress.XtraEditors.LabelControl();
            this.headerPicture = new System.Windows.Forms.PictureBox();
            this.descriptionLabel = new DevExpress.XtraEditors.LabelControl();
            this.listBoxService = new DevExpress.XtraEditors.ListBoxControl();
            this.optionsPanel = new OptionsPanel();
            this.errorProvider = new System.Windows.Forms.ErrorProvider( this.components );
            ((System.ComponentModel.ISupportInitialize)(this.headerPanel)).BeginInit();
            this.headerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.headerPicture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.listBoxService)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // serviceLabel
            // 
            this.serviceLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.serviceLabel.Appearance.Options.UseFont = true;
            this.serviceLabel.Location = new System.Drawing.Point(20, 112);
            this.serviceLabel.Name = "serviceLabel";
            this.serviceLabel.Size = new System.Drawing.Size(136, 13);
            this.serviceLabel.TabIndex = 0;
            this.serviceLabel.Text = "Select service to profile:";
            // 
            // headerPanel
            // 
            this.headerPanel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.headerPanel.Appearance.Options.UseBackColor = true;
            this.headerPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.headerPanel.Controls.Add(this.headerLabel);
            this.headerPanel.Controls.Add(this.headerPicture);
            this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.headerPanel.Location = new System.Drawing.Point(0, 0);
            this.headerPanel.Name = "headerPanel";
            this.headerPanel.Size = new System.Drawing.Size(512, 60);
            this.headerPanel.TabIndex = 2;
            // 
            // headerLabel
            // 
            this.headerLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.headerLabel.Appearance.Options.UseFont = true;
            this.headerLabel.Location = new System.Drawing.Point(54, 20);
            this.headerLabel.Name = "headerLabel";
            this.headerLabel.Size = new System.Drawing.Size(192, 13);
            this.headerLabel.TabIndex = 0;
            this.headerLabel.Text = "Specify Windows service to profile";
            // 
            // headerPicture
            // 
            this.headerPicture.Image = ((System.Drawing.Image)(resources.GetObject("x.Image")));
            this.headerPicture.Location = new System.Drawing.Point(8, 12);
            this.headerPicture.Name = "headerPicture";
            this.headerPicture.Size = new System.Drawing.Size(32, 32);
            this.headerPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.headerPicture.TabIndex = 0;
            this.headerPicture.TabStop = false;
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Appearance.Options.UseTextOptions = true;
            this.descriptionLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.descriptionLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.descriptionLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.descriptionLabel.Location = new System.Drawing.Point(20, 74);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(472, 30);
            this.descriptionLabel.TabIndex = 4;
            this.descriptionLabel.Text = ".NET Memory Profiler will start (or restart) the service you specify." +
            "  Memory usage data will be presented when a heap snapshot is collected" +
            ", and optionally also in real-time.";
            // 
            // listBoxService
            // 
            this.listBoxService.Location = new System.Drawing.Point(20, 134);
            this.listBoxService.Name = "listBoxService";
            this.listBoxService.Size = new System.Drawing.Size(472, 144);
            this.listBoxService.TabIndex = 5;
            this.listBoxService.SelectedIndexChanged += new System.EventHandler(this.choicesBox_SelectedIndexChanged);
            // 
            // optionsPanel
            // 
            this.optionsPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.optionsPanel.Location = new System.Drawing.Point(0, 292);
            this.optionsPanel.Name = "optionsPanel";
            this.optionsPanel.Size = new System.Drawing.Size(512, 44);
            this.optionsPanel.TabIndex = 7;
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // ServiceSelectionDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.optionsPanel);
            this.Controls.Add(this.listBoxService);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.headerPanel);
            this.Controls.Add(this.serviceLabel);
            this.Name = "ServiceSelectionDialog";
            ((System.ComponentModel.ISupportInitialize)(this.headerPanel)).EndInit();
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.headerPicture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.listBoxService)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

	
	/// <summary>
	/// Copies the delegate into a local before the null check, so a removal on another thread
	/// between the check and the call can't leave a null to invoke.
	/// </summary>
	private void choicesBox_SelectedIndexChanged(object sender, EventArgs e)
	{
	    OnValidationChanged(EventArgs.Empty);
	    EventHandler handler = selectionChanged;
	    if (handler != null)
		handler(this, EventArgs.Empty);
	}

	public t.ProfilingOptions ProfilingOptions
	{
	    get { return this.optionsPanel.Options; }
	    set { this.optionsPanel.Options = value; }
	}

	public bool EnableRealTime
	{
	    get { return this.optionsPanel.EnableRealTime; }
	    set { this.optionsPanel.EnableRealTime = value; }
	}

	public GaltaVan.Profiler.ProfilerProject Project
	{
	    get { return this.optionsPanel.Project; }
	    set { this.optionsPanel.Project = value; }
	}

        /// <summary>
        /// Add and remove both use a compare-exchange loop. Each pass builds the new delegate from
        /// the current value and retries if another thread changed the field meanwhile, so no
        /// subscription is lost and no lock is taken.
        /// </summary>
        public event EventHandler SelectionChanged
        {
	    add
	    {
                EventHandler oldHandler;
                EventHandler currHandler = selectionChanged;
                do
                {
                    oldHandler = currHandler;
                    EventHandler newValue = (EventHandler)Delegate.Combine(oldHandler, value);
                    currHandler = System.Threading.Interlocked.CompareExchange(ref selectionChanged, newValue, oldHandler);
                }
                while (currHandler != oldHandler);
            }
            remove
            {
                EventHandler oldHandler;
                EventHandler currHandler = selectionChanged;
                do
                {
                    oldHandler = currHandler;
                    EventHandler newValue = (EventHandler)Delegate.Remove(oldHandler, value);
                    currHandler = System.Threading.Interlocked.CompareExchange(ref selectionChanged, newValue, oldHandler);
                }
                while (currHandler != oldHandler);	
            }
        }

	/// <summary>
	/// Orders services by DisplayName with String.CompareTo, which compares by the current culture.
	/// The casts assume both arguments are ServiceController instances.
	/// </summary>
	private sealed class ServiceDisplayNameComparer : IComparer
	{
	    #region IComparer Members

	    public int Compare(object x, object y)
	    {
		return ((System.ServiceProcess.ServiceController)x).DisplayName.CompareTo(((System.ServiceProcess.ServiceController)y).DisplayName);
	    }

	    #endregion
	}
    }
}
