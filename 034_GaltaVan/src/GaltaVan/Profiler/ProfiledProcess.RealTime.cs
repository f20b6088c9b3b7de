using System.Linq;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.Runtime;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// The real-time data of the process, kept while its session collects real-time data.
    /// </summary>
    public partial class ProfiledProcess
    {
        private ProcessRealTimeData realTimeData;

        /// <summary>
        /// The process' real-time data, created on first request; null when the session doesn't
        /// collect real-time data. Each update applied to it is told as RealTimeDataChanged.
        /// </summary>
        public ProcessRealTimeData RealTimeData
        {
            get
            {
                if (!this.Session.CollectRealTime)
                    return null;
                lock (this.managedTypes)
                {
                    if (this.realTimeData == null)
                    {
                        this.realTimeData = new ProcessRealTimeData(this);
                        this.realTimeData.RealTimeDataUpdated += (sender, e) => this.OnRealTimeDataChanged();
                    }
                    return this.realTimeData;
                }
            }
        }

        /// <summary>
        /// The runtimes of the process that real-time data has been collected for.
        /// </summary>
        public ManagedRuntime[] GetAllRuntimes()
        {
            ProcessRealTimeData data = this.RealTimeData;
            return data != null ? data.GetRuntimes().Select(r => r.Runtime).ToArray() : new ManagedRuntime[0];
        }
    }
}
