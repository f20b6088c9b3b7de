/*
 * Defines three small enums and a dialog page where the user picks the kind of process to profile.
 * The page keeps a flag set of allowed profiling types. Whenever that set changes,
 * UpdateOptionItems rebuilds the list box with one ProfilingTypeItem per allowed flag, each paired
 * with an image index into the page's image collection. SelectedProfilingType reads back the
 * chosen item. Every selection change raises the base class's validation-changed notification so
 * whatever hosts the page can re-check it.
 */
namespace App.Memory.Presenters
{
    using System;
    using System.Windows.Forms;
    using GaltaVan.Diagnostics;
    using GaltaVan.Profiler;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraTreeList;
    using DevExpress.XtraBars;
    using DevExpress.Utils;
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Views.Grid;
    using GaltaVan.Drawing;

    public enum ProfilingState
    {
        Default = 0,
        Live = 1,
        Attached = 2,
    }

    public enum ProfilerOption
    {
        None = 0,
        Heap = 1,
        Allocations = 2,
        Memory = 3,
        Handles = 4,
        Finalizers = 5,
        Threads = 6,
        Events = 7,
        Counters = 8,
        Profiler = 9,
        /// <summary>
        /// A single high bit (2^15), kept apart from the sequential values 0 through 9.
        /// </summary>
        Extended = 32768,
    }

    public enum ViewMode
    {
        Standard = 0,
        Compact = 1,
        Detailed = 2,
    }

    public class ProfilingTypeDialog : ProfilingDialogBase
    {
        private DevExpress.XtraEditors.PanelControl headerPanel;
        private DevExpress.XtraEditors.LabelControl headerLabel;
        private System.Windows.Forms.PictureBox headerPicture;
        private DevExpress.XtraEditors.GroupControl choicesGroup;
	private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.LabelControl descriptionLabel;
        private DevExpress.XtraEditors.ImageListBoxControl choicesBox;
        private DevExpress.Utils.ImageCollection imageCollection;
	/// <summary>
	/// Flag set of the profiling types offered in the list; it starts as the union of five flags
	/// and changes only through SelectedTypes.
	/// </summary>
	t.ProfilingTypes availableTypes = t.ProfilingTypes.Standalone | t.ProfilingTypes.AspNet | t.ProfilingTypes.WpfBrowser | t.ProfilingTypes.Silverlight | t.ProfilingTypes.WindowsService;

	public ProfilingTypeDialog()
	{
	    //
	    // Required for Windows Form Designer support
	    //
	    InitializeComponent();

	    // Runs after InitializeComponent, so the designer-added items are cleared and replaced by
	    // items built from availableTypes.
	    UpdateOptionItems();
	}

	public string Description
	{
	    get { return descriptionLabel.Text; }
	    set { descriptionLabel.Text = value; }
	}

	/// <summary>
	/// Assigning an equal value does nothing. A different value rebuilds the list, and any earlier
	/// selection is discarded with the old items.
	/// </summary>
	internal t.ProfilingTypes SelectedTypes
	{
	    get { return availableTypes; }
	    set
	    {
		if (availableTypes != value)
		{
		    availableTypes = value;
		    UpdateOptionItems();
		}
	    }
	}

	/// <summary>
	/// The order of the checks fixes the display order: Visual Studio project first, then
	/// standalone, ASP.NET, WPF browser, Silverlight, service, attach and none. The second argument
	/// to Add is an index into imageCollection, and -1 gives the none entry no image.
	/// </summary>
	void UpdateOptionItems() 
	{
	    choicesBox.Items.Clear();
	    if ((availableTypes & t.ProfilingTypes.VisualStudioProject) != 0) 
		choicesBox.Items.Add(new ProfilingTypeItem(ProfilingType.VisualStudioProject), 3);
	    if ((availableTypes & t.ProfilingTypes.Standalone) != 0) 
	    choicesBox.Items.Add(new ProfilingTypeItem(ProfilingType.Standalone), 0);
	    if ((availableTypes & t.ProfilingTypes.AspNet) != 0) 
		choicesBox.Items.Add(new ProfilingTypeItem(ProfilingType.AspNet), 1);
	    if ((availableTypes & t.ProfilingTypes.WpfBrowser) != 0)
		choicesBox.Items.Add(new ProfilingTypeItem(ProfilingType.WpfBrowser), 2);
	    if ((availableTypes & t.ProfilingTypes.Silverlight) != 0)
		choicesBox.Items.Add(new ProfilingTypeItem(ProfilingType.Silverlight), 6);
	    if ((availableTypes & t.ProfilingTypes.WindowsService) != 0)
		choicesBox.Items.Add(new ProfilingTypeItem(ProfilingType.WindowsService), 4);
	    if ((availableTypes & t.ProfilingTypes.Attach) != 0 || (availableTypes & t.ProfilingTypes.Attach) != 0)
		choicesBox.Items.Add(new ProfilingTypeItem(ProfilingType.Attach, (availableTypes & t.ProfilingTypes.AttachAnyRuntime) != 0), 5);
	    if ((availableTypes & t.ProfilingTypes.None) != 0)
		choicesBox.Items.Add(new ProfilingTypeItem(ProfilingType.None), -1);
	}

