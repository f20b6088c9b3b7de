/*
 * Adds one setting to the graph view model: where the overview appears. It starts at bottom-right
 * and raises a change notification only when a different placement is assigned.
 */
using GaltaVan.Mvvm;

namespace GaltaVan.NetMemProfiler.Visualization.ViewModels
{
    public class DualGraphViewModel : GraphViewModel
    {
        private GraphOverviewPlacement overviewPlacement = GraphOverviewPlacement.BottomRight;

        public DualGraphViewModel()
        {
        }

        #region Properties

        public GraphOverviewPlacement OverviewPlacement
        {
            get { return this.overviewPlacement; }
            set
            {
                if (this.overviewPlacement != value)
                {
                    this.overviewPlacement = value;
                    RaisePropertyChanged("OverviewPlacement");
                }
            }
        }

        #endregion
    }
}
