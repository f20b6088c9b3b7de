/*
 * Shows a list of process kinds to profile, built from a ProfilingFlags mask, and reports the kind
 * the user picks. The constructor first builds the designer layout. It then calls
 * UpdateProfilingTypes, which discards the designer's placeholder items and adds one
 * ProcessTypeItem per enabled flag, each paired with an image index into imageCollection. Setting
 * ProfilingTypes to a different mask rebuilds the list the same way. SelectedType reads the chosen
 * entry back, and each selection change is passed to the host through OnControlsChanged.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;

using DevExpress.Utils;
using DevExpress.XtraEditors;

using GaltaVan.Profiler;

namespace Profiler.Views
{
    public class ProcessTypePage : PageBase
    {
        /// <summary>
        /// Hides the base class field. imageCollection is created with this container, so Dispose
        /// releases it through this field.
        /// </summary>
        new private System.ComponentModel.IContainer components;

        private DevExpress.XtraEditors.PanelControl headerPanel;
        private DevExpress.XtraEditors.LabelControl headerLabel;
        private System.Windows.Forms.PictureBox headerPictureBox;
        private DevExpress.XtraEditors.GroupControl processTypeGroup;
        private DevExpress.XtraEditors.LabelControl hintLabel;
        private DevExpress.XtraEditors.ImageListBoxControl processTypeListBox;
        private DevExpress.Utils.ImageCollection imageCollection;

        /// <summary>
        /// This is the default mask until ProfilingTypes is set. It names six kinds, and the
        /// constructor's first rebuild lists an entry for each of them.
        /// </summary>
        private ProfilingFlags profilingTypes = ProfilingFlags.Standalone | ProfilingFlags.AspNet
            | ProfilingFlags.WpfBrowser | ProfilingFlags.Silverlight | ProfilingFlags.Service
            | ProfilingFlags.WindowsStore;

        public ProcessTypePage()
        {
            InitializeComponent();
            // Must come after InitializeComponent, because it replaces the item list that the
            // designer code filled in.
            UpdateProfilingTypes();
        }

        public string HintText
        {
            get { return this.hintLabel.Text; }
            set { this.hintLabel.Text = value; }
        }

        internal ProfilingFlags ProfilingTypes
        {
            get
            {
                return profilingTypes;
            }
            set
            {
                // An equal mask skips the rebuild, so assigning the same value again keeps the
                // current items.
                if (profilingTypes != value)
                {
                    profilingTypes = value;
                    UpdateProfilingTypes();
                }
            }
        }

        private void UpdateProfilingTypes()
        {
            // Clearing first means the list holds only the kinds in the current mask, and the old
            // items are dropped.
            this.processTypeListBox.Items.Clear();

            // The order of these checks fixes the list order, whatever the flag values are: the
            // Visual Studio project comes first and settings-only comes last. The second argument
            // is the image index in imageCollection.
            if ((profilingTypes & ProfilingFlags.VisualStudio) != 0)
                this.processTypeListBox.Items.Add(new ProcessTypeItem(ProfilingType.VisualStudioProject), 3);
            if ((profilingTypes & ProfilingFlags.Standalone) != 0)
                this.processTypeListBox.Items.Add(new ProcessTypeItem(ProfilingType.Standalone), 0);
            if ((profilingTypes & ProfilingFlags.AspNet) != 0)
                this.processTypeListBox.Items.Add(new ProcessTypeItem(ProfilingType.AspNet), 1);
            if ((profilingTypes & ProfilingFlags.WindowsStore) != 0)
                this.processTypeListBox.Items.Add(new ProcessTypeItem(ProfilingType.WindowsStore), 8);
            if ((profilingTypes & ProfilingFlags.Silverlight) != 0)
                this.processTypeListBox.Items.Add(new ProcessTypeItem(ProfilingType.Silverlight), 6);
            if ((profilingTypes & ProfilingFlags.WpfBrowser) != 0)
                this.processTypeListBox.Items.Add(new ProcessTypeItem(ProfilingType.WpfBrowser), 2);
            if ((profilingTypes & ProfilingFlags.Service) != 0)
                this.processTypeListBox.Items.Add(new ProcessTypeItem(ProfilingType.Service), 4);

            // Either attach flag yields a single entry. The legacy flag also sets
            // HasFrameworkNote, which makes ToString drop the parenthetical. For example, AttachTo
            // alone shows "Attached process (.NET 4.0 or later only)", while AttachToLegacy shows
            // "Attached process".
            if ((profilingTypes & ProfilingFlags.AttachTo) != 0 ||
                (profilingTypes & ProfilingFlags.AttachToLegacy) != 0)
                this.processTypeListBox.Items.Add(new ProcessTypeItem(ProfilingType.AttachTo,
                    (profilingTypes & ProfilingFlags.AttachToLegacy) != 0), 5);

            if ((profilingTypes & ProfilingFlags.SettingsOnly) != 0)
                this.processTypeListBox.Items.Add(new ProcessTypeItem(ProfilingType.SettingsOnly), -1);
        }

        public ProfilingType SelectedType
        {
            get
            {
                DevExpress.XtraEditors.Controls.ListBoxItem listItem = this.processTypeListBox.SelectedItem as DevExpress.XtraEditors.Controls.ListBoxItem;
                if (listItem != null)
                {
                    ProcessTypeItem item = listItem.Value as ProcessTypeItem;
                    if (item != null)
                        return item.Kind;
                }
                // This is the fallback when nothing is selected or the selected value is not a
                // ProcessTypeItem, so the getter never fails.
                return ProfilingType.SettingsOnly;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProcessTypePage));
            this.headerPanel = new DevExpress.XtraEditors.PanelControl();
            this.headerLabel = new DevExpress.XtraEditors.LabelControl();
            this.headerPictureBox = new System.Windows.Forms.PictureBox();
            this.processTypeGroup = new DevExpress.XtraEditors.GroupControl();
            this.processTypeListBox = new DevExpress.XtraEditors.ImageListBoxControl();
            this.imageCollection = new DevExpress.Utils.ImageCollection(this.components);
            this.hintLabel = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.headerPanel)).BeginInit();
            this.headerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.headerPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.processTypeGroup)).BeginInit();
            this.processTypeGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.processTypeListBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection)).BeginInit();
            this.SuspendLayout();
            // 
            // headerPanel
            // 
            this.headerPanel.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.headerPanel.Appearance.Options.UseBackColor = true;
            this.headerPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.headerPanel.Controls.Add(this.headerLabel);
            this.headerPanel.Controls.Add(this.headerPictureBox);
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
            // headerPictureBox
            // 
            this.headerPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("Q.Image")));
            this.headerPictureBox.Location = new System.Drawing.Point(8, 12);
            this.headerPictureBox.Name = "headerPictureBox";
            this.headerPictureBox.Size = new System.Drawing.Size(32, 32);
            this.headerPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.headerPictureBox.TabIndex = 0;
            this.headerPictureBox.TabStop = false;
            // 
            // processTypeGroup
            // 
            this.processTypeGroup.Controls.Add(this.processTypeListBox);
            this.processTypeGroup.Location = new System.Drawing.Point(20, 112);
            this.processTypeGroup.Name = "processTypeGroup";
            this.processTypeGroup.Size = new System.Drawing.Size(480, 214);
            this.processTypeGroup.TabIndex = 1;
            this.processTypeGroup.Text = "What type of process do you want to profile?";
            // 
            // processTypeListBox
            // 
            this.processTypeListBox.ColumnWidth = 230;
            this.processTypeListBox.ImageList = this.imageCollection;
            this.processTypeListBox.ItemHeight = 32;
            this.processTypeListBox.Items.AddRange(new DevExpress.XtraEditors.Controls.ImageListBoxItem[] {
                new DevExpress.XtraEditors.Controls.ImageListBoxItem("Stand alone application", 0),
                new DevExpress.XtraEditors.Controls.ImageListBoxItem("ASP.NET application", 1),
                new DevExpress.XtraEditors.Controls.ImageListBoxItem("Windows Store application", 8),
                new DevExpress.XtraEditors.Controls.ImageListBoxItem("Silverlight application", 7),
                new DevExpress.XtraEditors.Controls.ImageListBoxItem("WPF browser application", 2),
                new DevExpress.XtraEditors.Controls.ImageListBoxItem("Windows service", 4),
                new DevExpress.XtraEditors.Controls.ImageListBoxItem("Active Visual Studio project", 3),
                new DevExpress.XtraEditors.Controls.ImageListBoxItem("Attached process (.NET 4.0 only)", 5),
                new DevExpress.XtraEditors.Controls.ImageListBoxItem("None (settings only project)")});
            this.processTypeListBox.Location = new System.Drawing.Point(7, 23);
            this.processTypeListBox.MultiColumn = true;
            this.processTypeListBox.Name = "processTypeListBox";
            this.processTypeListBox.Size = new System.Drawing.Size(466, 166);
            this.processTypeListBox.TabIndex = 6;
            this.processTypeListBox.SelectedIndexChanged += new System.EventHandler(this.ListBoxSelectedIndexChanged);
            // 
            // imageCollection
            // 
            this.imageCollection.ImageSize = new System.Drawing.Size(24, 24);
            this.imageCollection.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("c.ImageStream")));
            this.imageCollection.TransparentColor = System.Drawing.Color.Maroon;
            this.imageCollection.Images.SetKeyName(0, "ProfileApplication.png");
            this.imageCollection.Images.SetKeyName(1, "ProfileASP.png");
            this.imageCollection.Images.SetKeyName(2, "ProfileWPFBrowser.png");
            this.imageCollection.Images.SetKeyName(3, "VisualStudioProject24.png");
            this.imageCollection.Images.SetKeyName(4, "ProfileService.png");
            this.imageCollection.Images.SetKeyName(5, "AttachTo.png");
            this.imageCollection.Images.SetKeyName(6, "Silverlight24.png");
            this.imageCollection.Images.SetKeyName(7, "Silverlight24.png");
            this.imageCollection.Images.SetKeyName(8, "store24.png");
            // 
            // hintLabel
            // 
            this.hintLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.hintLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.hintLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.hintLabel.Location = new System.Drawing.Point(20, 74);
            this.hintLabel.Name = "hintLabel";
            this.hintLabel.Size = new System.Drawing.Size(450, 34);
            this.hintLabel.TabIndex = 2;
            this.hintLabel.Text = "If the type of process is not decided when profiling is started using this project, .NET Memory Profiler will start a process of the type specified here.";
            // 
            // ProcessTypePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.hintLabel);
            this.Controls.Add(this.processTypeGroup);
            this.Controls.Add(this.headerPanel);
            this.Name = "ProcessTypePage";
            ((System.ComponentModel.ISupportInitialize)(this.headerPanel)).EndInit();
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.headerPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.processTypeGroup)).EndInit();
            this.processTypeGroup.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.processTypeListBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection)).EndInit();
            this.ResumeLayout(false);
        }

        private void ListBoxSelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Lets the host re-check the page whenever the choice changes.
            OnControlsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// This is the value held by each list entry. The list displays its ToString text, and
        /// SelectedType reads Kind back from it.
        /// </summary>
        private sealed class ProcessTypeItem
        {
            internal readonly ProfilingType Kind;
            internal readonly bool HasFrameworkNote;

            internal ProcessTypeItem(ProfilingType kind, bool hasFrameworkNote)
            {
                Kind = kind;
                HasFrameworkNote = hasFrameworkNote;
            }

            internal ProcessTypeItem(ProfilingType kind)
                : this(kind, false)
            {
            }

            public override string ToString()
            {
                // AspNetIis, AspNet and IisExpress share one text. Any kind without a case here
                // throws, so a kind added to UpdateProfilingTypes also needs a case here.
                switch (Kind)
                {
                    case ProfilingType.Standalone:
                        return "Standalone application (.exe)";
                    case ProfilingType.AspNetIis:
                    case ProfilingType.AspNet:
                    case ProfilingType.IisExpress:
                        return "ASP.NET application";
                    case ProfilingType.WpfBrowser:
                        return "WPF browser application (.xbap)";
                    case ProfilingType.Silverlight:
                        return "Silverlight application";
                    case ProfilingType.Service:
                        return "Windows service";
                    case ProfilingType.VisualStudioProject:
                        return "Visual Studio StartUp project";
                    case ProfilingType.AttachTo:
                        if (!HasFrameworkNote)
                            return "Attached process (.NET 4.0 or later only)";
                        return "Attached process";
                    case ProfilingType.WindowsStore:
                        return "Windows Store application";
                    case ProfilingType.SettingsOnly:
                        return "None (settings only project)";
                    default:
                        throw new InvalidOperationException();
                }
            }
        }
    }
}
