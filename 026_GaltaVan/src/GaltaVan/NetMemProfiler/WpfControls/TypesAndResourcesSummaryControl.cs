/*
 * Turns a grid's total summaries into display text for a summary cell: a managed figure and, when
 * present, an unmanaged one. Setting Summaries runs UpdateFromSummaries, which writes the
 * read-only ManagedText, UnmanagedText and UnmanagedVisibility that a template can bind to. Only a
 * list with exactly one summary yields text; anything else clears all three outputs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Views;
using GaltaVan.Profiler.Presenters;

namespace GaltaVan.NetMemProfiler.WpfControls
{
    public class TypesAndResourcesSummaryControl : Control
    {
        private static readonly ILogger DbgLogger = LoggerManager.GetLogger("-GaltaVan.NetMemProfiler.WpfControls.TypesAndResourcesSummaryControl");

        public TypesAndResourcesSummaryControl()
        {
            this.DataContextChanged += TypesAndResourcesSummaryControl_DataContextChanged;
        }
        
        /// <summary>
        /// Read-only properties are set through their private keys. The public DependencyProperty
        /// fields, taken from the keys in the static constructor, are what bindings and GetValue
        /// use.
        /// </summary>
        private static readonly DependencyPropertyKey ManagedTextPropertyKey;
        public static readonly DependencyProperty ManagedTextProperty;

        private static readonly DependencyPropertyKey UnmanagedTextPropertyKey;
        public static readonly DependencyProperty UnmanagedTextProperty;

        /// <summary>
        /// Settable from outside, with a default of Collapsed; this class never changes it.
        /// </summary>
        public static readonly DependencyProperty IconVisibilityProperty;

        private static readonly DependencyPropertyKey UnmanagedVisibilityPropertyKey;
        public static readonly DependencyProperty UnmanagedVisibilityProperty;

        static TypesAndResourcesSummaryControl()
        {
            ManagedTextPropertyKey = DependencyProperty.RegisterReadOnly("ManagedText",
                typeof(String),
                typeof(TypesAndResourcesSummaryControl),
                new PropertyMetadata(null));

            ManagedTextProperty = ManagedTextPropertyKey.DependencyProperty;

            UnmanagedTextPropertyKey = DependencyProperty.RegisterReadOnly("UnmanagedText",
                typeof(String),
                typeof(TypesAndResourcesSummaryControl),
                new PropertyMetadata(null));

            UnmanagedTextProperty = UnmanagedTextPropertyKey.DependencyProperty;

            IconVisibilityProperty = DependencyProperty.Register("IconVisibility",
                typeof(Visibility),
                typeof(TypesAndResourcesSummaryControl),
                new PropertyMetadata(Visibility.Collapsed));

            UnmanagedVisibilityPropertyKey = DependencyProperty.RegisterReadOnly("UnmanagedVisibility",
                typeof(Visibility),
                typeof(TypesAndResourcesSummaryControl),
                new PropertyMetadata(Visibility.Collapsed));

            UnmanagedVisibilityProperty = UnmanagedVisibilityPropertyKey.DependencyProperty;

            // The change callback runs only when a different list instance is assigned. Adding to
            // or editing the same list does not refresh the text.
            SummariesProperty = DependencyProperty.Register("Summaries", typeof(IList<GridTotalSummaryData>), typeof(TypesAndResourcesSummaryControl),
                new PropertyMetadata(null, (s, e) => { ((TypesAndResourcesSummaryControl)s).UpdateFromSummaries((IList<GridTotalSummaryData>)e.NewValue); }));


            // The default style is looked up by this type in the theme resources.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(TypesAndResourcesSummaryControl),
                new FrameworkPropertyMetadata(typeof(TypesAndResourcesSummaryControl)));
        }

        /// <summary>
        /// Static readonly with no initializer, and assigned in the static constructor above, so it
        /// is set before any instance exists.
        /// </summary>
        public static readonly DependencyProperty SummariesProperty;

        private void TypesAndResourcesSummaryControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        public IList<GridTotalSummaryData> Summaries
        {
            get { return (IList<GridTotalSummaryData>)GetValue(SummariesProperty); }
            set { SetValue(SummariesProperty, value); }
        }

        public string ManagedText
        {
            get { return (string)GetValue(ManagedTextProperty); }
            private set { SetValue(ManagedTextPropertyKey, value); }
        }

        public string UnmanagedText
        {
            get { return (string)GetValue(UnmanagedTextProperty); }
            private set { SetValue(UnmanagedTextPropertyKey, value); }
        }

        public Visibility IconVisibility
        {
            get { return (Visibility)GetValue(IconVisibilityProperty); }
            set { SetValue(IconVisibilityProperty, value); }
        }
        public Visibility UnmanagedVisibility
        {
            get { return (Visibility)GetValue(UnmanagedVisibilityProperty); }
            private set { SetValue(UnmanagedVisibilityPropertyKey, value); }
        }

        /// <summary>
        /// Example: a single summary holding the integer 1234567 takes the IFormattable branch and
        /// becomes "1,234,567" under a culture with comma grouping. A TypesAndResourcesSummaryValue
        /// supplies its own texts and shows the unmanaged line only when HasUnmanaged is true.
        /// </summary>
        private void UpdateFromSummaries(IList<GridTotalSummaryData> summaries)
        {
            if (summaries != null && summaries.Count == 1)
            {
                GridTotalSummaryData summary = summaries[0];
                if (summary.Value is TypesAndResourcesSummaryValue summaryValue)
                {
                    this.ManagedText = summaryValue.ManagedText;
                    this.UnmanagedVisibility = summaryValue.HasUnmanaged ? Visibility.Visible : Visibility.Collapsed;
                    this.UnmanagedText = summaryValue.UnmanagedText;
                }
                else if (summary.Value is IFormattable formattableSummaryValue)
                {                 
                    // N0 gives group separators and no decimals, using
                    // ProfilerCultureInfo.CurrentCulture rather than the control's Language.
                    this.ManagedText = formattableSummaryValue.ToString("N0", ProfilerCultureInfo.CurrentCulture);
                    this.UnmanagedVisibility = Visibility.Collapsed;
                    this.UnmanagedText = null;
                }
                else
                {
                    // Non-formattable values fall back to ToString; a null value leaves
                    // ManagedText null.
                    this.ManagedText = summary.Value != null ? summary.Value.ToString() : null;
                    this.UnmanagedVisibility = Visibility.Collapsed;
                    this.UnmanagedText = null;
                }

            }
            else
            {
                // Null, empty and multi-entry lists clear all outputs and hide the unmanaged line.
                this.ManagedText = null;
                this.UnmanagedVisibility = Visibility.Collapsed;
                this.UnmanagedText = null;
            }
        }
    }
}
