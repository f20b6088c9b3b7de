/*
 * Extends the DevExpress banded grid view with two events, ColumnsFilterCleared and
 * ActiveFilterChanged. Each is raised only after the base class has cleared the column filters or
 * toggled the active filter. Subscriptions use lock-free compare-exchange loops on private
 * delegate fields, and the raising overrides read those same fields. The view also supplies its
 * own customization form, which gives its window an owner when the grid sits in no form.
 */
namespace ProfilerUi
{
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Views.BandedGrid;
    using DevExpress.XtraGrid.Views.BandedGrid.Customization;
    using DevExpress.XtraGrid.Views.BandedGrid.ViewInfo;
    using DevExpress.XtraGrid.Views.Grid.Customization;
    using GaltaVan.WinInterop.User;
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;

    public class BandedGridWithEvents : BandedGridView
    {
        /// <summary>
        /// Backing delegate for ColumnsFilterCleared; it is null while nobody is subscribed.
        /// </summary>
        private EventHandler columnsFilterCleared;
        private EventHandler activeFilterChanged;

        public event EventHandler ColumnsFilterCleared
        {
            add
            {
                // Lock-free subscribe: combine the handler with a snapshot, and publish the result
                // only if the field still holds that snapshot. If another thread changed the field
                // meanwhile, CompareExchange returns the newer value and the loop retries with it.
                EventHandler current = this.columnsFilterCleared;
                EventHandler handler2;
                do
                {
                    handler2 = current;
                    EventHandler combined = (EventHandler) Delegate.Combine(handler2, value);
                    current = Interlocked.CompareExchange<EventHandler>(ref this.columnsFilterCleared, combined, handler2);
                }
                while (!ReferenceEquals(current, handler2));
            }
            remove
            {
                // Same retry loop as add; removing the last handler leaves the field null.
                EventHandler current = this.columnsFilterCleared;
                EventHandler handler2;
                do
                {
                    handler2 = current;
                    EventHandler removed = (EventHandler) Delegate.Remove(handler2, value);
                    current = Interlocked.CompareExchange<EventHandler>(ref this.columnsFilterCleared, removed, handler2);
                }
                while (!ReferenceEquals(current, handler2));
            }
        }

        public event EventHandler ActiveFilterChanged
        {
            add
            {
                EventHandler current = this.activeFilterChanged;
                EventHandler handler2;
                do
                {
                    handler2 = current;
                    EventHandler combined = (EventHandler) Delegate.Combine(handler2, value);
                    current = Interlocked.CompareExchange<EventHandler>(ref this.activeFilterChanged, combined, handler2);
                }
                while (!ReferenceEquals(current, handler2));
            }
            remove
            {
                EventHandler current = this.activeFilterChanged;
                EventHandler handler2;
                do
                {
                    handler2 = current;
                    EventHandler removed = (EventHandler) Delegate.Remove(handler2, value);
                    current = Interlocked.CompareExchange<EventHandler>(ref this.activeFilterChanged, removed, handler2);
                }
                while (!ReferenceEquals(current, handler2));
            }
        }

        /// <summary>
        /// The minimum width reported is the column's own MinWidth.
        /// </summary>
        protected override int GetColumnMinWidth(GridColumn column)
        {
            this.GetColumnIndent(column);
            return column.MinWidth;
        }

        public override void ClearColumnsFilter()
        {
            // The base clears the filters first, so handlers see the grid already unfiltered.
            base.ClearColumnsFilter();
            if (this.columnsFilterCleared != null)
            {
                this.columnsFilterCleared(this, EventArgs.Empty);
            }
        }

        protected override CustomizationForm CreateCustomizationForm()
        {
            // Swaps in the nested host so the customization window can be given an owner before it
            // is shown.
            return new CustomizationFormHost(this);
        }

        protected override void OnActiveFilterEnabledChanged()
        {
            base.OnActiveFilterEnabledChanged();
            if (this.activeFilterChanged != null)
            {
                this.activeFilterChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns the base ViewInfo already typed as BandedGridViewInfo, so callers need no cast.
        /// </summary>
        public BandedGridViewInfo BandedViewInfo
        {
            get
            {
                return base.ViewInfo;
            }
        }

        private sealed class CustomizationFormHost : BandedCustomizationForm
        {
            internal CustomizationFormHost(BandedGridWithEvents a) : base(a)
            {
            }

            public override void ShowCustomization(System.Drawing.Point location)
            {
                Form form = base.ControlOwner.FindForm();
                // A grid hosted in no form leaves the customization window without an owner. Index
                // -8 (GWLP_HWNDPARENT) makes the configured top-level window its owner, so the
                // form stays above that window.
                if (form == null)
                {
                    IWin32Window topLevelWindow = j.ProfileConfig.PN().TopLevelWindow;
                    UnsafeNativeMethods.SetWindowLongPtr(new HandleRef(this, base.Handle), -8, new HandleRef(topLevelWindow, topLevelWindow.Handle));
                }
                base.ShowCustomization(location);
            }
        }
    }
}
