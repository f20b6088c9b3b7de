/*
 * A fixed-size modal dialog that offers a choice between two radio options and an optional text
 * value limited by a regular-expression mask, plus a message that can show a date. Callers read
 * and set the choice and the text through properties, subscribe to t to veto OK, and close the
 * dialog through the Fnl interface.
 */
namespace l
{
	using DevExpress.Utils;
	using DevExpress.XtraEditors;
	using DevExpress.XtraEditors.Controls;
	using DevExpress.XtraEditors.Mask;
	using GaltaVan.NetMemProfiler.Controls;
	using GaltaVan.NetMemProfiler.Presenters;
	using GaltaVan.NetMemProfiler.RealTime.Presenters;
	using GaltaVan.NetMemProfiler.ViewModels;
	using GaltaVan.NetMemProfiler.Views;
	using GaltaVan.NetMemProfiler.Visualization;
	using GaltaVan.NetMemProfiler.Visualization.Wpf;
	using GaltaVan.NetMemProfiler.Wizards.Views;
	using GaltaVan.Profiler.Presenters;
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Threading;
	using System.Windows.Forms;

	public class FhA : Form, Fnl
    {
		private CancelEventHandler okClicking;
		private IContainer components;
		private Button cancelButton;
		private Button okButton;
		private LabelControl infoLabel;
		private LabelControl messageLabel;
		private LinkLabel helpLinkLabel;
		private TextEdit valueTextEdit;
		private LabelControl valueLabel;
		private LabelControl firstOptionLabel;
		private CheckEdit firstOptionCheckEdit;
		private CheckEdit secondOptionCheckEdit;
		private PanelControl buttonPanel;

		public FhA()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// With a date, the message is formatted with the profiler's current culture; with null, a
		/// fixed message is used instead.
		/// </summary>
		public void ss(DateTime? date)
		{
			if (date.HasValue)
			{
				this.messageLabel.Text = string.Format(ProfilerCultureInfo.CurrentCulture, Fng.W(7, 1030887745, typeof(IWpfImageResolver)), new object[] { date });
			}
			else
			{
				this.messageLabel.Text = TypeGcPlotter.M(1142506188, 4, 8);
			}
		}

		/// <summary>
		/// The getter returns FhJ.l when the first radio is checked and FhJ.K otherwise. The setter
		/// acts only on those two values and leaves the radios unchanged for any other. Both radios
		/// use RadioGroupIndex 0, so checking one clears the other.
		/// </summary>
		public FhJ g
		{
			get
			{
				if (this.firstOptionCheckEdit.Checked)
				{
					return FhJ.l;
				}
				return FhJ.K;
			}
			set
			{
				if (value == FhJ.l)
				{
					this.firstOptionCheckEdit.Checked = true;
				}
				else if (value == FhJ.K)
				{
					this.secondOptionCheckEdit.Checked = true;
				}
			}
		}

		/// <summary>
		/// n and R always read false and ignore writes.
		/// </summary>
		public bool n
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public bool R
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		/// <summary>
		/// One flag enables or disables both the second radio and the text field, but the getter
		/// reports only the radio.
		/// </summary>
		public bool x
		{
			get
			{
				return this.secondOptionCheckEdit.Enabled;
			}
			set
			{
				this.secondOptionCheckEdit.Enabled = value;
				this.valueTextEdit.Enabled = value;
			}
		}

		public string j
		{
			get
			{
				return this.valueTextEdit.Text;
			}
			set
			{
				this.valueTextEdit.Text = value;
			}
		}

		/// <summary>
		/// Each accessor retries its compare-exchange until no other thread has replaced the field
		/// between the read and the swap, so concurrent subscriptions are not lost.
		/// </summary>
		public event CancelEventHandler t
		{
			add
			{
				CancelEventHandler handler = this.okClicking;
				while (true)
				{
					CancelEventHandler comparand = handler;
					CancelEventHandler handler3 = (CancelEventHandler)Delegate.Combine(comparand, value);
					handler = Interlocked.CompareExchange<CancelEventHandler>(ref this.okClicking, handler3, comparand);
					if (ReferenceEquals(handler, comparand))
					{
						return;
					}
				}
			}
			remove
			{
				CancelEventHandler handler = this.okClicking;
				while (true)
				{
					CancelEventHandler comparand = handler;
					CancelEventHandler handler3 = (CancelEventHandler)Delegate.Remove(comparand, value);
					handler = Interlocked.CompareExchange<CancelEventHandler>(ref this.okClicking, handler3, comparand);
					if (ReferenceEquals(handler, comparand))
					{
						return;
					}
				}
			}
		}

		private void OnOkButtonClick(object sender, EventArgs args)
		{
			// All handlers share one CancelEventArgs, so whatever Cancel holds after the last
			// handler decides whether OK closes the dialog.
			CancelEventArgs e = new CancelEventArgs();
			if (this.okClicking != null)
			{
				this.okClicking(this, e);
			}
			if (!e.Cancel)
			{
				this.DialogResult = DialogResult.OK;
			}
		}

