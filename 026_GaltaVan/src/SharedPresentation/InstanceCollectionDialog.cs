/*
 * Edits an ordered list of instance data collection rules, showing one RuleRow panel per rule and
 * a list of class names that can be added to the selected rule. UpdateDataCollectionRuleSize
 * builds and stacks the panels, and SelectedRule highlights one of them; ruleSet and rulePanels
 * share one index, which selectedRule points into. Setting Profiler refills the class list from
 * the session's managed types. SetRules loads rules in, and CloneRules hands out a copy. When the
 * dialog closes with OK, each row's size is validated first.
 */
using System.Drawing;
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;

using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.UI;

using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;

namespace SharedPresentation
{
	public class InstanceCollectionDialog : DialogBase
	{
		private GroupBox gbRuleSet;
		private Button okButton;
		private Button cancelButton;
		private IContainer components;
		private Panel rulesBox;
		private Panel placeHolderPanel;
		private Label label1;
		private TextBox valueEdit;
		private ComboBox typeComboBox;
		private ListBox classes;
		private ClassFilterBox typeEdit;
		private CheckBox subTypesCheckBox;
		private Button deleteRuleButton;
		private Button moveRuleDownButton;
		private Button moveRuleUpButton;
		private Button addRuleButton;
		private ErrorProvider errorProvider;
		private Button removeClassesButton;
		private Button addClassesButton;
		private Label messageLabel;
		private ListView UnmonitoredTypesList;
		private System.Windows.Forms.ColumnHeader typeName;

		private ProfilerSession profilerSession;

		/// <summary>
		/// Reentrancy guard shared by classList_SelectedIndexChanged and typeEdit_TextChanged.
		/// Without it, each handler's change to the other control would fire the opposite handler,
		/// and that handler would undo the change.
		/// </summary>
		private bool isUnmodifiedChanged;

		/// <summary>
		/// RuleRow panels, where entry i shows ruleSet[i]. The list can hold more panels than there
		/// are rules: the extras are detached from rulesBox but kept for reuse.
		/// </summary>
		private System.Collections.ArrayList rulePanels = new System.Collections.ArrayList();
		private DataCollectionRuleCollection ruleSet = new DataCollectionRuleCollection();

		/// <summary>
		/// -1 means no rule is selected; otherwise it is an index into both ruleSet and rulePanels.
		/// </summary>
		private int selectedRule = -1;

		public InstanceCollectionDialog()
		{
			InitializeComponent();
			// The placeholder panel only serves as a layout template. RuleRow copies its size and
			// its child controls' bounds, so it is removed from view while its controls stay in
			// use.
			this.rulesBox.Controls.Remove(placeHolderPanel);
			// No window handle exists yet, so text is not measured here; OnHandleCreated runs this
			// again once the handle is available.
			Init_Types_View();
		}

		protected override void ScaleControl(SizeF virtualSize, System.Windows.Forms.BoundsSpecified requestedBounds)
		{
			base.ScaleControl(virtualSize, requestedBounds);
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated (e);
			Init_Types_View();

			// On every idle cycle the add/remove buttons are re-aligned beside the selected rule.
			// The handler is removed again in OnHandleDestroyed, using an equal delegate, so the
			// static event stops referencing this form.
			Application.Idle += new EventHandler(Application_Idle);
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			Application.Idle -= new EventHandler(Application_Idle);
			base.OnHandleDestroyed (e);
		}

