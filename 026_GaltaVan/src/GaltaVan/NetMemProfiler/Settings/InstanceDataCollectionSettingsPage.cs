/*
 * Settings page that edits instance data collection rules through a CollectionRulesViewModel.
 * Controls bind to the view model, and its PropertyChanged marks the page as changed. Apply copies
 * the view model's rules into the externally supplied collection. Setting DataCollectionRules
 * feeds the view model and refreshes enabled state while m_updatingUI suppresses change
 * notifications. The static helpers turn a rule into a readable sentence.
 */
#region Using directives

using System;
using System.Text;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Base;

using GaltaVan;
using GaltaVan.Collections;
using GaltaVan.ApplicationFramework;
using GaltaVan.Profiler.Memory;
using InstanceDataCollection = GaltaVan.Profiler.Memory.InstanceDataCollection;

using GaltaVan.Profiler.Presenters;
using GaltaVan.Profiler.Memory.Analysis;

using GaltaVan.Profiler.Settings.ViewModels;

#endregion //Using directives

namespace GaltaVan.NetMemProfiler.Settings
{
	public class InstanceDataCollectionSettingsPage : SessionSettingsPage, IInstanceDataCollectionEditor
	{
		private DevExpress.XtraEditors.LabelControl labelControl1;
		private DevExpress.XtraEditors.LabelControl labelControl2;
		private DevExpress.XtraEditors.CheckEdit collectInstanceDataCheckbox;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// The caller's rule collection, written only by DoApply. It stays null until
		/// DataCollectionRules is set, and then Apply does nothing.
		/// </summary>
		private DataCollectionRuleCollection m_collectionRules;
		private DevExpress.XtraEditors.GroupControl rulesGroup;
		/// <summary>
		/// Wraps the view model for the checkbox binding. Its DataSource is assigned in the
		/// constructor, after InitBindings has added the binding.
		/// </summary>
		private SimpleBindingSource m_collectionRulesBinding = new SimpleBindingSource(typeof(CollectionRulesViewModel));
		private CollectionRulesViewModel rulesViewModel = new CollectionRulesViewModel();
		private DevExpress.XtraEditors.LabelControl labelControl3;
		private DevExpress.XtraEditors.TextEdit maxArraySizeEdit;
		private LabelControl labelControl4;
		private LabelControl maxStringSizeLabel;
		private TextEdit maxStringSizeEdit;
		private LabelControl maxStringSizeUnit;
		/// <summary>
		/// True only while DataCollectionRules is being assigned, so checkbox events raised by that
		/// assignment do not report a user change.
		/// </summary>
		private bool m_updatingUI;

		public InstanceDataCollectionSettingsPage()
		{
			InitializeComponent();
			InitBindings();
			this.m_collectionRulesBinding.DataSource = rulesViewModel;
			this.rulesViewModel.PropertyChanged += new PropertyChangedEventHandler(rulesViewModel_PropertyChanged);
		}

		void rulesViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			SettingsFieldChanged();
		}

		protected override void DoApply()
		{
			if (m_collectionRules != null)
			{
				this.m_collectionRules.Assign(this.rulesViewModel.CollectionRules);
			}
		}

		protected override void ScaleCore(float x, float y)
		{
			base.ScaleCore (x, y);

			
		}

		private void InitBindings()
		{
			this.collectInstanceDataCheckbox.DataBindings.Add("Checked", this.m_collectionRulesBinding, "CollectInstanceData");
			// OnValidation pushes the typed size into the view model only when the editor
			// validates, not on every keystroke.
			this.maxStringSizeEdit.DataBindings.Add("EditValue", this.rulesViewModel, "MaxStringSize", true, DataSourceUpdateMode.OnValidation);
			this.maxArraySizeEdit.DataBindings.Add("EditValue", this.rulesViewModel, "MaxArraySize", true, DataSourceUpdateMode.OnValidation);
		}

		protected override void UpdateState()
		{
			// The whole rules group is disabled when collection is off, without clearing the sizes
			// inside it.
			this.rulesGroup.Enabled = this.collectInstanceDataCheckbox.Checked;
		}

		private void UpdateRules()
		{

		}

		public DataCollectionRuleCollection DataCollectionRules
		{
			get
			{
				return m_collectionRules;
			}
			set
			{
				// Assigning the same instance again is a no-op, so it does not reset the view
				// model or refresh the UI.
				if (m_collectionRules != value)
				{
					this.m_updatingUI = true;
					try
					{
						this.m_collectionRules = value;

						this.rulesViewModel.CollectionRules = this.m_collectionRules;

						UpdateState();
					}
					finally
					{
						// Reset in finally so a failure while loading the view model cannot leave
						// change notifications suppressed.
						this.m_updatingUI = false;
					}
				}
			}
		}

