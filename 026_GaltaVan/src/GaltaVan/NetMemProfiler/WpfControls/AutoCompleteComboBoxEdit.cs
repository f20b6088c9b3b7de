/*
 * A combo box that keeps an "active item", which is either the first ItemsSource entry whose text
 * starts with the typed text or the item picked in the popup list. Pressing Tab, numpad Decimal or
 * the period key replaces the edit text with that item, adding "." for the period keys. Each edit
 * value change recomputes the item by prefix match, and the popup list is watched only while the
 * popup is open.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.EditStrategy;
using DevExpress.Xpf.Editors.Popups;
using System;
using System.Collections;
using System.Windows.Controls;
using System.Windows.Input;

namespace GaltaVan.NetMemProfiler.WpfControls
{
    public class AutoCompleteComboBoxEdit : ComboBoxEdit
    {
        private PopupListBox popupListBox;

        public AutoCompleteComboBoxEdit()
        {
        }

        static AutoCompleteComboBoxEdit()
        {
            SelectAllOnAcceptPopupProperty.OverrideMetadata(typeof(AutoCompleteComboBoxEdit), new System.Windows.FrameworkPropertyMetadata(false));
        }

        protected override EditStrategyBase CreateEditStrategy()
        {
            // Swaps in the nested strategy, which supplies the active item and the key handling.
            return new AutoCompleteEditStrategy(this);
        }

        protected override void OnPopupClosed()
        {
            // Unhooks so that a closed popup's list no longer changes the active item.
            popupListBox.SelectionChanged -= PopupListBox_SelectionChanged;
            popupListBox = null;
            base.OnPopupClosed();
        }

        protected override void OnPopupOpened()
        {
            base.OnPopupOpened();
            // Read after the base opens the popup, so the popup element is available by then.
            popupListBox = this.PopupElement as PopupListBox;
            popupListBox.SelectionChanged += PopupListBox_SelectionChanged;
        }

        private void PopupListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.EditStrategy is AutoCompleteEditStrategy strategy)
            {
                // Passing true lets the next period key accept this item even if it does not match
                // the typed prefix.
                strategy.SetActiveItem(popupListBox.SelectedItem, true);
            }
        }

        private class AutoCompleteEditStrategy : ComboBoxEditStrategy
        {
            private object activeItem;
            /// <summary>
            /// Set only by popup selection and cleared whenever the text is re-matched.
            /// </summary>
            private bool activeItemUserSelected;

            public AutoCompleteEditStrategy(ComboBoxEdit editor)
                : base(editor)
            { }

            private object ActiveItem { get { return activeItem; } }

            public override void EditValueChanged(object oldValue, object newValue)
            {
                base.EditValueChanged(oldValue, newValue);
                this.UpdateListBoxSelection();
            }

            /// <summary>
            /// The editor sees the active item as its selected item instead of the base selection.
            /// </summary>
            public override object GetCurrentSelectedItem()
            {
                return ActiveItem;
            }

            public override void ProcessAutoCompleteNavKey(KeyEventArgs e)
            {
                // With active item "System" and text "Sys", pressing "." gives "System." with the
                // caret at 7; with text "Xy" and no user pick, the key is left unhandled.
                string activeText = ActiveItem?.ToString();
                if (!e.Handled && !string.IsNullOrEmpty(activeText))
                {
                    if (e.Key == Key.Tab || e.Key == Key.Decimal || e.Key == Key.OemPeriod)
                    {
                        var startsWith = activeText.StartsWith(this.EditBox.Text, StringComparison.InvariantCultureIgnoreCase);

                        // Tab always accepts, whatever the typed text.
                        if (e.Key == Key.Tab || this.activeItemUserSelected)
                            startsWith = true;

                        if (startsWith)
                        {
                            string newString = activeText;

                            if (e.Key == Key.Decimal || e.Key == Key.OemPeriod)
                            {
                                newString += ".";
                            }

                            this.ProcessChangeText(newString, false);
                            // Puts the caret after the last character with nothing selected.
                            this.Select(newString.Length, 0);

                            e.Handled = true;
                        }
                    }
                }
            }

            internal void SetActiveItem(object activeItem, bool userSelected)
            {
                this.activeItem = activeItem;
                this.activeItemUserSelected = userSelected;
            }

            private void UpdateListBoxSelection()
            {
                ComboBoxEdit editor = (ComboBoxEdit)this.Editor;
                // Only ICollection sources are searched; any other source leaves the active item
                // null.
                ICollection sourceItems = editor.ItemsSource as ICollection;
                object newSelection = null;
                if (sourceItems != null && sourceItems.Count > 0)
                {
                    string editorText = editor.Text;
                    if (!string.IsNullOrEmpty(editorText))
                    {
                        // The first match in source order wins, ignoring case. For example, items
                        // "Alpha" and "alpine" with text "AL" give "Alpha".
                        foreach (object item in sourceItems)
                        {
                            if (item.ToString().StartsWith(editorText, StringComparison.InvariantCultureIgnoreCase))
                            {
                                newSelection = item;
                                break;
                            }
                        }
                    }
                }

                // Also clears the user-selected flag; stays null for empty text or no match.
                this.SetActiveItem(newSelection, false);
            }
        }
    }
}
