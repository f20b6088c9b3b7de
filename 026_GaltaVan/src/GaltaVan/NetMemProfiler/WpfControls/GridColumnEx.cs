using DevExpress.Xpf.Grid;
using System.Windows;

namespace GaltaVan.NetMemProfiler.WpfControls
{
    /// <summary>
    /// A grid column that keeps the user's visibility choice (LayoutVisible) apart from Visible,
    /// which also depends on the column being available, and that carries the total its data
    /// bars are scaled to.
    /// </summary>
    public class GridColumnEx : GridColumn
    {
        public static readonly DependencyProperty LayoutVisibleProperty = DependencyProperty.Register("LayoutVisible",
                    typeof(bool), typeof(GridColumnEx), new PropertyMetadata(true, (s, e) =>
                    {
                        GridColumnEx column = (GridColumnEx)s;
                        // As for bands: Visible is left alone while a layout is being loaded.
                        if (!((column.DataControl as GridControlEx)?.IsDeserializing ?? false))
                            column.Visible = GridControlEx.GetColumnAvailable(column) && (bool)e.NewValue;
                    }));

        internal static readonly DependencyPropertyKey IsFirstSummaryColumnPropertyKey = DependencyProperty.RegisterReadOnly("IsFirstSummaryColumn",
                    typeof(bool), typeof(GridColumnEx), new PropertyMetadata(false));

        public static readonly DependencyProperty IsFirstSummaryColumnProperty = IsFirstSummaryColumnPropertyKey.DependencyProperty;

        public static readonly DependencyProperty TotalValueProperty = DependencyProperty.Register("TotalValue",
                    typeof(object), typeof(GridColumnEx), new PropertyMetadata(null));

        public static readonly DependencyProperty UseSummaryAsTotalValueProperty = DependencyProperty.Register("UseSummaryAsTotalValue",
                    typeof(bool), typeof(GridColumnEx), new PropertyMetadata(false));

        /// <summary>
        /// Saved with the layout as the user's choice, separate from Visible.
        /// </summary>
        [GridUIProperty, DevExpress.Utils.Serializing.XtraSerializableProperty]
        public bool LayoutVisible
        {
            get { return (bool)GetValue(LayoutVisibleProperty); }
            set { SetValue(LayoutVisibleProperty, value); }
        }

        /// <summary>
        /// Set on the visible column shown first, which holds the summary row's leading text.
        /// </summary>
        public bool IsFirstSummaryColumn
        {
            get { return (bool)GetValue(IsFirstSummaryColumnProperty); }
            internal set { SetValue(IsFirstSummaryColumnPropertyKey, value); }
        }

        /// <summary>
        /// The total that the data bars of the column are scaled to; null when there is none.
        /// </summary>
        public object TotalValue
        {
            get { return GetValue(TotalValueProperty); }
            set { SetValue(TotalValueProperty, value); }
        }

        /// <summary>
        /// When set, the data bars are scaled even without a TotalValue (to an empty range).
        /// </summary>
        public bool UseSummaryAsTotalValue
        {
            get { return (bool)GetValue(UseSummaryAsTotalValueProperty); }
            set { SetValue(UseSummaryAsTotalValueProperty, value); }
        }

        protected override void OnVisibleChanged()
        {
            base.OnVisibleChanged();
            // As for bands: a column hidden for being unavailable keeps the saved user choice.
            if (!((DataControl as GridControlEx)?.IsDeserializing ?? false) && GridControlEx.GetColumnAvailable(this))
                LayoutVisible = Visible;
        }
    }
}