	/// <summary>
	/// Returns None both when nothing is selected and when the selected value isn't a
	/// ProfilingTypeItem. Callers therefore can't tell an empty selection from an explicit None
	/// choice.
	/// </summary>
	public ProfilingType SelectedProfilingType
	{
	    get
	    {
		ListBoxItem item = choicesBox.SelectedItem as ListBoxItem;
		if (item != null)
		{
		    ProfilingTypeItem startMode = item.Value as ProfilingTypeItem;
		    if (startMode != null)
			return startMode.ProfilingType;
		}

		return ProfilingType.None;
	    }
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
	    components = new System.ComponentModel.Container();
	    System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProfilingTypeDialog));
            this.headerPanel = new DevExpress.XtraEditors.PanelControl();
            this.headerLabel = new DevExpress.XtraEditors.LabelControl();
            this.headerPicture = new System.Windows.Forms.PictureBox();
            this.choicesGroup = new DevExpress.XtraEditors.GroupControl();
            this.choicesBox = new DevExpress.XtraEditors.ImageListBoxControl();
            this.imageCollection = new DevExpress.Utils.ImageCollection(this.components);
            this.descriptionLabel = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.headerPanel)).BeginInit();
            this.headerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.headerPicture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.choicesGroup)).BeginInit();
            this.choicesGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.choicesBox)).BeginInit();
	    ((System.ComponentModel.ISupportInitialize)(this.imageCollection)).BeginInit();
            this.SuspendLayout();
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
            this.headerPanel.TabIndex = 0;
            // 
            // headerLabel
            // 
            this.headerLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.headerLabel.Location = new System.Drawing.Point(54, 20);
            this.headerLabel.Name = "headerLabel";
            this.headerLabel.Size = new System.Drawing.Size(179, 13);
            this.headerLabel.TabIndex = 0;
            this.headerLabel.Text = "Select type of process to profile";
            // 
            // headerPicture
            // 
            this.headerPicture.Image = ((System.Drawing.Image)(resources.GetObject("c.Image")));
            this.headerPicture.Location = new System.Drawing.Point(8, 12);
            this.headerPicture.Name = "headerPicture";
            this.headerPicture.Size = new System.Drawing.Size(32, 32);
            this.headerPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.headerPicture.TabIndex = 0;
            this.headerPicture.TabStop = false;
            // 
            // choicesGroup
            // 
            this.choicesGroup.Controls.Add(this.choicesBox);
            this.choicesGroup.Location = new System.Drawing.Point(20, 112);
            this.choicesGroup.Name = "choicesGroup";
            this.choicesGroup.Size = new System.Drawing.Size(480, 174);
            this.choicesGroup.TabIndex = 1;
            this.choicesGroup.Text = "What type of process do you want to profile?";
            // 
            // choicesBox
            // 
            this.choicesBox.ColumnWidth = 230;
	    this.choicesBox.ImageList = this.imageCollection;
            this.choicesBox.ItemHeight = 32;
            this.choicesBox.Items.AddRange(new DevExpress.XtraEditors.Controls.ImageListBoxItem[] {
            new DevExpress.XtraEditors.Controls.ImageListBoxItem("Stand alone application", 0),
            new DevExpress.XtraEditors.Controls.ImageListBoxItem("ASP.NET application", 1),
            new DevExpress.XtraEditors.Controls.ImageListBoxItem("WPF browser application", 2),
            new DevExpress.XtraEditors.Controls.ImageListBoxItem("Silverlight application", 7),
            new DevExpress.XtraEditors.Controls.ImageListBoxItem("Windows service", 4),
            new DevExpress.XtraEditors.Controls.ImageListBoxItem("Active Visual Studio project", 3),
            new DevExpress.XtraEditors.Controls.ImageListBoxItem("Attached process (.NET 4.0 only)", 5),
            new DevExpress.XtraEditors.Controls.ImageListBoxItem("None (settings only project)")});
            this.choicesBox.Location = new System.Drawing.Point(7, 23);
            this.choicesBox.MultiColumn = true;
            this.choicesBox.Name = "choicesBox";
            this.choicesBox.Size = new System.Drawing.Size(466, 141);
            this.choicesBox.TabIndex = 6;
            this.choicesBox.SelectedIndexChanged += new EventHandler(choicesBox_SelectedIndexChanged);
	    // Set imagelist normal size image
	    this.imageCollection.ImageSize = new System.Drawing.Size(24, 24);
	    this.imageCollection.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("D.ImageStream")));
	    this.imageCollection.TransparentColor = System.Drawing.Color.Maroon;
            this.imageCollection.Images.SetKeyName(0, "ProfileApplication.png");
            this.imageCollection.Images.SetKeyName(1, "ProfileASP.png");
            this.imageCollection.Images.SetKeyName(2, "ProfileWPFBrowser.png");
            this.imageCollection.Images.SetKeyName(3, "VisualStudioProject24.png");
            this.imageCollection.Images.SetKeyName(4, "ProfileService.png");
            this.imageCollection.Images.SetKeyName(5, "AttachTo.png");
            this.imageCollection.Images.SetKeyName(6, "Silverlight24.png");
            this.imageCollection.Images.SetKeyName(7, "Silverlight24.png");
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Appearance.TextOptions.VAlignment = ((DevExpress.Utils.VertAlignment)(VertAlignment.Center));
            this.descriptionLabel.Appearance.TextOptions.WordWrap = ((DevExpress.Utils.WordWrap)(WordWrap.Wrap));
            this.descriptionLabel.AutoSizeMode = ((DevExpress.XtraEditors.LabelAutoSizeMode)(LabelAutoSizeMode.Vertical));
            this.descriptionLabel.Location = new System.Drawing.Point(20, 74);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(450, 34);
            this.descriptionLabel.TabIndex = 2;
            this.descriptionLabel.Text = "If the type of process is not decided when profiling is started using this project, " +
                ".NET Memory Profiler will start a process of the type specified here.";
            // 
            // ProfilingTypeDialog
            // 
	    this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
	    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
	    this.Controls.Add(this.descriptionLabel);
	    this.Controls.Add(this.choicesGroup);
            this.Controls.Add(this.headerPanel);
            this.Name = "ProfilingTypeDialog";
            ((System.ComponentModel.ISupportInitialize)(this.headerPanel)).EndInit();
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.headerPicture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.choicesGroup)).EndInit();
            this.choicesGroup.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.choicesBox)).EndInit();
	    ((System.ComponentModel.ISupportInitialize)(this.imageCollection)).EndInit();
            this.ResumeLayout(false);
	}
        #endregion

	/// <summary>
	/// Raises the base class's validation-changed notification on every selection change, so
	/// listeners can re-check the page.
	/// </summary>
	void choicesBox_SelectedIndexChanged(object sender, EventArgs e)
	{
	    OnValidationChanged(EventArgs.Empty);
	}

	/// <summary>
	/// Pairs a profiling type with its attach variant; ToString supplies the caption the list box
	/// shows.
	/// </summary>
	private sealed class ProfilingTypeItem
	{
	    internal readonly ProfilingType ProfilingType;
	    internal readonly bool IsAttachedOnly;

	    internal ProfilingTypeItem(ProfilingType profilingType, bool isAttachedOnly)
	    {
		this.ProfilingType = profilingType;
		this.IsAttachedOnly = isAttachedOnly;
	    }

	    internal ProfilingTypeItem(ProfilingType profilingType)
		: this(profilingType, false)
	    {
	    }

	    /// <summary>
	    /// Three ASP.NET variants share one caption. Any type outside these cases throws
	    /// InvalidOperationException, so a new ProfilingType needs a case here before it can be
	    /// listed.
	    /// </summary>
	    public override string ToString()
	    {
		switch (ProfilingType)
		{
		    case ProfilingType.Standalone:
                        return "Standalone application (.exe)";
                    case ProfilingType.AspNetIis:
		    case ProfilingType.AspNet:
		    case ProfilingType.AspNetIisExpress:
                        return "ASP.NET application";
		    case ProfilingType.WpfBrowser:
                        return "WPF browser application (.xbap)";
		    case ProfilingType.Silverlight:
                        return "Silverlight application";
		    case ProfilingType.WindowsService:
                        return "Windows service";
                    case ProfilingType.VisualStudioProject:
                        return "Visual Studio StartUp project";
		    case ProfilingType.Attach:
			// IsAttachedOnly is set from the AttachAnyRuntime flag. For example, Attach without
			// AttachAnyRuntime shows "Attached process (.NET 4.0 or later only)", while Attach
			// with it shows "Attached process".
			if (IsAttachedOnly)
                            return "Attached process";
			else
                            return "Attached process (.NET 4.0 or later only)";
                    case ProfilingType.None:
                        return "None (settings only project)";
                    default:
                        throw new InvalidOperationException();
		}
	    }
	}
    }
}
