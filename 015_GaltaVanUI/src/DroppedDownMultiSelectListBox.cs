/*
 * A user control that wraps a multi-select list box and a Select all button, exposing the list's
 * items and selection and re-raising its selection changes as its own SelectedIndexChanged event.
 * The outer control, the list box and the button each report WM_SETFOCUS to their own focus
 * tracker once one is set. Select all sets a flag so the per-item change events of the list are
 * not forwarded, then raises a single event at the end.
 */
namespace GaltaVan.UI
{
	using System;
	using System.ComponentModel;
    using System.Windows.Forms;

	public class DroppedDownMultiSelectListBox : System.Windows.Forms.UserControl, IFocusedDropDown
	{
        public event EventHandler SelectedIndexChanged;

        /// <summary>
        /// True only while select-all runs; listBox_SelectedIndexChanged ignores list events during
        /// that time.
        /// </summary>
        bool updatingListBox = false;

        private System.Windows.Forms.Panel panel1;
        private DroppedDownButton selectAllButton;
        private DroppedDownListBox listBox;
        private System.ComponentModel.Container components = null;

		public DroppedDownMultiSelectListBox()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		public ListBox.SelectedIndexCollection SelectedIndices
		{
			get { return listBox.SelectedIndices; }
		}

		public ListBox.SelectedObjectCollection SelectedItems
		{
			get { return listBox.SelectedItems; }
		}

		public ListBox.ObjectCollection Items
		{
			get { return listBox.Items; }
		}

		public void BeginUpdate()
		{
			listBox.BeginUpdate();
		}

		public void EndUpdate()
		{
			listBox.EndUpdate();
		}

        public void SetSelected(int index, bool value)
        {
            listBox.SetSelected(index, value);
        }

        protected virtual void OnSelectedIndexChanged(EventArgs e)
        {
            if (SelectedIndexChanged != null)
                SelectedIndexChanged(this, e);
        }

        #region IFocusedDropDown Members

        /// <summary>
        /// Serves only the outer control. The inner list box and button keep separate trackers, set
        /// through their explicit IFocusedDropDown implementations.
        /// </summary>
        private IFocusTracker focusTracker;

        public void SetFocusTracker(IFocusTracker focusTracker)
        {
            this.focusTracker = focusTracker;
        }

        #endregion

        protected override void WndProc(ref Message m)
        {
            if (focusTracker != null)
            {
                if (m.Msg == WindowsMessageConstants.WM_SETFOCUS)
                    focusTracker.NewFocusWindow(m.WParam);
            }

            base.WndProc(ref m);
        }

        #region Private helper subclasses

        private sealed class DroppedDownListBox : ListBox, IFocusedDropDown
        {
            IFocusTracker tracker;

            void IFocusedDropDown.SetFocusTracker(IFocusTracker tracker)
            {
                this.tracker = tracker;
            }

            protected override void WndProc(ref Message m)
            {
                if (tracker != null)
                {
                    if (m.Msg == WindowsMessageConstants.WM_SETFOCUS)
                        tracker.NewFocusWindow(m.WParam);
                }

                base.WndProc(ref m);
            }


        }

        private sealed class DroppedDownButton : Button, IFocusedDropDown
        {
            IFocusTracker tracker;

            void IFocusedDropDown.SetFocusTracker(IFocusTracker tracker)
            {
                this.tracker = tracker;
            }

            protected override void WndProc(ref Message m)
            {
                if (tracker != null)
                {
                    if (m.Msg == WindowsMessageConstants.WM_SETFOCUS)
                        tracker.NewFocusWindow(m.WParam);
                }

                base.WndProc(ref m);
            }
        }

        #endregion

        #region Windows Form Designer generated code

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
            this.panel1 = new System.Windows.Forms.Panel();
            this.selectAllButton = new DroppedDownButton();
            this.listBox = new DroppedDownListBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.listBox);
            this.panel1.Controls.Add(this.selectAllButton);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(150, 150);
            this.panel1.TabIndex = 0;
            // 
            // selectAllButton
            // 
            this.selectAllButton.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.selectAllButton.Location = new System.Drawing.Point(0, 128);
            this.selectAllButton.Name = "selectAllButton";
            this.selectAllButton.Size = new System.Drawing.Size(148, 20);
            this.selectAllButton.TabIndex = 4;
            this.selectAllButton.Text = "Select all";
            this.selectAllButton.Click += new System.EventHandler(this.selectAllButton_Click);
            // 
            // listBox
            // 
            this.listBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.listBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBox.IntegralHeight = false;
            this.listBox.Name = "listBox";
            this.listBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.listBox.Size = new System.Drawing.Size(148, 128);
            this.listBox.TabIndex = 3;
            this.listBox.SelectedIndexChanged += new System.EventHandler(this.listBox_SelectedIndexChanged);
            // 
            // DroppedDownMultiSelectListBox
            // 
            this.Controls.Add(this.panel1);
            this.Name = "DroppedDownMultiSelectListBox";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// Example: with 4 items, SetSelected runs 4 times and any list events it raises are
        /// suppressed, then exactly one SelectedIndexChanged is raised. The event is raised even
        /// when the list is empty.
        /// </summary>
        private void selectAllButton_Click( object sender, EventArgs e )
        {
            updatingListBox = true;
            listBox.BeginUpdate();
            for( int i = 0; i < listBox.Items.Count; i++)
                listBox.SetSelected(i, true);

            listBox.EndUpdate();
            // Reset before the final event, so selection changes made by its handlers are
            // forwarded normally.
            updatingListBox = false;

            OnSelectedIndexChanged(EventArgs.Empty);
        }

        private void listBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!updatingListBox)
                OnSelectedIndexChanged(EventArgs.Empty);
        }
    }
}
