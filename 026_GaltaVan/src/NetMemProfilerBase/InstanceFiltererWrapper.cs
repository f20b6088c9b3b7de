/*
 * Adapts a grouping-mode combo and a hide-stack-addresses checkbox to IInstanceFilterer; each
 * control may be a WinForms or a DevExpress control. The constructor checks the control types and
 * hooks their change events. Every property then branches on the concrete type with an as-cast and
 * falls back to a hard cast to the WinForms type. A selection change raises StackFilterChanged and
 * a checkbox toggle raises TextFilterChanged, both with this wrapper as sender and empty args.
 * ModeItems fills the combo, StackFilter reads or sets its selected item, and FilteringPresenter
 * returns the presenter given at construction.
 */
using System;
using System.Collections.ObjectModel;

using System.Windows.Forms;

using GaltaVan;
using GaltaVan.UI;
using GaltaVan.UI.ComponentModel;

using DevExpress.XtraEditors;

namespace NetMemProfilerBase
{
    public class InstanceFiltererWrapper : DataControlNavigatorWrapper, IInstanceFilterer, IDataControlWrapper, IDesignLayoutControl
    {
        #region Fields

        /// <summary>
        /// Holds the last collection assigned through ModeItems; it is compared by reference to
        /// decide whether the combo must be refilled.
        /// </summary>
        private ReadOnlyCollection<GroupModeItemPresenter> mItems;

        /// <summary>
        /// Holds either a ComboBox or a ComboBoxEdit, which the constructor check guarantees.
        /// </summary>
        private Control mModeCombo;
        /// <summary>
        /// Holds either a CheckEdit or a CheckBox; the constructor's final cast throws
        /// InvalidCastException for any other control.
        /// </summary>
        private Control mHideStackCheckBox;

        private InstanceFilterer mFilteringPresenter;

        /// <summary>
        /// Backing delegates for the two public events; they are changed only through the
        /// compare-and-swap add/remove accessors below.
        /// </summary>
        private EventHandler mStackFilterChanged;
        private EventHandler mTextFilterChanged;

        #endregion

        #region Constructors
        public InstanceFiltererWrapper(ControlNavigator navigator, Control sortStacksByCombo, Control hideStackCheckBox, 
            InstanceFilterer filteringPresenter)
            : base(navigator)
        {
            Params.CheckArgNotNull(sortStacksByCombo, "sortStacksByCombo");
            Params.CheckArgNotNull(hideStackCheckBox, "hideStackCheckBox");

            // Only these two types are accepted because every accessor below casts to one or the
            // other.
            if (!(sortStacksByCombo is ComboBox || sortStacksByCombo is ComboBoxEdit))
                throw new System.ArgumentException("sortStacksByCombo must be a ComboBox or ComboBoxEdit");

            mModeCombo = sortStacksByCombo;
            mHideStackCheckBox = hideStackCheckBox;
            this.mFilteringPresenter = filteringPresenter;

            ComboBoxEdit comboEdit = sortStacksByCombo as ComboBoxEdit;
            if (comboEdit != null)
            {
                comboEdit.SelectedIndexChanged += new EventHandler(this.OnCurrentModeChanged);
                // Custom item drawing is hooked only for ComboBoxEdit, so Strong items are
                // recoloured only in the DevExpress combo.
                comboEdit.DrawItem += new ListBoxDrawItemEventHandler(this.m_ModeCombo_DrawItem);
            }
            else
            {
                ComboBox combo = sortStacksByCombo as ComboBox;
                combo.SelectedIndexChanged += new EventHandler(this.OnCurrentModeChanged);
            }

            CheckEdit checkEdit = mHideStackCheckBox as CheckEdit;
            if (checkEdit!=null)
                checkEdit.CheckedChanged += new EventHandler(this.OnHideStackAddressesChanged);
            else
                ((CheckBox)mHideStackCheckBox).CheckedChanged += new EventHandler(this.OnHideStackAddressesChanged);
        }
        #endregion

        #region  Event Handlers
        private void m_ModeCombo_DrawItem(object sender, ListBoxDrawItemEventArgs e)
        {
            // Items that are not a GroupModeItemPresenter, or not Strong, keep the default
            // appearance.
            GroupModeItemPresenter item = e.Item as GroupModeItemPresenter;
            if (item != null && item.Strong)
                e.Appearance.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
        }

        private void OnHideStackAddressesChanged(object sender, EventArgs e)
        {
            // A hide-stack toggle is reported as a text-filter change, not as a stack-filter
            // change.
            if (mTextFilterChanged != null)
                mTextFilterChanged(this, EventArgs.Empty);
        }

