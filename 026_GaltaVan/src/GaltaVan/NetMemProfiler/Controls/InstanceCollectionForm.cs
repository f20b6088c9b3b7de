/*
 * Implements a dialog for editing an ordered list of instance data collection rules. It edits a
 * working collection, m_rules, which SetRules fills from the caller and GetRules returns as a
 * clone. UpdateRules keeps one nested RulePanel per rule, matched by index, inside rulesPanel, and
 * the selected panel is marked by its border. The right-hand list shows the default class entries
 * plus the type names of the current process. Names chosen there or typed into classesEdit are
 * added to the selected rule with the add button. Each RulePanel mirrors its rule through
 * RuleChanged and writes combo and size edits back, with flags that stop the two directions from
 * feeding into each other.
 */
#pragma warning disable 1591

using System;
using System.Text;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;

using GaltaVan;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Controls
{
	public class InstanceCollectionForm : BaseForm 
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Panel rulesPanel;
		private System.Windows.Forms.Button deleteRuleButton;
		private System.Windows.Forms.Button moveRuleDownButton;
		private System.Windows.Forms.Button moveRuleUpButton;
		private System.Windows.Forms.Button addRuleButton;
		private System.Windows.Forms.Panel rulePanel;
		private System.Windows.Forms.Label ruleSizeLabel;
		private System.Windows.Forms.TextBox ruleSizeEdit;
		private System.Windows.Forms.ComboBox ruleSelectionCombo;
		private System.Windows.Forms.ListBox ruleClassesList;
		private AutoCompleteEdit classesEdit;
        private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.CheckBox includeSubClassesCb;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private System.Windows.Forms.Button removeClassButton;
		private System.Windows.Forms.Button addClassButton;
		private System.Windows.Forms.Label addRuleMsgLabel;
	    /// <summary>
	    /// RulePanel controls reused by index. This list can hold more panels than there are rules,
	    /// because surplus panels are only detached from rulesPanel and never discarded.
	    /// </summary>
	    private ArrayList rulePanels = new ArrayList();
		private DataCollectionRuleCollection m_rules = new DataCollectionRuleCollection( true );
		/// <summary>
		/// -1 means no rule is selected.
		/// </summary>
		private int indexSelectedRule = -1;
        private ListView classesList;
        private ColumnHeader columnHeader1;
        private ProfiledProcess process;

		public InstanceCollectionForm()
		{
			InitializeComponent();

			// The designer's rulePanel serves only as a template: RulePanel copies the bounds and
			// label text of its children. It is taken off the form so it is never shown.
			rulesPanel.Controls.Remove( rulePanel );

			// The handle does not exist yet, so no widths are measured, and process is still null,
			// so only the default entries are listed.
			UpdateClassesList();
		}

        /// <summary>
        /// The order must match the InstanceDataCollection values, because UpdateFromRule sets
        /// SelectedIndex from (int)rule.DataCollection and the combo handler casts the index back.
        /// </summary>
        private static readonly String[] SelectionItems = new String[] {
			"Always collect instances of type:", 
			"Always collect instance of type, if size is less than:", 
			"Never collect instances of type:", 
			"Never collect instance of type, if size is greater than:"}; 
		
		/// <summary>
		/// Shared instances. addClassButton_Click adds these objects themselves when the typed text
		/// matches their ToString() text, ignoring case.
		/// </summary>
		private static readonly DataCollectionClass[] DefaultClasses = new DataCollectionClass[] {
			new DataCollectionClass( CollectionClassType.System ), 
			new DataCollectionClass( CollectionClassType.User ), 
			new DataCollectionClass( CollectionClassType.SubTypes ), 
			new DataCollectionClass( CollectionClassType.Unknown ) };

		protected override void ScaleControl(System.Drawing.SizeF factor, System.Windows.Forms.BoundsSpecified specified)
		{
			base.ScaleControl(factor, specified);
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);

			UpdateClassesList();

			// Realigns the add/remove buttons on every idle pass. The handler is removed in
			// OnHandleDestroyed; a new delegate with the same target and method still
			// unsubscribes.
			Application.Idle += new EventHandler(Application_Idle);
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			Application.Idle -= new EventHandler(Application_Idle);
			base.OnHandleDestroyed(e);
		}

		private void UpdateClassesList()
		{
            NameProvider np = ProfilerApplication.Current.Preferences.NameProvider;

			classesList.BeginUpdate();
			classesList.Items.Clear();

			int maxWidth = 0;

			// A null Graphics is allowed in using and simply skips disposal. Without a handle,
			// text widths are not measured.
			using( Graphics g = IsHandleCreated ? Graphics.FromHwnd( Handle ) : null )
			{
				ListViewItem[] items = new ListViewItem[DefaultClasses.Length];
				for( int i = 0; i < items.Length; i++ )
				{
					items[i] = new ListViewItem( DefaultClasses[i].ToString() );
					
					if ( g != null )
					{
						SizeF size = g.MeasureString( DefaultClasses[i].ToString(), 
							classesList.Font );
						if ( size.Width > maxWidth )
							maxWidth = (int) size.Width;
					}
				}
					
				classesList.Items.AddRange( items );

				if ( process != null )
				{
					ManagedType[] types = process.GetManagedTypes();
					ArrayList nameList = new ArrayList( types.Length );

					for( int i = 0; i < types.Length; i++ )
					{
						StdManagedType t = types[i] as StdManagedType;
						if ( t != null )
						{
							string ns = np.GetNamespace( t );
							if ( ns.Length > 0 )
							{
								// Skips types whose namespace or nested name starts with '<' and
								// contains '>'. A non-empty namespace gains a '.', so "System" and
								// "String" become "System.String", while an empty namespace leaves
								// just the name.
								if ( ns[0] == '<' && ns.IndexOf( '>' ) >= 0 )
									continue;

								ns += '.';
							}

							string name = np.GetNestedName( t );
							if ( name.Length > 0 )
							{
								if ( name[0] == '<' && name.IndexOf( '>' ) >= 0 )
									continue;

								ns += name;

								nameList.Add( ns );
							
								if ( g != null )
								{
									SizeF size = g.MeasureString( ns, classesList.Font );
									if ( size.Width > maxWidth )
										maxWidth = (int) size.Width;
								}
							}
						}
					}

					nameList.Sort();
					items = new ListViewItem[nameList.Count];
					for( int i = 0; i < nameList.Count; i++ )
					{
						items[i] = new ListViewItem( nameList[i].ToString() );
					}
					classesList.Items.AddRange( items );

					// The column is widened to the widest measured text plus 8 pixels. This
					// happens only when a process is set and a handle existed.
					if ( maxWidth > 0 )
						classesList.Columns[0].Width = maxWidth + 8;

					// Autocomplete offers only the process type names, not the default class
					// entries.
					classesEdit.SetFilterStrings( (string[]) nameList.ToArray( typeof( string ) ) );
				}

				classesList.EndUpdate();
			}
		}

		public ProfiledProcess Process
		{
			get { return process; }
			set 
			{ 
				process = value;
				UpdateClassesList();
			}
		}
	
		/// <summary>
		/// Moves the add/remove button pair so its vertical centre lines up with the selected
		/// panel's centre, in screen coordinates. For example, with the panel centre at 300, add at
		/// 250 and remove at 276 with height 23, the pair centre is (250+299)/2=274, so both
		/// buttons move down 26.
		/// </summary>
		private void UpdateAddRemoveButtons()
		{
			if ( indexSelectedRule >= 0 )
			{
				RulePanel rp = (RulePanel) rulePanels[indexSelectedRule];
				Point rpLeft = rp.Parent.PointToScreen( rp.Location );
				int centerY = rpLeft.Y + rp.Height / 2;

				Point btnPosAdd = addClassButton.Parent.PointToScreen( addClassButton.Location );
				Point btnPosRemove = removeClassButton.Parent.PointToScreen( removeClassButton.Location );
				int btnCenterY = ( btnPosAdd.Y + btnPosRemove.Y + removeClassButton.Height ) / 2;

				int yOffset = centerY - btnCenterY;

				addClassButton.Top += yOffset;
				removeClassButton.Top += yOffset;
				
				addRuleMsgLabel.Visible = false;
				addClassButton.Visible = true;
				removeClassButton.Visible = true;
			}
			else
			{
				addRuleMsgLabel.Visible = true;
				addClassButton.Visible = false;
				removeClassButton.Visible = false;
			}

		}
		
		/// <summary>
		/// The setter does not range-check. The border loop is bounded by both the rule count and
		/// the panel count.
		/// </summary>
		private int SelectedRuleIndex
		{
			get { return indexSelectedRule; }
			set 
			{
				indexSelectedRule = value;

				for ( int i = 0; i < m_rules.Count && i < rulePanels.Count; i++ )
				{
					if ( indexSelectedRule == i )
						((Panel) rulePanels[i]).BorderStyle = BorderStyle.FixedSingle;
					else
						((Panel) rulePanels[i]).BorderStyle = BorderStyle.None;

				}

				UpdateAddRemoveButtons();
			}
		}

		private void UpdateRules()
		{
			rulesPanel.SuspendLayout();

			// Scrolling back to the origin first keeps the Top values below in unscrolled
			// coordinates.
			rulesPanel.AutoScrollPosition = new Point( 0, 0 );

			int y = 0;
			// Panels are stacked with a 3D-border gap: the first is placed at border, and each
			// later one sits border pixels below the previous Bottom.
			int border = SystemInformation.Border3DSize.Height;

			for( int i = 0; i < m_rules.Count; i++ )
			{
				RulePanel rp;
				if ( i < rulePanels.Count )
				{
					rp = (RulePanel) rulePanels[i];
					// Reassigning Rule moves the RuleChanged subscription to the new rule and
					// refreshes the panel's controls.
					rp.Rule = m_rules[i];
				}
				else
				{
					rp = new RulePanel( this, m_rules[i] );
					rp.RuleSelected += new EventHandler(rp_RuleSelected);
					rulePanels.Add( rp );
				}

				rp.Top = y + border;
				y = rp.Bottom;

				if ( rp.Parent != rulesPanel )
					rulesPanel.Controls.Add( rp );
			}

			for( int i = m_rules.Count; i < rulePanels.Count; i++ )
			{
				RulePanel rp = (RulePanel) rulePanels[i];
				if ( rp.Parent == rulesPanel )
					rulesPanel.Controls.Remove( rp );
			}

			// Clamps the selection after removals. For example, 3 rules with index 2 selected,
			// after one delete, leave index 1, and an empty list gives -1. Assigning through the
			// setter also refreshes the borders and buttons.
			if ( SelectedRuleIndex >= m_rules.Count )
				SelectedRuleIndex = m_rules.Count - 1;
			
			rulesPanel.ResumeLayout();
		}

		public void SetRules( DataCollectionRuleCollection rules )
		{
			// The caller's collection is passed to Assign and not stored; m_rules stays the
			// dialog's own instance.
			m_rules.Assign( rules );
			UpdateRules();
			SelectedRuleIndex = m_rules.Count > 0 ? 0 : -1;
		}

		public DataCollectionRuleCollection GetRules()
		{
			// The caller gets m_rules.Clone() rather than the working collection.
			return m_rules.Clone();
		}

		/// <summary>
		/// Only an OK close is checked. Every panel is validated without stopping at the first
		/// failure, so each invalid size gets its error icon, and any failure keeps the form open.
		/// </summary>
		protected override void OnClosing( CancelEventArgs e )
		{
			base.OnClosing( e );

			if ( DialogResult == DialogResult.OK )
			{
				for( int i = 0; i < m_rules.Count && i < rulePanels.Count; i++ )
				{
					if ( !((RulePanel)rulePanels[i]).Validate() )
						e.Cancel = true;
				}
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.classesList = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.rulesPanel = new System.Windows.Forms.Panel();
			this.addRuleMsgLabel = new System.Windows.Forms.Label();
			this.removeClassButton = new System.Windows.Forms.Button();
			this.addClassButton = new System.Windows.Forms.Button();
			this.rulePanel = new System.Windows.Forms.Panel();
			this.ruleSizeLabel = new System.Windows.Forms.Label();
			this.ruleSizeEdit = new System.Windows.Forms.TextBox();
			this.ruleSelectionCombo = new System.Windows.Forms.ComboBox();
			this.ruleClassesList = new System.Windows.Forms.ListBox();
			this.deleteRuleButton = new System.Windows.Forms.Button();
			this.moveRuleDownButton = new System.Windows.Forms.Button();
			this.moveRuleUpButton = new System.Windows.Forms.Button();
			this.addRuleButton = new System.Windows.Forms.Button();
			this.includeSubClassesCb = new System.Windows.Forms.CheckBox();
			this.classesEdit = new GaltaVan.NetMemProfiler.Controls.AutoCompleteEdit();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.groupBox1.SuspendLayout();
			this.rulesPanel.SuspendLayout();
			this.rulePanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.classesList);
			this.groupBox1.Controls.Add(this.rulesPanel);
			this.groupBox1.Controls.Add(this.deleteRuleButton);
			this.groupBox1.Controls.Add(this.moveRuleDownButton);
			this.groupBox1.Controls.Add(this.moveRuleUpButton);
			this.groupBox1.Controls.Add(this.addRuleButton);
			this.groupBox1.Controls.Add(this.includeSubClassesCb);
			this.groupBox1.Controls.Add(this.classesEdit);
			this.groupBox1.Location = new System.Drawing.Point(10, 12);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(606, 400);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Enter += new System.EventHandler(this.groupBox1_Enter);
			// 
			// classesList
			// 
			this.classesList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
			this.classesList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.classesList.Location = new System.Drawing.Point(406, 52);
			this.classesList.Name = "classesList";
			this.classesList.Size = new System.Drawing.Size(190, 276);
			this.classesList.TabIndex = 2;
			this.classesList.UseCompatibleStateImageBehavior = false;
			this.classesList.View = System.Windows.Forms.View.Details;
			this.classesList.SelectedIndexChanged += new System.EventHandler(this.classesList_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Class";
			this.columnHeader1.Width = 185;
			// 
			// rulesPanel
			// 
			this.rulesPanel.AutoScroll = true;
			this.rulesPanel.Controls.Add(this.addRuleMsgLabel);
			this.rulesPanel.Controls.Add(this.removeClassButton);
			this.rulesPanel.Controls.Add(this.addClassButton);
			this.rulesPanel.Controls.Add(this.rulePanel);
			this.rulesPanel.Location = new System.Drawing.Point(4, 30);
			this.rulesPanel.Name = "rulesPanel";
			this.rulesPanel.Size = new System.Drawing.Size(398, 298);
			this.rulesPanel.TabIndex = 0;
			// 
			// addRuleMsgLabel
			// 
			this.addRuleMsgLabel.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.addRuleMsgLabel.Location = new System.Drawing.Point(6, 8);
			this.addRuleMsgLabel.Name = "addRuleMsgLabel";
			this.addRuleMsgLabel.Size = new System.Drawing.Size(284, 52);
			this.addRuleMsgLabel.TabIndex = 0;
			this.addRuleMsgLabel.Text = "Click on \"Add rule\" to add an instance collection rule";
			// 
			// removeClassButton
			// 
			this.removeClassButton.Location = new System.Drawing.Point(302, 74);
			this.removeClassButton.Name = "removeClassButton";
			this.removeClassButton.Size = new System.Drawing.Size(70, 23);
			this.removeClassButton.TabIndex = 3;
			this.removeClassButton.Text = "=>";
			this.removeClassButton.Click += new System.EventHandler(this.removeClassButton_Click);
			// 
			// addClassButton
			// 
			this.addClassButton.Location = new System.Drawing.Point(302, 48);
			this.addClassButton.Name = "addClassButton";
			this.addClassButton.Size = new System.Drawing.Size(70, 23);
			this.addClassButton.TabIndex = 2;
			this.addClassButton.Text = "<=";
			this.addClassButton.Click += new System.EventHandler(this.addClassButton_Click);
			// 
			// rulePanel
			// 
			this.rulePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.rulePanel.Controls.Add(this.ruleSizeLabel);
			this.rulePanel.Controls.Add(this.ruleSizeEdit);
			this.rulePanel.Controls.Add(this.ruleSelectionCombo);
			this.rulePanel.Controls.Add(this.ruleClassesList);
			this.rulePanel.Location = new System.Drawing.Point(4, 114);
			this.rulePanel.Name = "rulePanel";
			this.rulePanel.Size = new System.Drawing.Size(290, 116);
			this.rulePanel.TabIndex = 1;
			// 
			// ruleSizeLabel
			// 
			this.ruleSizeLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ruleSizeLabel.Location = new System.Drawing.Point(72, 34);
			this.ruleSizeLabel.Name = "ruleSizeLabel";
			this.ruleSizeLabel.Size = new System.Drawing.Size(36, 14);
			this.ruleSizeLabel.TabIndex = 2;
			this.ruleSizeLabel.Text = "bytes";
			// 
			// ruleSizeEdit
			// 
			this.ruleSizeEdit.Location = new System.Drawing.Point(2, 30);
			this.ruleSizeEdit.Name = "ruleSizeEdit";
			this.ruleSizeEdit.Size = new System.Drawing.Size(66, 21);
			this.ruleSizeEdit.TabIndex = 1;
			this.ruleSizeEdit.Text = "512";
			// 
			// ruleSelectionCombo
			// 
			this.ruleSelectionCombo.Items.AddRange(new object[] {
            "Always collect instances of class:",
            "Always collect instance of class, if size is less than:",
            "Never collect instances of class:",
            "Never collect instance of class, if size is greater than:"});
			this.ruleSelectionCombo.Location = new System.Drawing.Point(2, 6);
			this.ruleSelectionCombo.Name = "ruleSelectionCombo";
			this.ruleSelectionCombo.Size = new System.Drawing.Size(284, 21);
			this.ruleSelectionCombo.TabIndex = 0;
			this.ruleSelectionCombo.Text = "Never collect instance of class, if size is greater than:";
			// 
			// ruleClassesList
			// 
			this.ruleClassesList.Items.AddRange(new object[] {
            "<Any class>"});
			this.ruleClassesList.Location = new System.Drawing.Point(2, 52);
			this.ruleClassesList.Name = "ruleClassesList";
			this.ruleClassesList.Size = new System.Drawing.Size(284, 56);
			this.ruleClassesList.TabIndex = 3;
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
			this.addRuleButton.Click += new System.EventHandler(this.addRuleButton_Click);
			// 
			// includeSubClassesCb
			// 
			this.includeSubClassesCb.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.includeSubClassesCb.Location = new System.Drawing.Point(406, 336);
			this.includeSubClassesCb.Name = "includeSubClassesCb";
			this.includeSubClassesCb.Size = new System.Drawing.Size(136, 18);
			this.includeSubClassesCb.TabIndex = 7;
			this.includeSubClassesCb.Text = "Include subtypes";
			// 
			// classesEdit
			// 
			this.classesEdit.Location = new System.Drawing.Point(406, 30);
			this.classesEdit.Name = "classesEdit";
			this.classesEdit.Size = new System.Drawing.Size(190, 21);
			this.classesEdit.TabIndex = 1;
			this.classesEdit.CompletedTextChanged += new System.EventHandler(this.classesEdit_TextChanged);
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
			// InstanceCollectionForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(624, 472);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "InstanceCollectionForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Instance Data Collection Settings";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.rulesPanel.ResumeLayout(false);
			this.rulePanel.ResumeLayout(false);
			this.rulePanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);

		}

		private void groupBox1_Enter(object sender, System.EventArgs e)
		{
		
		}

		private void comboBox3_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		
		}

		private void listBox3_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		
		}

		private void button3_Click(object sender, System.EventArgs e)
		{
		
		}

		private void rp_RuleSelected(object sender, EventArgs e)
		{
			// Panels raise RuleSelected when any of their child controls gains focus. The panel's
			// index equals its rule's index, because UpdateRules gives rule i to panel i.
			SelectedRuleIndex = rulePanels.IndexOf( sender );
		}

		/// <summary>
		/// Guards the two-way sync between classesList and classesEdit so neither handler
		/// re-triggers the other.
		/// </summary>
		private bool updatingClasses = false;

		/// <summary>
		/// Joins the selected item texts with "; ", e.g. "System.String; System.Int32", so
		/// addClassButton_Click can split them again.
		/// </summary>
		private void classesList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if ( !updatingClasses )
			{
				updatingClasses = true;

				StringBuilder sb = new StringBuilder( 100 );

				bool first = true;
				foreach( ListViewItem lvi in classesList.SelectedItems )
				{
					if ( !first )
						sb.Append( "; " );
					sb.Append( lvi.Text );
					
					first = false;
				}
				classesEdit.Text = sb.ToString();

				updatingClasses = false;
			}
		}

		/// <summary>
		/// Typing into the edit clears the list selection. The SelectedIndexChanged events this
		/// raises are ignored through updatingClasses.
		/// </summary>
		private void classesEdit_TextChanged(object sender, System.EventArgs e)
		{
			if ( !updatingClasses )
			{
				updatingClasses = true;
				
				foreach( ListViewItem lvi in classesList.Items )
				{
					lvi.Selected = false;
				}

				updatingClasses = false;
			}

		}

		/// <summary>
		/// Splits the edit text on ';' and trims each part. A part that matches a default class,
		/// ignoring case, adds that shared instance; any other part becomes a new named class that
		/// uses the Include subtypes check box.
		/// </summary>
		private void addClassButton_Click(object sender, System.EventArgs e)
		{
			if ( indexSelectedRule >= 0 )
			{
				DataCollectionRule rule = m_rules[indexSelectedRule];

				string[] classes = classesEdit.Text.Split( new char[] { ';' } );

				for( int i = 0; i < classes.Length; i++ )
				{
					bool found = false;
					string s = classes[i].Trim();

					for( int j = 0; j < DefaultClasses.Length; j++ )
					{
						if ( string.Compare( DefaultClasses[j].ToString(), s, true ) == 0 )
						{
							rule.AddClass( DefaultClasses[j] );
							found = true;
							break;
						}
					}

					if ( !found )
						rule.AddClass( new DataCollectionClass( s, includeSubClassesCb.Checked ) );
				}
			}
		}

		private void deleteRuleButton_Click(object sender, System.EventArgs e)
		{
			if ( indexSelectedRule >= 0 )
			{
				// UpdateRules clamps the selection if the last rule was the one deleted.
				m_rules.RemoveAt( indexSelectedRule );
				UpdateRules();
			}
		}

		/// <summary>
		/// Swaps the selected rule with the one above it, rebinds the panels to the new order, and
		/// moves the selection so it follows the moved rule.
		/// </summary>
		private void moveRuleUpButton_Click(object sender, System.EventArgs e)
		{
			if ( indexSelectedRule > 0 )
			{
				DataCollectionRule rule = m_rules[indexSelectedRule];
				m_rules[indexSelectedRule] = m_rules[indexSelectedRule - 1];
				m_rules[indexSelectedRule - 1] = rule;
				UpdateRules();
				SelectedRuleIndex--;
			}
		}

		private void moveRuleDownButton_Click(object sender, System.EventArgs e)
		{
			// Swaps the selected rule with the one below it; the selection then follows the rule
			// to its new position.
			if ( indexSelectedRule < m_rules.Count - 1 )
			{
				DataCollectionRule rule = m_rules[indexSelectedRule];
				m_rules[indexSelectedRule] = m_rules[indexSelectedRule + 1];
				m_rules[indexSelectedRule + 1] = rule;
				UpdateRules();
				SelectedRuleIndex++;
			}
		}
	
		private void addRuleButton_Click(object sender, System.EventArgs e)
		{
			// The new rule is appended and selected, so the add/remove buttons move next to its
			// panel.
			m_rules.Add( new DataCollectionRule() );
			UpdateRules();
			SelectedRuleIndex = m_rules.Count - 1;
		}

		private void Application_Idle(object sender, EventArgs e)
		{
			UpdateAddRemoveButtons();
		}

		/// <summary>
		/// Removal is left to the selected panel, which removes its highlighted classes from the
		/// rule.
		/// </summary>
		private void removeClassButton_Click(object sender, System.EventArgs e)
		{
			if ( indexSelectedRule >= 0 )
			{
				DataCollectionRule rule = m_rules[indexSelectedRule];
	
				RulePanel rp = (RulePanel) rulePanels[indexSelectedRule];
				rp.RemoveSelectedClasses();
			}
		}
	
		private void resetButton_Click(object sender, EventArgs e)
		{
			// Resets the collection and rebuilds the panels; UpdateRules clamps the selection if
			// rules were removed.
			m_rules.Reset();
			UpdateRules();
		}

		#region Nested class RulePanel
		/// <summary>
		/// A runtime copy of the designer template: new controls are placed at the template's child
		/// bounds and bound to one DataCollectionRule.
		/// </summary>
		private class RulePanel : Panel
		{
			private const int WM_VSCROLL = 0x0115;

			private InstanceCollectionForm owner;
			private DataCollectionRule rule;

			private bool updatingRule = false;
			private bool sizeValid = false;

			private ComboBox selectionCombo;
			private TextBox sizeEdit;
			private Label sizeLabel;
			private ListBox classesList;

			/// <summary>
			/// Full-size bounds of the class list, kept in step with scaling so mode switches
			/// restore the scaled layout.
			/// </summary>
			private Rectangle orgClBounds;

			internal RulePanel( InstanceCollectionForm owner, DataCollectionRule rule )
			{
				this.owner = owner;

				this.Size = owner.rulePanel.Size;

				selectionCombo = new ComboBox();
				selectionCombo.Bounds = owner.ruleSelectionCombo.Bounds;
				selectionCombo.DropDownStyle = ComboBoxStyle.DropDownList;
				selectionCombo.Items.AddRange( SelectionItems );
				selectionCombo.SelectedIndexChanged += new EventHandler(selectionCombo_SelectedIndexChanged);
				selectionCombo.GotFocus += new EventHandler(rule_GotFocus);

				sizeEdit = new TextBox();
				sizeEdit.Bounds = owner.ruleSizeEdit.Bounds;
				sizeEdit.TextChanged += new EventHandler(sizeEdit_TextChanged);
				sizeEdit.GotFocus += new EventHandler(rule_GotFocus);

				sizeLabel = new Label();
				sizeLabel.Text = owner.ruleSizeLabel.Text;
				sizeLabel.Bounds = owner.ruleSizeLabel.Bounds;

				classesList = new ListBox();
				classesList.Bounds = owner.ruleClassesList.Bounds;
				classesList.GotFocus += new EventHandler(rule_GotFocus);

				orgClBounds = classesList.Bounds;

				this.Controls.AddRange( new Control[] { selectionCombo, sizeEdit, sizeLabel, classesList } );

				Rule = rule;
				UpdateFromRule();
			}

			internal event EventHandler RuleSelected;

			protected override void ScaleCore(float dx, float dy)
			{
				base.ScaleCore (dx, dy);

				// Rounds each scaled value to the nearest pixel. For example, a Y of 13 at dy 1.5
				// gives (int)(19.5+0.5) = 20.
				orgClBounds.X = (int) ( orgClBounds.X * dx + 0.5f );
				orgClBounds.Width = (int) ( orgClBounds.Width * dx + 0.5f );
				orgClBounds.Y = (int) ( orgClBounds.Y * dy + 0.5f );
				orgClBounds.Height = (int) ( orgClBounds.Height * dy + 0.5f );
			}

			protected override void WndProc(ref Message m)
			{
				base.WndProc (ref m);

				// WM_VSCROLL is the Windows vertical scroll message. After the panel scrolls, the
				// owner realigns its buttons.
				if ( m.Msg == WM_VSCROLL )
				{
					owner.UpdateAddRemoveButtons();
				}
			}

			internal void RemoveSelectedClasses()
			{
				// Suppresses the refresh from each RemoveClass, so the list is not rebuilt while
				// its SelectedItems are being enumerated. One refresh follows at the end.
				updatingRule = true;

				foreach( DataCollectionClass c in classesList.SelectedItems )
				{
					Rule.RemoveClass( c );
				}

				updatingRule = false;
				UpdateFromRule();
			}
			
			/// <summary>
			/// Moves the RuleChanged subscription from the old rule to the new one. sizeValid is
			/// reset so the new rule's stored size is shown.
			/// </summary>
			internal DataCollectionRule Rule
			{
				get { return rule; }
				set 
				{ 
					if ( rule != null )
						rule.RuleChanged -= new EventHandler(rule_RuleChanged);

					rule = value;

					sizeValid = true;

					rule.RuleChanged += new EventHandler(rule_RuleChanged);

					UpdateFromRule();
				}
			}

			/// <summary>
			/// Shows or clears the error icon beside the size label and returns whether the last
			/// size entry parsed as a positive integer.
			/// </summary>
			internal bool Validate()
			{
				if ( !sizeValid )
				{
					owner.errorProvider.SetError( sizeLabel, "Invalid size entered" );
				}
				else
				{
					owner.errorProvider.SetError( sizeLabel, null );
				}

				return sizeValid;
			}

			private void UpdateFromRule()
			{
				updatingRule = true;

				// For the collect-all and ignore-all modes, the size controls are hidden and the
				// list's top is moved to the size edit's top through RectangleUtil.setTop. Any
				// pending size error is cleared.
				switch( rule.DataCollection )
				{
					case InstanceDataCollection.CollectAll:
					case InstanceDataCollection.IgnoreAll:

						this.sizeEdit.Visible = false;
						this.sizeLabel.Visible = false;

						Rectangle cb = orgClBounds;
						RectangleUtil.setTop( ref cb, this.sizeEdit.Top );
						this.classesList.Bounds = cb;

						sizeValid = true;
						owner.errorProvider.SetError( sizeLabel, null );

						break;

					case InstanceDataCollection.CollectBySize:
					case InstanceDataCollection.IgnoreBySize:

						this.sizeEdit.Visible = true;
						this.sizeLabel.Visible = true;

						this.classesList.Bounds = this.orgClBounds;

						break;

					default:
						break;
				}


				selectionCombo.SelectedIndex = (int) rule.DataCollection;
				// Leaves an invalid entry in the box so the user can see and correct it.
				if ( sizeValid )
					sizeEdit.Text = rule.Size.ToString();

				classesList.BeginUpdate();
				classesList.Items.Clear();
				classesList.Items.AddRange( rule.GetClasses() );
				classesList.EndUpdate();

				updatingRule = false;
			}

			private void rule_RuleChanged(object sender, System.EventArgs e)
			{
				if ( !updatingRule )
				{
					UpdateFromRule();
				}
			}

			private void selectionCombo_SelectedIndexChanged(object sender, System.EventArgs e)
			{
				if ( !updatingRule )
				{
					rule.DataCollection = (InstanceDataCollection) selectionCombo.SelectedIndex;
				}
			}

			/// <summary>
			/// Only positive integers are stored. Input such as "0", "abc" or a number past
			/// int.MaxValue leaves rule.Size unchanged and sizeValid false, and the error appears
			/// only when Validate runs.
			/// </summary>
			private void sizeEdit_TextChanged(object sender, System.EventArgs e)
			{
				if ( !updatingRule )
				{
					sizeValid = false;

					try
					{
						int size = int.Parse( sizeEdit.Text );
						if ( size > 0 )
						{
							sizeValid = true;
							rule.Size = size;
						}
					}
					catch( FormatException )
					{
					}
					catch( OverflowException )
					{
					}

					if ( sizeValid )
						owner.errorProvider.SetError( sizeLabel, null );
				}
			}

			/// <summary>
			/// Reports this panel as the sender, so the owner can find its index in rulePanels.
			/// </summary>
			private void rule_GotFocus(object sender, EventArgs e)
			{
				if ( RuleSelected != null )
					RuleSelected( this, e );
			}
		}
		#endregion

	}
}
