/*
 * Edits an ordered list of instance data collection rules, one RulePanel per rule, stacked in a
 * scrolling client area. Each panel copies the bounds of the template settings panel, which the
 * constructor removes from the client area. The right-hand list holds the predefined collection
 * classes followed by sorted type names from the profiler session. Selected or typed names go into
 * the class box and are added to the current rule. Callers load rules with LoadRules, which feeds
 * an internal collection, and read them back with CloneRules; closing with OK is cancelled while
 * any panel holds an invalid size.
 */
#region Using directives

using System;
using System.Collections;
using System.Text;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.UI;

#endregion Using directives

namespace App.Profiling.Ui
{
	public class InstanceCollectionSettingsForm : DialogBase
	{
		private System.Windows.Forms.GroupBox myRuleGroupBox;

		/// <summary>
		/// Items for each panel's rule-type combo. UpdateRule and OnRuleTypeSelectionChanged cast
		/// the combo index to and from InstanceDataCollection, so this order must match that enum's
		/// values.
		/// </summary>
		private static readonly string[] myCollectClasses = new string[]
		{
			"Always collect instances of type:",
			"Always collect instance of type, if size is less than:",
			"Never collect instances of type:",
			"Never collect instance of type, if size is greater than:"
		};

		/// <summary>
		/// Predefined classes listed first in the type list. OnAddClassClicked matches typed text
		/// against their ToString case-insensitively, so these shared instances are added instead
		/// of a new named class.
		/// </summary>
		private static readonly DataCollectionClass[] myDbClasses = new DataCollectionClass[]
		{
			new DataCollectionClass(CollectionClassType.Array),
			new DataCollectionClass(CollectionClassType.KnownType),
			new DataCollectionClass(CollectionClassType.NoStdType),
			new DataCollectionClass(CollectionClassType.All)
		};

		/// <summary>
		/// RulePanel per rule index. Panels are reused and the list only grows; panels beyond the
		/// rule count are detached from the client area but kept here.
		/// </summary>
		private ArrayList myRuleBoxes = new ArrayList();
		private DataCollectionRuleCollection myCollection = new DataCollectionRuleCollection();
		private Button myOkButton;
		private Button myCancelButton;
		private System.ComponentModel.IContainer components;
		private Panel myClientArea;
		private Panel mySettings;
		private Label myUnits;
		private TextBox mySize;
		private ComboBox myRuleType;
		private ListBox myClasses;
		/// <summary>
		/// Index of the selected rule, or -1 when none is selected.
		/// </summary>
		private int myCurrentRule = -1;
		private ListView myTypes;
		private ColumnHeader myNameColumn;
		/// <summary>
		/// Re-entrancy guard between the list-selection and class-text handlers. Setting
		/// myClassBox.Text from the list would otherwise fire OnClassTextChanged and clear the
		/// selection just made.
		/// </summary>
		private bool myListSelectionChanged;
		private ProfilerSession myProfilerSession;
		private ClassSelector myClassBox;
		private CheckBox myIncludeSubTypes;
		private Button myAddRuleButton;
		private Button myRemoveRuleButton;
		private Button myMoveRuleUpButton;
		private Button myMoveRuleDownButton;
		private ErrorProvider myErrorProvider;
		private Button myAddClassButton;
		private Button myRemoveClassButton;
		private Label myHintLabel;

		public InstanceCollectionSettingsForm()
		{
			InitializeComponent();

			// mySettings serves only as a layout template whose bounds RulePanel copies, so it
			// must not stay visible among the rule panels.
			myClientArea.Controls.Remove(mySettings);

			InitTypeList();
		}

		protected override void ScaleControl(System.Drawing.SizeF factor, System.Windows.Forms.BoundsSpecified specified)
		{
			base.ScaleControl(factor, specified);
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);

			// Runs again here because text can only be measured through a Graphics built from the
			// window handle. The constructor's run has no handle and leaves the column width
			// unchanged.
			InitTypeList();

			// Realigns the class buttons whenever the application goes idle. It is unsubscribed
			// when the handle is destroyed so the static event stops referencing this form.
			Application.Idle += new EventHandler(this.OnApplicationIdle);
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			Application.Idle -= new EventHandler(this.OnApplicationIdle);
			base.OnHandleDestroyed(e);
		}

