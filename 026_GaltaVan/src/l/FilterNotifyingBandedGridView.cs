/*
 * Extends the DevExpress banded grid view so that clearing the column filter and toggling the
 * active filter each raise an event that outside code can subscribe to. Both events use custom add
 * and remove accessors that update their private backing fields with a compare-and-swap loop. The
 * overridden ClearColumnsFilter and OnActiveFilterEnabledChanged raise these events after the base
 * behaviour has run. The view also replaces the customization form with one that, when the grid
 * has no containing Form, makes the window from i.Ud.Vx().TopLevelWindow its owner before showing
 * it.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using DevExpress.XtraGrid;

namespace L
{
    /// <summary>
    /// Summary description for BandedGridView.
    /// </summary>
    public class FilterNotifyingBandedGridView : DevExpress.XtraGrid.Views.BandedGrid.BandedGridView
    {
        public event System.EventHandler ColumnsFilterCleared
        {
            // Subscription without a lock: read the current delegate, build the combined list, and
            // store it only if the field still holds the value that was read.
            add
            {
                System.EventHandler previous;
                System.EventHandler current = columnsFilterCleared;

                do
                {
                    previous = current;
                    System.EventHandler combined = (System.EventHandler)
                        System.Delegate.Combine(previous, value);
                    // CompareExchange returns the field's prior value, so a reference mismatch
                    // with previous means another thread changed the list meanwhile and the loop
                    // retries with that newer value.
                    current = System.Threading.Interlocked.CompareExchange
                        (ref columnsFilterCleared, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            // Mirrors add but uses Delegate.Remove; removing the last handler leaves the field
            // null, which is the case the raising code checks for.
            remove
            {
                System.EventHandler previous;
                System.EventHandler current = columnsFilterCleared;

                do
                {
                    previous = current;
                    System.EventHandler combined = (System.EventHandler)
                        System.Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange
                        (ref columnsFilterCleared, combined, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern as ColumnsFilterCleared, backed by activeFilterToggled.
        /// </summary>
        public event System.EventHandler ActiveFilterToggled
        {
            add
            {
                System.EventHandler previous;
                System.EventHandler current = activeFilterToggled;

                do
                {
                    previous = current;
                    System.EventHandler combined = (System.EventHandler)
                        System.Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange
                        (ref activeFilterToggled, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                System.EventHandler previous;
                System.EventHandler current = activeFilterToggled;

                do
                {
                    previous = current;
                    System.EventHandler combined = (System.EventHandler)
                        System.Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange
                        (ref activeFilterToggled, combined, previous);
                }
                while ((object)current != (object)previous);
            }
        }

        public FilterNotifyingBandedGridView()
        {
        }

        /// <summary>
        /// Returns base.ViewInfo typed as BandedGridViewInfo.
        /// </summary>
        public DevExpress.XtraGrid.Views.BandedGrid.ViewInfo.BandedGridViewInfo
            BandedViewInfo
        {
            get { return base.ViewInfo; }
        }

        /// <summary>
        /// Return the computed minimum width of the column.
        /// </summary>
        protected override int GetColumnMinWidth(
            DevExpress.XtraGrid.Columns.GridColumn column)
        {
            // HACK to call this. Otherwise the required minimum width might 
            // not be up to date when minimum width is changed in code.
            GetColumnIndent(column);

            // The result is the column's own MinWidth, read only after GetColumnIndent has been
            // called.
            return column.MinWidth;
        }

        public override void ClearColumnsFilter()
        {
            // The base clear runs first, so subscribers see the grid with its column filter
            // already removed.
            base.ClearColumnsFilter();

            // A null field means nobody has subscribed.
            if (columnsFilterCleared != null)
            {
                columnsFilterCleared(this, System.EventArgs.Empty);
            }
        }

        protected override void OnActiveFilterEnabledChanged()
        {
            // Subscribers are notified only after the base class has handled the change.
            base.OnActiveFilterEnabledChanged();
            if (activeFilterToggled != null)
            {
                activeFilterToggled(this, System.EventArgs.Empty);
            }
        }

        protected override
            DevExpress.XtraGrid.Views.Grid.Customization.CustomizationForm
            CreateCustomizationForm()
        {
            // Supplies the owned form below in place of the default customization form, so that
            // its window owner can be set before it is shown.
            return new OwnedCustomizationForm(this);
        }

        private sealed class OwnedCustomizationForm :
            DevExpress.XtraGrid.Views.BandedGrid.Customization.
            BandedCustomizationForm
        {
            /// <summary>
            /// Index passed to SetWindowLongPtr; for a top-level window it sets the owner window.
            /// </summary>
            private const int GWLP_HWNDPARENT = -8;

            internal OwnedCustomizationForm(FilterNotifyingBandedGridView view) : base(view)
            {
            }

            public override void ShowCustomization(
                System.Drawing.Point location)
            {
                // When the grid is not inside a Form, the customization window would have no
                // owner. It is then given the TopLevelWindow from i.Ud.Vx() as owner, using the
                // native handles of both windows.
                System.Windows.Forms.Form form = ControlOwner.FindForm();
                if (form == null)
                {
                    System.Windows.Forms.IWin32Window owner =
                        i.Ud.Vx().TopLevelWindow;
                    GaltaVan.WinInterop.User.UnsafeNativeMethods.SetWindowLongPtr(
                        new System.Runtime.InteropServices.HandleRef(this,
                            Handle),
                            GWLP_HWNDPARENT,
                        new System.Runtime.InteropServices.HandleRef(owner,
                            owner.Handle)
                    );
                }
                // The owner is set before the base shows the window.
                base.ShowCustomization(location);
            }
        }

        /// <summary>
        /// Backing fields for the two events. They are changed only through the compare-and-swap
        /// accessors above.
        /// </summary>
        private EventHandler columnsFilterCleared;
        private EventHandler activeFilterToggled;

        internal static char[] charData;
    }
}
