/*
 * Builds a wizard page listing the kinds of process that can be profiled and reports the one
 * picked. The designer fills the list with fixed captions, but the constructor at once rebuilds it
 * from the allowedTypes flags, adding one entry per set flag. Later changes to AllowedTypes
 * rebuild it again. Each entry's value is a ListBoxItemImpl supplying caption and profiling type,
 * which SelectedType reads back, and selection changes go to the wizard base through
 * OnControlValueChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.Utils;

using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.Views.Settings;
using GaltaVan.Profiler;
using GaltaVan.UI;
using GaltaVan.Util;

namespace Views
{
    /// <summary>
    /// User control for selecting type of process to profile; used as a page in a wizard.
    /// </summary>
    public class ProfilingTypePage : WizardBase
    {
        #region Control Declarations

        private PanelControl topPanel;
        private LabelControl subTitleLabel;
        private PictureBox titlePicture;
        private GroupControl optionsGroup;
        private System.ComponentModel.IContainer components;
        private LabelControl noteLabel;
        /// <summary>
        /// Holds ListBoxItemImpl values once RestoreControlsFromSettings runs; the designer's
        /// captions do not survive construction.
        /// </summary>
        private ImageListBoxControl profilingTypeList;
        /// <summary>
        /// The image indexes passed in RestoreControlsFromSettings point into this collection, so
        /// reordering its images changes each entry's icon.
        /// </summary>
        private ImageCollection imageCollection1;

        #endregion // Control Declarations

        #region Construction and Destruction

        /// <summary>
        /// Creates a new ProfilingTypePage.
        /// </summary>
        public ProfilingTypePage()
        {
            // Must run first, because RestoreControlsFromSettings clears and refills the list that
            // InitializeComponent creates.
            InitializeComponent();

	        RestoreControlsFromSettings();
        }
        #endregion

        public string Note
        {
            get { return noteLabel.Text; }
            set { noteLabel.Text = value; }
        }

        /// <summary>
        /// The default omits VisualStudio, Attach, FullAttach and SettingsOnly, so a new page shows
        /// six entries in this order: stand-alone, ASP.NET, Windows Store, Silverlight, WPF browser
        /// and Windows service.
        /// </summary>
        private ProfilingTypeFlags allowedTypes = ProfilingTypeFlags.StandAlone | 
            ProfilingTypeFlags.Web | ProfilingTypeFlags.WebBrowser | 
            ProfilingTypeFlags.SilverlightApplication | ProfilingTypeFlags.OtherServices |
            ProfilingTypeFlags.UniversalWindowsApplication;

        internal ProfilingTypeFlags AllowedTypes
        {
            get { return allowedTypes; }
            set
            {
                // Rebuilds only when the flags change, so assigning the current value leaves the
                // list and its selection alone.
                if (allowedTypes != value)
                {
                    allowedTypes = value;
                    RestoreControlsFromSettings();
                }
            }
        }

        /// <summary>
        /// Clearing first discards any earlier selection. Entries follow the order of these checks,
        /// not flag order, and each Add pairs a ListBoxItemImpl with an image index. Example:
        /// VisualStudio | StandAlone | Attach gives three entries: image 3, image 0, then image 5
        /// for an attach entry whose caption keeps the .NET 4.0 note unless FullAttach is also set.
        /// </summary>
        private void RestoreControlsFromSettings()
        {
            profilingTypeList.Items.Clear();

            if ((allowedTypes & ProfilingTypeFlags.VisualStudio) != 0)
                profilingTypeList.Items.Add(new ListBoxItemImpl(ProfilingType.VisualStudio), 3);

            if ((allowedTypes & ProfilingTypeFlags.StandAlone) != 0)
                profilingTypeList.Items.Add(new ListBoxItemImpl(ProfilingType.StandAlone), 0);

            if ((allowedTypes & ProfilingTypeFlags.Web) != 0)
                profilingTypeList.Items.Add(new ListBoxItemImpl(ProfilingType.Web), 1);

            if ((allowedTypes & ProfilingTypeFlags.UniversalWindowsApplication) != 0)
                profilingTypeList.Items.Add(new ListBoxItemImpl(ProfilingType.UniversalWindowsApplication), 8);

            if ((allowedTypes & ProfilingTypeFlags.SilverlightApplication) != 0)
                profilingTypeList.Items.Add(new ListBoxItemImpl(ProfilingType.SilverlightApplication), 6);

            if ((allowedTypes & ProfilingTypeFlags.WebBrowser) != 0)
                profilingTypeList.Items.Add(new ListBoxItemImpl(ProfilingType.WebBrowser), 2);

            if ((allowedTypes & ProfilingTypeFlags.OtherServices ) != 0)
                profilingTypeList.Items.Add(new ListBoxItemImpl(ProfilingType.OtherServices), 4);

            // FullAttach only changes this entry's caption; without Attach it has no effect.
            if ((allowedTypes & ProfilingTypeFlags.Attach) != 0)
                profilingTypeList.Items.Add(new ListBoxItemImpl(
                    ProfilingType.Attach, (allowedTypes & ProfilingTypeFlags.FullAttach) != 0)
                    , 5);
            
            // The settings-only entry uses image index -1, outside imageCollection1, and maps to
            // ProfilingType.None.
            if ((allowedTypes & ProfilingTypeFlags.SettingsOnly) != 0)
                profilingTypeList.Items.Add(new ListBoxItemImpl(ProfilingType.None), -1);
        }

        /// <summary>
        /// Gets the selected profiling type.
        /// </summary>
        /// <value>The selected value.</value>
        public ProfilingType SelectedType
        {
            // Each item's Value is the ListBoxItemImpl added during the rebuild. No selection, or
            // a value of another type, yields ProfilingType.None, the same value the settings-only
            // entry reports.
            get
            {
                ListBoxItem typeItem = profilingTypeList.SelectedItem as ListBoxItem;
                if (typeItem != null)
                {
                    ListBoxItemImpl itemImpl = typeItem.Value as ListBoxItemImpl;
                    if( itemImpl != null )
                        return itemImpl.Type;
                }

                return ProfilingType.None;
            }
        }

        /// <summary>
        /// Disposing components also disposes imageCollection1, which was created with that
        /// container.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void OnProfilingTypeListSelectedIndexChanged(object sender, EventArgs e)
        {
            OnControlValueChanged(EventArgs.Empty);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProfilingTypePage));
            this.topPanel = new DevExpress.XtraEditors.PanelControl();
            this.subTitleLabel = new DevExpress.XtraEditors.LabelControl();
            this.titlePicture = new System.Windows.Forms.PictureBox();
            this.optionsGroup = new DevExpress.XtraEditors.GroupControl();
            this.profilingTypeList = new DevExpress.XtraEditors.ImageListBoxControl();
            this.imageCollection1 = new DevExpress.Utils.ImageCollection(this.components);
            this.noteLabel = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.topPanel)).BeginInit();
            this.topPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.titlePicture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.optionsGroup)).BeginInit();
            this.optionsGroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.profilingTypeList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).BeginInit();
            this.SuspendLayout();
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
            this.topPanel.TabIndex = 0;
            // 
            // subTitleLabel
            // 
            this.subTitleLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.subTitleLabel.Location = new System.Drawing.Point(54, 20);
            this.subTitleLabel.Name = "subTitleLabel";
            this.subTitleLabel.Size = new System.Drawing.Size(179, 13);
            this.subTitleLabel.TabIndex = 0;
            this.subTitleLabel.Text = "Select type of process to profile";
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
            // optionsGroup
            // 
            this.optionsGroup.Controls.Add(this.profilingTypeList);
            this.optionsGroup.Location = new System.Drawing.Point(20, 112);
            this.optionsGroup.Name = "optionsGroup";
            this.optionsGroup.Size = new System.Drawing.Size(480, 214);
            this.optionsGroup.TabIndex = 1;
            this.optionsGroup.Text = "What type of process do you want to profile?";
            // 
            // profilingTypeList
            // 
            this.profilingTypeList.ColumnWidth = 230;
            this.profilingTypeList.ImageList = this.imageCollection1;
            this.profilingTypeList.ItemHeight = 32;
            this.profilingTypeList.Items.AddRange(new DevExpress.XtraEditors.Controls.ImageListBoxItem[] {
            new DevExpress.XtraEditors.Controls.ImageListBoxItem("Stand alone application", 0),
            new DevExpress.XtraEditors.Controls.ImageListBoxItem("ASP.NET application", 1),
            new DevExpress.XtraEditors.Controls.ImageListBoxItem("Windows Store application", 8),
            new DevExpress.XtraEditors.Controls.ImageListBoxItem("Silverlight application", 7),
            new DevExpress.XtraEditors.Controls.ImageListBoxItem("WPF browser application", 2),
            new DevExpress.XtraEditors.Controls.ImageListBoxItem("Windows service", 4),
            new DevExpress.XtraEditors.Controls.ImageListBoxItem("Active Visual Studio project", 3),
            new DevExpress.XtraEditors.Controls.ImageListBoxItem("Attached process (.NET 4.0 only)", 5),
            new DevExpress.XtraEditors.Controls.ImageListBoxItem("None (settings only project)")});
            this.profilingTypeList.Location = new System.Drawing.Point(7, 23);
            this.profilingTypeList.MultiColumn = true;
            this.profilingTypeList.Name = "profilingTypeList";
            this.profilingTypeList.Size = new System.Drawing.Size(466, 166);
            this.profilingTypeList.TabIndex = 6;
            this.profilingTypeList.SelectedIndexChanged += new System.EventHandler(this.OnProfilingTypeListSelectedIndexChanged);
            // 
            // imageCollection1
            // 
            this.imageCollection1.ImageSize = new System.Drawing.Size(24, 24);
            this.imageCollection1.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("imageCollection1.ImageStream")));
            this.imageCollection1.TransparentColor = System.Drawing.Color.Maroon;
            this.imageCollection1.Images.SetKeyName(0, "ProfileApplication.png");
            this.imageCollection1.Images.SetKeyName(1, "ProfileASP.png");
            this.imageCollection1.Images.SetKeyName(2, "ProfileWPFBrowser.png");
            this.imageCollection1.Images.SetKeyName(3, "VisualStudioProject24.png");
            this.imageCollection1.Images.SetKeyName(4, "ProfileService.png");
            this.imageCollection1.Images.SetKeyName(5, "AttachTo.png");
            this.imageCollection1.Images.SetKeyName(6, "Silverlight24.png");
            this.imageCollection1.Images.SetKeyName(7, "Silverlight24.png");
            this.imageCollection1.Images.SetKeyName(8, "store24.png");
            // 
            // noteLabel
            // 
            this.noteLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.noteLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.noteLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.noteLabel.Location = new System.Drawing.Point(20, 74);
            this.noteLabel.Name = "noteLabel";
            this.noteLabel.Size = new System.Drawing.Size(450, 34);
            this.noteLabel.TabIndex = 2;
            this.noteLabel.Text = "If the type of process is not decided when profiling is started using this proje" +
                "ct, .NET Memory Profiler will start a process of the type specified here.";
            // 
            // ProfilingTypePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.noteLabel);
            this.Controls.Add(this.optionsGroup);
            this.Controls.Add(this.topPanel);
            this.Name = "ProfilingTypePage";
            ((System.ComponentModel.ISupportInitialize)(this.topPanel)).EndInit();
            this.topPanel.ResumeLayout(false);
            this.topPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.titlePicture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.optionsGroup)).EndInit();
            this.optionsGroup.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.profilingTypeList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageCollection1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Stored as each entry's value; it carries the entry's profiling type and, for the attach
        /// entry, whether full attach applies.
        /// </summary>
        private sealed class ListBoxItemImpl
        {
            internal readonly ProfilingType Type;
            internal readonly bool IsFullAttach;

            internal ListBoxItemImpl(ProfilingType type, bool isFullAttach)
            {
                Type = type;
                IsFullAttach = isFullAttach;
            }

            internal ListBoxItemImpl(ProfilingType type)
                : this( type, false )
            {
            }
            
            /// <summary>
            /// Supplies the caption. Web, WebDeveloper and WebInternet share one caption, and the
            /// attach caption depends on IsFullAttach.
            /// </summary>
            public override string ToString()
            {
                switch (Type)
                {
                    case ProfilingType.StandAlone:
                        return "Standalone application (.exe)";
                    case ProfilingType.Web:
                    case ProfilingType.WebDeveloper:
                    case ProfilingType.WebInternet:
                        return "ASP.NET application";
                    case ProfilingType.WebBrowser:
                        return "WPF browser application (.xbap)";
                    case ProfilingType.SilverlightApplication:
                        return "Silverlight application";
                    case ProfilingType.OtherServices:
                        return "Windows service";
                    case ProfilingType.VisualStudio:
                        return "Visual Studio StartUp project";
                    case ProfilingType.Attach:
                        return IsFullAttach ? "Attached process" :
                            "Attached process (.NET 4.0 or later only)";
                    case ProfilingType.UniversalWindowsApplication:
                        return "Windows Store application";
                    case ProfilingType.None:
                        return "None (settings only project)";
                }

                // Any other ProfilingType makes ToString throw, so a type newly added to
                // RestoreControlsFromSettings also needs a case here.
                throw new InvalidOperationException();
            }
        }
    }
}