		private void InitTypeList()
		{
			NameProvider nameProvider = AppServices.ApplicationBase.GetInstance().GetSettings().NameProvider;

			myTypes.BeginUpdate();
			myTypes.Items.Clear();

			int textWidth = 0;
			// With no handle yet, g is null; the using block accepts null and the width
			// measurement is skipped.
			using (Graphics g = IsHandleCreated ? Graphics.FromHwnd(Handle) : null)
			{
				ListViewItem[] items = new ListViewItem[myDbClasses.Length];
				for (int i = 0; i < items.Length; i++)
				{
					items[i] = new ListViewItem(myDbClasses[i].ToString());
					if (g != null)
					{
						SizeF size = g.MeasureString(myDbClasses[i].ToString(), myTypes.Font);
						if (size.Width > textWidth)
							textWidth = (int)size.Width;
					}
				}
				myTypes.Items.AddRange(items);

				if (myProfilerSession != null)
				{
					ManagedType[] types = myProfilerSession.GetManagedTypes();
					ArrayList list = new ArrayList(types.Length);
					foreach (ManagedType managedType in types)
					{
						StdManagedType type = managedType as StdManagedType;
						if (type == null)
							continue;

						string typeName = nameProvider.GetNamespace(type);
						// A type whose namespace starts with '<' and contains '>' is skipped
						// entirely. Any other non-empty namespace gets a trailing dot, so
						// namespace "A.B" with nested name "C" becomes "A.B.C".
						if (typeName.Length > 0)
						{
							if (typeName[0] == '<' && typeName.IndexOf('>') >= 0)
								continue;
							typeName += ".";
						}

						string nestedName = nameProvider.GetNestedName(type);
						// Only types with a non-empty nested name that is not of the form "<...>"
						// reach the list and the class selector.
						if (nestedName.Length > 0 && (nestedName[0] != '<' || nestedName.IndexOf('>') < 0))
						{
							typeName += nestedName;
							list.Add(typeName);

							if (g != null)
							{
								SizeF size = g.MeasureString(typeName, myTypes.Font);
								if (size.Width > textWidth)
									textWidth = (int)size.Width;
							}
						}
					}
					// Only session types are sorted, so the predefined classes stay at the top.
					list.Sort();

					items = new ListViewItem[list.Count];
					for (int i = 0; i < list.Count; i++)
					{
						items[i] = new ListViewItem(list[i].ToString());
					}
					myTypes.Items.AddRange(items);

					// Widest measured text plus 8 pixels of padding. The width stays unchanged
					// when nothing could be measured.
					if (textWidth > 0)
						myTypes.Columns[0].Width = textWidth + 8;
					myClassBox.InitItems(list.ToArray(typeof(string)) as string[]);
				}
				myTypes.EndUpdate();
			}
		}

		public ProfilerSession Session
		{
			get { return myProfilerSession; }
			set
			{
				// Setting the session rebuilds the type list and the class selector items.
				myProfilerSession = value;
				InitTypeList();
			}
		}

		/// <summary>
		/// Vertically centres the add and remove buttons on the selected rule panel, comparing in
		/// screen coordinates. Example: with the add button top at 48 and the remove button
		/// spanning 74 to 97, the button middle is (48+97)/2 = 72; a rule middle of 180 moves both
		/// buttons down by 108.
		/// </summary>
		private void UpdateRuleSelection()
		{
			if (myCurrentRule >= 0)
			{
				RulePanel box = (RulePanel)myRuleBoxes[myCurrentRule];
				Point ruleLoc = box.Parent.PointToScreen(box.Location);
				int ruleMiddle = ruleLoc.Y + box.Height / 2;

				Point addLoc = myAddClassButton.Parent.PointToScreen(myAddClassButton.Location);
				Point removeLoc = myRemoveClassButton.Parent.PointToScreen(myRemoveClassButton.Location);
				int buttonMiddle = (addLoc.Y + (removeLoc.Y + myRemoveClassButton.Height)) / 2;

				int delta = ruleMiddle - buttonMiddle;
				myAddClassButton.Top += delta;
				myRemoveClassButton.Top += delta;

				myHintLabel.Visible = false;
				myAddClassButton.Visible = true;
				myRemoveClassButton.Visible = true;
			}
			else
			{
				myHintLabel.Visible = true;
				myAddClassButton.Visible = false;
				myRemoveClassButton.Visible = false;
			}
		}

		private int CurrentRule
		{
			get { return myCurrentRule; }
			set
			{
				// The selected rule's panel gets a single border and all others lose theirs; the
				// class buttons then follow the selection.
				myCurrentRule = value;

				for (int i = 0; i < myCollection.Count && i < myRuleBoxes.Count; i++)
				{
					if (myCurrentRule == i)
						((Panel)myRuleBoxes[i]).BorderStyle = BorderStyle.FixedSingle;
					else
						((Panel)myRuleBoxes[i]).BorderStyle = BorderStyle.None;
				}
				UpdateRuleSelection();
			}
		}

