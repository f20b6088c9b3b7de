/*
 * Chooses the WPF data template for a chart series from its series type and whether it is
 * secondary, then looks up that template by resource key from the container. A container that is
 * not a FrameworkElement, or a series type with no mapping, gives null.
 */
using System.Windows;
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.RealTime.Views
{
    using ViewModels = GaltaVan.Profiler.RealTime.ViewModels;

    public class RealTimeSeriesTemplateSelector : DataTemplateSelector
    {
        public RealTimeSeriesTemplateSelector()
        {
        }

        /// <summary>
        /// Shared instance, so one selector can be used everywhere; the class holds no state.
        /// </summary>
        public static readonly RealTimeSeriesTemplateSelector Default = new RealTimeSeriesTemplateSelector();

        public override System.Windows.DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            if (element != null)
            {
                string templateKey = null;
                // Item must be a ChartSeriesInfo: any other object throws InvalidCastException
                // here, and a null item fails on the property read below.
                GaltaVan.Charts.ChartSeriesInfo seriesInfo = (GaltaVan.Charts.ChartSeriesInfo)item;
                if (seriesInfo.ChartSeriesType == ViewModels.ChartSeriesType.Scatter)
                {
                    // Each type maps to a primary and a secondary key; a secondary Scatter series,
                    // for example, gets secondaryMarkerTemplate.
                    templateKey = seriesInfo.IsSecondary ? "secondaryMarkerTemplate" : "markerTemplate";
                }
                else if (seriesInfo.ChartSeriesType == ViewModels.ChartSeriesType.Line)
                {
                    templateKey = seriesInfo.IsSecondary ? "secondaryLineTemplate" : "lineTemplate";
                }
                else if (seriesInfo.ChartSeriesType == ViewModels.ChartSeriesType.Bar)
                {
                    templateKey = seriesInfo.IsSecondary ? "secondaryBarTemplate" : "barTemplate";
                }
                else if (seriesInfo.ChartSeriesType == ViewModels.ChartSeriesType.Mountain)
                {
                    templateKey = seriesInfo.IsSecondary ? "secondaryMountainTemplate" : "mountainTemplate";
                }
                else if (seriesInfo.ChartSeriesType == ViewModels.ChartSeriesType.Event)
                {
                    templateKey = seriesInfo.IsSecondary ? "gcEventSeriesTemplate" : "gcEventSeriesTemplate";
                }

                // A type outside the five handled leaves the key null, so the method returns null.
                if (templateKey != null)
                {
                    FrameworkContentElement contentElem = container as FrameworkContentElement;
                    if (contentElem != null)
                    {
                        return (DataTemplate)contentElem.FindResource(templateKey);
                    }

                    // FindResource searches this element, its ancestors, then application
                    // resources, and throws if the key is absent.
                    return (DataTemplate)element.FindResource(templateKey);
                }
            }

            return null;
        }
    }
}