		private void OnHelpLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs args)
		{
			Fhu.Dq();
		}

		protected override void Dispose(bool disposing)
		{
			// components is disposed only on an explicit dispose, not from a finalizer.
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager c2 = new ComponentResourceManager(typeof(FhA));
			this.cancelButton = new Button();
			this.okButton = new Button();
			this.infoLabel = new LabelControl();
			this.messageLabel = new LabelControl();
			this.helpLinkLabel = new LinkLabel();
			this.valueTextEdit = new TextEdit();
			this.valueLabel = new LabelControl();
			this.firstOptionLabel = new LabelControl();
			this.firstOptionCheckEdit = new CheckEdit();
			this.secondOptionCheckEdit = new CheckEdit();
			this.buttonPanel = new PanelControl();
			((ISupportInitialize)this.valueTextEdit.Properties).BeginInit();
			((ISupportInitialize)this.firstOptionCheckEdit.Properties).BeginInit();
			((ISupportInitialize)this.secondOptionCheckEdit.Properties).BeginInit();
			((ISupportInitialize)this.buttonPanel).BeginInit();
			this.buttonPanel.SuspendLayout();
			base.SuspendLayout();
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.FlatStyle = FlatStyle.System;
			this.cancelButton.Location = new Point(0x17a, 10);
			this.cancelButton.Name = IgnoreAnalysisIssuePresenter.H(null, 2, 1002962971);
			this.cancelButton.Size = new Size(0x4b, 0x17);
			this.cancelButton.TabIndex = 8;
			this.cancelButton.Text = Fng.W(7, 1030887444, typeof(CallStacksAndMethodsPresenter.nm));
			this.okButton.FlatStyle = FlatStyle.System;
			this.okButton.Location = new Point(0x129, 10);
			this.okButton.Name = SortableProfilerBrowserViewModel.f(11, 7, '¾', 976197981);
			this.okButton.Size = new Size(0x4b, 0x17);
			this.okButton.TabIndex = 7;
			this.okButton.Text = TypeGcPlotter.M(1142505796, 5, 1);
			this.okButton.Click += new EventHandler(this.OnOkButtonClick);
			this.infoLabel.AllowHtmlString = true;
			this.infoLabel.Location = new Point(12, 12);
			this.infoLabel.Name = Fng.W(0, 1030887448, typeof(GaltaVan.NetMemProfiler.Controls.BaseForm));
			this.infoLabel.Size = new Size(0x189, 15);
			this.infoLabel.TabIndex = 0;
			this.infoLabel.Text = SortableProfilerBrowserViewModel.f(7, 6, ',', 976197984);
			this.messageLabel.AllowHtmlString = true;
			this.messageLabel.Appearance.TextOptions.WordWrap = WordWrap.NoWrap;
			this.messageLabel.AutoSizeMode = LabelAutoSizeMode.Vertical;
			this.messageLabel.Location = new Point(12, 0x20);
			this.messageLabel.Name = TypeGcPlotter.M(1142506338, 6, 7);
			this.messageLabel.Size = new Size(0x1b9, 0x2a);
			this.messageLabel.TabIndex = 1;
			this.messageLabel.Text = ReferrersNode.NodeKey.o(600316538, 25, null, 7);
			this.helpLinkLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.helpLinkLabel.AutoSize = true;
			this.helpLinkLabel.LinkArea = new LinkArea(0x1f, 40);
			this.helpLinkLabel.Location = new Point(12, 0x27);
			this.helpLinkLabel.Name = ReferrersNode.NodeKey.o(600316595, 11, null, 5);
			this.helpLinkLabel.Size = new Size(0x174, 0x11);
			this.helpLinkLabel.TabIndex = 9;
			this.helpLinkLabel.TabStop = true;
			this.helpLinkLabel.Text = EdgeAppearance.R(null, 696939091, 1);
			this.helpLinkLabel.UseCompatibleTextRendering = true;
			this.helpLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.OnHelpLinkLabelLinkClicked);
			this.valueTextEdit.Location = new Point(0x1c, 0xa5);
			this.valueTextEdit.Name = IgnoreAnalysisIssuePresenter.H(null, 2, 1002962975);
			this.valueTextEdit.Properties.Mask.EditMask = EdgeAppearance.R(null, 696939243, 3);
			this.valueTextEdit.Properties.Mask.MaskType = MaskType.RegEx;
			this.valueTextEdit.Properties.Mask.ShowPlaceHolders = false;
			this.valueTextEdit.Size = new Size(0xff, 20);
			this.valueTextEdit.TabIndex = 6;
			this.valueLabel.Appearance.TextOptions.VAlignment = VertAlignment.Top;
			this.valueLabel.Appearance.TextOptions.WordWrap = WordWrap.NoWrap;
			this.valueLabel.AutoSizeMode = LabelAutoSizeMode.Vertical;
			this.valueLabel.Location = new Point(0x1c, 0x92);
			this.valueLabel.Name = IgnoreAnalysisIssuePresenter.H(null, 2, 1002962963);
			this.valueLabel.Size = new Size(0x16d, 13);
			this.valueLabel.TabIndex = 5;
			this.valueLabel.Text = GaltaVan.WinInterop.AdvApi.Constants.K('£', 1, 1107787581);
			this.firstOptionLabel.Appearance.TextOptions.VAlignment = VertAlignment.Top;
			this.firstOptionLabel.Appearance.TextOptions.WordWrap = WordWrap.NoWrap;
			this.firstOptionLabel.AutoSizeMode = LabelAutoSizeMode.Vertical;
			this.firstOptionLabel.Location = new Point(0x1c, 0x6c);
			this.firstOptionLabel.Name = AbandonedSessionFilesForm.C(1655562829, 2, '¡');
			this.firstOptionLabel.Size = new Size(0x16d, 13);
			this.firstOptionLabel.TabIndex = 3;
			this.firstOptionLabel.Text = Fnd.Q(4L, 4, 4, 1407774303);
			this.firstOptionCheckEdit.EditValue = true;
			this.firstOptionCheckEdit.Location = new Point(10, 0x59);
			this.firstOptionCheckEdit.Name = TypeGcPlotter.M(1142505806, 0, 6);
			this.firstOptionCheckEdit.Properties.Appearance.Font = new Font(AbandonedSessionFilesForm.C(1655562830, 5, '\u0090'), 8.25f, FontStyle.Bold);
			this.firstOptionCheckEdit.Properties.Appearance.Options.UseFont = true;
			this.firstOptionCheckEdit.Properties.Caption = ReferrersNode.NodeKey.o(600316606, 7, null, 4);
			this.firstOptionCheckEdit.Properties.CheckStyle = CheckStyles.Radio;
			this.firstOptionCheckEdit.Properties.RadioGroupIndex = 0;
			this.firstOptionCheckEdit.Size = new Size(0xe7, 0x13);
			this.firstOptionCheckEdit.TabIndex = 2;
			this.secondOptionCheckEdit.Location = new Point(10, 0x7f);
			this.secondOptionCheckEdit.Name = TypeGcPlotter.M(1142505804, 13, 0);
			this.secondOptionCheckEdit.Properties.Appearance.Font = new Font(AbandonedSessionFilesForm.C(1655562831, 4, '-'), 8.25f, FontStyle.Bold);
			this.secondOptionCheckEdit.Properties.Appearance.Options.UseFont = true;
			this.secondOptionCheckEdit.Properties.Caption = ReferrersNode.NodeKey.o(600316254, 20, null, 4);
			this.secondOptionCheckEdit.Properties.CheckStyle = CheckStyles.Radio;
			this.secondOptionCheckEdit.Properties.RadioGroupIndex = 0;
			this.secondOptionCheckEdit.Size = new Size(0x11f, 0x13);
			this.secondOptionCheckEdit.TabIndex = 4;
			this.secondOptionCheckEdit.TabStop = false;
			this.buttonPanel.Appearance.BackColor = SystemColors.Control;
			this.buttonPanel.Appearance.Options.UseBackColor = true;
			this.buttonPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.buttonPanel.Controls.Add(this.helpLinkLabel);
			this.buttonPanel.Controls.Add(this.okButton);
			this.buttonPanel.Controls.Add(this.cancelButton);
			this.buttonPanel.Dock = DockStyle.Bottom;
			this.buttonPanel.Location = new Point(0, 290);
			this.buttonPanel.Name = Fnd.Q(1L, 5, 3, 1407774230);
			this.buttonPanel.Size = new Size(0x1d9, 60);
			this.buttonPanel.TabIndex = 10;
			base.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = SystemColors.Window;
			base.CancelButton = this.cancelButton;
			base.ClientSize = new Size(0x1d9, 350);
			base.Controls.Add(this.valueTextEdit);
			base.Controls.Add(this.valueLabel);
			base.Controls.Add(this.firstOptionLabel);
			base.Controls.Add(this.firstOptionCheckEdit);
			base.Controls.Add(this.secondOptionCheckEdit);
			base.Controls.Add(this.infoLabel);
			base.Controls.Add(this.messageLabel);
			base.Controls.Add(this.buttonPanel);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.Icon = (Icon)c2.GetObject(SortableProfilerBrowserViewModel.f(4, 6, '¥', 976197946));
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = Fnd.Q(3L, 3, 6, 1407774223);
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Text = ReferrersNode.NodeKey.o(600316161, 31, null, 2);
			((ISupportInitialize)this.valueTextEdit.Properties).EndInit();
			((ISupportInitialize)this.firstOptionCheckEdit.Properties).EndInit();
			((ISupportInitialize)this.secondOptionCheckEdit.Properties).EndInit();
			((ISupportInitialize)this.buttonPanel).EndInit();
			this.buttonPanel.ResumeLayout(false);
			this.buttonPanel.PerformLayout();
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		void Fnl.P()
		{
			this.Close();
		}
	}
}
