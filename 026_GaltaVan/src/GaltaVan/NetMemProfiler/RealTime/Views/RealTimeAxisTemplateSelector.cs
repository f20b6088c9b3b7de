/*
 * Picks the WPF data template for a chart axis from its ChartAxisInfo and looks the template up by
 * key in the container's resources. A negative AxisOrder takes priority over scaling and yields
 * the hidden template. Otherwise byte and time scaling each get their own template, and any other
 * scaling falls back to the plain y-axis template. A shared Default instance can be used wherever
 * a selector is needed.
 */
using GaltaVan.Charts;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Profiler.RealTime.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.RealTime.Views
{
    public class RealTimeAxisTemplateSelector : DataTemplateSelector
    {
        public RealTimeAxisTemplateSelector()
        {
        }

        public static readonly RealTimeAxisTemplateSelector Default = new RealTimeAxisTemplateSelector();

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (container is FrameworkElement element)
            {
                string templateName = null;
                // The item is cast directly, so a non-null item that is not a ChartAxisInfo throws
                // InvalidCastException.
                var axisInfo = (ChartAxisInfo)item;

                if( axisInfo.AxisOrder < 0)
                {
                    templateName = "hiddenAxisTemplate";
                } else if (axisInfo.Scaling == NumericScaling.Byte)
                {
                    templateName = "bytesAxisTemplate";
                } else if (axisInfo.Scaling == NumericScaling.Time)
                {
                    templateName = "timeAxisTemplate";
                } else
                {
                    templateName = "yAxisTemplate";
                }

                if (templateName != null)
                {
                    if (container is FrameworkContentElement contentElement)
                        return (DataTemplate)contentElement.FindResource(templateName);
                    else
                        return (DataTemplate)element.FindResource(templateName);
                }
            }
            return null;
        }
    }
}