		// Fills the class list with the predefined classes followed by the types known to the profiler session.
		private void Init_Types_View()
		{
			GaltaVan.Metadata.NameProvider np = GaltaVan.NetMemProfiler.App.MainApp.GetInstance().GetProfiler().NameProvider;

			UnmonitoredTypesList.BeginUpdate();
			UnmonitoredTypesList.Items.Clear();
			int maxItemWidth = 0;
			// A using statement accepts null, so with no handle g is null and every width
			// measurement below is skipped.
			using (Graphics g = IsHandleCreated ? Graphics.FromHwnd(Handle) : null) // Don't create a Graphics instance if window handle hasn't been created.
			{
				ListViewItem[] items = new ListViewItem[classTypes.Length];
				for (int i = 0; i < items.Length; i++)
				{
					items[i] = new ListViewItem(classTypes[i].ToString());
					if (g != null)
					{
						SizeF size = g.MeasureString(classTypes[i].ToString(), UnmonitoredTypesList.Font);

						if (size.Width > maxItemWidth)
							maxItemWidth = (int)size.Width;
					}
				}

				UnmonitoredTypesList.Items.AddRange(items);

				// Without a session, only the predefined classes are listed and the column width
				// is left as designed.
				if (profilerSession != null)
				{
					ManagedType[] list = profilerSession.GetManagedTypes();

					ArrayList nameList = new ArrayList(list.Length);
					for (int i = 0; i < list.Length; ++i)
					{
						StdManagedType type = list[i] as StdManagedType;
						if (type != null)
						{
							// Names are built as namespace plus "." plus nested name; for example,
							// "System.IO" and "File" give "System.IO.File", and an empty namespace
							// yields just the nested name.
							string fullName = np.GetNamespace(type);

							if (fullName.Length > 0)
							{
								if ((fullName[0] == '<') && (fullName.IndexOf('>') >= 0))
								{	// Compiler generated namespace, never monitor this
									continue;
								}
								fullName += ".";
							}
							string name = np.GetNestedName(type);
							if (name.Length == 0)
							{	// No name, cannot monitor
								continue;
							}
							if ((name[0] == '<') && (name.IndexOf('>') >= 0))
							{	// Compiler generated type name, never monitor this
								continue;
							}
							fullName += name;
							nameList.Add(fullName);
							if (g != null)
							{
								SizeF size = g.MeasureString(fullName, UnmonitoredTypesList.Font);

								if (size.Width > maxItemWidth)
									maxItemWidth = (int)size.Width;
							}
						}
					}

					// Only the session types are sorted, so the predefined classes added above
					// stay at the top of the list.
					nameList.Sort();

					items = new ListViewItem[nameList.Count];
					for (int i = 0; i < nameList.Count; ++i)
					{
						items[i] = new ListViewItem(nameList[i].ToString());
					}

					UnmonitoredTypesList.Items.AddRange(items);

					// The 8 pixels of padding keep the longest measured name from touching the
					// column edge.
					if (maxItemWidth > 0)
						UnmonitoredTypesList.Columns[0].Width = maxItemWidth + 8;

					typeEdit.AddTypes((string[])nameList.ToArray(typeof(string)));
				}

				UnmonitoredTypesList.EndUpdate();
			}
		}

		/// <summary>
		/// The profiler session used to obtain type information.
		/// </summary>
		public ProfilerSession Profiler
		{
			get
			{
				return profilerSession;
			}
			set
			{
				profilerSession = value;
				Init_Types_View();
			}
		}

		/// <summary>
		/// Moves the add/remove buttons so that their combined vertical center lines up with the
		/// selected panel. Both centers are computed in screen coordinates, which keeps the result
		/// correct while rulesBox is scrolled. For example, a panel at Y 200 with height 116 has
		/// its center at 258. With the add button at 148 and the remove button at 174 (height 23),
		/// the buttons' center is (148+197)/2 = 172, so both buttons move down 86. On later idle
		/// calls the offset is 0.
		/// </summary>
		private void UpdateRuleSelection()
		{
			if (selectedRule >= 0)
			{
				// Center the add/remove class buttons beside the selected rule
				RuleRow panel = (RuleRow)rulePanels[selectedRule];
				Point panelLocation = panel.Parent.PointToScreen(panel.Location);
				int panelCenter = panelLocation.Y + panel.Height / 2;
				Point addLocation = addClassesButton.Parent.PointToScreen(addClassesButton.Location);
				Point removeLocation = removeClassesButton.Parent.PointToScreen(removeClassesButton.Location);
				int buttonsCenter = (addLocation.Y + (removeLocation.Y + removeClassesButton.Height)) / 2;
				int offset = panelCenter - buttonsCenter;
				addClassesButton.Top += offset;
				removeClassesButton.Top += offset;

				messageLabel.Visible = false;
				addClassesButton.Visible = true;
				removeClassesButton.Visible = true;
			}
			else
			{
				messageLabel.Visible = true;
				addClassesButton.Visible = false;
				removeClassesButton.Visible = false;
			}
		}

		/// <summary>
		/// The setter does not range-check. UpdateRuleSelection casts rulePanels[selectedRule], so
		/// the value must be -1 or less than rulePanels.Count.
		/// </summary>
		private int SelectedRule
		{
			get
			{
				return selectedRule;
			}
			set
			{
				selectedRule = value;
				for (int i = 0; i < ruleSet.Count && i < rulePanels.Count; i++)
				{
					if (selectedRule == i)
					{
						((Panel)rulePanels[i]).BorderStyle = BorderStyle.FixedSingle;
					}
					else
					{
						((Panel)rulePanels[i]).BorderStyle = BorderStyle.None;
					}
				}
				UpdateRuleSelection();
			}
		}

