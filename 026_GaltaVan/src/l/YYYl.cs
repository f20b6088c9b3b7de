/*
 * Shows a preferences panel whose data-bound radio groups and check box edit a clone of the user
 * preferences, and which copies the clone back onto the original when changes are applied. YYq
 * wraps the clone as a bindable list, and the properties it reports come from the wrapped type, so
 * each binding reads and writes a named property of the clone. Assigning Preferences replaces the
 * clone, moves the change subscription to it and resets the wrapper, which makes the bindings
 * re-read. Edits in the fields presentation style selector or the check box, and change events
 * from the clone, all call the inherited UpdateButtonStates.
 */
using System;
using System.Collections;
using System.ComponentModel;
using DevExpress.XtraEditors;
namespace L
{
	/// <summary>
	/// Class defining preferences panel.
	/// </summary>
	public class YYl : cY, zf
	{
		/// <summary>
		/// Design time variable.
		/// </summary>
		private DevExpress.XtraEditors.LabelControl labelControl1;
		private DevExpress.XtraEditors.GroupControl groupDisplaying;
		private DevExpress.XtraEditors.RadioGroup fieldsPresentationStyleSelector;
		private System.ComponentModel.IContainer components;
		private GaltaVan.NetMemProfiler.UserPreferences preferences;

		/// <summary>
		/// Object holding preferences used while showing this panel.
		/// </summary>
		private GaltaVan.NetMemProfiler.UserPreferences localPreferences;

		/// <summary>
		/// Built with the type rather than an instance, so bindings can resolve property names
		/// before any preferences are assigned; until then it holds an empty list.
		/// </summary>
		private YYq preferencesWrapper = new YYq(typeof(GaltaVan.NetMemProfiler.UserPreferences));
		private DevExpress.XtraEditors.GroupControl groupControl1;
		private DevExpress.XtraEditors.RadioGroup radioGroup1;
		private DevExpress.XtraEditors.CheckEdit anyCpuCheck;
		private DevExpress.XtraEditors.LabelControl labelControl2;
		public YYl()
		{
			InitializeComponent();

			// The 32-bit check box and its italic note stay visible only when the IsVisualStudio
			// flag is set.
			if (!i.Ud.Vx().IsVisualStudio)
			{
				anyCpuCheck.Visible = false;
				labelControl2.Visible = false;
			}

			// Must follow InitializeComponent, because it indexes radio items and binds controls
			// that the designer code creates.
			ConfigureControls();
		}

		private void ConfigureControls()
		{
			// Values are set by position, so they must match the AddRange order in
			// InitializeComponent: item 0 is "Visual Studio", item 1 is "Flat"; reordering items
			// there would silently swap meanings.
			fieldsPresentationStyleSelector.Properties.Items[0].Value =
				i.Xq.VisualStudio;

			fieldsPresentationStyleSelector.Properties.Items[1].Value =
				i.Xq.Flat;

			radioGroup1.Properties.Items[0].Value =
				i.Xi.Always;

			radioGroup1.Properties.Items[1].Value =
				i.Xi.WhenNotTS;

			radioGroup1.Properties.Items[2].Value =
				i.Xi.Never;


			// Binding to a list source binds to its current item, the single clone, and the
			// property names are looked up through YYq.GetItemProperties on UserPreferences.
			fieldsPresentationStyleSelector.DataBindings.Add(
				"EditValue", this.preferencesWrapper, "FieldsPresentationStyle");

			radioGroup1.DataBindings.Add(
				"EditValue", this.preferencesWrapper, "InstanceGraphAnimation");

			anyCpuCheck.DataBindings.Add(
					"EditValue", this.preferencesWrapper, "AnyCPUAs32bit");
		}

		/// <summary>
		/// User preferences edited by this panel.
		/// </summary>
		public GaltaVan.NetMemProfiler.UserPreferences Preferences
		{
			get { return preferences; }
			set
			{
				// A reference comparison: assigning the same object again does nothing, so the
				// clone is not rebuilt and pending edits survive.
				if (this.preferences != value)
				{
					// Unsubscribes from the old clone first, so a replaced clone no longer drives
					// button updates.
					if (this.localPreferences != null)
						this.localPreferences.PreferencesChanged -= new EventHandler(OnPreferencesChanged);

					this.StartChangingFields();

					// The finally block makes FinishChangingFields run even if Clone or
					// UpdateControls throws, keeping it paired with StartChangingFields.
					try
					{
						preferences = value;
						// A null value gives a null clone, which the wrapper turns into an empty
						// list, so the controls show no bound item.
						this.localPreferences = preferences != null ? preferences.Clone() : null;
						// The wrapper raises a Reset from its Value setter, which makes every
						// bound control re-read its property from the new clone.
						preferencesWrapper.Value = localPreferences;

						if (this.localPreferences != null)
							this.localPreferences.PreferencesChanged += new EventHandler(OnPreferencesChanged);

						UpdateControls();
					}
					finally
					{
						this.FinishChangingFields();
					}
				}
			}
		}

