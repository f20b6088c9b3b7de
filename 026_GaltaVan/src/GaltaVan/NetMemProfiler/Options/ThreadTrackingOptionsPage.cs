/*
 * Session options page for AppDomain and thread tracking, acting as the IThreadTrackingView of a
 * ThreadTrackingOptionsPresenter. A radio group is bound through a binding source to
 * AppDomainThreadTracking on the session settings, and the presenter decides whether the panel is
 * enabled. OnPageLoad creates the presenter once and hands it the session. ApplyUI reports the
 * read-only and edition state to the presenter as a license problem. ApplyOptions copies the
 * chosen value from Session to Settings.
 */
using System;

using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using DevExpress.XtraEditors;

using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.Options
{
	public class ThreadTrackingOptionsPage : SessionOptionsPage, IThreadTrackingView
	{
		//////////////////////////////////////////////////////////////////////
		#region Class Members

		private ThreadTrackingOptionsPresenter _Presenter;

		private IContainer components;
		private LabelControl titleLabel;
		private GroupControl threadOptionsPanel;
		private RadioGroup m_AppDomainTrackingRadioGroup;
		private LabelControl noteLabel;
		private BindingSource threadTrackingBindingSource;

		#endregion Class Members

		//////////////////////////////////////////////////////////////////////
		#region Class constructors/destructors

		public ThreadTrackingOptionsPage()
		{
		    //
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			// The designer creates the items with null values. Assigning the enum values here, in
			// caption order, lets the EditValue binding map each button to an
			// AppDomainThreadTracking value.
			DevExpress.XtraEditors.Controls.RadioGroupItemCollection items = m_AppDomainTrackingRadioGroup.Properties.Items;
            items[0].Value = AppDomainThreadTracking.None;
            items[1].Value = AppDomainThreadTracking.AppDomains;
            items[2].Value = AppDomainThreadTracking.AppDomainsAndThreads;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		
		#endregion Class constructors/destructors

		//////////////////////////////////////////////////////////////////////
		#region Public Methods/properties
		
		#endregion Public Methods/Properties

		//////////////////////////////////////////////////////////////////////
		#region Protected Methods
		
		protected override void OnPageLoad( EventArgs e )
		{
 			base.OnPageLoad (e);
 			
 			// The presenter is created on first load and reused afterwards; only its Session is
 			// reassigned.
 			if( _Presenter == null )
 			{
 				_Presenter = new ThreadTrackingOptionsPresenter( this );
 			}
 			_Presenter.Session = Session;
		}
		
		protected override void ApplyUI()
		{
		    base.ApplyUI();
		    // Example: a read-only page, or any edition other than Advanced, disables the panel.
		    // This relies on OnPageLoad having already created _Presenter.
		    _Presenter.IsLicenseProblem = this.IsReadOnly || 
		            !(ProfilerSettings.Edition == ProfilerEdition.Advanced);
		}
		
		protected override void ApplyOptions()
		{
            // Copies the edited session's choice into Settings.
            this.Settings.AppDomainThreadTracking = this.Session.AppDomainThreadTracking;
		}

		
		#endregion Protected Methods
		
		SessionSettings IThreadTrackingView.Session
		{
			get
			{
				return Session;
			}
			set
			{
				// Binds to the page's Session property. When that is null, the type is bound
				// instead so the radio group keeps its binding schema without data.
				threadTrackingBindingSource.DataSource = Session ?? (object)typeof(SessionSettings);
			}
		}
		
		bool IThreadTrackingView.ViewEnabled
		{
		    get { return threadOptionsPanel.Enabled; }
			set
			{
				// Both the group panel and the radio group itself are switched together.
				threadOptionsPanel.Enabled = value;
                m_AppDomainTrackingRadioGroup.Enabled = value ;
			}
		}

		//////////////////////////////////////////////////////////////////////
		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.titleLabel = new DevExpress.XtraEditors.LabelControl();
			this.threadOptionsPanel = new DevExpress.XtraEditors.GroupControl();
			this.m_AppDomainTrackingRadioGroup = new DevExpress.XtraEditors.RadioGroup();
			this.threadTrackingBindingSource = new System.Windows.Forms.BindingSource(this.components);
			this.noteLabel = new DevExpress.XtraEditors.LabelControl();
			((System.ComponentModel.ISupportInitialize)(this.threadOptionsPanel)).BeginInit();
			this.threadOptionsPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_AppDomainTrackingRadioGroup.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.threadTrackingBindingSource)).BeginInit();
			this.SuspendLayout();
			// 
			// titleLabel
			// 
			this.titleLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.titleLabel.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.titleLabel.Appearance.Options.UseFont = true;
			this.titleLabel.LineVisible = true;
			this.titleLabel.Location = new System.Drawing.Point(0, 0);
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.Size = new System.Drawing.Size(144, 13);
			this.titleLabel.TabIndex = 6;
			this.titleLabel.Text = "AppDomains and Threads";
			// 
			// threadOptionsPanel
			// 
			this.threadOptionsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.threadOptionsPanel.Controls.Add(this.m_AppDomainTrackingRadioGroup);
			this.threadOptionsPanel.Enabled = false;
			this.threadOptionsPanel.Location = new System.Drawing.Point(0, 33);
			this.threadOptionsPanel.Name = "threadOptionsPanel";
			this.threadOptionsPanel.Size = new System.Drawing.Size(386, 90);
			this.threadOptionsPanel.TabIndex = 7;
			this.threadOptionsPanel.Text = "Track AppDomains and Threads";
			this.threadOptionsPanel.UseDisabledStatePainter = false;
			// 
			// m_AppDomainTrackingRadioGroup
			// 
			this.m_AppDomainTrackingRadioGroup.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.threadTrackingBindingSource, "AppDomainThreadTracking", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			this.m_AppDomainTrackingRadioGroup.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_AppDomainTrackingRadioGroup.Location = new System.Drawing.Point(4, 20);
			this.m_AppDomainTrackingRadioGroup.Name = "m_AppDomainTrackingRadioGroup";
			this.m_AppDomainTrackingRadioGroup.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
			this.m_AppDomainTrackingRadioGroup.Properties.Appearance.Options.UseBackColor = true;
			this.m_AppDomainTrackingRadioGroup.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.m_AppDomainTrackingRadioGroup.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
			new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "None"),
			new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "AppDomains only"),
			new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "AppDomains and threads")});
			this.m_AppDomainTrackingRadioGroup.Size = new System.Drawing.Size(378, 65);
			this.m_AppDomainTrackingRadioGroup.TabIndex = 0;
			// 
			// threadTrackingBindingSource
			// 
			this.threadTrackingBindingSource.DataSource = typeof(GaltaVan.Profiler.SessionSettings);
			// 
			// noteLabel
			// 
			this.noteLabel.Appearance.Options.UseTextOptions = true;
			this.noteLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.noteLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
			this.noteLabel.Location = new System.Drawing.Point(0, 127);
			this.noteLabel.Name = "noteLabel";
			this.noteLabel.Size = new System.Drawing.Size(386, 48);
			this.noteLabel.TabIndex = 8;
			this.noteLabel.Text = "NOTE! Thread tracking can consume significant amounts of memory, especially if many short-lived threads are created.";
			// 
			// ThreadTrackingOptionsPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Title = "AppDomains and Threads";
			this.Controls.Add(this.noteLabel);
			this.Controls.Add(this.titleLabel);
			this.Controls.Add(this.threadOptionsPanel);
			this.Name = "ThreadTrackingOptionsPage";
			((System.ComponentModel.ISupportInitialize)(this.threadOptionsPanel)).EndInit();
			this.threadOptionsPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.m_AppDomainTrackingRadioGroup.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.threadTrackingBindingSource)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion Component Designer generated code
		
	}
}