		/// <summary>
		/// Rebinds existing panels to their rules in order, creates panels for any extra rules, and
		/// stacks them top to bottom with a 3D-border gap above each. For example, with a border of
		/// 2 and a height of 116, the panels get tops 2 and 120. The scroll position is reset first
		/// so those Top values are in unscrolled coordinates.
		/// </summary>
		private void UpdateDataCollectionRuleSize()
		{
			rulesBox.SuspendLayout();
			rulesBox.AutoScrollPosition = new System.Drawing.Point(0, 0);

			int posY = 0;
			int border = SystemInformation.Border3DSize.Height;

			for (int i = 0; i < ruleSet.Count; i++)
			{
				RuleRow panel;
				if (i < rulePanels.Count)
				{
					panel = (RuleRow)rulePanels[i];
					panel.Rule = ruleSet[i];
				}
				else
				{
					panel = new RuleRow(this, ruleSet[i]); // create a new panel
					panel.FocusRequested += new EventHandler(panel_SelectedRuleChanged);
					rulePanels.Add(panel);
				}
				panel.Top = posY + border;
				posY = panel.Bottom;

				if (panel.Parent != rulesBox)
				{
					rulesBox.Controls.Add(panel);
				}
			}

			// Panels beyond the rule count are detached but stay in rulePanels for later reuse.
			for (int i = ruleSet.Count; i < rulePanels.Count; i++)
			{
				RuleRow panel = (RuleRow)rulePanels[i];
				if (panel.Parent == rulesBox)
				{
					rulesBox.Controls.Remove(panel);
				}
			}
			// After a delete, this clamps the selection to the last remaining rule, or to -1 when
			// none are left, which hides the add/remove buttons.
			if (SelectedRule >= ruleSet.Count)
			{
				SelectedRule = ruleSet.Count - 1;
			}
			rulesBox.ResumeLayout();
		}

		public void SetRules(DataCollectionRuleCollection newRuleSet)
		{
			// Rows are refreshed afterwards, so existing panels are rebound to the new contents.
			this.ruleSet.Assign (newRuleSet);
			UpdateDataCollectionRuleSize ();
			SelectedRule = ruleSet.Count > 0 ? 0 : -1;
		}

