using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.Views
{
    /// <summary>
    /// A template selector for the standard and real-time view that allows
    /// different templates for different group value depending on whether
    /// they are types or resources.
    /// </summary>
    public class TypesAndResourcesGroupValueTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// A default instance of the selector.
        /// </summary>
        public static TypesAndResourcesGroupValueTemplateSelector Default = new TypesAndResourcesGroupValueTemplateSelector();

        /// <summary>
        /// Selects the appropriate template for the group.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="container">The container.</param>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Only grid group values whose row is a MergedInstanceSetEntry get a special template.
            // Everything else falls back to the base selector.
            GridGroupValueData groupValueData = item as GridGroupValueData;
            FrameworkElement containerElement = container as FrameworkElement;
            if (groupValueData != null && containerElement != null)
            {
                MergedInstanceSetEntry merged = groupValueData.RowData.Row as MergedInstanceSetEntry;
                if (merged != null)
                {
                    // A row with resource info is treated as a resource. Its groups are labelled
                    // module or system instead of assembly or namespace.
                    bool isResource = merged.ResourceInfo!=null;
                    string templateName;
                    if (groupValueData.Column.FieldName == "AssemblyOrModule")
                    {
                        templateName = isResource ? "moduleGroupValueTemplate" : "assemblyGroupValueTemplate";
                    }
                    else
                    {
                        templateName = isResource ? "systemGroupValueTemplate" : "namespaceGroupValueTemplate";
                    }

                    // FindResource throws when the named template cannot be found from the
                    // container, so all four template names must be defined in reachable
                    // resources.
                    return (DataTemplate)containerElement.FindResource(templateName);
                }
            }
            return base.SelectTemplate(item, container);
        }
    }
}
