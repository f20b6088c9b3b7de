/*
 * Provides a vertical layout panel whose reported height depends on an expanded state, and a
 * converter that turns an analysis level into an icon or a text. InfoPartsPanel measures in two
 * passes: first the fixed-size children, then the fill children, which share whatever height the
 * fixed ones leave. It keeps separate totals for children tagged as expanded parts and as
 * collapsed parts, stores both, and reports the one matching IsExpanded. ArrangeOverride then
 * stacks the visible children top to bottom, using the desired sizes from that measure.
 * IssueLevelConverter chooses its output by the requested target type and works one way only.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Threading;
using WinForms = System.Windows.Forms;
using GaltaVan.Profiler.Memory.Analysis;
namespace GaltaVan.NetMemProfiler.WpfControls
{
    /// <summary>
    /// A child tagged as both an expanded and a collapsed part counts toward both totals. A child
    /// tagged as neither counts toward neither total, but it is still stacked during arrange.
    /// </summary>
    internal class InfoPartsPanel : Panel
    {
        public static readonly DependencyProperty IsExpandedPartProperty =
            DependencyProperty.RegisterAttached("IsExpandedPart", typeof(bool), typeof(InfoPartsPanel), new PropertyMetadata(false));
        public static readonly DependencyProperty IsCollapsedPartProperty =
            DependencyProperty.RegisterAttached("IsCollapsedPart", typeof(bool), typeof(InfoPartsPanel), new PropertyMetadata(false));

        /// <summary>
        /// AffectsMeasure makes any change to IsExpanded re-run MeasureOverride, so the reported
        /// height switches between the two stored totals.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(InfoPartsPanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// A fill child gets a share of the height left over by non-fill children, rather than its
        /// own desired height.
        /// </summary>
        public static readonly DependencyProperty FillElementProperty =
            DependencyProperty.RegisterAttached("FillElement", typeof(bool), typeof(InfoPartsPanel), new PropertyMetadata(false));

        public static bool GetFillElement(DependencyObject obj)
        {
            return (bool)obj.GetValue(FillElementProperty);
        }

        public static void SetFillElement(DependencyObject obj, bool value)
        {
            obj.SetValue(FillElementProperty, value);
        }

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        /// <summary>
        /// Set only by MeasureOverride and capped at the available height, so it reflects the most
        /// recent measure.
        /// </summary>
        internal double ExpandedHeight { get; private set; }

        internal double CollapsedHeight { get; private set; }

        public static bool GetIsCollapsedPart(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsCollapsedPartProperty);
        }

        public static void SetIsCollapsedPart(DependencyObject obj, bool value)
        {
            obj.SetValue(IsCollapsedPartProperty, value);
        }

        public static bool GetIsExpandedPart(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsExpandedPartProperty);
        }

        public static void SetIsExpandedPart(DependencyObject obj, bool value)
        {
            obj.SetValue(IsExpandedPartProperty, value);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double totalCollapsedHeight = 0;
            double totalExpandedHeight = 0;
            double availableHeight = availableSize.Height;

            int collapsedFillChildCount = 0;
            int expandedFillChildCount = 0;

            foreach (UIElement child in Children)
            {
                if (child.Visibility != Visibility.Collapsed)
                {
                    // Fixed children are measured against the full available size first, so their
                    // desired heights are known before the leftover for fill children is computed.
                    if (!GetFillElement(child))
                    {
                        child.Measure(availableSize);

                        if (GetIsExpandedPart(child))
                            totalExpandedHeight += child.DesiredSize.Height;
                        if (GetIsCollapsedPart(child))
                            totalCollapsedHeight += child.DesiredSize.Height;
                    }
                    else
                    {
                        if (GetIsExpandedPart(child))
                            expandedFillChildCount++;
                        if (GetIsCollapsedPart(child))
                            collapsedFillChildCount++;
                    }
                }
            }

            // The second pass runs only when some visible child is a fill element.
            if (collapsedFillChildCount > 0 || expandedFillChildCount > 0)
            {
                // For example, with 300 available, 120 of fixed expanded parts and two expanded
                // fill children, each fill child is measured at 90. Math.Max keeps the share at 0
                // when the fixed children already exceed the space. An infinite available height
                // gives an infinite share, which leaves the fill children unconstrained.
                var expandedFillChildMeasureHeight = expandedFillChildCount > 0 ? Math.Max(availableSize.Height - totalExpandedHeight, 0) / expandedFillChildCount : 0;
                var collapsedFillChildMeasureHeight = collapsedFillChildCount > 0 ? Math.Max(availableSize.Height - totalCollapsedHeight, 0) / collapsedFillChildCount : 0;

                foreach (UIElement child in Children)
                {
                    if (child.Visibility != Visibility.Collapsed && GetFillElement(child))
                    {
                        if (GetIsExpandedPart(child))
                        {
                            child.Measure(new Size(availableSize.Width, expandedFillChildMeasureHeight));
                            totalExpandedHeight += child.DesiredSize.Height;
                        }
                        if (GetIsCollapsedPart(child))
                        {
                            // A child tagged as both parts is measured twice, and this later
                            // collapsed-share measure sets its final DesiredSize.
                            child.Measure(new Size(availableSize.Width, collapsedFillChildMeasureHeight));
                            totalCollapsedHeight += child.DesiredSize.Height;
                        }
                    }
                }
            }

            // Capping the totals keeps the panel from asking for more than it was offered. An
            // infinite available height leaves the totals uncapped.
            CollapsedHeight = Math.Min(totalCollapsedHeight, availableSize.Height);
            ExpandedHeight = Math.Min(totalExpandedHeight, availableSize.Height);
            if (IsExpanded)
            {
                return new Size(availableSize.Width, this.ExpandedHeight);
            }
            else
            {
                return new Size(availableSize.Width, this.CollapsedHeight);
            }
        }

        /// <summary>
        /// Arrange ignores the part tags. Every visible child is stacked, and fill children split
        /// the final height left after the fixed children.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var isExpanded = this.IsExpanded;

            int fillChildCount = 0;
            double totalChildHeight = 0;

            foreach (UIElement child in Children)
            {
                // Only Visible children are counted and arranged here, so Hidden children get no
                // Arrange call from this panel.
                if (child.Visibility == Visibility.Visible)
                {
                    if (!GetFillElement(child))
                    {
                        totalChildHeight += child.DesiredSize.Height;
                    }
                    else
                    {
                        fillChildCount++;
                    }
                }
            }

            // For example, a final height of 200 with 150 of fixed children and one fill child
            // leaves 50 for that child.
            var fillChildHeight = fillChildCount > 0 ? Math.Max(0, (finalSize.Height - totalChildHeight) / fillChildCount) : 0;

            var currentTop = 0.0;
            foreach (UIElement child in Children)
            {
                if (child.Visibility == Visibility.Visible)
                {
                    double childHeight;
                    if (GetFillElement(child))
                    {
                        // The Min means a fill child is never made taller than its measured size.
                        // In the example above, a fill child whose desired height is 80 gets 50.
                        childHeight = Math.Min(fillChildHeight, child.DesiredSize.Height);
                    }
                    else
                    {
                        childHeight = child.DesiredSize.Height;
                    }
                    child.Arrange(new Rect(0, currentTop, finalSize.Width, childHeight));
                    currentTop += childHeight;
                }
            }

            // The result is the sum of the arranged heights, which can be less than finalSize when
            // fill children are capped.
            return new Size(finalSize.Width, currentTop);
        }
    }

    [ValueConversion(typeof(AnalysisInfoLevel), typeof(object))]
    public class IssueLevelConverter : IValueConverter
    {
        /// <summary>
        /// A shared instance, since the converter holds no state.
        /// </summary>
        public static readonly IssueLevelConverter Default = new IssueLevelConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The target type decides the result: an ImageSource target gets an icon, a string
            // target gets a text, and any other target gets null.
            if (targetType.Equals(typeof(ImageSource)))
            {
                if (value is AnalysisInfoLevel)
                {
                    switch ((AnalysisInfoLevel)value)
                    {
                        // Error and SeriousWarning share the same icon.
                        case AnalysisInfoLevel.Error:
                            return WpfResources.SeriousWarning;
                        case AnalysisInfoLevel.IndirectWarning:
                            return WpfResources.IndirectWarning;
                        case AnalysisInfoLevel.SeriousWarning:
                            return WpfResources.SeriousWarning;
                        case AnalysisInfoLevel.Warning:
                            return WpfResources.Warning;
                        case AnalysisInfoLevel.MinorWarning:
                            return WpfResources.MinorWarning;
                        case AnalysisInfoLevel.Suggestion:
                            return WpfResources.Suggestion;
                        case AnalysisInfoLevel.Information:
                            return WpfResources.Information;
                        case AnalysisInfoLevel.IndirectInformation:
                            return WpfResources.IndirectInformation;
                        case AnalysisInfoLevel.Pending:
                            return WpfResources.Pending;
                        default:
                            break;
                    }
                }

                // A value that is not an AnalysisInfoLevel, or a level that no case matches,
                // yields the Empty image rather than null.
                return WpfResources.Empty;
            }
            else if (targetType.Equals(typeof(string)))
            {
                if (value is AnalysisInfoLevel)
                {
                    // The display text comes from the presenter's static helper, so the wording is
                    // defined in one place.
                    return GaltaVan.NetMemProfiler.Presenters.AnalysisIssuePresenter.GetAnalysisInfoLevelText((AnalysisInfoLevel)value);
                }
            }

            // This is also reached for a string target whose value is not an AnalysisInfoLevel.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is one-way, so bindings that use it must not write values back.
            throw new NotSupportedException();
        }
    }
}