		public DataCollectionRuleCollection CloneRules()
		{
			// Returns ruleSet.Clone() rather than the live collection that the row panels keep
			// editing.
			return ruleSet.Clone();
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing (e);
			// Validate is called on every row, even after one has failed, so each invalid row
			// shows its own error marker; any failure keeps the dialog open.
			if ( DialogResult == DialogResult.OK )
			{
				// Only validate when closing
				for (int i = 0 ; i < ruleSet.Count && i < rulePanels.Count ; i ++)
				{
					RuleRow panel = (RuleRow)rulePanels[i];
					if ( ! panel.Validate () )
						e.Cancel = true;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose(disposing);
		}


		#region VS generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.gbRuleSet = new System.Windows.Forms.GroupBox();
			this.UnmonitoredTypesList = new System.Windows.Forms.ListView();
			this.typeName = new System.Windows.Forms.ColumnHeader();
			this.rulesBox = new System.Windows.Forms.Panel();
			this.messageLabel = new System.Windows.Forms.Label();
			this.removeClassesButton = new System.Windows.Forms.Button();
			this.addClassesButton = new System.Windows.Forms.Button();
			this.placeHolderPanel = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.valueEdit = new System.Windows.Forms.TextBox();
			this.typeComboBox = new System.Windows.Forms.ComboBox();
			this.classes = new System.Windows.Forms.ListBox();
			this.deleteRuleButton = new System.Windows.Forms.Button();
			this.moveRuleDownButton = new System.Windows.Forms.Button();
			this.moveRuleUpButton = new System.Windows.Forms.Button();
			this.addRuleButton = new System.Windows.Forms.Button();
			this.subTypesCheckBox = new System.Windows.Forms.CheckBox();
			this.typeEdit = new ClassFilterBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.gbRuleSet.SuspendLayout();
			this.rulesBox.SuspendLayout();
			this.placeHolderPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// gbRuleSet
			// 
			this.gbRuleSet.Controls.Add(this.UnmonitoredTypesList);
			this.gbRuleSet.Controls.Add(this.rulesBox);
			this.gbRuleSet.Controls.Add(this.deleteRuleButton);
			this.gbRuleSet.Controls.Add(this.moveRuleDownButton);
			this.gbRuleSet.Controls.Add(this.moveRuleUpButton);
			this.gbRuleSet.Controls.Add(this.addRuleButton);
			this.gbRuleSet.Controls.Add(this.subTypesCheckBox);
			this.gbRuleSet.Controls.Add(this.typeEdit);
			this.gbRuleSet.Location = new System.Drawing.Point(10, 12);
			this.gbRuleSet.Name = "gbRuleSet";
			this.gbRuleSet.Size = new System.Drawing.Size(606, 400);
			this.gbRuleSet.TabIndex = 0;
			this.gbRuleSet.TabStop = false;
			this.gbRuleSet.Enter += new System.EventHandler(this.groupBox1_Enter);
			// 
			// UnmonitoredTypesList
			// 
			this.UnmonitoredTypesList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.typeName});
			this.UnmonitoredTypesList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.UnmonitoredTypesList.Location = new System.Drawing.Point(406, 52);
			this.UnmonitoredTypesList.Name = "UnmonitoredTypesList";
			this.UnmonitoredTypesList.Size = new System.Drawing.Size(190, 276);
			this.UnmonitoredTypesList.TabIndex = 2;
			this.UnmonitoredTypesList.UseCompatibleStateImageBehavior = false;
			this.UnmonitoredTypesList.View = System.Windows.Forms.View.Details;
			this.UnmonitoredTypesList.SelectedIndexChanged += new System.EventHandler(this.classList_SelectedIndexChanged);
			// 
			// typeName
			// 
			this.typeName.Text = "Class";
			this.typeName.Width = 185;
			// 
			// rulesBox
			// 
			this.rulesBox.AutoScroll = true;
			this.rulesBox.Controls.Add(this.messageLabel);
			this.rulesBox.Controls.Add(this.removeClassesButton);
			this.rulesBox.Controls.Add(this.addClassesButton);
			this.rulesBox.Controls.Add(this.placeHolderPanel);
			this.rulesBox.Location = new System.Drawing.Point(4, 30);
			this.rulesBox.Name = "rulesBox";
			this.rulesBox.Size = new System.Drawing.Size(398, 298);
			this.rulesBox.TabIndex = 0;
			// 
			// messageLabel
			// 
			this.messageLabel.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.messageLabel.Location = new System.Drawing.Point(6, 8);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(284, 52);
			this.messageLabel.TabIndex = 0;
			this.messageLabel.Text = "Click on \"Add rule\" to add an instance collection rule";
			// 
			// removeClassesButton
			// 
			this.removeClassesButton.Location = new System.Drawing.Point(302, 74);
			this.removeClassesButton.Name = "removeClassesButton";
			this.removeClassesButton.Size = new System.Drawing.Size(70, 23);
			this.removeClassesButton.TabIndex = 3;
			this.removeClassesButton.Text = "=>";
			this.removeClassesButton.Click += new System.EventHandler(this.removeClassesButton_Click);
			// 
			// addClassesButton
			// 
			this.addClassesButton.Location = new System.Drawing.Point(302, 48);
			this.addClassesButton.Name = "addClassesButton";
			this.addClassesButton.Size = new System.Drawing.Size(70, 23);
			this.addClassesButton.TabIndex = 2;
			this.addClassesButton.Text = "<=";
			this.addClassesButton.Click += new System.EventHandler(this.addClassesButton_Click);
			// 
			// placeHolderPanel
			// 
			this.placeHolderPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.placeHolderPanel.Controls.Add(this.label1);
			this.placeHolderPanel.Controls.Add(this.valueEdit);
			this.placeHolderPanel.Controls.Add(this.typeComboBox);
			this.placeHolderPanel.Controls.Add(this.classes);
			this.placeHolderPanel.Location = new System.Drawing.Point(4, 114);
			this.placeHolderPanel.Name = "placeHolderPanel";
			this.placeHolderPanel.Size = new System.Drawing.Size(290, 116);
			this.placeHolderPanel.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Location = new System.Drawing.Point(72, 34);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(36, 14);
			this.label1.TabIndex = 2;
			this.label1.Text = "bytes";
			// 
			// valueEdit
			// 
			this.valueEdit.Location = new System.Drawing.Point(2, 30);
			this.valueEdit.Name = "valueEdit";
			this.valueEdit.Size = new System.Drawing.Size(66, 21);
			this.valueEdit.TabIndex = 1;
			this.valueEdit.Text = "512";
			// 
			// typeComboBox
			// 
			this.typeComboBox.Items.AddRange(new object[] {
			"Always collect instances of class:",
			"Always collect instance of class, if size is less than:",
			"Never collect instances of class:",
			"Never collect instance of class, if size is greater than:"});
			this.typeComboBox.Location = new System.Drawing.Point(2, 6);
			this.typeComboBox.Name = "typeComboBox";
			this.typeComboBox.Size = new System.Drawing.Size(284, 21);
			this.typeComboBox.TabIndex = 0;
			this.typeComboBox.Text = "Never collect instance of class, if size is greater than:";
			// 
			// classes
			// 
			this.classes.Items.AddRange(new object[] {
			"<Any class>"});
			this.classes.Location = new System.Drawing.Point(2, 52);
			this.classes.Name = "classes";
			this.classes.Size = new System.Drawing.Size(284, 56);
			this.classes.TabIndex = 3;
			// 
			// deleteRuleButton
			// 
			this.deleteRuleButton.Location = new System.Drawing.Point(204, 350);
			this.deleteRuleButton.Name = "deleteRuleButton";
			this.deleteRuleButton.Size = new System.Drawing.Size(86, 23);
			this.deleteRuleButton.TabIndex = 6;
			this.deleteRuleButton.Text = "Delete rule";
			this.deleteRuleButton.Click += new System.EventHandler(this.deleteRuleButton_Click);
			// 
			// moveRuleDownButton
			// 
			this.moveRuleDownButton.Location = new System.Drawing.Point(108, 362);
			this.moveRuleDownButton.Name = "moveRuleDownButton";
			this.moveRuleDownButton.Size = new System.Drawing.Size(92, 23);
			this.moveRuleDownButton.TabIndex = 5;
			this.moveRuleDownButton.Text = "Move rule down";
			this.moveRuleDownButton.Click += new System.EventHandler(this.moveRuleDownButton_Click);
			// 
			// moveRuleUpButton
			// 
			this.moveRuleUpButton.Location = new System.Drawing.Point(108, 334);
			this.moveRuleUpButton.Name = "moveRuleUpButton";
			this.moveRuleUpButton.Size = new System.Drawing.Size(92, 23);
			this.moveRuleUpButton.TabIndex = 4;
			this.moveRuleUpButton.Text = "Move rule up";
			this.moveRuleUpButton.Click += new System.EventHandler(this.moveRuleUpButton_Click);
			// 
			// addRuleButton
			// 
			this.addRuleButton.Location = new System.Drawing.Point(6, 348);
			this.addRuleButton.Name = "addRuleButton";
			this.addRuleButton.Size = new System.Drawing.Size(98, 23);
			this.addRuleButton.TabIndex = 3;
			this.addRuleButton.Text = "Add rule";
			this.addRuleButton.Click += new System.EventHandler(this.AddButton_Click);
			// 
			// subTypesCheckBox
			// 
			this.subTypesCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.subTypesCheckBox.Location = new System.Drawing.Point(406, 336);
			this.subTypesCheckBox.Name = "subTypesCheckBox";
			this.subTypesCheckBox.Size = new System.Drawing.Size(136, 18);
			this.subTypesCheckBox.TabIndex = 7;
			this.subTypesCheckBox.Text = "Include subtypes";
			// 
			// typeEdit
			// 
			this.typeEdit.Location = new System.Drawing.Point(406, 30);
			this.typeEdit.Name = "typeEdit";
			this.typeEdit.Size = new System.Drawing.Size(190, 21);
			this.typeEdit.TabIndex = 1;
			this.typeEdit.TypeListChanged += new System.EventHandler(this.typeEdit_TextChanged);
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(442, 442);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(84, 23);
			this.okButton.TabIndex = 4;
			this.okButton.Text = "OK";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(530, 442);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(84, 23);
			this.cancelButton.TabIndex = 5;
			this.cancelButton.Text = "Cancel";
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// InstanceCollectionDialog
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(624, 472);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.gbRuleSet);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "InstanceCollectionDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Instance Data Collection Settings";
			this.gbRuleSet.ResumeLayout(false);
			this.gbRuleSet.PerformLayout();
			this.rulesBox.ResumeLayout(false);
			this.placeHolderPanel.ResumeLayout(false);
			this.placeHolderPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void groupBox1_Enter(object sender, System.EventArgs e)
		{
		}

