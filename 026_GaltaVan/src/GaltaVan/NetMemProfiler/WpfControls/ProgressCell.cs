/*
 * Draws a grid cell's value as text over a horizontal bar whose length is the value's share of a
 * total. OnRender works out the fraction from Value and TotalValue; for a
 * TypesAndResourcesSummaryValue total it also uses the DevExpress row under DataContext.
 * UpdateText formats Value into the templated TextBlock whenever Value, FormatString or the
 * template changes. Value, TotalValue, IsSorted and both brushes affect render, so changing any of
 * them redraws the bar.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.NetMemProfiler.Views;

namespace GaltaVan.NetMemProfiler.WpfControls
{
    public class ProgressCell : Control
    {
        /// <summary>
        /// The template part named "TextBlock". It is null before OnApplyTemplate and when the
        /// template lacks it; UpdateText then does nothing.
        /// </summary>
        private TextBlock textBlock;

        /// <summary>
        /// Total value; either one summary value, or a <see cref="TypesAndResourcesSummaryValue"/>.
        /// </summary>
        /// <remarks>
        /// <para>
        /// If not null and not <see cref="TypesAndResourcesSummaryValue.isPercent"/>, the <see cref="Value"/> and <see cref="TotalValue"/> are divided and the
        /// progress brush plotted with a relevant width.
        /// </para>
        /// <para>
        /// Because this is currently often a DevExpress object, we cannot use a reference to a common base class. 
        /// </para>
        /// </remarks>
        public static readonly DependencyProperty TotalValueProperty =
            DependencyProperty.Register("TotalValue", typeof(Object), typeof(ProgressCell),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ProgressBrushProperty =
            DependencyProperty.Register("ProgressBrush", typeof(Brush),
                typeof(ProgressCell), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Used instead of ProgressBrush when IsSorted is true; each brush falls back to the other
        /// when unset.
        /// </summary>
        public static readonly DependencyProperty SortedProgressBrushProperty =
            DependencyProperty.Register("SortedProgressBrush", typeof(Brush),
                typeof(ProgressCell), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty IsSortedProperty =
            DependencyProperty.Register("IsSorted", typeof(bool),
                typeof(ProgressCell), new FrameworkPropertyMetadata(false,
                FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Changing Value both redraws the bar and rewrites the text.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(Object),
                typeof(ProgressCell), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.AffectsRender,
                (s, e) =>
                {
                    ProgressCell textBox = (ProgressCell)s;
                    textBox.UpdateText();
                }));

        /// <summary>
        /// Only rewrites the text; the bar does not depend on the format.
        /// </summary>
        public static readonly DependencyProperty FormatStringProperty =
            DependencyProperty.Register("FormatString", typeof(string),
                typeof(ProgressCell),
                new PropertyMetadata(null,
                (s, e) =>
                {
                    ProgressCell textBox = (ProgressCell)s;
                    textBox.UpdateText();
                }));

        static ProgressCell()
        {
            // The default style is looked up by this type in the theme resources, and that style
            // is what supplies the TextBlock part.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ProgressCell),
                new FrameworkPropertyMetadata(typeof(ProgressCell)));
        }

        public ProgressCell()
        {
        }

        public Brush ProgressBrush
        {
            get { return (Brush)GetValue(ProgressBrushProperty); }
            set { SetValue(ProgressBrushProperty, value); }
        }

        public Brush SortedProgressBrush
        {
            get { return (Brush)GetValue(SortedProgressBrushProperty); }
            set { SetValue(SortedProgressBrushProperty, value); }
        }

        public bool IsSorted
        {
            get { return (bool)GetValue(IsSortedProperty); }
            set { SetValue(IsSortedProperty, value); }
        }

        public Object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        public Object TotalValue
        {
            get { return GetValue(TotalValueProperty); }
            set { SetValue(TotalValueProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.textBlock = this.GetTemplateChild("TextBlock") as TextBlock;
            this.UpdateText();
        }

        /// <summary>
        /// Bar width is the fraction times the inner width left after a 2-pixel inset on each side.
        /// Example: ActualWidth 104, Value 30 and TotalValue 120 give a fraction of 0.25, so a
        /// 25-pixel rectangle is drawn from (2,2). A Value that is not IConvertible, such as null,
        /// draws no bar, though its text still shows.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            Object v = Value;
            Object total = TotalValue;
            double? calcValue = null;
            if (v is IConvertible)
            {
                double dv = Convert.ToDouble(v);

                if (total is TypesAndResourcesSummaryValue typesAndResourcesValue)
                {
                    // In the percent case the fraction comes from the summary alone, managed
                    // divided by nManaged, and Value is not used. If nManaged is zero or below, no
                    // bar is drawn.
                    if (typesAndResourcesValue.isPercent)
                    {
                        if (typesAndResourcesValue.nManaged > 0)
                        {
                            calcValue = typesAndResourcesValue.managed / typesAndResourcesValue.nManaged;
                        }
                    }
                    else
                    {
                        // Otherwise the row type picks the denominator: resource rows use the
                        // unmanaged total and other rows the managed total. A DataContext that is
                        // not such a grid cell draws no bar.
                        if (DataContext is EditGridCellData cellData
                            && cellData.RowData != null
                            && cellData.RowData.Row is MergedInstanceSetEntry mergeEntry)
                        {
                            if (mergeEntry.IsResource)
                            {
                                calcValue = dv / typesAndResourcesValue.unmanaged;
                            }
                            else
                            {
                                calcValue = dv / typesAndResourcesValue.managed;
                            }
                        }
                    }
                }
                else if (total is IConvertible)
                {
                    calcValue = Convert.ToDouble(v) / Convert.ToDouble(total);
                }

                // Null fails the lifted comparison, so only a positive fraction draws.
                if (calcValue > 0 && calcValue != null)
                {
                    Brush brush;
                    if (IsSorted)
                    {
                        brush = SortedProgressBrush ?? ProgressBrush;
                    }
                    else
                    {
                        brush = ProgressBrush ?? SortedProgressBrush;
                    }

                    double x = (this.ActualWidth - 4) * (double)calcValue;
                    // Widths below half a pixel draw nothing.
                    if (x >= 0.5)
                    {
                        drawingContext.DrawRectangle(brush, null, new Rect(2, 2, x, this.ActualHeight - 4));
                    }
                }
            }

            // The template's visual children, including the TextBlock, render above this element's
            // own drawing, so the bar sits behind the text.
            base.OnRender(drawingContext);
        }

        /// <summary>
        /// Text is formatted with the culture of the control's Language, not the thread culture. A
        /// null value gives empty text, and an empty display format falls back to plain ToString.
        /// </summary>
        private void UpdateText()
        {
            if (this.textBlock != null)
            {
                var v = this.Value;
                string format = FormatStringConverter.GetDisplayFormat(this.FormatString);

                if (v != null && !string.IsNullOrEmpty(format))
                {
                    this.textBlock.Text = string.Format(CultureInfo.GetCultureInfoByIetfLanguageTag(this.Language.IetfLanguageTag), format, v);
                }
                else
                {
                    this.textBlock.Text = v != null ? v.ToString() : string.Empty;
                }
            }
        }
    }
}
