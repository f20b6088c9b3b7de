/*
 * Provides an options page where the user edits profiler preferences on a copy rather than on the
 * live object. Setting Preferences clones the supplied object and wraps the clone in a
 * SelectionBindingList. The radio groups and the check box are data-bound to that list, so control
 * edits are written into the clone. Change events from two controls and from the clone all call
 * FormDataChanged, and ApplyChanges copies the clone back into the original with Assign.
 * SelectionBindingList is a read-only IBindingList that exposes one object, or an array of them,
 * to WinForms data binding and turns item PropertyChanged events into ListChanged notifications.
 */
namespace App.Profiling.Ui
{
    using System;
    using System.Drawing;
    using System.Collections;
    using System.ComponentModel;
    using System.Windows.Forms;

    using GaltaVan;
    using GaltaVan.NetMemProfiler;

    using DevExpress.XtraEditors;
    using DevExpress.Utils;

    public class PreferencesPanel : OptionsPanelBase, IOptionsPage
    {
        #region Form Controls

        private LabelControl label1;
        private GroupControl groupFieldDisplay;
        private RadioGroup radFieldDisplay;
        private System.ComponentModel.Container components = null;

        #endregion

        #region Private Members

        private GaltaVan.NetMemProfiler.UserPreferences m_realPreferences; //Preferences to sync with
        private GaltaVan.NetMemProfiler.UserPreferences m_userPreferences; // The preferences we are displaying and allowing user to modify
        /// <summary>
        /// Built from the preferences type, not from an instance, so it starts empty yet already
        /// reports that type's properties; this lets Init bind the controls before any Preferences
        /// value exists.
        /// </summary>
        private SelectionBindingList transientPrefs = new SelectionBindingList(typeof(GaltaVan.NetMemProfiler.UserPreferences));
        private DevExpress.XtraEditors.GroupControl groupAnimationSpeed;
        private DevExpress.XtraEditors.RadioGroup radAnimation;
        private DevExpress.XtraEditors.CheckEdit check_ForceAnyCPUAs32bit;
        private DevExpress.XtraEditors.LabelControl notice_limitedProfilingWarning;
        #endregion

        public PreferencesPanel()
        {
            // Must run before Init, which reads the radio items and binds the controls that are
            // created here.
            InitializeComponent();

            // Outside the Visual Studio host the 32-bit option and its warning are hidden; Init
            // still adds the binding for the hidden check box.
            if ( !AppServices.ApplicationBase.GetCurrent().IsVisualStudio )
            {
                this.check_ForceAnyCPUAs32bit.Visible = false;
                this.notice_limitedProfilingWarning.Visible = false;
            }

            this.Init();
        }

        private void Init()
        {
            // InitializeComponent creates every radio item with a null value; these lines give
            // each item the enum value it stands for, in caption order, so index 0 "Visual Studio"
            // maps to FieldPresentationStyle.VisualStudio and index 1 "Flat" to Flat.
            this.radFieldDisplay.Properties.Items[0].Value = AppServices.FieldPresentationStyle.VisualStudio;
            this.radFieldDisplay.Properties.Items[1].Value = AppServices.FieldPresentationStyle.Flat;

            // The three indexes match the captions Always, When not running under remote desktop,
            // and Never, so reordering the items in InitializeComponent requires the same change
            // here.
            this.radAnimation.Properties.Items[0].Value = AppServices.InstanceAnimationStyle.Always;
            this.radAnimation.Properties.Items[1].Value = AppServices.InstanceAnimationStyle.NotInRemoteDesktop;
            this.radAnimation.Properties.Items[2].Value = AppServices.InstanceAnimationStyle.Never;

            // Each binding reads and writes the named property of the object held by
            // transientPrefs, which is the clone once Preferences has been set.
            this.radFieldDisplay.DataBindings.Add( "EditValue", this.transientPrefs, "FieldsPresentationStyle" );
            this.radAnimation.DataBindings.Add( "EditValue", this.transientPrefs, "InstanceGraphAnimation" );
            this.check_ForceAnyCPUAs32bit.DataBindings.Add( "EditValue", this.transientPrefs, "AnyCPUAs32bit" );
        }

        #region Accessors

