using System.ComponentModel;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler.RealTime.Series;

namespace GaltaVan.Profiler.RealTime.Presenters
{
    /// <summary>
    /// How the series of a real-time layout are accumulated: the averaging window, and the
    /// interval over which counts are summed, one for all data and one for recent data. The
    /// series built from these settings follow them through the providers handed out here.
    /// </summary>
    public class AccumulationSettings : ObservableBase, IAveragingWindowProvider, IAccumulationIntervalProvider
    {
        private readonly RecentIntervalProvider recentIntervalProvider;

        private double averagingWindow;
        private double accumulationInterval;
        private double recentDataAccumulationInterval;

        public AccumulationSettings()
        {
            this.recentIntervalProvider = new RecentIntervalProvider(this);
        }

        public double AveragingWindow
        {
            get { return this.averagingWindow; }
            set
            {
                if (this.averagingWindow != value)
                {
                    this.averagingWindow = value;
                    this.RaisePropertyChanged(nameof(this.AveragingWindow));
                }
            }
        }

        public double AccumulationInterval
        {
            get { return this.accumulationInterval; }
            set
            {
                if (this.accumulationInterval != value)
                {
                    this.accumulationInterval = value;
                    this.RaisePropertyChanged(nameof(this.AccumulationInterval));
                }
            }
        }

        public double RecentDataAccumulationInterval
        {
            get { return this.recentDataAccumulationInterval; }
            set
            {
                if (this.recentDataAccumulationInterval != value)
                {
                    this.recentDataAccumulationInterval = value;
                    this.RaisePropertyChanged(nameof(this.RecentDataAccumulationInterval));
                    this.recentIntervalProvider.RaiseChanged();
                }
            }
        }

        /// <summary>
        /// Recent and all data are averaged over the same window.
        /// </summary>
        public IAveragingWindowProvider GetAveragingWindowProvider(bool isRecent)
        {
            return this;
        }

        /// <summary>
        /// Recent data is summed over RecentDataAccumulationInterval, all data over
        /// AccumulationInterval.
        /// </summary>
        public IAccumulationIntervalProvider GetAccumulationIntervalProvider(bool isRecent)
        {
            return isRecent ? (IAccumulationIntervalProvider)this.recentIntervalProvider : this;
        }

        private sealed class RecentIntervalProvider : IAccumulationIntervalProvider
        {
            private readonly AccumulationSettings owner;

            internal RecentIntervalProvider(AccumulationSettings owner)
            {
                this.owner = owner;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public double AccumulationInterval => this.owner.RecentDataAccumulationInterval;

            internal void RaiseChanged()
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.AccumulationInterval)));
            }
        }
    }
}
