/*
 * Picks a cell template for a profiler tree column from its ColumnVM. Text columns use the
 * "textTreeColumn" resource and custom columns supply their own key. Numeric and percentage
 * columns get no key, so they return null. A found key is looked up as a resource starting from
 * the container.
 */
using DevExpress.AccessibleNames;
using GaltaVan.NetMemProfiler.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    public class ProfilerTreeTemplateSelector : DataTemplateSelector
    {
        public ProfilerTreeTemplateSelector()
        {
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            string templateKey = null;
            // The item must be a ColumnVM, and any other object throws an InvalidCastException
            // here.
            ColumnVM col = (ColumnVM)item;
            switch (col.ColumnType)
            {
                case ColumnType.Numeric:
                case ColumnType.Percentage:
                    // No progress type sets a key, so numeric and percentage columns reach the
                    // null return below.
                    switch (col.ProgressType)
                    {
                        case NumericProgressType.None:
                        case NumericProgressType.Summary:
                        case NumericProgressType.Custom:
                            break;

                        default:
                            break;
                    }
                    break;
                case ColumnType.Text:
                    templateKey = "textTreeColumn";
                    break;
                case ColumnType.Custom:
                    // A Custom column is cast to CustomColumnVM, and its TemplateKey names the
                    // resource to look up.
                    templateKey = ((CustomColumnVM)item).TemplateKey;
                    break;
            }

            if (templateKey != null)
            {
                // Content elements use TryFindResource, which yields null for a missing key.
                // FrameworkElement containers use FindResource, which throws when the key is not
                // found.
                if (container is FrameworkContentElement c)
                {
                    if (c.TryFindResource(templateKey) is DataTemplate cellStyle)
                        return cellStyle;
                    else
                        return null;
                }
                else
                    return (container as FrameworkElement).FindResource(templateKey) as DataTemplate;
            }
            else
                return null;
        }
    }
}