        /// <summary>
        /// The getter returns the original object, not the clone that the controls edit.
        /// </summary>
        public GaltaVan.NetMemProfiler.UserPreferences Preferences
        {
            get
            {
                return this.m_realPreferences;
            }

            set
            {
                // The comparison is by reference, so assigning the same object again keeps the
                // pending edits in the current clone.
                if (this.m_realPreferences != value)
                {
                    // Detaches from the previous clone so that its later changes no longer mark
                    // this panel as changed.
                    if ( this.m_userPreferences != null )
                        this.m_userPreferences.PreferencesChanged -= new EventHandler(OnPreferencesChanged);

                    this.BeginUpdate();
                    // The try/finally keeps BeginUpdate and EndUpdate paired even if Clone or
                    // RefreshUI throws.
                    try
                    {
                        this.m_realPreferences = value;
                        // A null value leaves both fields null and the wrapper empty.
                        this.m_userPreferences = (m_realPreferences!=null) ? m_realPreferences.Clone() : null;

                        // Assigning the wrapper raises a Reset ListChanged event, so every bound
                        // control re-reads its value from the new clone.
                        this.transientPrefs.WrappedValue = this.m_userPreferences;

                        if ( this.m_userPreferences != null )
                            this.m_userPreferences.PreferencesChanged += new EventHandler(OnPreferencesChanged);

                        this.RefreshUI();
                    }
                    finally
                    {
                        this.EndUpdate();
                    }
                }
            }
        }

        #endregion

        #region Base Overrides

        /// <summary>
        /// Edits reach the original only here; until this runs, all control changes stay in
        /// m_userPreferences.
        /// </summary>
        protected override void ApplyChanges()
        {
            this.m_realPreferences.Assign( this.m_userPreferences );
        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }
        #endregion

