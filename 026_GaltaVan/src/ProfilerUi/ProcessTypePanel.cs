/*
 * A wizard page that lets the user choose which kind of process to profile from the kinds enabled
 * in a flag set. Each time the flags change, UpdateItems empties the list and adds one entry per
 * enabled kind. Each entry pairs a ProcessTypeItem with an index into the image collection.
 * ProcessTypeItem supplies the visible text through ToString, and SelectedProcessType reads the
 * chosen entry back as a ProfilingType. A selection change is forwarded to the inherited N with
 * empty arguments.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

using j;

using Profiler = GaltaVan.Profiler;

namespace ProfilerUi
{
    public class ProcessTypePanel : ProfilePage
    {
        private PanelControl headerPanel;
        private LabelControl headerLabel;
        private PictureBox headerPictureBox;
        private GroupControl processTypeGroup;
        private IContainer components;
        private LabelControl choiceText;
        private ImageListBoxControl processTypes;
        private ImageCollection processTypeImages;
        /// <summary>
        /// Default flags; under these, at least the standalone, ASP.NET, Windows Store,
        /// Silverlight, WPF browser and Windows service entries are listed.
        /// </summary>
        private ProfilerFlags processKind = ProfilerFlags.DotNet | ProfilerFlags.Web20 | ProfilerFlags.WPF | ProfilerFlags.Web | ProfilerFlags.WindowsService | ProfilerFlags.UniversalApps;

#region Construction

        public ProcessTypePanel()
        {
            // InitializeComponent fills the list with designer entries, and UpdateItems clears and
            // rebuilds it from the flags before the constructor returns.
            InitializeComponent();

            this.UpdateItems();
        }

        public string Description
        {
            get { return this.choiceText.Text; }
            set { this.choiceText.Text = value; }
        }

        internal ProfilerFlags ProfilingTypeFlags
        {
            get
            {
                return this.processKind;
            }
            set
            {
                // Rebuilding only on a real change matters, because UpdateItems empties the list
                // and so drops the current selection.
                if (this.processKind != value)
                {
                    this.processKind = value;
                    this.UpdateItems();
                }
            }
        }

        /// <summary>
        /// The order of the checks is the order of the entries. The second Add argument is the
        /// image index, matching the key names set in InitializeComponent: 0 application, 1 ASP, 2
        /// WPF browser, 3 Visual Studio project, 4 service, 5 attach, 6 Silverlight and 8 store.
        /// </summary>
        private void UpdateItems()
        {
            this.processTypes.Items.Clear();

            if ((processKind & ProfilerFlags.DotNet20) != 0)
            {
                this.processTypes.Items.Add(new ProcessTypeItem(Profiler.ProfilingType.VisualStudioProject), 3);
            }

            if ((processKind & ProfilerFlags.DotNet) != 0)
            {
                this.processTypes.Items.Add(new ProcessTypeItem(Profiler.ProfilingType.TestApplication), 0);
            }

            if ((processKind & ProfilerFlags.Web20) != 0)
            {
                this.processTypes.Items.Add(new ProcessTypeItem(Profiler.ProfilingType.TestWebApplication), 1);
            }

            if ((processKind & ProfilerFlags.UniversalApps) != 0)
            {
                this.processTypes.Items.Add(new ProcessTypeItem(Profiler.ProfilingType.WindowsStore), 8);
            }

            if ((processKind & ProfilerFlags.Web) != 0)
            {
                this.processTypes.Items.Add(new ProcessTypeItem(Profiler.ProfilingType.Silverlight), 6);
            }

            if ((processKind & ProfilerFlags.WPF) != 0)
            {
                this.processTypes.Items.Add(new ProcessTypeItem(Profiler.ProfilingType.WpfBrowser), 2);
            }

            if ((processKind & ProfilerFlags.WindowsService) != 0)
            {
                this.processTypes.Items.Add(new ProcessTypeItem(Profiler.ProfilingType.WindowsService), 4);
            }

            if ((processKind & ProfilerFlags.DotNetWeakerAttach) != 0)
            {
                // IsAttachedOnly follows AllowAttachToRunning. With that flag set the entry reads
                // "Attached process"; without it, it reads "Attached process (.NET 4.0 or later
                // only)".
                this.processTypes.Items.Add(new ProcessTypeItem(Profiler.ProfilingType.AttachTo, (processKind & ProfilerFlags.AllowAttachToRunning) != 0), 5);
            }

            if ((processKind & ProfilerFlags.None) != 0)
            {
                // -1 lies outside the image collection's indices 0 to 8.
                this.processTypes.Items.Add(new ProcessTypeItem(Profiler.ProfilingType.None), -1);
            }
        }

        /// <summary>
        /// List value object. The list shows its ToString text, and SelectedProcessType reads its
        /// ProfilingType back.
        /// </summary>
        private sealed class ProcessTypeItem
        {
            internal readonly Profiler.ProfilingType ProfilingType;

            internal readonly bool IsAttachedOnly;

            internal ProcessTypeItem(Profiler.ProfilingType profilingType, bool isAttachedOnly)
            {
                this.ProfilingType = profilingType;
                this.IsAttachedOnly = isAttachedOnly;
            }

            internal ProcessTypeItem(Profiler.ProfilingType profilingType)
                : this(profilingType, false)
            {
            }

            public override string ToString()
            {
                switch (ProfilingType)
                {
                    case Profiler.ProfilingType.TestApplication:
                        return "Standalone application (.exe)";
                    case Profiler.ProfilingType.TestWebApplication:
                    case Profiler.ProfilingType.Web:
                    case Profiler.ProfilingType.WebDevServer:
                        return "ASP.NET application";
                    case Profiler.ProfilingType.WpfBrowser:
                        return "WPF browser application (.xbap)";
                    case Profiler.ProfilingType.Silverlight:
                        return "Silverlight application";
                    case Profiler.ProfilingType.WindowsService:
                        return "Windows service";
                    case Profiler.ProfilingType.VisualStudioProject:
                        return "Visual Studio StartUp project";
                    case Profiler.ProfilingType.AttachTo:
                        if (IsAttachedOnly)
                            return "Attached process";
                        else
                            return "Attached process (.NET 4.0 or later only)";
                    case Profiler.ProfilingType.WindowsStore:
                        return "Windows Store application";
                    case Profiler.ProfilingType.None:
                        return "None (settings only project)";
                    default:
                        // Any ProfilingType without a case here makes the list text throw, so a
                        // kind added to UpdateItems must also get a case here.
                        throw new InvalidOperationException();
                }
            }
        }

        #endregion

        public Profiler.ProfilingType SelectedProcessType
        {
            get
            {
                // Returns None both when nothing is selected and when the value is not a
                // ProcessTypeItem, so the result cannot tell an empty choice from the explicit
                // None entry.
                ListBoxItem item = this.processTypes.SelectedItem as ListBoxItem;

                if (item != null)
                {
                    ProcessTypeItem value = item.Value as ProcessTypeItem;

                    if (value != null)
                    {
                        return value.ProfilingType;
                    }
                }
                return Profiler.ProfilingType.None;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The components container owns the image collection created in InitializeComponent,
            // so disposing it releases the images too.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-generated layout; the constructor replaces the item list this adds by calling
        /// UpdateItems.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ProcessTypePanel));
            this.headerPanel = new PanelControl();
            this.headerLabel = new LabelControl();
            this.headerPictureBox = new PictureBox();
            this.processTypeGroup = new GroupControl();
            this.processTypes = new ImageListBoxControl();
            this.processTypeImages = new ImageCollection(this.components);
            this.choiceText = new LabelControl();
            ((ISupportInitialize)this.headerPanel).BeginInit();
            this.headerPanel.SuspendLayout();
            ((ISupportInitialize)this.headerPictureBox).BeginInit();
            ((ISupportInitialize)this.processTypeGroup).BeginInit();
            this.processTypeGroup.SuspendLayout();
            ((ISupportInitialize)this.processTypes).BeginInit();
            ((ISupportInitialize)this.processTypeImages).BeginInit();
            this.SuspendLayout();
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
            this.headerPanel.TabIndex = 0;
            // 
            // headerLabel
            // 
            this.headerLabel.Appearance.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.headerLabel.Location = new Point(54, 20);
            this.headerLabel.Name = "headerLabel";
            this.headerLabel.Size = new Size(179, 13);
            this.headerLabel.TabIndex = 0;
            this.headerLabel.Text = "Select type of process to profile";
            // 
            // headerPictureBox
            // 
            this.headerPictureBox.Image = ((Image)(resources.GetObject("F.Image")));
            this.headerPictureBox.Location = new Point(8, 12);
            this.headerPictureBox.Name = "headerPictureBox";
            this.headerPictureBox.Size = new Size(32, 32);
            this.headerPictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
            this.headerPictureBox.TabIndex = 0;
            this.headerPictureBox.TabStop = false;
            // 
            // processTypeGroup
            // 
            this.processTypeGroup.Controls.Add(this.processTypes);
            this.processTypeGroup.Location = new Point(20, 112);
            this.processTypeGroup.Name = "processTypeGroup";
            this.processTypeGroup.Size = new Size(480, 214);
            this.processTypeGroup.TabIndex = 1;
            this.processTypeGroup.Text = "What type of process do you want to profile?";
            // 
            // processTypes
            // 
            this.processTypes.ColumnWidth = 230;
            this.processTypes.ImageList = this.processTypeImages;
            this.processTypes.ItemHeight = 32;
            this.processTypes.Items.AddRange(new ImageListBoxItem[] {
                new ImageListBoxItem("Stand alone application", 0),
                new ImageListBoxItem("ASP.NET application", 1),
                new ImageListBoxItem("Windows Store application", 8),
                new ImageListBoxItem("Silverlight application", 7),
                new ImageListBoxItem("WPF browser application", 2),
                new ImageListBoxItem("Windows service", 4),
                new ImageListBoxItem("Active Visual Studio project", 3),
                new ImageListBoxItem("Attached process (.NET 4.0 only)", 5),
                new ImageListBoxItem("None (settings only project)")});
            this.processTypes.Location = new Point(7, 23);
            this.processTypes.MultiColumn = true;
            this.processTypes.Name = "processTypes";
            this.processTypes.Size = new Size(466, 166);
            this.processTypes.TabIndex = 6;
            this.processTypes.SelectedIndexChanged += new EventHandler(this.processTypes_SelectedIndexChanged);
            // 
            // processTypeImages
            // 
            this.processTypeImages.ImageSize = new Size(24, 24);
            this.processTypeImages.ImageStream = ((ImageCollectionStreamer)(resources.GetObject("w.ImageStream")));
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
            // 
            // choiceText
            // 
            this.choiceText.Appearance.TextOptions.VAlignment = VertAlignment.Top;
            this.choiceText.Appearance.TextOptions.WordWrap = WordWrap.Wrap;
            this.choiceText.AutoSizeMode = LabelAutoSizeMode.Vertical;
            this.choiceText.Location = new Point(20, 74);
            this.choiceText.Name = "choiceText";
            this.choiceText.Size = new Size(450, 34);
            this.choiceText.TabIndex = 2;
            this.choiceText.Text = "If the type of process is not decided when profiling is started using this project, .NET Memory Profiler will start a process of the type specified here.";
            // 
            // ProcessTypePanel
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.choiceText);
            this.Controls.Add(this.processTypeGroup);
            this.Controls.Add(this.headerPanel);
            this.Name = "ProcessTypePanel";
            ((ISupportInitialize)this.headerPanel).EndInit();
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            ((ISupportInitialize)this.headerPictureBox).EndInit();
            ((ISupportInitialize)this.processTypeGroup).EndInit();
            this.processTypeGroup.ResumeLayout(false);
            ((ISupportInitialize)this.processTypes).EndInit();
            ((ISupportInitialize)this.processTypeImages).EndInit();
            this.ResumeLayout(false);
        }

        private void processTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Forwards every selection change to the inherited N with empty arguments.
            this.N(EventArgs.Empty);
        }
    }
}
