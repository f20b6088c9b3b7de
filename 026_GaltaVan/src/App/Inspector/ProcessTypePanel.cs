/*
 * Wizard page that lets the user pick which kind of process to profile. The kinds on offer are
 * held as a flag set in processTypes, and setting ProcessTypes rebuilds the list through
 * UpdateItems, which adds one item per set flag. Each item wraps a ProfilingType in a
 * ProcessTypeItem, and that item's ToString supplies the shown text. SelectedProcessType unwraps
 * the chosen item, and a selection change calls TI. The constructor runs InitializeComponent
 * before UpdateItems, so the designer's fixed item list is replaced.
 */
namespace App.Inspector
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using DevExpress.Utils;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;

    using Framework;
    using GaltaVan.Profiler;

    public class ProcessTypePanel : PageBase
    {
        private PanelControl headerPanel;
        private LabelControl titleLabel;
        private PictureBox headerPicture;
        private GroupControl processTypeGroup;
        private IContainer components;
        private LabelControl descriptionLabel;
        private ImageListBoxControl processTypeList;
        private ImageCollection processTypeImages;
        /// <summary>
        /// Default set offers six kinds; VisualStudioProject, Attach, LegacyAttach and None are
        /// left out, so their items appear only after ProcessTypes is set to include them.
        /// </summary>
        private ProcessTypeFlags processTypes =
            ProcessTypeFlags.Application |
            ProcessTypeFlags.AspNet |
            ProcessTypeFlags.WpfBrowser |
            ProcessTypeFlags.Silverlight |
            ProcessTypeFlags.WindowsService |
            ProcessTypeFlags.WindowsStore;

        public ProcessTypePanel()
        {
            this.InitializeComponent();
            // Must follow InitializeComponent: it clears the designer-added items and fills the
            // list from the default flags.
            this.UpdateItems();
        }

        public string Description
        {
            get
            {
                return this.descriptionLabel.Text;
            }
            set
            {
                this.descriptionLabel.Text = value;
            }
        }

        internal ProcessTypeFlags ProcessTypes
        {
            get
            {
                return this.processTypes;
            }
            set
            {
                // A rebuild clears the list and its selection, so an unchanged value is skipped to
                // keep the user's current choice.
                if (this.processTypes != value)
                {
                    this.processTypes = value;
                    this.UpdateItems();
                }
            }
        }

        /// <summary>
        /// Items are added in a fixed order, not in flag order, and the second argument of each Add
        /// is an index into processTypeImages; -1 gives the None item no image. Example:
        /// Application | Attach | LegacyAttach yields two items, the standalone application with
        /// image 0, then the attached process with image 5, built with isLegacyAttach true.
        /// </summary>
        private void UpdateItems()
        {
            this.processTypeList.Items.Clear();
            if ((this.processTypes & ProcessTypeFlags.VisualStudioProject) != 0)
            {
                this.processTypeList.Items.Add(new ProcessTypeItem(ProfilingType.VisualStudioProject), 3);
            }
            if ((this.processTypes & ProcessTypeFlags.Application) != 0)
            {
                this.processTypeList.Items.Add(new ProcessTypeItem(ProfilingType.Application), 0);
            }
            if ((this.processTypes & ProcessTypeFlags.AspNet) != 0)
            {
                this.processTypeList.Items.Add(new ProcessTypeItem(ProfilingType.AspNetIis), 1);
            }
            if ((this.processTypes & ProcessTypeFlags.WindowsStore) != 0)
            {
                this.processTypeList.Items.Add(new ProcessTypeItem(ProfilingType.WindowsStore), 8);
            }
            if ((this.processTypes & ProcessTypeFlags.Silverlight) != 0)
            {
                this.processTypeList.Items.Add(new ProcessTypeItem(ProfilingType.Silverlight), 6);
            }
            if ((this.processTypes & ProcessTypeFlags.WpfBrowser) != 0)
            {
                this.processTypeList.Items.Add(new ProcessTypeItem(ProfilingType.WpfBrowser), 2);
            }
            if ((this.processTypes & ProcessTypeFlags.WindowsService) != 0)
            {
                this.processTypeList.Items.Add(new ProcessTypeItem(ProfilingType.WindowsService), 4);
            }
            if ((this.processTypes & ProcessTypeFlags.Attach) != 0)
            {
                // LegacyAttach matters only alongside Attach; it changes the item's text, not its
                // kind.
                this.processTypeList.Items.Add(
                    new ProcessTypeItem(
                        ProfilingType.AttachToProcess,
                        (this.processTypes & ProcessTypeFlags.LegacyAttach) != 0),
                    5);
            }
            if ((this.processTypes & ProcessTypeFlags.None) != 0)
            {
                this.processTypeList.Items.Add(new ProcessTypeItem(ProfilingType.None), -1);
            }
        }

        /// <summary>
        /// Falls back to ProfilingType.None when nothing is selected or the selected value is not a
        /// ProcessTypeItem, so callers cannot tell an explicit None choice from no choice.
        /// </summary>
        public ProfilingType SelectedProcessType
        {
            get
            {
                ListBoxItem item = this.processTypeList.SelectedItem as ListBoxItem;
                if (item != null)
                {
                    ProcessTypeItem typeItem = item.Value as ProcessTypeItem;
                    if (typeItem != null)
                    {
                        return typeItem.ProcessType;
                    }
                }
                return ProfilingType.None;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components owns processTypeImages, which was created with it, so the image
            // collection is disposed here.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; the Items.AddRange entries set here are cleared by UpdateItems right
        /// after construction, and the key names set below fix which image sits at each index.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ProcessTypePanel));
            this.headerPanel = new PanelControl();
            this.titleLabel = new LabelControl();
            this.headerPicture = new PictureBox();
            this.processTypeGroup = new GroupControl();
            this.processTypeList = new ImageListBoxControl();
            this.processTypeImages = new ImageCollection(this.components);
            this.descriptionLabel = new LabelControl();
            ((ISupportInitialize)this.headerPanel).BeginInit();
            this.headerPanel.SuspendLayout();
            ((ISupportInitialize)this.headerPicture).BeginInit();
            ((ISupportInitialize)this.processTypeGroup).BeginInit();
            this.processTypeGroup.SuspendLayout();
            ((ISupportInitialize)this.processTypeList).BeginInit();
            ((ISupportInitialize)this.processTypeImages).BeginInit();
            this.SuspendLayout();
            this.headerPanel.Appearance.BackColor = SystemColors.Window;
            this.headerPanel.Appearance.Options.UseBackColor = true;
            this.headerPanel.BorderStyle = BorderStyles.NoBorder;
            this.headerPanel.Controls.Add(this.titleLabel);
            this.headerPanel.Controls.Add(this.headerPicture);
            this.headerPanel.Dock = DockStyle.Top;
            this.headerPanel.Location = new Point(0, 0);
            this.headerPanel.Name = "headerPanel";
            this.headerPanel.Size = new Size(512, 60);
            this.headerPanel.TabIndex = 0;
            this.titleLabel.Appearance.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.titleLabel.Location = new Point(54, 20);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new Size(179, 13);
            this.titleLabel.TabIndex = 0;
            this.titleLabel.Text = "Select type of process to profile";
            this.headerPicture.Image = ((Image)(resources.GetObject("N.Image")));
            this.headerPicture.Location = new Point(8, 12);
            this.headerPicture.Name = "headerPicture";
            this.headerPicture.Size = new Size(32, 32);
            this.headerPicture.SizeMode = PictureBoxSizeMode.AutoSize;
            this.headerPicture.TabIndex = 0;
            this.headerPicture.TabStop = false;
            this.processTypeGroup.Controls.Add(this.processTypeList);
            this.processTypeGroup.Location = new Point(20, 112);
            this.processTypeGroup.Name = "processTypeGroup";
            this.processTypeGroup.Size = new Size(480, 214);
            this.processTypeGroup.TabIndex = 1;
            this.processTypeGroup.Text = "What type of process do you want to profile?";
            this.processTypeList.ColumnWidth = 230;
            this.processTypeList.ImageList = this.processTypeImages;
            this.processTypeList.ItemHeight = 32;
            this.processTypeList.Items.AddRange(new ImageListBoxItem[] {
                new ImageListBoxItem("Stand alone application", 0),
                new ImageListBoxItem("ASP.NET application", 1),
                new ImageListBoxItem("Windows Store application", 8),
                new ImageListBoxItem("Silverlight application", 7),
                new ImageListBoxItem("WPF browser application", 2),
                new ImageListBoxItem("Windows service", 4),
                new ImageListBoxItem("Active Visual Studio project", 3),
                new ImageListBoxItem("Attached process (.NET 4.0 only)", 5),
                new ImageListBoxItem("None (settings only project)")});
            this.processTypeList.Location = new Point(7, 23);
            this.processTypeList.MultiColumn = true;
            this.processTypeList.Name = "processTypeList";
            this.processTypeList.Size = new Size(466, 166);
            this.processTypeList.TabIndex = 6;
            this.processTypeList.SelectedIndexChanged += new EventHandler(this.processTypeList_SelectedIndexChanged);
            this.processTypeImages.ImageSize = new Size(24, 24);
            this.processTypeImages.ImageStream = ((ImageCollectionStreamer)(resources.GetObject("C.ImageStream")));
            this.processTypeImages.TransparentColor = Color.Maroon;
            this.processTypeImages.Images.SetKeyName(0, "ProfileApplication.png");
            this.processTypeImages.Images.SetKeyName(1, "ProfileASP.png");
            this.processTypeImages.Images.SetKeyName(2, "ProfileWPFBrowser.png");
            this.processTypeImages.Images.SetKeyName(3, "VisualStudioProject24.png");
            this.processTypeImages.Images.SetKeyName(4, "ProfileService.png");
            this.processTypeImages.Images.SetKeyName(5, "AttachTo.png");
            this.processTypeImages.Images.SetKeyName(6, "Silverlight24.png");
            this.processTypeImages.Images.SetKeyName(7, "Silverlight24.png");
            this.processTypeImages.Images.SetKeyName(8, "store24.png");
            this.descriptionLabel.Appearance.TextOptions.VAlignment = VertAlignment.Top;
            this.descriptionLabel.Appearance.TextOptions.WordWrap = WordWrap.Wrap;
            this.descriptionLabel.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.descriptionLabel.Location = new Point(20, 74);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new Size(450, 34);
            this.descriptionLabel.TabIndex = 2;
            this.descriptionLabel.Text = "If the type of process is not decided when profiling is started using this project, .NET Memory Profiler will start a process of the type specified here.";
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.processTypeGroup);
            this.Controls.Add(this.headerPanel);
            this.Name = "ProcessTypePanel";
            ((ISupportInitialize)this.headerPanel).EndInit();
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            ((ISupportInitialize)this.headerPicture).EndInit();
            ((ISupportInitialize)this.processTypeGroup).EndInit();
            this.processTypeGroup.ResumeLayout(false);
            ((ISupportInitialize)this.processTypeList).EndInit();
            ((ISupportInitialize)this.processTypeImages).EndInit();
            this.ResumeLayout(false);
        }

        private void processTypeList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Every selection change is forwarded to TI with empty event args.
            this.TI(EventArgs.Empty);
        }

        /// <summary>
        /// Immutable list entry pairing a profiling kind with the legacy-attach flag; the list box
        /// shows its ToString text.
        /// </summary>
        private sealed class ProcessTypeItem
        {
            internal readonly ProfilingType ProcessType;
            internal readonly bool IsLegacyAttach;

            internal ProcessTypeItem(ProfilingType processType, bool isLegacyAttach)
            {
                this.ProcessType = processType;
                this.IsLegacyAttach = isLegacyAttach;
            }

            internal ProcessTypeItem(ProfilingType processType)
                : this(processType, false)
            {
            }

            /// <summary>
            /// Three ASP.NET kinds share one label. The attach label mentions .NET 4.0 or later
            /// unless IsLegacyAttach is set. Any kind not listed throws InvalidOperationException,
            /// so a kind added in UpdateItems also needs a case here.
            /// </summary>
            public override string ToString()
            {
                switch (this.ProcessType)
                {
                    case ProfilingType.Application:
                        return "Standalone application (.exe)";
                    case ProfilingType.AspNet:
                    case ProfilingType.AspNetIis:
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
                    case ProfilingType.AttachToProcess:
                        if (!this.IsLegacyAttach)
                        {
                            return "Attached process (.NET 4.0 or later only)";
                        }
                        return "Attached process";
                    case ProfilingType.WindowsStore:
                        return "Windows Store application";
                    case ProfilingType.None:
                        return "None (settings only project)";
                    default:
                        throw new InvalidOperationException();
                }
            }
        }
    }
}
