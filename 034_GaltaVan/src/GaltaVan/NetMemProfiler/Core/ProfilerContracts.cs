/*
 * Small contracts for memory analysis: a call stack id source, a resettable call stack filter, an
 * int-valued instance evaluator, an instance callback delegate, and an issue record.
 */
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;

namespace GaltaVan.NetMemProfiler.Core
{
    internal interface ICallStackIdProvider
    {
        CallStackId CallStackId
        {
            get;
        }
    }

    internal interface ICallStackFilter
    {
        bool Include(CallStack callStack);

        void Reset();
    }

    internal interface ITypeInstanceEvaluator
    {
        int Evaluate(TypeInstanceAccessor accessor);
    }

    internal delegate TResult TypeInstanceFunc<TResult>(TypeInstanceId instanceId, bool isIncluded);

    internal struct IssueInstanceInfo
    {
        internal TypeInstanceId InstanceId;
        internal CombinedIssueSource IssueSource;
        internal IssueLink[] IssueLinks;
        /// <summary>
        /// An untyped object; readers must cast it and handle null.
        /// </summary>
        internal object Tag;
    }
}
