/*
 * Code-behind for the element panel view, registered as the view for GraphElementPanelViewModel,
 * plus a template selector for bar items. The selector maps each item to a resource key by its
 * type: SubCommandData to the sub-item template, SeparatorCommandData to the separator template,
 * and anything else, null included, to the button template. It looks the key up first in the bar
 * container passed to the internal constructor, then through the container element's own resource
 * lookup.
 */
using System.Windows.Controls;
using GaltaVan.Mvvm;

namespace GaltaVan.NetMemProfiler.Visualization.Wpf
{
    [ViewFor(typeof(GraphElementPanelViewModel))]
    public partial class GraphElementPanelView : UserControl
    {
        public GraphElementPanelView()
        {
            this.InitializeComponent();
        }
    }

    public class BarItemTemplateSelector : DataTemplateSelector
    {
        private readonly System.Windows.FrameworkElement barContainer;

        public BarItemTemplateSelector()
            : this(null)
        {
        }

        internal BarItemTemplateSelector(System.Windows.FrameworkElement barContainer)
        {
            this.barContainer = barContainer;
        }


        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            string templateName = null;
            if (item is SubCommandData)
            {
                templateName = "subItemTemplate";
            }
            else if (item is SeparatorCommandData)
            {
                templateName = "separatorItemTemplate";
            }
            else
            {
                templateName = "buttonItemTemplate";
            }

            System.Windows.DataTemplate selectedTemplate = null;
            if (!string.IsNullOrEmpty(templateName))
            {
                if (this.barContainer != null)
                {
                    // The public constructor passes no bar container, so in that case the search
                    // starts directly at the item's container.
                    selectedTemplate = (System.Windows.DataTemplate)this.barContainer.TryFindResource(templateName);

                }

                // Reached when no bar container was given or it lacks the key; if this lookup also
                // fails, the method returns null.
                if (selectedTemplate == null)
                {
                    System.Windows.FrameworkElement fe = container as System.Windows.FrameworkElement;
                    if (fe != null)
                    {
                        selectedTemplate = (System.Windows.DataTemplate)fe.TryFindResource(templateName);
                    }
                    else
                    {
                        // Content elements are not FrameworkElements but offer the same resource
                        // lookup, so they are handled separately.
                        System.Windows.FrameworkContentElement fce = container as System.Windows.FrameworkContentElement;
                        if (fce != null)
                        {
                            selectedTemplate = (System.Windows.DataTemplate)fce.TryFindResource(templateName);
                        }
                    }
                }
            }

            return selectedTemplate;
        }
    }
}
