using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;

using GaltaVan.NetMemProfiler;
using GaltaVan.NetMemProfiler.Wizards;
using GaltaVan.Profiler;

namespace MemoryProfilerUi
{
    partial class DefineSilverlightProfilingPage
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DefineSilverlightProfilingPage));
            this.webDevPort = new DevExpress.XtraEditors.TextEdit();
            this.label2 = new DevExpress.XtraEditors.LabelControl();
            this.label5 = new DevExpress.XtraEditors.LabelControl();
            this.virtualPath = new DevExpress.XtraEditors.TextEdit();
            this.label6 = new DevExpress.XtraEditors.LabelControl();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.webXapPath = new DevExpress.XtraEditors.ComboBoxEdit();
            this.appProgram = new DevExpress.XtraEditors.ComboBoxEdit();
            this.silverLightSettingsBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.testXamlPage = new DevExpress.XtraEditors.ComboBoxEdit();
            this.groupControl2 = new DevExpress.XtraEditors.GroupControl();
            this.radioGroup1 = new DevExpress.XtraEditors.RadioGroup();
            this.radioTestPage = new DevExpress.XtraEditors.CheckEdit();
            this.radioWebDev = new DevExpress.XtraEditors.CheckEdit();
            this.browseVir = new DevExpress.XtraEditors.SimpleButton();
            this.label4 = new DevExpress.XtraEditors.LabelControl();
            this.radioXapPath = new DevExpress.XtraEditors.CheckEdit();
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.label15 = new DevExpress.XtraEditors.LabelControl();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.wizardPageTrailer1 = new ProfilerController();
            this.chkOutOfBrowser = new DevExpress.XtraEditors.CheckEdit();
            this.browseXap = new DevExpress.XtraEditors.SimpleButton();
            this.label3 = new DevExpress.XtraEditors.LabelControl();
            this.panelExe = new DevExpress.XtraEditors.PanelControl();
            this.panelWebPage = new DevExpress.XtraEditors.PanelControl();
            this.notesEdit = new DevExpress.XtraEditors.ComboBoxEdit();
            this.label11 = new DevExpress.XtraEditors.LabelControl();
            this.panelUnitTest = new DevExpress.XtraEditors.PanelControl();
            this.label14 = new DevExpress.XtraEditors.LabelControl();
            this.browseXaml = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.webDevPort.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.virtualPath.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.webXapPath.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.appProgram.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.silverLightSettingsBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.testXamlPage.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl2)).BeginInit();
            ((System.Windows.Forms.Control)(this.groupControl2)).SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroup1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioTestPage.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioWebDev.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioXapPath.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            ((System.Windows.Forms.Control)(this.panelControl1)).SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkOutOfBrowser.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelExe)).BeginInit();
            ((System.Windows.Forms.Control)(this.panelExe)).SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelWebPage)).BeginInit();
            ((System.Windows.Forms.Control)(this.panelWebPage)).SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.notesEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelUnitTest)).BeginInit();
            ((System.Windows.Forms.Control)(this.panelUnitTest)).SuspendLayout();
            base.SuspendLayout();
            // 
            // webDevPort
            // 
            this.webDevPort.Location = new System.Drawing.Point(334, 91);
            this.webDevPort.Name = "webDevPort";
            this.webDevPort.Properties.EditFormat.FormatString = "N0";
            this.webDevPort.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.webDevPort.Properties.Mask.EditMask = "\\d?\\d?\\d?\\d?\\d?";
            this.webDevPort.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.RegEx;
            this.webDevPort.Properties.NullText = "(auto)";
            this.webDevPort.Size = new System.Drawing.Size(66, 20);
            this.webDevPort.TabIndex = 9;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(304, 95);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(24, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "Port:";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(28, 93);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(59, 13);
            this.label5.TabIndex = 6;
            this.label5.Text = "Virtual path:";
            // 
            // virtualPath
            // 
            this.virtualPath.Location = new System.Drawing.Point(132, 91);
            this.virtualPath.Name = "virtualPath";
            this.virtualPath.Size = new System.Drawing.Size(162, 20);
            this.virtualPath.TabIndex = 7;
            // 
            // label6
            // 
            this.label6.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.label6.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.label6.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.label6.Location = new System.Drawing.Point(20, 74);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(450, 34);
            this.label6.TabIndex = 2;
            this.label6.Text = ".NET Memory Profiler will launch the Silverlight application you specify.  Memory u" +
                "sage data will be presented when a heap snapshot is collected, and optionally al" +
                "so in real-time.";
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            this.errorProvider.SetIconAlignment(this.webXapPath, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            // 
            // appProgram
            // 
            this.appProgram.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.silverLightSettingsBindingSource, "XapPath", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.errorProvider.SetIconAlignment(this.appProgram, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            this.appProgram.Location = new System.Drawing.Point(20, 20);
            this.appProgram.Name = "appProgram";
            this.appProgram.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.appProgram.Properties.ShowPopupShadow = false;
            this.appProgram.Size = new System.Drawing.Size(400, 20);
            this.appProgram.TabIndex = 2;
            // 
            // webXapPath
            // 
            this.webXapPath.Location = new System.Drawing.Point(132, 67);
            this.webXapPath.Name = "webXapPath";
            this.webXapPath.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.webXapPath.Properties.ShowPopupShadow = false;
            this.webXapPath.Size = new System.Drawing.Size(268, 20);
            this.webXapPath.TabIndex = 4;
            // 
            // silverLightSettingsBindingSource
            // 
            this.silverLightSettingsBindingSource.DataSource = typeof(GaltaVan.NetMemProfiler.Wizards.SilverLightSettings);
            // 
            // testXamlPage
            // 
            this.testXamlPage.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.silverLightSettingsBindingSource, "RequestUrl", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.errorProvider.SetIconAlignment(this.testXamlPage, System.Windows.Forms.ErrorIconAlignment.MiddleLeft);
            this.testXamlPage.Location = new System.Drawing.Point(20, 20);
            this.testXamlPage.Name = "testXamlPage";
            this.testXamlPage.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.testXamlPage.Properties.ShowPopupShadow = false;
            this.testXamlPage.Size = new System.Drawing.Size(400, 20);
            this.testXamlPage.TabIndex = 0;
            // 
            // groupControl2
            // 
            this.groupControl2.AppearanceCaption.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.groupControl2.AppearanceCaption.Options.UseFont = true;
            this.groupControl2.Controls.Add(this.radioGroup1);
            this.groupControl2.Controls.Add(this.radioTestPage);
            this.groupControl2.Controls.Add(this.radioWebDev);
            this.groupControl2.Controls.Add(this.webDevPort);
            this.groupControl2.Controls.Add(this.label2);
            this.groupControl2.Controls.Add(this.virtualPath);
            this.groupControl2.Controls.Add(this.label5);
            this.groupControl2.Controls.Add(this.webXapPath);
            this.groupControl2.Controls.Add(this.browseVir);
            this.groupControl2.Controls.Add(this.label4);
            this.groupControl2.Controls.Add(this.radioXapPath);
            this.groupControl2.Location = new System.Drawing.Point(20, 112);
            this.groupControl2.Name = "groupControl2";
            this.groupControl2.Size = new System.Drawing.Size(480, 144);
            this.groupControl2.TabIndex = 3;
            this.groupControl2.Text = "How do you want to start your Silverlight application?";
            // 
            // radioGroup1
            // 
            this.radioGroup1.Location = new System.Drawing.Point(254, 43);
            this.radioGroup1.Name = "radioGroup1";
            this.radioGroup1.Properties.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.radioGroup1.Properties.Appearance.Options.UseBackColor = true;
            this.radioGroup1.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.radioGroup1.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Version 2"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Version 4")});
            this.radioGroup1.Size = new System.Drawing.Size(146, 22);
            this.radioGroup1.TabIndex = 2;
            // 
            // radioTestPage
            // 
            this.radioTestPage.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.silverLightSettingsBindingSource, "StartType", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.radioTestPage.Location = new System.Drawing.Point(10, 114);
            this.radioTestPage.Name = "radioTestPage";
            this.radioTestPage.Properties.Caption = "Start using specific web page";
            this.radioTestPage.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.radioTestPage.Properties.RadioGroupIndex = 0;
            this.radioTestPage.Size = new System.Drawing.Size(368, 18);
            this.radioTestPage.TabIndex = 10;
            this.radioTestPage.TabStop = false;
            this.radioTestPage.CheckedChanged += new System.EventHandler(this.radio_CheckedChanged);
            // 
            // radioWebDev
            // 
            this.radioWebDev.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.silverLightSettingsBindingSource, "StartType", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.radioWebDev.EditValue = true;
            this.radioWebDev.Location = new System.Drawing.Point(10, 23);
            this.radioWebDev.Name = "radioWebDev";
            this.radioWebDev.Properties.Caption = "Start using Silverlight application package (XAP)";
            this.radioWebDev.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.radioWebDev.Properties.RadioGroupIndex = 0;
            this.radioWebDev.Size = new System.Drawing.Size(368, 18);
            this.radioWebDev.TabIndex = 0;
            this.radioWebDev.CheckedChanged += new System.EventHandler(this.radio_CheckedChanged);
            // 
            // browseVir
            // 
            this.browseVir.Location = new System.Drawing.Point(406, 65);
            this.browseVir.Name = "browseVir";
            this.browseVir.Size = new System.Drawing.Size(68, 23);
            this.browseVir.TabIndex = 5;
            this.browseVir.Text = "Browse...";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(28, 69);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(93, 13);
            this.label4.TabIndex = 3;
            this.label4.Text = "Web-site directory:";
            // 
            // radioXapPath
            // 
            this.radioXapPath.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.silverLightSettingsBindingSource, "StartType", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.radioXapPath.Location = new System.Drawing.Point(10, 45);
            this.radioXapPath.Name = "radioXapPath";
            this.radioXapPath.Properties.Caption = "Start using ASP.NET application web page";
            this.radioXapPath.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.radioXapPath.Properties.RadioGroupIndex = 0;
            this.radioXapPath.Size = new System.Drawing.Size(368, 18);
            this.radioXapPath.TabIndex = 1;
            this.radioXapPath.TabStop = false;
            this.radioXapPath.CheckedChanged += new System.EventHandler(this.radio_CheckedChanged);
            // 
            // panelControl1
            // 
            this.panelControl1.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.panelControl1.Appearance.Options.UseBackColor = true;
            this.panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl1.Controls.Add(this.label15);
            this.panelControl1.Controls.Add(this.pictureBox1);
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelControl1.Location = new System.Drawing.Point(0, 0);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(512, 60);
            this.panelControl1.TabIndex = 1;
            // 
            // label15
            // 
            this.label15.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.label15.Location = new System.Drawing.Point(54, 20);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(145, 13);
            this.label15.TabIndex = 0;
            this.label15.Text = "Define Silverlight Profiling";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(8, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 32);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // wizardPageTrailer1
            // 
            this.wizardPageTrailer1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.wizardPageTrailer1.Location = new System.Drawing.Point(0, 320);
            this.wizardPageTrailer1.Name = "wizardPageTrailer1";
            this.wizardPageTrailer1.Size = new System.Drawing.Size(512, 44);
            this.wizardPageTrailer1.TabIndex = 5;
            this.wizardPageTrailer1.SettingsChanged += new System.EventHandler(this.OnNextPage);
            // 
            // chkOutOfBrowser
            // 
            this.chkOutOfBrowser.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.silverLightSettingsBindingSource, "OutOfBrowser", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.chkOutOfBrowser.Location = new System.Drawing.Point(18, 41);
            this.chkOutOfBrowser.Name = "chkOutOfBrowser";
            this.chkOutOfBrowser.Properties.Caption = "Run Out-of-Browser";
            this.chkOutOfBrowser.Size = new System.Drawing.Size(119, 18);
            this.chkOutOfBrowser.TabIndex = 1;
            // 
            // browseXap
            // 
            this.browseXap.Location = new System.Drawing.Point(426, 18);
            this.browseXap.Name = "browseXap";
            this.browseXap.Size = new System.Drawing.Size(68, 23);
            this.browseXap.TabIndex = 0;
            this.browseXap.Text = "Browse...";
            this.browseXap.Click += new EventHandler(this.browseXap_Click);
            // 
            // label3
            // 
            this.label3.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.label3.Location = new System.Drawing.Point(20, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(277, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "Full path to Silverlight application package (XAP):";
            // 
            // panelExe
            // 
            this.panelExe.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelExe.Controls.Add(this.label3);
            this.panelExe.Controls.Add(this.browseXap);
            this.panelExe.Controls.Add(this.chkOutOfBrowser);
            this.panelExe.Controls.Add(this.appProgram);
            this.panelExe.Location = new System.Drawing.Point(0, 260);
            this.panelExe.Name = "panelExe";
            this.panelExe.Size = new System.Drawing.Size(512, 59);
            this.panelExe.TabIndex = 4;
            // 
            // panelWebPage
            // 
            this.panelWebPage.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelWebPage.Controls.Add(this.notesEdit);
            this.panelWebPage.Controls.Add(this.label11);
            this.panelWebPage.Location = new System.Drawing.Point(0, 260);
            this.panelWebPage.Name = "panelWebPage";
            this.panelWebPage.Size = new System.Drawing.Size(512, 59);
            this.panelWebPage.TabIndex = 20;
            // 
            // notesEdit
            // 
            this.notesEdit.EditValue = "(none)";
            this.notesEdit.Location = new System.Drawing.Point(20, 20);
            this.notesEdit.Name = "notesEdit";
            this.notesEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.notesEdit.Properties.ShowPopupShadow = false;
            this.notesEdit.Size = new System.Drawing.Size(474, 20);
            this.notesEdit.TabIndex = 6;
            // 
            // label11
            // 
            this.label11.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.label11.Location = new System.Drawing.Point(20, 0);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(378, 13);
            this.label11.TabIndex = 5;
            this.label11.Text = "What page should be requested to start the Silverlight application?";
            // 
            // panelUnitTest
            // 
            this.panelUnitTest.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelUnitTest.Controls.Add(this.label14);
            this.panelUnitTest.Controls.Add(this.browseXaml);
            this.panelUnitTest.Controls.Add(this.testXamlPage);
            this.panelUnitTest.Location = new System.Drawing.Point(0, 260);
            this.panelUnitTest.Name = "panelUnitTest";
            this.panelUnitTest.Size = new System.Drawing.Size(512, 59);
            this.panelUnitTest.TabIndex = 21;
            // 
            // label14
            // 
            this.label14.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.label14.Location = new System.Drawing.Point(20, 0);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(160, 13);
            this.label14.TabIndex = 18;
            this.label14.Text = "URL or full path of web page:";
            // 
            // browseXaml
            // 
            this.browseXaml.Location = new System.Drawing.Point(426, 18);
            this.browseXaml.Name = "browseXaml";
            this.browseXaml.Size = new System.Drawing.Size(68, 23);
            this.browseXaml.TabIndex = 1;
            this.browseXaml.Text = "Browse...";
            this.browseXaml.Click += new EventHandler(this.browseXaml_Click);
            // 
            // DefineSilverlightProfilingPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label6);
            this.Controls.Add(this.groupControl2);
            this.Controls.Add(this.panelControl1);
            this.Controls.Add(this.wizardPageTrailer1);
            this.Controls.Add(this.panelExe);
            this.Controls.Add(this.panelWebPage);
            this.Controls.Add(this.panelUnitTest);
            this.Name = "DefineSilverlightProfilingPage";
            this.Size = new System.Drawing.Size(512, 364);
            ((System.ComponentModel.ISupportInitialize)(this.webDevPort.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.virtualPath.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.webXapPath.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.appProgram.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.silverLightSettingsBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.testXamlPage.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControl2)).EndInit();
            ((System.Windows.Forms.Control)(this.groupControl2)).ResumeLayout(false);
            ((System.Windows.Forms.Control)(this.groupControl2)).PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroup1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioTestPage.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioWebDev.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioXapPath.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            ((System.Windows.Forms.Control)(this.panelControl1)).ResumeLayout(false);
            ((System.Windows.Forms.Control)(this.panelControl1)).PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkOutOfBrowser.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelExe)).EndInit();
            ((System.Windows.Forms.Control)(this.panelExe)).ResumeLayout(false);
            ((System.Windows.Forms.Control)(this.panelExe)).PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelWebPage)).EndInit();
            ((System.Windows.Forms.Control)(this.panelWebPage)).ResumeLayout(false);
            ((System.Windows.Forms.Control)(this.panelWebPage)).PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.notesEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelUnitTest)).EndInit();
            ((System.Windows.Forms.Control)(this.panelUnitTest)).ResumeLayout(false);
            ((System.Windows.Forms.Control)(this.panelUnitTest)).PerformLayout();
            base.ResumeLayout(false);

		}

		#endregion


        private static readonly GaltaVan.Diagnostics.ILogger infoLog =
            GaltaVan.Diagnostics.LoggerManager.GetLogger(
            "GaltaVan.NetMemProfiler.Wizards.DefineSilverLightProfilingPage");

        private IContainer components;
        private TextEdit webDevPort;
        private LabelControl label2;
        private LabelControl label5;
        private TextEdit virtualPath;
        private LabelControl label6;
        private ErrorProvider errorProvider;
        private GroupControl groupControl2;
        private ComboBoxEdit webXapPath;
        private SimpleButton browseVir;
        private LabelControl label4;
        private CheckEdit radioXapPath;
        private PanelControl panelControl1;
        private LabelControl label15;
        private PictureBox pictureBox1;
        private ProfilerController wizardPageTrailer1;
        private CheckEdit radioWebDev;
        private CheckEdit radioTestPage;
        private CheckEdit chkOutOfBrowser;
        private ComboBoxEdit appProgram;
        private SimpleButton browseXap;
        private LabelControl label3;
        private PanelControl panelWebPage;
        private PanelControl panelExe;
        private ComboBoxEdit notesEdit;
        private LabelControl label11;
        private PanelControl panelUnitTest;
        private LabelControl label14;
        private SimpleButton browseXaml;
        private ComboBoxEdit testXamlPage;
        private BindingSource silverLightSettingsBindingSource;
        private RadioGroup radioGroup1;
    }
}