		private void panel_SelectedRuleChanged(object sender, System.EventArgs e)
		{
			// IndexOf returns -1 if the sender is not a tracked panel, which clears the selection.
			SelectedRule = rulePanels.IndexOf(sender);
		}

		// Copies the selected classes into the class filter box.
		private void classList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (!isUnmodifiedChanged)
			{
				isUnmodifiedChanged = true;

				StringBuilder buff = new StringBuilder(100);
				bool first = true;

				// Joins the selected item texts with "; ", so selecting "A" and "B" yields "A; B".
				// This is the same separator that addClassesButton_Click splits on.
				foreach (ListViewItem item in UnmonitoredTypesList.SelectedItems)
				{
					if (!first)
						buff.Append("; ");
					buff.Append(item.Text);
					first = false;
				}
				typeEdit.Text = buff.ToString();

				isUnmodifiedChanged = false;
			}
		}

		// The filter text was edited by hand, so the list selection no longer applies.
		private void typeEdit_TextChanged(object sender, System.EventArgs e)
		{
			if (!isUnmodifiedChanged)
			{
				isUnmodifiedChanged = true;

				foreach (ListViewItem item in UnmonitoredTypesList.Items)
				{
					item.Selected = false;
				}
				isUnmodifiedChanged = false;
			}
		}

		/// <summary>
		/// Each ';'-separated, trimmed name is compared case-insensitively with the predefined
		/// class names. A name that matches adds that shared predefined instance; any other name
		/// becomes a new class that takes the current "Include subtypes" setting.
		/// </summary>
		private void addClassesButton_Click(object sender, System.EventArgs e)
		{
			if (selectedRule >= 0)
			{
				DataCollectionRule rule = ruleSet[selectedRule];

				// Predefined classes are matched by name, all other names are added as new classes.
				string[] classNames = typeEdit.Text.Split(new char[] { ';' });

				for (int i = 0; i < classNames.Length; i++)
				{
					bool found = false;
					string classNameItem = classNames[i].Trim();
					for (int j = 0; j < classTypes.Length; j++)
					{
						if (string.Compare(classTypes[j].ToString(), classNameItem, true) == 0)
						{
							rule.AddClass(classTypes[j]);
							found = true;
							break;
						}
					}
					if (!found)
						rule.AddClass(new DataCollectionClass(classNameItem, subTypesCheckBox.Checked));
				}
			}
		}

		private void deleteRuleButton_Click(object sender, System.EventArgs e)
		{
			if (selectedRule >= 0)
			{
				// UpdateDataCollectionRuleSize then detaches the surplus panel and clamps the
				// selection.
				ruleSet.RemoveAt(selectedRule);
				UpdateDataCollectionRuleSize ();
			}
		}

		private void moveRuleUpButton_Click(object sender, System.EventArgs e)
		{
			// The first rule cannot move up. The layout call rebinds each panel to its new rule,
			// and the selection then follows the moved rule.
			if (selectedRule > 0)
			{
				DataCollectionRule dummy = ruleSet[selectedRule];
				ruleSet[selectedRule] = ruleSet[selectedRule - 1];
				ruleSet[selectedRule - 1] = dummy;
				UpdateDataCollectionRuleSize ();
				SelectedRule -= 1;
			}
		}

		private void moveRuleDownButton_Click(object sender, System.EventArgs e)
		{
			// Swaps the selected rule with the next one; the last rule stays in place because of
			// the bound check.
			if (selectedRule < ruleSet.Count - 1)
			{
				DataCollectionRule dummy = ruleSet[selectedRule];
				ruleSet[selectedRule] = ruleSet[selectedRule + 1];
				ruleSet[selectedRule + 1] = dummy;
				UpdateDataCollectionRuleSize ();
				SelectedRule += 1;
			}
		}

		private void AddButton_Click(object sender, System.EventArgs e)
		{
			this.ruleSet.Add(new DataCollectionRule());
			UpdateDataCollectionRuleSize();
			// Selects the newly appended rule, whose panel was just created by the layout call.
			SelectedRule = ruleSet.Count - 1;
		}

		private void Application_Idle(System.Object sender, System.EventArgs e)
		{
			UpdateRuleSelection();
		}

		private void removeClassesButton_Click(object sender, System.EventArgs e)
		{
			if (selectedRule >= 0)
			{
				RuleRow panel = (RuleRow)rulePanels[selectedRule];
				panel.RemoveSelectedClasses();
			}
		}


		#region Inner types
		/// <summary>
		/// The order must match the InstanceDataCollection values, because RuleRow casts
		/// SelectedIndex to that enum and back.
		/// </summary>
		private static readonly string[] ruleTypes = new string[]
			{
				"Always collect instances of type:",
				"Always collect instance of type, if size is less than:",
				"Never collect instances of type:",
				"Never collect instance of type, if size is greater than:"
			};

		/// <summary>
		/// Predefined classes; they are listed first in UnmonitoredTypesList and matched by name in
		/// addClassesButton_Click.
		/// </summary>
		private static readonly DataCollectionClass[] classTypes = new DataCollectionClass[]
			{
				new DataCollectionClass(CollectionClassType.Instances),
				new DataCollectionClass(CollectionClassType.SmallInstances),
				new DataCollectionClass(CollectionClassType.Generations),
				new DataCollectionClass(CollectionClassType.LargeInstances)
			};

		/// <summary>
		/// Panel that rebuilds the placeholder's layout for one rule. It keeps its combo box, size
		/// box and class list in step with that rule in both directions.
		/// </summary>
		private sealed class RuleRow : System.Windows.Forms.Panel
		{
			private InstanceCollectionDialog owner;
			private DataCollectionRule rule;
			/// <summary>
			/// Set while controls are being filled from the rule, so that their change events do
			/// not write back into it. It is also set during RemoveSelectedClasses, which
			/// suppresses refreshes from rule_RuleChanged.
			/// </summary>
			private bool settingValues;
			/// <summary>
			/// False after an unparsable or non-positive size. While false, the user's text is not
			/// overwritten and Validate fails.
			/// </summary>
			private bool valueIsOk;

			private System.Windows.Forms.ComboBox ruleType;
			private System.Windows.Forms.TextBox sizeBox;
			private System.Windows.Forms.Label label1;
			private System.Windows.Forms.ListBox classList;

			/// <summary>
			/// The class list's full-size bounds, kept scaled along with the panel. It is used as
			/// is when the size box is shown, and as the base for a taller list when the size box
			/// is hidden.
			/// </summary>
			private System.Drawing.Rectangle classListBounds;

			internal event System.EventHandler FocusRequested;

			internal RuleRow(InstanceCollectionDialog owner, DataCollectionRule rule)
			{
				this.owner = owner;

				this.Size = owner.placeHolderPanel.Size;

				ruleType = new System.Windows.Forms.ComboBox();
				ruleType.Bounds = owner.typeComboBox.Bounds;
				ruleType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
				ruleType.Items.AddRange(ruleTypes);
				ruleType.SelectedIndexChanged += new System.EventHandler (ruleType_SelectedIndexChanged);
				ruleType.GotFocus += new System.EventHandler(ruleType_OnGotFocus);
				sizeBox = new System.Windows.Forms.TextBox ();
				sizeBox.Bounds = owner.valueEdit.Bounds;
				sizeBox.TextChanged += new System.EventHandler(valueEdit_TextChanged);
				sizeBox.GotFocus += new System.EventHandler(ruleType_OnGotFocus);
				label1 = new System.Windows.Forms.Label ();
				label1.Text = owner.label1.Text;
				label1.Bounds = owner.label1.Bounds;
				classList = new System.Windows.Forms.ListBox();
				classList.Bounds = owner.classes.Bounds;
				classList.GotFocus += new System.EventHandler(ruleType_OnGotFocus);
				classListBounds = classList.Bounds;
				Controls.AddRange(new Control[] { ruleType, sizeBox, label1, classList });

				Rule = rule;

				UpdateComponentsFromRuleInfo();
			}

			protected override void ScaleCore(float x, float y)
			{
				base.ScaleCore (x,y);
				// Rounds to the nearest pixel; for example, X = 2 at a scale of 1.25 becomes
				// (int)(2.5 + 0.5) = 3.
				classListBounds.X = (int)(classListBounds.X * x + 0.5f);
				classListBounds.Width = (int)(classListBounds.Width * x + 0.5f);
				classListBounds.Y = (int)(classListBounds.Y * y + 0.5f);
				classListBounds.Height = (int)(classListBounds.Height * y + 0.5f);
			}

			protected override void WndProc(ref Message m)
			{
				base.WndProc (ref m);
				// A vertical scroll moves the panels, so the add/remove buttons are re-aligned
				// straight away instead of waiting for idle.
				if (m.Msg == 0x115) // WM_VSCROLL
				{
					owner.UpdateRuleSelection ();
				}
			}

			internal void RemoveSelectedClasses ()
			{
				// Suppresses refreshes, so any RuleChanged raised by RemoveClass cannot rebuild
				// classList while its SelectedItems are being enumerated; one refresh runs
				// afterwards.
				settingValues = true;
				foreach (DataCollectionClass element in classList.SelectedItems)
				{
					Rule.RemoveClass(element);
				}
				settingValues = false;
				UpdateComponentsFromRuleInfo ();
			}

			internal DataCollectionRule Rule {
				get
				{
					return rule;
				}
				set
				{
					// Unsubscribes from the previous rule so that a reused panel reacts only to
					// its current rule. Resetting valueIsOk discards any pending invalid text.
					if ( rule != null )
					{
						rule.RuleChanged -= new System.EventHandler(rule_RuleChanged);
					}
					rule = value;
					valueIsOk = true;
					rule.RuleChanged += new System.EventHandler(rule_RuleChanged);
					UpdateComponentsFromRuleInfo ();
				}
			}

			internal bool Validate ()
			{
				if ( ! valueIsOk)
					owner.errorProvider.SetError(label1, "Invalid size entered");
				else
					owner.errorProvider.SetError(label1, null);
				return valueIsOk;
			}

			/// <summary>
			/// Collect and NeverCollect take no size, so the size box is hidden, the list is
			/// stretched up to the size box's top, and any size error is cleared. The two
			/// size-based kinds restore the normal layout.
			/// </summary>
			private void UpdateComponentsFromRuleInfo ()
			{
				settingValues = true;
				switch (rule.DataCollection)
				{
					case InstanceDataCollection.Collect:
					case InstanceDataCollection.NeverCollect:
						sizeBox.Visible = false;
						label1.Visible = false;
						Rectangle bounds = classListBounds;
						RectangleUtil.setTop(ref bounds, sizeBox.Top);
						classList.Bounds = bounds;
						valueIsOk = true;
						owner.errorProvider.SetError(label1, null);
						break;
					case InstanceDataCollection.CollectSmallInstances:
					case InstanceDataCollection.NeverCollectLargeInstances:
						sizeBox.Visible = true;
						label1.Visible = true;
						classList.Bounds = classListBounds;
						break;
				}
				// Relies on the enum order matching ruleTypes. settingValues keeps this from
				// writing back through ruleType_SelectedIndexChanged.
				ruleType.SelectedIndex = (int)rule.DataCollection;

				// While the text is invalid, the user's entry is left in place instead of being
				// replaced with the rule's stored size.
				if (valueIsOk)
					sizeBox.Text = rule.Size.ToString();

				classList.BeginUpdate();
				classList.Items.Clear();
				classList.Items.AddRange (rule.GetClasses());
				classList.EndUpdate();
				settingValues = false;
			}

			private void rule_RuleChanged (object sender, System.EventArgs eventArgs)
			{
				if (! settingValues)
				{
					UpdateComponentsFromRuleInfo ();
				}
			}

			private void ruleType_SelectedIndexChanged (object sender, System.EventArgs eventArgs)
			{
				if (! settingValues )
				{
					rule.DataCollection = (InstanceDataCollection)ruleType.SelectedIndex;
				}
			}

			/// <summary>
			/// Only a positive integer updates rule.Size; for example, "512" sets 512, while "0",
			/// "-5", "abc" or an overflowing number leave the rule unchanged and mark the row
			/// invalid. A valid value clears the error at once, but an invalid one is flagged only
			/// by Validate.
			/// </summary>
			private void valueEdit_TextChanged(object sender, System.EventArgs eventArgs)
			{
				if (!settingValues)
				{
					valueIsOk = false;
					try
					{
						int newSize = int.Parse(sizeBox.Text);
						if (newSize > 0)
						{
							valueIsOk = true;
							rule.Size = newSize;
						}
					}
					catch (System.FormatException)
					{
					}
					catch (System.OverflowException)
					{
					}
					if (valueIsOk)
						owner.errorProvider.SetError(label1, null);
				}
			}

			/// <summary>
			/// Focus entering any child control raises FocusRequested, which the dialog turns into
			/// selecting this row.
			/// </summary>
			private void ruleType_OnGotFocus(object sender, System.EventArgs eventArgs)
			{
				if (FocusRequested != null)
				{
					FocusRequested(this, eventArgs);
				}
			}
		}
		#endregion
	}
}
