/*
 * Builds the resource summary entry of the real-time view. Each update adds every resource summary
 * entry in the provider's current snapshot whose runtime, app domain and thread pass the execution
 * context filter. It is created through ViewModelSource.Factory around the protected constructor,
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


namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    [POCOViewModel]
    public class RealTimeResourceStatistics:CombinedRealTimeInstanceSetEntry
    {
        private CombinedRealTimeDataProvider m_dataProvider;

        /// <summary>
        /// Passes false to the base constructor, where the managed statistics pass true.
        /// </summary>
        protected RealTimeResourceStatistics(CombinedRealTimeDataProvider dataProvider)
            :base(false)
        {
            this.m_dataProvider = dataProvider;
        }

        internal static RealTimeResourceStatistics Create(
            CombinedRealTimeDataProvider dataProvider)
        {
            ParameterExpression dataProviderParam = Expression.Parameter(typeof(CombinedRealTimeDataProvider), "dp");
            var newExpression = Expression.New(typeof(RealTimeResourceStatistics).GetConstructor(
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                    null,
                    new Type[] { typeof(CombinedRealTimeDataProvider) },
                    null),
                dataProviderParam);

            var factory = ViewModelSource.Factory(Expression.Lambda<Func<CombinedRealTimeDataProvider, RealTimeResourceStatistics>>(newExpression, dataProviderParam));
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
            // With no snapshot, nothing is added.
            if (realTimeData != null)
            {
                ManagedExecutionContextFilter filter = m_dataProvider.ExecutionContextFilter;
                foreach (RealTimeResourceSummaryEntry entry in realTimeData.ResourceSummaryEntries)
                {
                    if (filter.Include(entry.Runtime, entry.AppDomain, entry.Thread))
                    {
                        // All resource entries share the provider's single ResourceBufferData,
                        // whereas managed entries use per-runtime buffer data.
                        RealTimeBufferData bufferData = this.m_dataProvider.ResourceBufferData;
                        Add(entry, bufferData);
                    }
                }
            }
        }
    }
}