		/// <summary>
		/// A single Any entry makes the whole class list read as unrestricted. An empty array
		/// returns false.
		/// </summary>
		private static bool ContainsAnyClass(DataCollectionClass[] collectionClasses)
		{
			for (int i = 0; i < collectionClasses.Length; i++)
				if (collectionClasses[i].ClassType == CollectionClassType.Any)
					return true;

			return false;
		}
		/// <summary>
		/// Joins names with commas and puts "or" before the last. For example, A, B, C gives "A, B
		/// or C", two give "A or B", one gives just its name and an empty array gives "".
		/// </summary>
		private static string BuildClassesString(DataCollectionClass[] collectionClasses)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < collectionClasses.Length; i++)
			{
				DataCollectionClass c = collectionClasses[i];
				if (i > 0)
				{
					if (i == collectionClasses.Length - 1)
					{
						sb.Append(" or ");
					}
					else
					{
						sb.Append(", ");
					}
				}
				sb.Append(c.ToString());
			}
			return sb.ToString();
		}

		private static string BuildRuleText(DataCollectionRule rule)
		{
			// Each collection mode has two sentences. The Any variant omits the type list, and the
			// size-based modes also insert rule.Size.
			DataCollectionClass[] classes = rule.GetClasses();
			bool isAny = ContainsAnyClass(classes);
			switch (rule.DataCollection)
			{
				case InstanceDataCollection.Always:
					if (isAny)
					{
						return "always collect instance data.";
					}
					else
					{
						return string.Format(ProfilerCultureInfo.CurrentCulture, "collect instance data if instance is of type {0}.", BuildClassesString(classes));
					}
				case InstanceDataCollection.AlwaysIfSizeLess:
					if (isAny)
					{
						return string.Format(ProfilerCultureInfo.CurrentCulture, "collect instance data if instance size is less than {0} bytes", rule.Size);
					}
					else
					{
						return string.Format(ProfilerCultureInfo.CurrentCulture, "collect instance data if instance size is less than {0} and the type is {1}.", rule.Size, BuildClassesString(classes));
					}
				case InstanceDataCollection.Never:
					if (isAny)
					{
						return "collect instance data.";
					}
					else
					{
						return string.Format(ProfilerCultureInfo.CurrentCulture, "collect instance data if instance is of type {0}.", BuildClassesString(classes));
					}
				case InstanceDataCollection.NeverIfSizeGreater:
					if (isAny)
					{
						return string.Format(ProfilerCultureInfo.CurrentCulture, "collect instance data if instance size is greater than {0} bytes", rule.Size);
					}
					else
					{
						return string.Format(ProfilerCultureInfo.CurrentCulture, "collect instance data if instance size is greater than {0} and the type is {1}.", rule.Size, BuildClassesString(classes));
					}
				default:
					// Any mode outside the four handled values throws rather than producing text.
					throw new InvalidOperationException("Unexpected data collection rule.");
			} //switch
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only managed components are released, and only when disposing explicitly.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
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
			this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
			this.collectInstanceDataCheckbox = new DevExpress.XtraEditors.CheckEdit();
			this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
			this.rulesGroup = new DevExpress.XtraEditors.GroupControl();
			this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
			this.maxArraySizeEdit = new DevExpress.XtraEditors.TextEdit();
			this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
			this.maxStringSizeLabel = new DevExpress.XtraEditors.LabelControl();
			this.maxStringSizeEdit = new DevExpress.XtraEditors.TextEdit();
			this.maxStringSizeUnit = new DevExpress.XtraEditors.LabelControl();
			((System.ComponentModel.ISupportInitialize)(this.collectInstanceDataCheckbox.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.rulesGroup)).BeginInit();
			this.rulesGroup.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.maxArraySizeEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.maxStringSizeEdit.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// labelControl1
			// 
			this.labelControl1.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.labelControl1.LineVisible = true;
			this.labelControl1.Location = new System.Drawing.Point(0, 0);
			this.labelControl1.Name = "labelControl1";
			this.labelControl1.Size = new System.Drawing.Size(138, 13);
			this.labelControl1.TabIndex = 3;
			this.labelControl1.Text = "Instance Data Collection";
			// 
			// collectInstanceDataCheckbox
			// 
			this.collectInstanceDataCheckbox.Location = new System.Drawing.Point(0, 26);
			this.collectInstanceDataCheckbox.Name = "collectInstanceDataCheckbox";
			this.collectInstanceDataCheckbox.Properties.Caption = "Collect instance data at snapshots";
			this.collectInstanceDataCheckbox.Size = new System.Drawing.Size(236, 19);
			this.collectInstanceDataCheckbox.TabIndex = 4;
			this.collectInstanceDataCheckbox.CheckedChanged += new System.EventHandler(this.collectInstanceDataCheckbox_CheckedChanged);
			// 
			// labelControl2
			// 
			this.labelControl2.Location = new System.Drawing.Point(20, 44);
			this.labelControl2.Name = "labelControl2";
			this.labelControl2.Size = new System.Drawing.Size(217, 13);
			this.labelControl2.TabIndex = 5;
			this.labelControl2.Text = "(allows instance field values to be presented)";
			// 
			// rulesGroup
			// 
			this.rulesGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.rulesGroup.Controls.Add(this.labelControl3);
			this.rulesGroup.Controls.Add(this.maxArraySizeEdit);
			this.rulesGroup.Controls.Add(this.labelControl4);
			this.rulesGroup.Controls.Add(this.maxStringSizeLabel);
			this.rulesGroup.Controls.Add(this.maxStringSizeEdit);
			this.rulesGroup.Controls.Add(this.maxStringSizeUnit);
			this.rulesGroup.Location = new System.Drawing.Point(18, 68);
			this.rulesGroup.Name = "rulesGroup";
			this.rulesGroup.Size = new System.Drawing.Size(386, 286);
			this.rulesGroup.TabIndex = 13;
			this.rulesGroup.Text = "Instance data collection rules";
			this.rulesGroup.UseDisabledStatePainter = false;
			// 
			// labelControl3
			// 
			this.labelControl3.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.labelControl3.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.labelControl3.Location = new System.Drawing.Point(8, 58);
			this.labelControl3.Name = "labelControl3";
			this.labelControl3.Size = new System.Drawing.Size(176, 26);
			this.labelControl3.TabIndex = 27;
			this.labelControl3.Text = "Maximum size of array instance data (not including references)";
			// 
			// maxArraySizeEdit
			// 
			this.maxArraySizeEdit.Location = new System.Drawing.Point(221, 62);
			this.maxArraySizeEdit.Name = "maxArraySizeEdit";
			this.maxArraySizeEdit.Properties.Appearance.Options.UseTextOptions = true;
			this.maxArraySizeEdit.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
			this.maxArraySizeEdit.Properties.DisplayFormat.FormatString = "N0";
			this.maxArraySizeEdit.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.maxArraySizeEdit.Properties.Mask.EditMask = "N0";
			this.maxArraySizeEdit.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
			this.maxArraySizeEdit.Size = new System.Drawing.Size(100, 20);
			this.maxArraySizeEdit.TabIndex = 28;
			// 
			// labelControl4
			// 
			this.labelControl4.Location = new System.Drawing.Point(327, 66);
			this.labelControl4.Name = "labelControl4";
			this.labelControl4.Size = new System.Drawing.Size(27, 13);
			this.labelControl4.TabIndex = 29;
			this.labelControl4.Text = "bytes";
			// 
			// maxStringSizeLabel
			// 
			this.maxStringSizeLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.maxStringSizeLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.maxStringSizeLabel.Location = new System.Drawing.Point(8, 32);
			this.maxStringSizeLabel.Name = "maxStringSizeLabel";
			this.maxStringSizeLabel.Size = new System.Drawing.Size(207, 13);
			this.maxStringSizeLabel.TabIndex = 24;
			this.maxStringSizeLabel.Text = "Maximum size of string instance data:";
			// 
			// maxStringSizeEdit
			// 
			this.maxStringSizeEdit.Location = new System.Drawing.Point(221, 29);
			this.maxStringSizeEdit.Name = "maxStringSizeEdit";
			this.maxStringSizeEdit.Properties.Appearance.Options.UseTextOptions = true;
			this.maxStringSizeEdit.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
			this.maxStringSizeEdit.Properties.DisplayFormat.FormatString = "N0";
			this.maxStringSizeEdit.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.maxStringSizeEdit.Properties.Mask.EditMask = "N0";
			this.maxStringSizeEdit.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
			this.maxStringSizeEdit.Size = new System.Drawing.Size(100, 20);
			this.maxStringSizeEdit.TabIndex = 25;
			// 
			// maxStringSizeUnit
			// 
			this.maxStringSizeUnit.Location = new System.Drawing.Point(327, 33);
			this.maxStringSizeUnit.Name = "maxStringSizeUnit";
			this.maxStringSizeUnit.Size = new System.Drawing.Size(27, 13);
			this.maxStringSizeUnit.TabIndex = 26;
			this.maxStringSizeUnit.Text = "bytes";
			// 
			// InstanceDataCollectionSettingsPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Caption = "Instance Data Collection";
			this.Controls.Add(this.rulesGroup);
			this.Controls.Add(this.labelControl2);
			this.Controls.Add(this.labelControl1);
			this.Controls.Add(this.collectInstanceDataCheckbox);
			this.Name = "InstanceDataCollectionSettingsPage";
			this.Size = new System.Drawing.Size(404, 354);
			((System.ComponentModel.ISupportInitialize)(this.collectInstanceDataCheckbox.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.rulesGroup)).EndInit();
			this.rulesGroup.ResumeLayout(false);
			this.rulesGroup.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.maxArraySizeEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.maxStringSizeEdit.Properties)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Updates enabled state and raises Changed only for user toggles, not during the
		/// programmatic assignment in DataCollectionRules.
		/// </summary>
		private void collectInstanceDataCheckbox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (!this.m_updatingUI)
			{
				UpdateState();
				RaiseChanged();
			}
		}
	}
}