        private void InitializeComponent()
        {
            this.label1 = new DevExpress.XtraEditors.LabelControl();
            this.groupFieldDisplay = new DevExpress.XtraEditors.GroupControl();
            this.radFieldDisplay = new DevExpress.XtraEditors.RadioGroup();
            this.groupAnimationSpeed = new DevExpress.XtraEditors.GroupControl();
            this.radAnimation = new DevExpress.XtraEditors.RadioGroup();
            this.check_ForceAnyCPUAs32bit = new DevExpress.XtraEditors.CheckEdit();
            this.notice_limitedProfilingWarning = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.groupFieldDisplay)).BeginInit();
            this.groupFieldDisplay.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radFieldDisplay.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupAnimationSpeed)).BeginInit();
            this.groupAnimationSpeed.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radAnimation.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.check_ForceAnyCPUAs32bit.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.label1.LineVisible = true;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(68, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Preferences";
            // 
            // groupFieldDisplay
            // 
            this.groupFieldDisplay.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupFieldDisplay.Controls.Add(this.radFieldDisplay);
            this.groupFieldDisplay.Location = new System.Drawing.Point(0, 26);
            this.groupFieldDisplay.Name = "groupFieldDisplay";
            this.groupFieldDisplay.Size = new System.Drawing.Size(420, 80);
            this.groupFieldDisplay.TabIndex = 4;
            this.groupFieldDisplay.Text = "Field values presentation style";
            // 
            // radFieldDisplay
            // 
            this.radFieldDisplay.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radFieldDisplay.Location = new System.Drawing.Point(2, 22);
            this.radFieldDisplay.Name = "radFieldDisplay";
            this.radFieldDisplay.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.radFieldDisplay.Properties.Appearance.Options.UseBackColor = true;
            this.radFieldDisplay.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.radFieldDisplay.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Visual Studio"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Flat")});
            this.radFieldDisplay.Size = new System.Drawing.Size(416, 56);
            this.radFieldDisplay.TabIndex = 2;
            this.radFieldDisplay.EditValueChanged += new System.EventHandler(this.OnAnyValueChange);
            // 
            // groupAnimationSpeed
            // 
            this.groupAnimationSpeed.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupAnimationSpeed.Controls.Add(this.radAnimation);
            this.groupAnimationSpeed.Location = new System.Drawing.Point(0, 112);
            this.groupAnimationSpeed.Name = "groupAnimationSpeed";
            this.groupAnimationSpeed.Size = new System.Drawing.Size(420, 103);
            this.groupAnimationSpeed.TabIndex = 5;
            this.groupAnimationSpeed.Text = "Instance graph animation";
            // 
            // radAnimation
            // 
            this.radAnimation.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radAnimation.Location = new System.Drawing.Point(2, 22);
            this.radAnimation.Name = "radAnimation";
            this.radAnimation.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.radAnimation.Properties.Appearance.Options.UseBackColor = true;
            this.radAnimation.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.radAnimation.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Always"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "When not running under remote desktop"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Never")});
            this.radAnimation.Size = new System.Drawing.Size(416, 79);
            this.radAnimation.TabIndex = 2;
            // 
            // check_ForceAnyCPUAs32bit
            // 
            this.check_ForceAnyCPUAs32bit.Location = new System.Drawing.Point(3, 221);
            this.check_ForceAnyCPUAs32bit.Name = "check_ForceAnyCPUAs32bit";
            this.check_ForceAnyCPUAs32bit.Properties.Caption = "Always run AnyCPU applications as 32-bit when Debug profiling";
            this.check_ForceAnyCPUAs32bit.Size = new System.Drawing.Size(354, 19);
            this.check_ForceAnyCPUAs32bit.TabIndex = 6;
            this.check_ForceAnyCPUAs32bit.CheckedChanged += new System.EventHandler(this.OnAnyValueChange);
            // 
            // notice_limitedProfilingWarning
            // 
            this.notice_limitedProfilingWarning.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Italic);
            this.notice_limitedProfilingWarning.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.NoWrap;
            this.notice_limitedProfilingWarning.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.notice_limitedProfilingWarning.Location = new System.Drawing.Point(23, 240);
            this.notice_limitedProfilingWarning.Name = "notice_limitedProfilingWarning";
            this.notice_limitedProfilingWarning.Size = new System.Drawing.Size(358, 13);
            this.notice_limitedProfilingWarning.TabIndex = 7;
            this.notice_limitedProfilingWarning.Text = "Debug profiling functionality is limited when running as a 64-bit process. ";
            // 
            // PreferencesPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.notice_limitedProfilingWarning);
            this.Controls.Add(this.check_ForceAnyCPUAs32bit);
            this.Controls.Add(this.groupAnimationSpeed);
            this.Controls.Add(this.groupFieldDisplay);
            this.Controls.Add(this.label1);
            this.Name = "PreferencesPanel";
            this.Title = "Preferences";
            ((System.ComponentModel.ISupportInitialize)(this.groupFieldDisplay)).EndInit();
            this.groupFieldDisplay.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radFieldDisplay.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupAnimationSpeed)).EndInit();
            this.groupAnimationSpeed.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radAnimation.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.check_ForceAnyCPUAs32bit.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Wired to radFieldDisplay.EditValueChanged and check_ForceAnyCPUAs32bit.CheckedChanged;
        /// radAnimation has no handler of its own, so its edits are reported only through the
        /// clone's PreferencesChanged event.
        /// </summary>
        private void OnAnyValueChange(object sender, System.EventArgs e)
        {
            this.FormDataChanged();
        }
        /// <summary>
        /// Subscribed only on the current clone, never on the original object.
        /// </summary>
        private void OnPreferencesChanged(object sender, System.EventArgs e)
        {
            this.FormDataChanged();
        }
    }

    /// <summary>
    /// Temporary wrapper for user preferences object which allows few settings to temporary change
    /// without rebuilding data
    /// </summary>
    public class SelectionBindingList : IBindingList, IList, ICollection, IEnumerable, ITypedList
    {
        /// <summary>
        /// Element type that supplies the property descriptors and the type of the copy made of
        /// wrapped arrays.
        /// </summary>
        private System.Type m_type;
        private object[] instances;
        /// <summary>
        /// True when WrappedValue holds an array or nothing, false when it holds one object; it
        /// decides whether the getter returns the whole array or its single element.
        /// </summary>
        private bool list;
        private ListChangedEventHandler ListChanged;

        public SelectionBindingList(System.Type type)
        {
            this.m_type = type;
            this.WrappedValue = null;
        }

        public SelectionBindingList(object instance)
        {
            if (instance == null) throw new ArgumentNullException("value");
            this.m_type = instance is Array ? instance.GetType().GetElementType() : instance.GetType();
            this.WrappedValue = instance;
        }


        public object WrappedValue
        {
            get { return list ? instances : instances[0]; }
            set
            {
                // Null becomes an empty list, so Count is 0 and the getter returns an empty array
                // rather than null.
                if (value == null)
                {
                    instances = new object[0];
                    list = true;
                }
                else
                {
                    Array actual = value as Array;
                    if (actual != null)
                    {
                        // Arrays are copied element by element into a new array of m_type; for
                        // example, a three-element array gives Count 3, and an element that is not
                        // assignable to m_type makes SetValue throw.
                        int len = actual.Length;
                        Array arr = Array.CreateInstance(m_type, len);
                        for (int i = 0; i < len; i++)
                        {
                            object val = actual.GetValue(i);
                            arr.SetValue(val, i);
                        }
                        list = true;
                        instances = (object[])arr;
                    }
                    else
                    {
                        // A single object must be of m_type or a type derived from it; it becomes
                        // a one-element list with Count 1.
                        if (!m_type.IsAssignableFrom(value.GetType()))
                        {
                            throw new ArgumentException("value");
                        }
                        instances = new object[] { value };
                        list = false;
                    }
                }
                // Subscribes each held item that raises PropertyChanged, so that OnPropertyChanged
                // can forward the change as ItemChanged.
                foreach (object obj in instances)
                {
                    INotifyPropertyChanged inpc = obj as INotifyPropertyChanged;
                    if (inpc != null)
                    {
                        inpc.PropertyChanged += new PropertyChangedEventHandler(OnPropertyChanged);
                    }
                }
                // Reset with indexes of -1 tells bound controls to re-read every value, since the
                // whole content has been replaced.
                if (ListChanged != null)
                {
                    ListChanged.Invoke(this, new ListChangedEventArgs(ListChangedType.Reset, -1, -1));
                }

            }
        }

        #region IBindingList Members

        void IBindingList.AddIndex(PropertyDescriptor property)
        {
            throw new NotImplementedException();
        }

        bool IBindingList.AllowNew
        {
            get { return false; }
        }

        void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
            throw new NotImplementedException();
        }

        PropertyDescriptor IBindingList.SortProperty
        {
            get { throw new NotImplementedException(); }
        }

        int IBindingList.Find(PropertyDescriptor property, object key)
        {
            throw new NotImplementedException();
        }

        bool IBindingList.SupportsSorting
        {
            get { return false; }
        }

        bool IBindingList.IsSorted
        {
            get { return false; }
        }

        bool IBindingList.AllowRemove
        {
            get { return false; }
        }

        bool IBindingList.SupportsSearching
        {
            get { return false; }
        }

        ListSortDirection IBindingList.SortDirection
        {
            get { throw new NotImplementedException(); }
        }

        event ListChangedEventHandler IBindingList.ListChanged
        {
            add { ListChanged += value; }
            remove { ListChanged -= value; }
        }

        /// <summary>
        /// True because WrappedValue and OnPropertyChanged raise ListChanged.
        /// </summary>
        bool IBindingList.SupportsChangeNotification
        {
            get { return true; }
        }

        void IBindingList.RemoveSort()
        {
        }

        object IBindingList.AddNew()
        {
            throw new NotImplementedException();
        }

        bool IBindingList.AllowEdit
        {
            get { return true; }
        }

        void IBindingList.RemoveIndex(PropertyDescriptor property)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region IList Members

        /// <summary>
        /// Membership is fixed, because every mutating IList member throws, while AllowEdit lets
        /// bindings change item properties through the descriptors returned by GetItemProperties.
        /// </summary>
        bool IList.IsReadOnly
        {
            get { return true; }
        }

        object IList.this[int index]
        {
            get
            {
                return instances[index];
            }
            set { throw new InvalidOperationException(); }
        }

        void IList.RemoveAt(int index) { throw new InvalidOperationException(); }
        void IList.Insert(int index, object value) { throw new InvalidOperationException(); }
        void IList.Remove(object value) { throw new InvalidOperationException(); }
        bool IList.Contains(object value) { throw new NotImplementedException(); }
        void IList.Clear() { throw new InvalidOperationException(); }
        int IList.IndexOf(object value) { throw new NotImplementedException(); }
        int IList.Add(object value) { throw new InvalidOperationException(); }
        bool IList.IsFixedSize { get { return true; } }

        #endregion

        #region ICollection Members

         bool ICollection.IsSynchronized { get { return false; } }

        int ICollection.Count
        {
            get { return instances.Length; }
        }

        void ICollection.CopyTo(System.Array array, int index)
        {
            throw new NotImplementedException();
        }

        object ICollection.SyncRoot
        {
            get { return this; }
        }
        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return instances.GetEnumerator();
        }
        #endregion

        #region ITypedList Members

        /// <summary>
        /// Descriptors come from m_type, not from the held items, so binding names such as
        /// FieldsPresentationStyle resolve even while the list is empty.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            return TypeDescriptor.GetProperties(m_type);
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            throw new NotImplementedException();
        }
        #endregion

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A held object's change is reported at its position, or at 0 when it is no longer held.
            if (ListChanged != null)
            {
                // For example, with two held items a change on the second gives index 1, and a
                // sender that is not found gives IndexOf -1, which is raised to 0.
                int index = Math.Max(Array.IndexOf(instances, sender), 0);
                ListChanged.Invoke(
                    this, new ListChangedEventArgs(ListChangedType.ItemChanged, index, index));
            }
        }
    }
}
