/*
 * Supplies the header template for tabs: SelectTemplate returns whatever NavigatorTemplate holds
 * for every item, ignoring both item and container, so an unset property yields null.
 */
using DevExpress.Xpf.Docking;
using System.Windows;
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Views
{
    public class TabHeaderTemplateSelector : DataTemplateSelector
    {
        public TabHeaderTemplateSelector()
        {
        }

        public DataTemplate StandardTemplate
        {
            get;
            set;
        }

        public DataTemplate NavigatorTemplate
        {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return NavigatorTemplate;
        }
    }
}
