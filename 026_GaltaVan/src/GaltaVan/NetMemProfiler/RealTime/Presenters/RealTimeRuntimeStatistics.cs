/*
 * Builds the runtime statistics entry from the provider's snapshot. For each runtime the execution
 * context filter accepts, the runtime's own entry is added together with that runtime's buffer
 * data. It is created through ViewModelSource.Factory from a hand-built constructor expression,
 * and InitRealTimeData clears it before refilling.
 */
using System;

using System.Linq.Expressions;
using DevExpress.Mvvm;


using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;

using GaltaVan.Profiler;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.RealTime;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Runtime;


namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    [POCOViewModel]
    public class RealTimeRuntimeStatistics:CombinedRealTimeEntry
    {
        private CombinedRealTimeDataProvider m_dataProvider;

        /// <summary>
        /// Derives from CombinedRealTimeEntry, not the instance set entry used by the managed and
        /// resource statistics, and calls its parameterless constructor.
        /// </summary>
        protected RealTimeRuntimeStatistics(CombinedRealTimeDataProvider dataProvider)
        {
            this.m_dataProvider = dataProvider;
        }

        internal static RealTimeRuntimeStatistics Create(
            CombinedRealTimeDataProvider dataProvider)
        {
            ParameterExpression dataProviderParam = Expression.Parameter(typeof(CombinedRealTimeDataProvider), "dp");
            var newExpression = Expression.New(typeof(RealTimeRuntimeStatistics).GetConstructor(
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                    null,
                    new Type[] { typeof(CombinedRealTimeDataProvider) },
                    null),
                dataProviderParam);

            var factory = ViewModelSource.Factory(Expression.Lambda<Func<CombinedRealTimeDataProvider, RealTimeRuntimeStatistics>>(newExpression, dataProviderParam));
            return factory(dataProvider);
        }

        internal void InitRealTimeData()
        {
            Clear();
            UpdateRealTimeData();
        }

        internal void UpdateRealTimeData()
        {
            ProcessRealTimeData realTimeData = this.m_dataProvider.RealTimeData;
            if (realTimeData != null)
            {
                ManagedExecutionContextFilter filter = m_dataProvider.ExecutionContextFilter;
                // Runtimes are filtered on the runtime alone, without app domain or thread; with
                // no snapshot, nothing is added.
                foreach (RuntimeRealTimeData runtimeData in realTimeData.GetRuntimes())
                {
                    if (filter.Include(runtimeData.Runtime))
                    {
                        RealTimeBufferData bufferData = this.m_dataProvider.GetRuntimeBufferData(runtimeData.Runtime);
                        Add(runtimeData.RuntimeEntry, bufferData);
                    }
                }
            }
        }

     
    }
}