		private void MyClientAreaPositionControls()
		{
			myClientArea.SuspendLayout();
			// Scrolls back to the origin so the Top values assigned below are unscrolled
			// coordinates.
			myClientArea.AutoScrollPosition = new Point(0, 0);

			int ruleTop = 0;
			int margin = SystemInformation.Border3DSize.Height;
			int i;
			for (i = 0; i < myCollection.Count; i++)
			{
				RulePanel box;
				if (i < myRuleBoxes.Count)
				{
					box = (RulePanel)myRuleBoxes[i];
					// Reused panels are rebound by index, so after a swap or removal the same
					// panels show the rules in their new order.
					box.Rule = myCollection[i];
				}
				else
				{
					box = new RulePanel(this, myCollection[i]);
					box.RuleActivated += new EventHandler(this.OnBoxGotSelection);
					myRuleBoxes.Add(box);
				}

				// Panels are stacked with a 3D-border-height gap above each one.
				box.Top = ruleTop + margin;
				ruleTop = box.Bottom;

				if (box.Parent != myClientArea)
					myClientArea.Controls.Add(box);

			}
			for (i = myCollection.Count; i < myRuleBoxes.Count; i++)
			{
				RulePanel box = (RulePanel)myRuleBoxes[i];
				if (box.Parent == myClientArea)
					myClientArea.Controls.Remove(box);
			}
			// Keeps the selection in range after a removal; with no rules left it becomes -1.
			if (myCurrentRule >= myCollection.Count)
				CurrentRule = myCollection.Count - 1;

			myClientArea.ResumeLayout();
		}

		public void LoadRules(DataCollectionRuleCollection collection)
		{
			myCollection.Assign(collection);
			MyClientAreaPositionControls();
			// Selects the first loaded rule, or none for an empty collection.
			if (myCollection.Count > 0)
				CurrentRule = 0;
			else
				CurrentRule = -1;
		}

		public DataCollectionRuleCollection CloneRules()
		{
			return myCollection.Clone();
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);