        private void OnCurrentModeChanged(object sender, EventArgs e)
        {
            if (mStackFilterChanged != null)
                mStackFilterChanged(this, EventArgs.Empty);
        }
        #endregion

        #region Events
        public event EventHandler StackFilterChanged
        {
            add
            {
                // Compare-and-swap loop: it combines the new handler with the delegate last read
                // and retries if another thread replaced the field in between, so no concurrent
                // subscription is lost.
                EventHandler oldHandler = mStackFilterChanged;
                EventHandler currentHandler;
                do
                {
                    currentHandler = oldHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(currentHandler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(
                        ref mStackFilterChanged, newHandler, currentHandler);
                } while (oldHandler != currentHandler);
            }
            remove
            {
                // Same retry loop as add; removing a handler that was never subscribed leaves the
                // list unchanged.
                EventHandler oldHandler = mStackFilterChanged;
                EventHandler currentHandler;
                do
                {
                    currentHandler = oldHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(currentHandler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(
                        ref mStackFilterChanged, newHandler, currentHandler);
                } while (oldHandler != currentHandler);
            }
        }

        public event EventHandler TextFilterChanged
        {
            add
            {
                EventHandler oldHandler = mTextFilterChanged;
                EventHandler currentHandler;
                do
                {
                    currentHandler = oldHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(currentHandler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(
                        ref mTextFilterChanged, newHandler, currentHandler);
                } while (oldHandler != currentHandler);
            }
            remove
            {
                EventHandler oldHandler = mTextFilterChanged;
                EventHandler currentHandler;
                do
                {
                    currentHandler = oldHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(currentHandler, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(
                        ref mTextFilterChanged, newHandler, currentHandler);
                } while (oldHandler != currentHandler);
            }
        }
        #endregion

        #region IInstanceFilterer Members

        /// <summary>
        /// Returns null when nothing is selected or when the selected item is not a
        /// GroupModeItemPresenter.
        /// </summary>
        public GroupModeItemPresenter StackFilter
        {
            get 
            {
                ComboBoxEdit comboEdit = mModeCombo as ComboBoxEdit;
                if (comboEdit!=null)
                    return comboEdit.SelectedItem as GroupModeItemPresenter;
                else
                {
                    ComboBox combo = (ComboBox)mModeCombo;
                    return combo.SelectedItem as GroupModeItemPresenter;
                }
            }
            // The selection is written through the control's SelectedItem, so any resulting
            // SelectedIndexChanged reaches OnCurrentModeChanged just like a user pick.
            set 
            {
                ComboBoxEdit comboEdit = mModeCombo as ComboBoxEdit;
                if (comboEdit != null)
                    comboEdit.SelectedItem = value;
                else
                {
                    ComboBox combo = (ComboBox)mModeCombo;
                    combo.SelectedItem = value;
                }
            }
        }

        public ReadOnlyCollection<  GroupModeItemPresenter> ModeItems
        {
            get 
            {
                return mItems;
            }
            set 
            {
                // Comparison is by reference: reassigning the same collection instance does
                // nothing, while assigning null clears the combo.
                if (mItems != value)
                {
                    mItems = value;
                    ComboBoxEdit comboEdit = mModeCombo as ComboBoxEdit;
                    if (comboEdit != null)
                    {
                        comboEdit.Properties.Items.Clear();
                        if (mItems != null)
                            comboEdit.Properties.Items.AddRange(ObjectUtils.ToArray<GroupModeItemPresenter>(mItems));
                    }
                    else
                    {
                        ComboBox combo = (ComboBox)mModeCombo;

                        combo.Items.Clear();
                        if (mItems != null)
                            combo.Items.AddRange(ObjectUtils.ToArray<GroupModeItemPresenter>(mItems));
                    }
                }
            }
        }

        public bool HideStackAddresses
        {
            get
            {
                CheckEdit checkEdit = mHideStackCheckBox as CheckEdit;
                if (checkEdit != null)
                    return checkEdit.Checked;
                else
                    return ((CheckBox)mHideStackCheckBox).Checked;
            }
            // Setting Checked to a different value raises CheckedChanged, which in turn raises
            // TextFilterChanged.
            set
            {
                CheckEdit checkEdit = mHideStackCheckBox as CheckEdit;
                if (checkEdit != null)
                    checkEdit.Checked = value;
                else
                    ((CheckBox)mHideStackCheckBox).Checked = value;
            }
        }

        /// <summary>
        /// Returns the InstanceFilterer passed to the constructor, exposed through
        /// IFilteringPresenter.
        /// </summary>
        public IFilteringPresenter FilteringPresenter
        {
            get 
            {
                return this.mFilteringPresenter;
            }
        }
        #endregion
    }
}