		/// <summary>
		/// Copies the edited clone onto the original through Assign; this needs Preferences to have
		/// been set to a non-null object first.
		/// </summary>
		protected override void ApplyChangesInternal()
		{
			this.preferences.Assign( this.localPreferences );
		}

		#region Component Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
			this.groupDisplaying = new DevExpress.XtraEditors.GroupControl();
			this.fieldsPresentationStyleSelector = new DevExpress.XtraEditors.RadioGroup();
			this.groupControl1 = new DevExpress.XtraEditors.GroupControl();
			this.radioGroup1 = new DevExpress.XtraEditors.RadioGroup();
			this.anyCpuCheck = new DevExpress.XtraEditors.CheckEdit();
			this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
			((System.ComponentModel.ISupportInitialize)(this.groupDisplaying)).BeginInit();
			this.groupDisplaying.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.fieldsPresentationStyleSelector.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.groupControl1)).BeginInit();
			this.groupControl1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.radioGroup1.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.anyCpuCheck.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// labelControl1
			// 
			this.labelControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.labelControl1.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelControl1.LineVisible = true;
			this.labelControl1.Location = new System.Drawing.Point(0, 0);
			this.labelControl1.Name = "labelControl1";
			this.labelControl1.Size = new System.Drawing.Size(68, 13);
			this.labelControl1.TabIndex = 3;
			this.labelControl1.Text = "Preferences";
			// 
			// groupDisplaying
			// 
			this.groupDisplaying.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupDisplaying.Controls.Add(this.fieldsPresentationStyleSelector);
			this.groupDisplaying.Location = new System.Drawing.Point(0, 26);
			this.groupDisplaying.Name = "groupDisplaying";
			this.groupDisplaying.Size = new System.Drawing.Size(420, 80);
			this.groupDisplaying.TabIndex = 4;
			this.groupDisplaying.Text = "Field values presentation style";
			// 
			// fieldsPresentationStyleSelector
			// 
			this.fieldsPresentationStyleSelector.Dock = System.Windows.Forms.DockStyle.Fill;
			this.fieldsPresentationStyleSelector.Location = new System.Drawing.Point(2, 22);
			this.fieldsPresentationStyleSelector.Name = "fieldsPresentationStyleSelector";
			this.fieldsPresentationStyleSelector.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
			this.fieldsPresentationStyleSelector.Properties.Appearance.Options.UseBackColor = true;
			this.fieldsPresentationStyleSelector.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.fieldsPresentationStyleSelector.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
			new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Visual Studio"),
			new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Flat")});
			this.fieldsPresentationStyleSelector.Size = new System.Drawing.Size(416, 56);
			this.fieldsPresentationStyleSelector.TabIndex = 2;
			this.fieldsPresentationStyleSelector.EditValueChanged += new System.EventHandler(this.OnEditInstrumentationValueChanged);
			// 
			// groupControl1
			// 
			this.groupControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupControl1.Controls.Add(this.radioGroup1);
			this.groupControl1.Location = new System.Drawing.Point(0, 112);
			this.groupControl1.Name = "groupControl1";
			this.groupControl1.Size = new System.Drawing.Size(420, 103);
			this.groupControl1.TabIndex = 5;
			this.groupControl1.Text = "Instance graph animation";
			// 
			// radioGroup1
			// 
			this.radioGroup1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.radioGroup1.Location = new System.Drawing.Point(2, 22);
			this.radioGroup1.Name = "radioGroup1";
			this.radioGroup1.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
			this.radioGroup1.Properties.Appearance.Options.UseBackColor = true;
			this.radioGroup1.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.radioGroup1.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
			new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Always"),
			new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "When not running under remote desktop"),
			new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Never")});
			this.radioGroup1.Size = new System.Drawing.Size(416, 79);
			this.radioGroup1.TabIndex = 2;
			// 
			// anyCpuCheck
			// 
			this.anyCpuCheck.Location = new System.Drawing.Point(3, 221);
			this.anyCpuCheck.Name = "anyCpuCheck";
			this.anyCpuCheck.Properties.Caption = "Always run AnyCPU applications as 32-bit when Debug profiling";
			this.anyCpuCheck.Size = new System.Drawing.Size(354, 19);
			this.anyCpuCheck.TabIndex = 6;
			this.anyCpuCheck.CheckedChanged += new System.EventHandler(this.OnAnyCPUAs32bitCheckedChanged);
			// 
			// labelControl2
			// 
			this.labelControl2.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Italic);
			this.labelControl2.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.labelControl2.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this.labelControl2.Location = new System.Drawing.Point(23, 240);
			this.labelControl2.Name = "labelControl2";
			this.labelControl2.Size = new System.Drawing.Size(358, 13);
			this.labelControl2.TabIndex = 7;
			this.labelControl2.Text = "Debug profiling functionality is limited when running as a 64-bit process. ";
			// 
			// YYl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.labelControl2);
			this.Controls.Add(this.anyCpuCheck);
			this.Controls.Add(this.groupControl1);
			this.Controls.Add(this.groupDisplaying);
			this.Controls.Add(this.labelControl1);
			this.Name = "YYl";
			this.Q = "Preferences";
			((System.ComponentModel.ISupportInitialize)(this.groupDisplaying)).EndInit();
			this.groupDisplaying.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.fieldsPresentationStyleSelector.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.groupControl1)).EndInit();
			this.groupControl1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.radioGroup1.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.anyCpuCheck.Properties)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Wired only to the fields presentation style selector; radioGroup1 has no handler of its
		/// own in InitializeComponent.
		/// </summary>
		private void OnEditInstrumentationValueChanged(object sender, System.EventArgs e)
		{
			UpdateButtonStates();
		}

		private void OnPreferencesChanged(object sender, EventArgs e)
		{
			UpdateButtonStates();
		}

		private void OnAnyCPUAs32bitCheckedChanged(object sender, EventArgs e)
		{
			this.UpdateButtonStates();
		}
	}

	/// <summary>
	/// Presents one object, or an array's elements, as a fixed-size, read-only binding list typed
	/// by objType. It raises Reset whenever Value is assigned, and ItemChanged when a held element
	/// reports a property change. Sorting, searching, adding and removing are not supported.
	/// </summary>
	public class YYq : IBindingList, IList, ICollection, IEnumerable, ITypedList
	{
		private Type objType;
		/// <summary>
		/// Always an array, even in single-object mode, so Count, the indexer and enumeration need
		/// no special case.
		/// </summary>
		private object[] value;
		/// <summary>
		/// True for an array or null source, in which case Value returns the whole array; false
		/// when a single object is wrapped.
		/// </summary>
		private bool isList;

		public YYq(Type type)
		{
			objType = type;
			Value = null;
		}

		public YYq( object o )
		{
			if (o == null)
				throw new ArgumentNullException("value");

			// For an array, the element type supplies the properties, so a string[] source reports
			// the properties of string.
			objType = o is Array ? o.GetType().GetElementType() : o.GetType();
			Value = o;
		}

		public object Value
		{
			get
			{
				if (isList)
					return value;

				// In single-object mode, this returns the wrapped object itself rather than a
				// one-element array.
				return value[0];
			}
			set
			{
				if (value != null)
				{
					Array array = value as Array;;
					if (array != null)
					{
						int length = array.Length;
						// The elements are copied into a new array of objType, so SetValue throws
						// if any element cannot be stored as that type.
						Array typedArray = Array.CreateInstance(objType, length);
						for (int i = 0; i < length; i++)
						{
							object o = array.GetValue(i);
							typedArray.SetValue(o, i);
						}
						isList = true;
						this.value = (object[]) typedArray;
					}
					else
					{
						// A single object must be of objType or a subtype; otherwise the
						// assignment is rejected.
						if (!objType.IsAssignableFrom(value.GetType()))
							throw new ArgumentException("value");
						this.value = new object[1] { value };
						isList = false;
					}
				}
				else
				{
					// Null becomes an empty list, so Count is 0 and the getter returns an empty
					// array, not null.
					this.value = new object[0];
					isList = true;
				}

				// Subscribes each element that reports property changes, so edits to it surface as
				// ItemChanged.
				foreach (object o in this.value)
				{
					System.ComponentModel.INotifyPropertyChanged notifyer = o as System.ComponentModel.INotifyPropertyChanged;
					if( notifyer != null )
						notifyer.PropertyChanged += new PropertyChangedEventHandler(OnObjectChanged);
				}

				// -1 for both indexes marks the whole list as changed rather than one item.
				if (listChanged != null)
					listChanged(this, new ListChangedEventArgs(ListChangedType.Reset, -1, -1));
			}
		}

		#region IBindingList Members

		void System.ComponentModel.IBindingList.AddIndex(PropertyDescriptor property)
		{
 			throw new NotSupportedException();
		}

		bool System.ComponentModel.IBindingList.AllowNew
		{
			get { return false; }
		}

		void System.ComponentModel.IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction)
		{
			throw new NotSupportedException();
		}

		PropertyDescriptor System.ComponentModel.IBindingList.SortProperty
		{
			get { throw new NotSupportedException(); }
		}

		int System.ComponentModel.IBindingList.Find(PropertyDescriptor property, object key)
		{
			throw new NotSupportedException();
		}

		bool System.ComponentModel.IBindingList.SupportsSorting
		{
			get { return false; }
		}

		bool System.ComponentModel.IBindingList.IsSorted
		{
			get { return false; }
		}

		bool System.ComponentModel.IBindingList.AllowRemove
		{
			get { return false; }
		}

		bool System.ComponentModel.IBindingList.SupportsSearching
		{
			get { return false; }
		}

		ListSortDirection System.ComponentModel.IBindingList.SortDirection
		{
			get { throw new NotSupportedException(); }
		}

		/// <summary>
		/// The private backing event, exposed through the explicit IBindingList.ListChanged
		/// accessors and raised by the Value setter and OnObjectChanged.
		/// </summary>
		event ListChangedEventHandler listChanged;

		event ListChangedEventHandler System.ComponentModel.IBindingList.ListChanged
		{
			add { listChanged += value; }
			remove { listChanged -= value; }
		}

		bool System.ComponentModel.IBindingList.SupportsChangeNotification
		{
			get { return true; }
		}

		void System.ComponentModel.IBindingList.RemoveSort()
		{
		}

		object System.ComponentModel.IBindingList.AddNew()
		{
			throw new NotSupportedException();
		}

		bool System.ComponentModel.IBindingList.AllowEdit
		{
			// Editing is allowed on element properties through their property descriptors, even
			// though entries themselves cannot be replaced through the indexer.
			get { return true; }
		}

		void System.ComponentModel.IBindingList.RemoveIndex(PropertyDescriptor property)
		{
			throw new NotSupportedException();
		}

		#endregion

		#region IList Members

		bool System.Collections.IList.IsReadOnly
		{
			get { return true; }
		}

		object System.Collections.IList.this[int index]
		{
			get
			{
				return value[index];
			}
			set
			{
				throw new InvalidOperationException();
			}
		}

		void System.Collections.IList.RemoveAt(int index)
		{
			throw new InvalidOperationException();
		}

		void System.Collections.IList.Insert(int index, object value)
		{
			throw new InvalidOperationException();
		}

		void System.Collections.IList.Remove(object value)
		{
 			throw new InvalidOperationException();
		}

		bool System.Collections.IList.Contains(object value)
		{
			throw new NotSupportedException();
		}

		void System.Collections.IList.Clear()
		{
			throw new InvalidOperationException();
		}

		int System.Collections.IList.IndexOf(object value)
		{
			throw new NotSupportedException();
		}

		int System.Collections.IList.Add(object value)
		{
			throw new InvalidOperationException();
		}

		bool System.Collections.IList.IsFixedSize
		{
			get { return true; }
		}

		#endregion

		#region ICollection Members

		bool System.Collections.ICollection.IsSynchronized
		{
			get { return false; }
		}

		int System.Collections.ICollection.Count
		{
			get { return this.value.Length; }
		}

		void System.Collections.ICollection.CopyTo(Array array, int index)
		{
			throw new NotSupportedException();
		}

		object System.Collections.ICollection.SyncRoot
		{
			get { return this; }
		}

		#endregion

		#region IEnumerable Members

		IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.value.GetEnumerator();
		}

		#endregion

		#region ITypedList Members

		/// <summary>
		/// listAccessors is ignored, so every binding, whatever its path, sees the top-level
		/// properties of objType.
		/// </summary>
		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			return TypeDescriptor.GetProperties(objType);
		}

		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			throw new NotSupportedException();
		}

		#endregion

		/// <summary>
		/// The sender is the element whose property changed, and the same index is passed as both
		/// the new and the old index.
		/// </summary>
		private void OnObjectChanged(Object command, PropertyChangedEventArgs e)
		{
			// Reports the changed element's index, or 0 when it is no longer held.
			int index = Math.Max(Array.IndexOf(this.value, command), 0);
			if (listChanged != null)
				listChanged(this, new ListChangedEventArgs(ListChangedType.ItemChanged, index, index));
		}
	}
}