			// Every rule's panel is validated, not just the first failing one, so each bad size gets its
			// error mark before closing is cancelled.
			if (DialogResult == DialogResult.OK)
			{
				for (int i = 0; i < myCollection.Count && i < myRuleBoxes.Count; i++)
				{
					RulePanel box = (RulePanel)myRuleBoxes[i];
					if (!box.ValidateSize())
						e.Cancel = true;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) components.Dispose();
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.myRuleGroupBox = new System.Windows.Forms.GroupBox();
			this.myTypes = new System.Windows.Forms.ListView();
			this.myNameColumn = new System.Windows.Forms.ColumnHeader();
			this.myClientArea = new System.Windows.Forms.Panel();
			this.myHintLabel = new System.Windows.Forms.Label();
			this.myRemoveClassButton = new System.Windows.Forms.Button();
			this.myAddClassButton = new System.Windows.Forms.Button();
			this.mySettings = new System.Windows.Forms.Panel();
			this.myUnits = new System.Windows.Forms.Label();
			this.mySize = new System.Windows.Forms.TextBox();
			this.myRuleType = new System.Windows.Forms.ComboBox();
			this.myClasses = new System.Windows.Forms.ListBox();
			this.myRemoveRuleButton = new System.Windows.Forms.Button();
			this.myMoveRuleDownButton = new System.Windows.Forms.Button();
			this.myMoveRuleUpButton = new System.Windows.Forms.Button();
			this.myAddRuleButton = new System.Windows.Forms.Button();
			this.myIncludeSubTypes = new System.Windows.Forms.CheckBox();
			this.myClassBox = new ClassSelector();
			this.myOkButton = new System.Windows.Forms.Button();
			this.myCancelButton = new System.Windows.Forms.Button();
			this.myErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.myRuleGroupBox.SuspendLayout();
			this.myClientArea.SuspendLayout();
			this.mySettings.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.myErrorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// myRuleGroupBox
			// 
			this.myRuleGroupBox.Controls.Add(this.myTypes);
			this.myRuleGroupBox.Controls.Add(this.myClientArea);
			this.myRuleGroupBox.Controls.Add(this.myRemoveRuleButton);
			this.myRuleGroupBox.Controls.Add(this.myMoveRuleDownButton);
			this.myRuleGroupBox.Controls.Add(this.myMoveRuleUpButton);
			this.myRuleGroupBox.Controls.Add(this.myAddRuleButton);
			this.myRuleGroupBox.Controls.Add(this.myIncludeSubTypes);
			this.myRuleGroupBox.Controls.Add(this.myClassBox);
			this.myRuleGroupBox.Location = new System.Drawing.Point(10, 12);
			this.myRuleGroupBox.Name = "myRuleGroupBox";
			this.myRuleGroupBox.Size = new System.Drawing.Size(606, 400);
			this.myRuleGroupBox.TabIndex = 0;
			this.myRuleGroupBox.TabStop = false;
			this.myRuleGroupBox.Enter += new System.EventHandler(this.myRuleGroupBox_Enter);
			// 
			// myTypes
			// 
			this.myTypes.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.myNameColumn});
			this.myTypes.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.myTypes.Location = new System.Drawing.Point(406, 52);
			this.myTypes.Name = "myTypes";
			this.myTypes.Size = new System.Drawing.Size(190, 276);
			this.myTypes.TabIndex = 2;
			this.myTypes.UseCompatibleStateImageBehavior = false;
			this.myTypes.View = System.Windows.Forms.View.Details;
			this.myTypes.SelectedIndexChanged += new System.EventHandler(this.OnClassListSelectionChanged);
			// 
			// myNameColumn
			// 
			this.myNameColumn.Text = "Class";
			this.myNameColumn.Width = 185;
			// 
			// myClientArea
			// 
			this.myClientArea.AutoScroll = true;
			this.myClientArea.Controls.Add(this.myHintLabel);
			this.myClientArea.Controls.Add(this.myRemoveClassButton);
			this.myClientArea.Controls.Add(this.myAddClassButton);
			this.myClientArea.Controls.Add(this.mySettings);
			this.myClientArea.Location = new System.Drawing.Point(4, 30);
			this.myClientArea.Name = "myClientArea";
			this.myClientArea.Size = new System.Drawing.Size(398, 298);
			this.myClientArea.TabIndex = 0;
			// 
			// myHintLabel
			// 
			this.myHintLabel.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.myHintLabel.Location = new System.Drawing.Point(6, 8);
			this.myHintLabel.Name = "myHintLabel";
			this.myHintLabel.Size = new System.Drawing.Size(284, 52);
			this.myHintLabel.TabIndex = 0;
			this.myHintLabel.Text = "Click on \"Add rule\" to add an instance collection rule";
			// 
			// myRemoveClassButton
			// 
			this.myRemoveClassButton.Location = new System.Drawing.Point(302, 74);
			this.myRemoveClassButton.Name = "myRemoveClassButton";
			this.myRemoveClassButton.Size = new System.Drawing.Size(70, 23);
			this.myRemoveClassButton.TabIndex = 3;
			this.myRemoveClassButton.Text = "=>";
			this.myRemoveClassButton.Click += new System.EventHandler(this.OnRemoveSelectedClasses);
            // 
			// myAddClassButton
			// 
			this.myAddClassButton.Location = new System.Drawing.Point(302, 48);
			this.myAddClassButton.Name = "myAddClassButton";
			this.myAddClassButton.Size = new System.Drawing.Size(70, 23);
			this.myAddClassButton.TabIndex = 2;
			this.myAddClassButton.Text = "<=";
			this.myAddClassButton.Click += new System.EventHandler(this.OnAddClassClicked);
			// 
			// mySettings
			// 
			this.mySettings.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.mySettings.Controls.Add(this.myUnits);
			this.mySettings.Controls.Add(this.mySize);
			this.mySettings.Controls.Add(this.myRuleType);
			this.mySettings.Controls.Add(this.myClasses);
			this.mySettings.Location = new System.Drawing.Point(4, 114);
			this.mySettings.Name = "mySettings";
			this.mySettings.Size = new System.Drawing.Size(290, 116);
			this.mySettings.TabIndex = 1;
			// 
			// myUnits
			// 
			this.myUnits.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.myUnits.Location = new System.Drawing.Point(72, 34);
			this.myUnits.Name = "myUnits";
			this.myUnits.Size = new System.Drawing.Size(36, 14);
			this.myUnits.TabIndex = 2;
			this.myUnits.Text = "bytes";
			// 
			// mySize
			// 
			this.mySize.Location = new System.Drawing.Point(2, 30);
			this.mySize.Name = "mySize";
			this.mySize.Size = new System.Drawing.Size(66, 21);
			this.mySize.TabIndex = 1;
			this.mySize.Text = "512";
			// 
			// myRuleType
			// 
			this.myRuleType.Items.AddRange(new object[] {
            "Always collect instances of class:",
            "Always collect instance of class, if size is less than:",
            "Never collect instances of class:",
            "Never collect instance of class, if size is greater than:"});
			this.myRuleType.Location = new System.Drawing.Point(2, 6);
			this.myRuleType.Name = "myRuleType";
			this.myRuleType.Size = new System.Drawing.Size(284, 21);
			this.myRuleType.TabIndex = 0;
			this.myRuleType.Text = "Never collect instance of class, if size is greater than:";
			// 
			// myClasses
			// 
			this.myClasses.Items.AddRange(new object[] {
            "<Any class>"});
			this.myClasses.Location = new System.Drawing.Point(2, 52);
			this.myClasses.Name = "myClasses";
			this.myClasses.Size = new System.Drawing.Size(284, 56);
			this.myClasses.TabIndex = 3;
			// 
			// myRemoveRuleButton
			// 
			this.myRemoveRuleButton.Location = new System.Drawing.Point(204, 350);
			this.myRemoveRuleButton.Name = "myRemoveRuleButton";
			this.myRemoveRuleButton.Size = new System.Drawing.Size(86, 23);
			this.myRemoveRuleButton.TabIndex = 6;
			this.myRemoveRuleButton.Text = "Delete rule";
			this.myRemoveRuleButton.Click += new System.EventHandler(this.OnRuleListRemoveClicked);
			// 
			// myMoveRuleDownButton
			// 
			this.myMoveRuleDownButton.Location = new System.Drawing.Point(108, 362);
			this.myMoveRuleDownButton.Name = "myMoveRuleDownButton";
			this.myMoveRuleDownButton.Size = new System.Drawing.Size(92, 23);
			this.myMoveRuleDownButton.TabIndex = 5;
			this.myMoveRuleDownButton.Text = "Move rule down";
			this.myMoveRuleDownButton.Click += new System.EventHandler(this.OnRuleListMoveDownClicked);
			// 
			// myMoveRuleUpButton
			// 
			this.myMoveRuleUpButton.Location = new System.Drawing.Point(108, 334);
			this.myMoveRuleUpButton.Name = "myMoveRuleUpButton";
			this.myMoveRuleUpButton.Size = new System.Drawing.Size(92, 23);
			this.myMoveRuleUpButton.TabIndex = 4;
			this.myMoveRuleUpButton.Text = "Move rule up";
			this.myMoveRuleUpButton.Click += new System.EventHandler(this.OnRuleListMoveUpClicked);
			// 
			// myAddRuleButton
			// 
			this.myAddRuleButton.Location = new System.Drawing.Point(6, 348);
			this.myAddRuleButton.Name = "myAddRuleButton";
			this.myAddRuleButton.Size = new System.Drawing.Size(98, 23);
			this.myAddRuleButton.TabIndex = 3;
			this.myAddRuleButton.Text = "Add rule";
			this.myAddRuleButton.Click += new System.EventHandler(this.OnRuleListAddClicked);
			// 
			// myIncludeSubTypes
			// 
			this.myIncludeSubTypes.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.myIncludeSubTypes.Location = new System.Drawing.Point(406, 336);
			this.myIncludeSubTypes.Name = "myIncludeSubTypes";
			this.myIncludeSubTypes.Size = new System.Drawing.Size(136, 18);
			this.myIncludeSubTypes.TabIndex = 7;
			this.myIncludeSubTypes.Text = "Include subtypes";
			// 
			// myClassBox
			// 
			this.myClassBox.Location = new System.Drawing.Point(406, 30);
			this.myClassBox.Name = "myClassBox";
			this.myClassBox.Size = new System.Drawing.Size(190, 21);
			this.myClassBox.TabIndex = 1;
			this.myClassBox.TextChanged += new System.EventHandler(this.OnClassTextChanged);
			// 
			// myOkButton
			// 
			this.myOkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.myOkButton.Location = new System.Drawing.Point(442, 442);
			this.myOkButton.Name = "myOkButton";
			this.myOkButton.Size = new System.Drawing.Size(84, 23);
			this.myOkButton.TabIndex = 4;
			this.myOkButton.Text = "OK";
			// 
			// myCancelButton
			// 
			this.myCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.myCancelButton.Location = new System.Drawing.Point(530, 442);
			this.myCancelButton.Name = "myCancelButton";
			this.myCancelButton.Size = new System.Drawing.Size(84, 23);
			this.myCancelButton.TabIndex = 5;
			this.myCancelButton.Text = "Cancel";
			// 
			// myErrorProvider
			// 
			this.myErrorProvider.ContainerControl = this;
			// 
			// InstanceCollectionSettingsForm
			// 
			this.AcceptButton = this.myOkButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.myCancelButton;
			this.ClientSize = new System.Drawing.Size(624, 472);
			this.Controls.Add(this.myCancelButton);
			this.Controls.Add(this.myOkButton);
			this.Controls.Add(this.myRuleGroupBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "InstanceCollectionSettingsForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Instance Data Collection Settings";
			this.myRuleGroupBox.ResumeLayout(false);
			this.myRuleGroupBox.PerformLayout();
			this.myClientArea.ResumeLayout(false);
			this.mySettings.ResumeLayout(false);
			this.mySettings.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.myErrorProvider)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void myRuleGroupBox_Enter(object sender, System.EventArgs e)
		{
		
		}

		private void OnBoxGotSelection(object sender, EventArgs e)
		{
			// IndexOf yields -1 for a sender not in the list, which clears the selection.
			CurrentRule = myRuleBoxes.IndexOf(sender);
		}

		private void OnClassListSelectionChanged(object sender, EventArgs e)
		{
			if (!myListSelectionChanged)
			{
				myListSelectionChanged = true;

				// Joins the selected names with "; ", so selecting A and B sets the class box to
				// "A; B".
				StringBuilder myClassesString = new StringBuilder(100);
				bool first = true;
				foreach (ListViewItem item in myTypes.SelectedItems)
				{
					if (!first)
						myClassesString.Append("; ");
					myClassesString.Append(item.Text);
					first = false;
				}
				myClassBox.Text = myClassesString.ToString();
				myListSelectionChanged = false;
			}
		}

		private void OnClassTextChanged(object sender, EventArgs e)
		{
			if (!myListSelectionChanged)
			{
				// Typing in the class box deselects every list item, so the list never disagrees
				// with hand-edited text.
				myListSelectionChanged = true;
				foreach (ListViewItem item in myTypes.Items)
				{
					item.Selected = false;
				}
				myListSelectionChanged = false;
			}
		}

		private void OnAddClassClicked(object sender, EventArgs e)
		{
			if (myCurrentRule >= 0)
			{
				DataCollectionRule rule = myCollection[myCurrentRule];
				// Each ';'-separated part is trimmed and added to the current rule. An empty text
				// or a trailing ';' gives an empty part, which is added like any other name.
				string[] classes = myClassBox.Text.Split(new char[] { ';' });
				for (int i = 0; i < classes.Length; i++)
				{
					bool predefined = false;
					string className = classes[i].Trim();
					for (int j = 0; j < myDbClasses.Length; j++)
					{
						if (string.Compare(myDbClasses[j].ToString(), className, true) == 0)
						{
							rule.AddClass(myDbClasses[j]);
							predefined = true;
							break;
						}
					}

					if (!predefined)
						rule.AddClass(new DataCollectionClass(className, myIncludeSubTypes.Checked));
				}
			}
		}

		private void OnRuleListRemoveClicked(object sender, EventArgs e)
		{
			if (myCurrentRule >= 0)
			{
				myCollection.RemoveAt(myCurrentRule);
				// Repositioning detaches the surplus panel and clamps the selection.
				MyClientAreaPositionControls();
			}
		}

		private void OnRuleListMoveUpClicked(object sender, EventArgs e)
		{
			if (myCurrentRule > 0)
			{
				DataCollectionRule rule = myCollection[myCurrentRule];
				// Swaps the selected rule with the one above it and keeps the selection on the
				// moved rule.
				myCollection[myCurrentRule] = myCollection[myCurrentRule - 1];
				myCollection[myCurrentRule - 1] = rule;
				MyClientAreaPositionControls();

				CurrentRule = myCurrentRule - 1;
			}
		}

		private void OnRuleListMoveDownClicked(object sender, EventArgs e)
		{
			// Swaps the selected rule with the one below it. The last rule fails this test and is
			// not moved.
			if (myCurrentRule < myCollection.Count - 1)
			{
				DataCollectionRule rule = myCollection[myCurrentRule];
				myCollection[myCurrentRule] = myCollection[myCurrentRule + 1];
				myCollection[myCurrentRule + 1] = rule;
				MyClientAreaPositionControls();
				CurrentRule = myCurrentRule + 1;
			}
		}

		private void OnRuleListAddClicked(object sender, EventArgs e)
		{
			// Appends a new rule and selects it.
			myCollection.Add(new DataCollectionRule());
			MyClientAreaPositionControls();

			CurrentRule = myCollection.Count - 1;
		}

		private void OnApplicationIdle(object sender, EventArgs e)
		{
			UpdateRuleSelection();
		}

		private void OnRemoveSelectedClasses(object sender, EventArgs e)
		{
			if (myCurrentRule >= 0)
			{
				DataCollectionRule rule = myCollection[myCurrentRule];
				RulePanel box = (RulePanel)myRuleBoxes[myCurrentRule];
				// The panel knows which list entries are selected, so the removal is delegated to
				// it.
				box.RemoveSelectedClasses();
			}
		}

		/// <summary>
		/// Editor for one rule, bound both ways. Control changes write into the rule, and the
		/// rule's RuleChanged event refreshes the controls; myUpdating stops each direction from
		/// echoing back.
		/// </summary>
		private sealed class RulePanel : System.Windows.Forms.Panel
		{
			private InstanceCollectionSettingsForm myDataCollectionForm;
			private DataCollectionRule myRule;
			private bool myUpdating;
			private bool myValidSize;

			private System.Windows.Forms.ComboBox myRuleType;
			private System.Windows.Forms.TextBox mySizeBox;
			private System.Windows.Forms.Label mySizeLabel;
			private System.Windows.Forms.ListBox myClasses;
			private Rectangle myClassLocationFull;
			private EventHandler myGotSelectionEvent;
			internal event System.EventHandler RuleActivated
			{ 
				// Lock-free accessors. Each retries Combine or Remove until CompareExchange
				// confirms that no other thread replaced the delegate between the read and the
				// write.
				add { 
					EventHandler handler = myGotSelectionEvent;
					EventHandler assumed;
					do
					{
						assumed = handler;
						EventHandler newEvent = (EventHandler) System.Delegate.Combine(assumed, value);
						handler = System.Threading.Interlocked.CompareExchange(
							ref myGotSelectionEvent, newEvent, assumed);
					} while(handler != assumed);
				}
				remove{
					EventHandler handler = myGotSelectionEvent;
					EventHandler assumed;
					do
					{
						assumed = handler;
						EventHandler newEvent = (EventHandler)  System.Delegate.Remove(assumed, value);
						handler = System.Threading.Interlocked.CompareExchange(
							ref myGotSelectionEvent, newEvent, assumed);
					} while(handler != assumed);
				}
			}

			internal RulePanel(InstanceCollectionSettingsForm dataCollectionForm, DataCollectionRule rule)
			{
				myDataCollectionForm = dataCollectionForm;
				this.Size = dataCollectionForm.mySettings.Size; 


				myRuleType = new ComboBox();
				myRuleType.Bounds = dataCollectionForm.myRuleType.Bounds;

				myRuleType.DropDownStyle = ComboBoxStyle.DropDownList;
				myRuleType.Items.AddRange(myCollectClasses);
				myRuleType.SelectedIndexChanged += new System.EventHandler(this.OnRuleTypeSelectionChanged);
				myRuleType.GotFocus += new System.EventHandler(this.OnGotFocus);

				mySizeBox = new TextBox();
				mySizeBox.Bounds = dataCollectionForm.mySize.Bounds;
				mySizeBox.TextChanged += new System.EventHandler(this.OnTextChanged);
				mySizeBox.GotFocus += new System.EventHandler(this.OnGotFocus);

				mySizeLabel = new Label();
				mySizeLabel.Text = dataCollectionForm.myUnits.Text;
				mySizeLabel.Bounds = dataCollectionForm.myUnits.Bounds;

				myClasses = new ListBox();
				myClasses.Bounds = dataCollectionForm.myClasses.Bounds;
				myClasses.GotFocus += new EventHandler(this.OnGotFocus);
				// Full class-list bounds, used while the size row is visible. UpdateRule derives
				// the shorter layout from this rectangle.
				myClassLocationFull = myClasses.Bounds;

				Controls.AddRange(new Control[] { myRuleType, mySizeBox, mySizeLabel, myClasses });

				Rule = rule;
				UpdateRule();
			}

			/// <summary>
			/// The stored rectangle is not a control, so it is scaled here with rounding. Example:
			/// X 2 at dx 1.25 gives (int)(2.5 + 0.5) = 3.
			/// </summary>
			protected override void ScaleCore(float dx, float dy)
			{
				base.ScaleCore (dx, dy);
				myClassLocationFull.X = (int) (myClassLocationFull.X * dx + 0.5f);
				myClassLocationFull.Width = (int) (myClassLocationFull.Width * dx + 0.5f);

				myClassLocationFull.Y = (int) (myClassLocationFull.Y * dy + 0.5f);
				myClassLocationFull.Height = (int) (myClassLocationFull.Height * dy + 0.5f);
			}

			protected override void WndProc(ref Message m)
			{
				base.WndProc (ref m);

				// After this particular window message the form realigns its class buttons to the
				// panel's new position.
				if (m.Msg == 0x0115)
				{
					myDataCollectionForm.UpdateRuleSelection();
				} 
			}

			internal void RemoveSelectedClasses()
			{
				// Suppresses the per-removal refresh from RuleChanged; a single UpdateRule follows
				// the loop.
				myUpdating = true;
            
				foreach (DataCollectionClass value in myClasses.SelectedItems)
				{
					myRule.RemoveClass(value);
				}

				myUpdating = false;
				UpdateRule();
			}

			internal DataCollectionRule Rule
			{
				get { return myRule; }
				set
				{
					// The old rule is unsubscribed first, so a panel reused for another rule stops
					// reacting to the old one. Resetting myValidSize lets UpdateRule overwrite the
					// text with the new rule's size.
					if (myRule != null) 
						myRule.RuleChanged -= new System.EventHandler(this.OnRuleChanged);
					myRule = value;
					myValidSize = true;
					myRule.RuleChanged += new System.EventHandler(this.OnRuleChanged);
					UpdateRule();
				}
			}

			internal bool ValidateSize()
			{
				// Shows or clears the error mark and reports whether the last typed size parsed as
				// a positive number.
				if (!myValidSize)
					myDataCollectionForm.myErrorProvider.SetError(mySizeLabel, "Invalid size entered");
				else
					myDataCollectionForm.myErrorProvider.SetError(mySizeLabel, null);
        
				return myValidSize;
        
			}

			private void UpdateRule()
			{
				myUpdating = true;

				switch (myRule.DataCollection)
				{
					case InstanceDataCollection.Always:
					case InstanceDataCollection.Never:
						mySizeBox.Visible = false;
						mySizeLabel.Visible = false;

						// Kinds without a size hide the size row and reposition the list relative
						// to the size box's top. They also count as valid and drop any error mark.
						Rectangle moveClassLoc = myClassLocationFull;
						RectangleUtil.setTop(ref moveClassLoc, mySizeBox.Top);
						myClasses.Bounds = moveClassLoc;
						myValidSize = true;
						myDataCollectionForm.myErrorProvider.SetError(mySizeLabel, null);
						break;
					case InstanceDataCollection.AlwaysTypeSize:
					case InstanceDataCollection.NeverTypeSize:
						mySizeBox.Visible = true;
						mySizeLabel.Visible = true;
						myClasses.Bounds = myClassLocationFull;
						break;
				}

				myRuleType.SelectedIndex = (int)myRule.DataCollection;

				// An invalid typed size is left in the box instead of being replaced by the rule's
				// stored size.
				if (myValidSize)
					mySizeBox.Text = myRule.Size.ToString();

				myClasses.BeginUpdate();
				myClasses.Items.Clear();
				myClasses.Items.AddRange(myRule.GetClasses());
				myClasses.EndUpdate();
				myUpdating = false;
			}

			private void OnRuleChanged(object sender, EventArgs e)
			{
				if (!myUpdating)
					UpdateRule();
			}

			private void OnRuleTypeSelectionChanged(object sender, EventArgs e)
			{
				if (!myUpdating)
				{
					// The combo index is cast straight to InstanceDataCollection, which relies on
					// the myCollectClasses order.
					myRule.DataCollection = (InstanceDataCollection)myRuleType.SelectedIndex;
				}
			}
        
			private void OnTextChanged(object sender, EventArgs e)
			{
				if (!myUpdating)
				{
					// Only a positive int is stored in the rule. "0" and "-5" fail the check,
					// "abc" throws FormatException, and "99999999999" throws OverflowException,
					// each leaving myValidSize false. A valid entry clears the error mark here; an
					// invalid one is marked later by ValidateSize.
					myValidSize = false;
					try
					{
						int size = int.Parse(mySizeBox.Text);
						if (size > 0)
						{
							myValidSize = true;
							myRule.Size = size;
						}
					}
					catch (FormatException)
					{
					}
					catch (OverflowException)
					{
					}

					if (myValidSize)
						myDataCollectionForm.myErrorProvider.SetError(mySizeLabel, null);
				}
			}


			private void OnGotFocus(object sender, System.EventArgs e)
			{
				// Raises RuleActivated so the form selects this panel when any of its inner
				// controls receives focus.
				if (myGotSelectionEvent != null)
					myGotSelectionEvent(this, e);
			}

		}
	}
}
