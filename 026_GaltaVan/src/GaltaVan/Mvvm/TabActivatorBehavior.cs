/*
 * Keeps tab selection in a DXTabControl and the Activator Active and Visible values on its
 * DXTabItems in step, both ways. The static constructor makes a true Active value select its tab
 * and a true Visible value make the owning control select that container. The behavior, once
 * attached, listens to SelectionChanged and writes the current selection back into each tab's
 * bound Active and Visible values. A flag keeps those writes from starting the sync again.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Core;

namespace GaltaVan.Mvvm {
    public class TabActivatorBehavior : Behavior<DXTabControl> {
        /// <summary>
        /// Runs once, when this behavior type is first used, and from then on changes the callbacks
        /// for every DXTabItem; false values are ignored, so clearing Active or Visible never
        /// deselects a tab.
        /// </summary>
        static TabActivatorBehavior() {
            Activator.ActiveProperty.OverrideMetadata(typeof(DXTabItem),
                new PropertyMetadata((DependencyObject s, DependencyPropertyChangedEventArgs e) => {
                    DXTabItem item = s as DXTabItem;
                    if(item != null) {
                        if((bool)e.NewValue) {
                            item.IsSelected = true;
                        }
                    }
                }));
            Activator.VisibleProperty.OverrideMetadata(typeof(DXTabItem),
                new PropertyMetadata((DependencyObject s, DependencyPropertyChangedEventArgs e) => {
                    DXTabItem item = s as DXTabItem;
                    if(item != null) {
                        if((bool)e.NewValue) {
                            DXTabControl owner = item.Owner;
                            if(owner != null) {
                                // Skipping an already selected container avoids assigning the same
                                // selection again.
                                if(owner.SelectedContainer != item) {
                                    owner.SelectedContainer = item;
                                }
                            }
                        }
                    }
                }));
        }

        /// <summary>
        /// True while UpdateVisibility is writing Active and Visible values, which can select a tab
        /// and raise SelectionChanged again.
        /// </summary>
        bool isUpdating;

        protected override void OnAttached() {
            base.OnAttached();
            AssociatedObject.SelectionChanged += AssociatedObject_SelectionChanged;
        }

        protected override void OnDetaching() {
            AssociatedObject.SelectionChanged -= AssociatedObject_SelectionChanged;
            base.OnDetaching();
        }

        private void AssociatedObject_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e) {
            UpdateVisibility();
        }

        void UpdateVisibility() {
            // A nested call made while the flag is set does nothing; finally clears the flag even
            // if a write throws.
            if(!isUpdating) {
                isUpdating = true;
                try {
                    for(int i = 0; i < AssociatedObject.Items.Count; i++) {
                        // Items whose tab container is null are skipped.
                        DXTabItem item = AssociatedObject.GetTabItem(i);
                        if(item != null) {
                            object content = AssociatedObject.Items[i];
                            bool isActive = AssociatedObject.SelectedContainer == item;
                            // Values are written only where a binding exists, so unbound tabs get
                            // no local value; with three bound tabs and the second selected, they
                            // become false, true, false.
                            if(item.GetBindingExpression(Activator.ActiveProperty) != null) Activator.SetActive(item, isActive);
                            if(item.GetBindingExpression(Activator.VisibleProperty) != null) Activator.SetVisible(item, isActive);
                        }
                    }
                }
                finally {
                    isUpdating = false;
                }
            }
        }
    }
        #region ViewAttachedEventArgs

    public class ViewAttachedEventArgs: EventArgs {
        public object View;
    }
        #endregion ViewAttachedEventArgs

}
