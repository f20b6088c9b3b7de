/*
 * Subclass of ItemBehaviorBase whose internal constructor only forwards element and index to the
 * base.
 */
namespace Plots
{
    public class WindowedSource : ItemBehaviorBase
    {
        internal WindowedSource(PlotElement element, int index) : base(element, index)
        {
        }
    }
}
