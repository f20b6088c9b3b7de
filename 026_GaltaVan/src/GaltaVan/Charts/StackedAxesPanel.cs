/*
 * WPF panel whose measure and arrange overrides defer to the base Panel implementation and add no
 * layout logic of their own.
 */
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Visuals.Axes;

namespace GaltaVan.Charts
{
    public class StackedAxesPanel : Panel
    {
        public StackedAxesPanel()
        {            
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return base.ArrangeOverride(finalSize);
        }
    }
}
