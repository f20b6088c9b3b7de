/*
 * UI mode that makes the range selector the chart host's only interaction while active, and clears
 * the host's interactions on leaving. It always allows a mode change.
 */
using GaltaVan.UI;

namespace Plots
{
    public class ChartMode: IUIMode
    {
        private readonly ChartHost host;
        private readonly RangeSelector selector;
        public ChartMode(ChartHost host, RangeSelector selector)
        {
            this.host = host;
            this.selector = selector;
        }
        public void onEnterMode(IUIMode previous)
        {
            this.host.SetInteractions(new InteractionBase[] { this.selector });
        }
        public void onLeaveMode(IUIMode next)
        {
            this.host.SetInteractions(null);
        }
        public bool canChangeMode()
        {
            return true;
        }
    }
}
